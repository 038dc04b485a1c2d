/*
 * Three kinds are numbered 0 to 2; NA is 0 and therefore the default.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum RequestValueType
    {
        NA,
        Value,
        Mask
    }
}
