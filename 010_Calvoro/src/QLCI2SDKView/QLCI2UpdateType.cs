/*
 * Lists eight update kinds, implicitly numbered 0 (SWNumber) to 7.
 */
namespace QLCI2SDKView
{
    public enum QLCI2UpdateType
    {
        SWNumber,
        DeviceNumber,
        CurrentWeightData,
        OldStaticWeightData,
        OldCurrentWeightData,
        StaticWeightData,
        InterfaceVersion,
        /// <summary>
        /// Its value is 7 here, but 12 for the same-named QLCI2DataValueType member.
        /// </summary>
        CenterOfMassPosition
    }
}
