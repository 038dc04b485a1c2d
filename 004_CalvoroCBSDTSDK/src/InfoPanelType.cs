/*
 * Device is 0 and Empty is 1, so the default value is Device, not Empty.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum InfoPanelType
    {
        Device,
        Empty,
    }
}
