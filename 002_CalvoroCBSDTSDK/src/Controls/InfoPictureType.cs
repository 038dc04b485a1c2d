/*
 * Two picture kinds for an info display: application or logo.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum InfoPictureType
    {
        Application,
        Logo
    }
}
