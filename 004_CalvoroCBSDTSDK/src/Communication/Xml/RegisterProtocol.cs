/*
 * Openbus is 0 and ExtendedOpenbus is 1, so an unassigned field defaults to Openbus.
 */
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
    public enum RegisterProtocol
    {
        Openbus,
        ExtendedOpenbus,
    }
}
