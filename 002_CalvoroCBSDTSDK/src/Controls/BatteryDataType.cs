/*
 * Kinds of battery data items, covering charge, capacity, temperature, current, fault counters and
 * identification fields. Members take values 0 to 20 in declaration order, so inserting one
 * renumbers all after it.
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
        SwNumber,
    }
}
