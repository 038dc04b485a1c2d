/*
 * Lists thirteen kinds of data value, numbered implicitly 0 to 12, so each member's position fixes
 * its value.
 */
namespace QLCI2SDKView
{
    public enum QLCI2DataValueType
    {
        SWNumber,
        ViewAndDeviceNumber,
        LocalWeight,
        DestinationWeight,
        CurrentWeightGrams,
        AutoGrams,
        ZeroingGrams,
        OffsetGrams,
        ScaleInterfaceVersion,
        OldDestinationWeight,
        GravityDestination,
        GravityLocal,
        CenterOfMassPosition
    }
}
