/*
 * Two register protocol choices, Openbus and ExtendedOpenbus, numbered 0 and 1.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
    public enum RegisterProtocol
    {
        Openbus,
        ExtendedOpenbus
    }
}
