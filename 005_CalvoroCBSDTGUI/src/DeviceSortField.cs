/*
 * Enumerates two device sort keys, with explicit values zero and one.
 */
namespace Calvoro.CB.SDT.GUI
{
    public enum DeviceSortField
    {
        Name = 0,
        StrengthSignal = 1
    }
}
