/*
 * Info panel content choice: device panel (0) or empty panel (1).
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum InfoPanelType
    {
        Device = 0,
        Empty = 1
    }
}
