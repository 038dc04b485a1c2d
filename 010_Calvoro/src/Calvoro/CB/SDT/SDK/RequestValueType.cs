/*
 * Three request value kinds, with NA at 0 as the default.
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
