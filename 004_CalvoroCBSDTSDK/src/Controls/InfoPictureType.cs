/*
 * Application is 0 and Logo is 1, so an unassigned field reads as Application.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum InfoPictureType
    {
        Application,
        Logo,
    }
}
