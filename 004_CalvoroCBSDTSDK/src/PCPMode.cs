/*
 * PCP1 is 0 and therefore the default; PCP2 is 1.
 */
namespace Calvoro.CB.SDT.SDK
{
    public enum PCPMode
    {
        PCP1,
        PCP2
    }
}
