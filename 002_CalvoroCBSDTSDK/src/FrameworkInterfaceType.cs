/*
 * Selects the old or new framework interface, valued 0 and 1.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum FrameworkInterfaceType
    {
        Old = 0,
        New = 1,
    }
}
