/*
 * BatteryDataType has 21 members that take values 0 to 20 in declaration order. BatteryType has
 * two members, Persent at 0 and Level at 1.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum BatteryDataType
    {
        StateOfCharge,
        BatteryCapacity,
        BatteryHealth,
        SwNumberVersion,
        ProductionWeekYear,
        POAndSeriesNum,
        EndProductionWeekYear,
        EndPOAndSeriesNum,
        ActualTemp,
        ActualPackCurrent,
        TotalCharged,
        NumberOfUnderVoltage,
        NumberOfDischargeOvercurrent,
        NumberOfUnderTemperature,
        NumberOfOverTemperature,
        StateOfChargePersent,
        LinProductIdentification,
        BatteryPackVoltage,
        CurrentPackCurrent,
        Other,
        /// <summary>
        /// Placed after Other, so it is 20; a member inserted anywhere above would shift this value
        /// and every one after it.
        /// </summary>
        SwNumber
    }

    public enum BatteryType
    {
        Persent,
        Level
    }
}
