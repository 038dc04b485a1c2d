/*
 * Names two register protocols, Openbus and ExtendedOpenbus, valued 0 and 1.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
	public enum RegisterProtocol
	{
		Openbus,
		ExtendedOpenbus
	}
}
