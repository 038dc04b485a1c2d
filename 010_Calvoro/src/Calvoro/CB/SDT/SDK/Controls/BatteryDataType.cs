namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// The Battery data types
    /// </summary>
    public enum BatteryDataType
    {
        /// <summary>
        /// The data type is State of the chargly of the battery
        /// </summary>
        StateOfCharge,
        /// <summary>
        /// The data type is the capacity of the battery
        /// </summary>
        BatteryCapacity,
        /// <summary>
        /// The data type is the health of the battery
        /// </summary>
        BatteryHealth,
        /// <summary>
        /// The data type is the software version of the battery
        /// </summary>
        SwNumberVersion,
        /// <summary>
        /// These members have implicit values continuing from SwNumberVersion = 3, so this one is
        /// 4.
        /// </summary>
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
        /// Last member, implicit value 20. Inserting above it renumbers everything that follows.
        /// </summary>
        SwNumber
    }
}
