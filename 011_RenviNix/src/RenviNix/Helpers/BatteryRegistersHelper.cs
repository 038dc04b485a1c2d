/*
 * Holds the smart battery's register numbers, picks the list of registers to read for the
 * connected model and PCP mode, and turns each read value into the text shown on the Battery tab
 * or in a report row. GetReportBatteryInfo sorts the read registers by number and passes each one
 * to GetViewBatteryInfo, which uses RegisterToBatteryType to decide how to format it. Two static
 * fields carry the software number and major revision from their own rows to the RevisionMinor
 * row, so registers 35 and 36 must be formatted before 37 for that row to be complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.Utils;

namespace RenviNix.Helpers
{
    /// <summary>
    /// The registers of the smart battery (BA19, BA21, BA22) and how their values are shown.
    /// Defined here once (README "Smart battery registers"); the simulated box uses the same numbers.
    /// The battery is reached by its NUD: 1 (battery ID1) with PCP2, 0 with PCP1; the Battery tab
    /// switches to ID2..ID4 by NUD 2..4. Identification uses the common parameter numbers 33..37.
    /// </summary>
    public static class BatteryRegistersHelper
    {
        #region Register addresses

        public const uint EndProductionWeekYear = 33;
        public const uint EndPoAndSerialNum = 34;
        public const uint SoftwareNumber = 35;
        public const uint RevisionMajor = 36;
        public const uint RevisionMinor = 37;

        /// <summary>
        /// Each of these maps to its own BatteryDataType in RegisterToBatteryType, unlike
        /// RevisionMajor, which has none.
        /// </summary>
        public const uint StateOfChargePercent = 2100;
        public const uint ChargingState = 2101;
        public const uint DesignedCapacity = 2102;
        public const uint BatteryHealth = 2103;
        public const uint ActualTemperature = 2104;
        public const uint ActualPackCurrent = 2105;
        public const uint TotalCharged = 2106;
        public const uint NumberOfUnderVoltage = 2107;
        public const uint NumberOfDischargeOvercurrent = 2108;
        public const uint NumberOfUnderTemperature = 2109;
        public const uint NumberOfOverTemperature = 2110;
        public const uint PackVoltage = 2111;

        #endregion

        /// <summary>
        /// Returned by Nud, chosen by the PCP version at the moment it is read.
        /// </summary>
        private const ushort Pcp2Nud = 1;
        private const ushort Pcp1Nud = 0;

        /// <summary>
        /// Read first while the model is not known: the software number tells the model.
        /// </summary>
        private static readonly RegisterDescription[] CommonRegisters =
        {
            new RegisterDescription(SoftwareNumber, "SW number", 4, false),
            new RegisterDescription(RevisionMajor, "SW version major", 4, false),
            new RegisterDescription(RevisionMinor, "SW version minor", 4, false),
            new RegisterDescription(StateOfChargePercent, "State of charge", 2, false),
            new RegisterDescription(ChargingState, "Charging state", 2, false)
        };

        /// <summary>
        /// Charge state and identification, read from every known model ahead of the model's own registers.
        /// </summary>
        private static readonly RegisterDescription[] ModelCommonRegisters =
        {
            new RegisterDescription(StateOfChargePercent, "State of charge", 2, false),
            new RegisterDescription(ChargingState, "Charging state", 2, false),
            new RegisterDescription(DesignedCapacity, "Battery capacity, designed", 2, false),
            new RegisterDescription(SoftwareNumber, "SW number", 4, false),
            new RegisterDescription(RevisionMajor, "SW version major", 4, false),
            new RegisterDescription(RevisionMinor, "SW version minor", 4, false),
            new RegisterDescription(EndProductionWeekYear, "Production week / year", 4, false),
            new RegisterDescription(EndPoAndSerialNum, "PO number and series number", 8, false)
        };

        /// <summary>
        /// Static field initializers run in the order they are written, so ModelCommonRegisters
        /// must stay above this line; moved below, it would still be null when Concat runs and the
        /// type would fail to initialize.
        /// </summary>
        private static readonly RegisterDescription[] BA21Registers = ModelCommonRegisters.Concat(new[]
        {
            new RegisterDescription(BatteryHealth, "Battery health", 2, false),
            new RegisterDescription(ActualTemperature, "Actual temp. in battery box", 2, true),
            new RegisterDescription(ActualPackCurrent, "Actual pack current", 2, true),
            new RegisterDescription(TotalCharged, "Total A*S charged into battery", 4, false),
            new RegisterDescription(NumberOfUnderVoltage, "Number of under voltage", 2, false),
            new RegisterDescription(NumberOfDischargeOvercurrent, "Number of discharge overcurrent", 2, false),
            new RegisterDescription(NumberOfUnderTemperature, "Number of undertemperature", 2, false),
            new RegisterDescription(NumberOfOverTemperature, "Number of overtemperature", 2, false)
        }).ToArray();

        /// <summary>
        /// ActualPackCurrent appears here under another description, but it still maps to
        /// BatteryDataType.ActualPackCurrent and is shown as a signed mA value.
        /// </summary>
        private static readonly RegisterDescription[] BA19Registers = ModelCommonRegisters.Concat(new[]
        {
            new RegisterDescription(PackVoltage, "Battery pack voltage", 2, false),
            new RegisterDescription(ActualPackCurrent, "Charging current", 2, true)
        }).ToArray();

        /// <summary>
        /// Indexed by the ChargingState register value, so 0 gives "Idle" and 3 gives "Fully
        /// charged"; any higher value is shown as "State N".
        /// </summary>
        private static readonly string[] ChargingStates = { "Idle", "Charging", "Discharging", "Fully charged" };

        /// <summary>
        /// The software number and version arrive as three registers and are shown as one row.
        /// </summary>
        private static string _softwareNumber = string.Empty;
        /// <summary>
        /// Static, so it keeps the last value seen across calls and across batteries until the
        /// register is formatted again.
        /// </summary>
        private static string _versionMajor = string.Empty;

        public static ushort Nud
        {
            get
            {
                // Any mode other than PCP1 gives the PCP2 NUD.
                return SDTGlobal.PCPVersion == PCPMode.PCP1 ? Pcp1Nud : Pcp2Nud;
            }
        }

        /// <summary>
        /// The registers of the connected model; with the model still unknown, those that identify it.
        /// </summary>
        public static RegisterDescription[] GetBatteryRegisters()
        {
            // ToArray hands each caller a new array, so a caller that changes it leaves the static
            // lists as they were.
            switch (SDTGlobal.InteligentBatteryConnected)
            {
                case ConnectedBatteryType.BA21:
                // BA22 has no list of its own and reads the BA21 registers.
                case ConnectedBatteryType.BA22:
                    return BA21Registers.ToArray();
                case ConnectedBatteryType.BA19:
                    return BA19Registers.ToArray();
                default:
                    // With the model still unknown, PCP1 reads the BA19 list, and other modes read
                    // only the registers that identify the model.
                    return SDTGlobal.PCPVersion == PCPMode.PCP1 ? BA19Registers.ToArray() : CommonRegisters.ToArray();
            }
        }

        public static BatteryDataType RegisterToBatteryType(uint register)
        {
            switch (register)
            {
                case SoftwareNumber:
                    return BatteryDataType.SwNumber;
                // Maps to the version type because the row for this register shows the combined
                // number and version text.
                case RevisionMinor:
                    return BatteryDataType.SwNumberVersion;
                case EndProductionWeekYear:
                    return BatteryDataType.ProductionWeekYear;
                case EndPoAndSerialNum:
                    return BatteryDataType.POAndSeriesNum;
                case StateOfChargePercent:
                    return BatteryDataType.StateOfChargePersent;
                case ChargingState:
                    return BatteryDataType.StateOfCharge;
                case DesignedCapacity:
                    return BatteryDataType.BatteryCapacity;
                case BatteryHealth:
                    return BatteryDataType.BatteryHealth;
                case ActualTemperature:
                    return BatteryDataType.ActualTemp;
                case ActualPackCurrent:
                    return BatteryDataType.ActualPackCurrent;
                case TotalCharged:
                    return BatteryDataType.TotalCharged;
                case NumberOfUnderVoltage:
                    return BatteryDataType.NumberOfUnderVoltage;
                case NumberOfDischargeOvercurrent:
                    return BatteryDataType.NumberOfDischargeOvercurrent;
                case NumberOfUnderTemperature:
                    return BatteryDataType.NumberOfUnderTemperature;
                case NumberOfOverTemperature:
                    return BatteryDataType.NumberOfOverTemperature;
                case PackVoltage:
                    return BatteryDataType.BatteryPackVoltage;
                default:
                    return BatteryDataType.Other;
            }
        }

        /// <summary>
        /// One register read as shown on the Battery tab; "N/A" when the read failed, null for a
        /// register that is not a battery register (the Battery tab then tries the other PCP).
        /// </summary>
        public static BatteryReportData? GetViewBatteryInfo(RegisterReadData item)
        {
            BatteryDataType type = RegisterToBatteryType(item.RegNumber);
            // RevisionMajor maps to Other yet is a battery register, so it is let through
            // explicitly; any other Other register gives null.
            if (type == BatteryDataType.Other && item.RegNumber != RevisionMajor)
            {
                return null;
            }

            // A failed read leaves _softwareNumber and _versionMajor unchanged, so a later
            // RevisionMinor row shows the values from an earlier read.
            if (!string.IsNullOrEmpty(item.Error) || item.Value == null || item.Value.ToString() == "N/A")
            {
                return new BatteryReportData(type, item.Description, "N/A");
            }

            // ToUlong never throws on a value it cannot read; it gives 0 instead.
            ulong value = ToUlong(item.Value);
            // A long value is used as it is; otherwise the low 16 bits are read as a signed short,
            // so 0xFFF1 gives -15.
            long signedValue = item.Value is long l ? l : (short)value;
            switch (item.RegNumber)
            {
                case SoftwareNumber:
                    // Kept for the RevisionMinor row, which is formatted after this one.
                    _softwareNumber = value.ToString();
                    return new BatteryReportData(type, item.Description, _softwareNumber);
                case RevisionMajor:
                    _versionMajor = value.ToString();
                    // Shown with type Other, since the combined version is reported under
                    // RevisionMinor's type.
                    return new BatteryReportData(BatteryDataType.Other, item.Description, _versionMajor);
                case RevisionMinor:
                    // Software number 1234, major 2 and minor 5 give "1234 / 2.5"; if registers 35
                    // and 36 have not been formatted yet, this gives " / .5".
                    return new BatteryReportData(type, item.Description, $"{_softwareNumber} / {_versionMajor}.{value}");
                case EndProductionWeekYear:
                    // Week in bits 16-23, year in the low 16 bits: 0x000C07E8 gives "12/2024".
                    return new BatteryReportData(type, item.Description, $"{(value >> 16) & 0xFF}/{value & 0xFFFF}");
                case EndPoAndSerialNum:
                    // PO number in bits 16-47, serial number in bits 48-63.
                    return new BatteryReportData(type, item.Description, $"{(value >> 16) & 0xFFFFFFFF}-{(value >> 48) & 0xFFFF}");
                case ChargingState:
                    // The bounds check runs before the index, so values of 4 or more never reach
                    // the array.
                    return new BatteryReportData(type, item.Description, value < (ulong)ChargingStates.Length ? ChargingStates[value] : $"State {value}");
                case DesignedCapacity:
                    // In 0.1 Ah: 250 gives "25.0 Ah".
                    return new BatteryReportData(type, item.Description, $"{value / 10.0:0.0} Ah");
                case BatteryHealth:
                    return new BatteryReportData(type, item.Description, $"{value} %");
                case ActualTemperature:
                    // In 0.1 °C, signed: -15 gives "-1.5 °C".
                    return new BatteryReportData(type, item.Description, $"{signedValue / 10.0:0.0} °C");
                case ActualPackCurrent:
                    return new BatteryReportData(type, item.Description, $"{signedValue} mA");
                case TotalCharged:
                    return new BatteryReportData(type, item.Description, $"{value} A*S");
                case PackVoltage:
                    return new BatteryReportData(type, item.Description, $"{value} mV");
                default:
                    return new BatteryReportData(type, item.Description, value.ToString());
            }
        }

        /// <summary>
        /// Report rows for the registers read, in register order. Battery registers are shown as
        /// on the tab, others (report.xml lists more) with their raw value. For the service report
        /// (forView false) each name is marked as a battery value.
        /// </summary>
        public static List<ReportData> GetReportBatteryInfo(Dictionary<uint, RegisterReadData> data, bool forView)
        {
            List<ReportData> report = new List<ReportData>();
            // Ordering by register number puts 35 and 36 before 37, so the combined version row
            // uses the values from this same read when they are present.
            foreach (RegisterReadData item in data.Values.OrderBy(x => x.RegNumber))
            {
                string value;
                // Failed reads of battery registers are already turned into "N/A" here; the
                // branches below handle only registers that are not battery registers.
                BatteryReportData? info = GetViewBatteryInfo(item);
                if (info.HasValue)
                {
                    value = info.Value.Value;
                }
                else if (!string.IsNullOrEmpty(item.Error) || item.Value == null)
                {
                    value = "N/A";
                }
                else
                {
                    // A multi-part value such as { 7, 9 } becomes "7 9".
                    value = item.Value is ulong[] parts ? string.Join(" ", parts) : item.Value.ToString();
                }

                // For the view the description is used as it is; otherwise it is marked as a
                // battery value.
                string name = forView ? item.Description : $"Battery: {item.Description}";
                report.Add(new ReportData(name, value));
            }
            return report;
        }

        private static ulong ToUlong(object value)
        {
            switch (value)
            {
                case ulong[] parts:
                    // Only the first part is used, and an empty array gives 0.
                    return parts.Length > 0 ? parts[0] : 0;
                case long signedValue:
                    // A negative long wraps, so -1 gives 18446744073709551615; the signed formats
                    // use the long itself instead.
                    return (ulong)signedValue;
                default:
                    // Text that does not parse as an unsigned number, such as "-3" or "abc", gives
                    // 0.
                    return ulong.TryParse(value.ToString(), out ulong result) ? result : 0;
            }
        }
    }
}
