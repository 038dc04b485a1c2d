/*
 * Old is 0 and New is 1, so an unassigned field of this type reads as Old.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum FrameworkInterfaceType
    {
        Old,
        New,
    }
}
