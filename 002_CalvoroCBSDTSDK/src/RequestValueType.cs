/*
 * Whether a request carries no value (0), a plain value (1) or a mask (2).
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum RequestValueType
    {
        NA = 0,
        Value = 1,
        Mask = 2
    }
}
