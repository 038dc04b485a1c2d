/*
 * Turns raw register reads from a connected device into display records, each pairing a label,
 * value text and unit. Constants and RegisterDescription arrays name the registers and group them
 * into read lists: start view, dynamic view and error code. GetReportWeAssistInfo logs each read
 * result and passes it to JsonReportReader. GetWeAssistInfo decodes one result by register number,
 * scaling the value, unpacking bit fields or building ASCII text. RegisterToWeAssistType maps
 * register numbers to WeAssistDataType for both decoded values and "N/A" error placeholders. Nad
 * caches a node address that is looked up on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.Utils;

namespace RenviNix.Tabs.WeAssist
{
    /// <summary>
    /// Every member is static. The register constants must stay const because they serve as case
    /// labels in GetWeAssistInfo and RegisterToWeAssistType.
    /// </summary>
    public static class WeAssistRegistersHelper
    {
        #region Register addresses

        /// <summary>
        /// Register numbers compared against RegisterReadData.RegNumber. Each constant here is also
        /// a case label in the GetWeAssistInfo switch, so giving two of them the same value would
        /// stop that switch from compiling.
        /// </summary>
        public const uint PoAndSerialNum = 1;
        public const uint ProductionWeekYear = 32;
        public const uint EndProductionWeekYear = 33;
        public const uint EndPoAndSerialNum = 34;
        public const uint SoftwareNumber = 35;
        public const uint RevisionMajor = 36;
        public const uint RevisionMinor = 37;

        public const uint PCBAPOAndSerialNumber = 40;

        public const uint ComponentSerialNumber = 43;


        public const uint Status = 2000;
        public const uint CurrentPCPCurrent = 2001;
        public const uint WishedPCPCurrent = 2002;
        public const uint BrakeStatus = 2003;
        public const uint AssistMode = 2004;
        public const uint AssistLevel = 2005;
        public const uint Speed = 2006;
        public const uint Incline = 2007;
        public const uint AssistedDistanceTrip = 2008;
        public const uint AssistedDistanceTotal = 2009;
        public const uint DistanceTrip = 2010;
        public const uint DistanceTotal = 2011;
        public const uint AssistedSessions = 2012;
        public const uint AssistedCurrent = 2013;
        public const uint GravityCompensation = 2014;
        public const uint RequestedCurrent = 2015;
        public const uint CFG_MAX_ASSIST_SPEED = 2017;
        public const uint CasterSerialNumber = 2018;

        public const uint DirectionalLock = 2019;
        public const uint Neutral = 2020;
        public const uint TotalLock = 2021;

        public const uint AssistedDistanceForwards = 2022;
        public const uint AssistedDistanceBackwards = 2023;

        public const uint ComponentTypeIdentification = 44;

        public const uint ComponentStatusFrame = 50;

        public const uint ComponentCommandFrame = 52;

        public const uint GenericComponentControl = 1010;

        public const uint GenericComponentConfiguration = 1011;

        public const uint DefaultGenericComponentConfiguration = 1012;

        // STO
        public const uint DIAG_SAFETY_LOGIC_STATUS = 2207;
        public const uint DIAG_HAll_MOUNTED = 2208;
        public const uint DIAG_ACC_FAIL = 2209;
        public const uint DIAG_MOTOR_DETECTED = 2212;

        public const uint TOP_SPEED = 2044;
        public const uint DEC = 2024;        // Default error code

        //slip ring
        public const uint SlipRingPOAndSerialNumber = 2040;
        public const uint SlipRingProductionWeekYear = 2041;

        //motor
        public const uint MotorPOAndSerialNumber = 2042;
        public const uint MotorProductionWeekYear = 2043;

        //motor controller
        public const uint MCSoftwareNumber = 3000;
        public const uint MCSoftwareMajorRevision = 3001;
        public const uint MCSoftwareMinorRevision = 3002;

        #endregion

        /// <summary>
        /// Seven consecutive incline-bin registers, 2025 to 2031. RegisterToWeAssistType builds an
        /// enum name from each register's offset to the first element, so 2027 maps to
        /// DistanceRegister2. Order and contiguity therefore decide the mapping.
        /// </summary>
        private static uint[] DistanceRegisters =
        [
            2025,
            2026,
            2027,
            2028,
            2029,
            2030,
            2031
        ];

        /// <summary>
        /// Seven consecutive speed-bin registers, 2032 to 2038. Offsets from the first element give
        /// AssistSpeedRegister0 to AssistSpeedRegister6, so 2035 maps to AssistSpeedRegister3.
        /// </summary>
        private static uint[] AssistSpeedRegisters =
        [
            2032,
            2033,
            2034,
            2035,
            2036,
            2037,
            2038
        ];


        #region Status

        /// <summary>
        /// Registers reached only through the default branch of GetWeAssistInfo. Their raw value
        /// text is shown with unit mV.
        /// </summary>
        private static HashSet<uint> VoltageRegisters = new HashSet<uint>()
        {
            2201,
            2211,
            2213
        };

        /// <summary>
        /// Registers whose raw value is shown in ms. After 2206 they run from 2503 to 2539 in steps
        /// of four.
        /// </summary>
        private static HashSet<uint> TimestampRegisters = new HashSet<uint>()
        {
            2206,
            2503,
            2507,
            2511,
            2515,
            2519,
            2523,
            2527,
            2531,
            2535,
            2539,
        };

        /// <summary>
        /// Temperature registers in the default branch. The value is divided by 10 and shown with
        /// one decimal, so 253 becomes "25.3" °C.
        /// </summary>
        private static HashSet<uint> TempRegisters = new HashSet<uint>()
        {
            2202,
            2203,
            2204,
            2205
        };


        /// <summary>
        /// Exposed only through ErrorCodeRegisters. The DEC case of GetWeAssistInfo decodes this
        /// register's value into two signed bytes.
        /// </summary>
        private static readonly RegisterDescription ErrorCodeRegister = new(2024u, "DEC value", 2, false);

        /// <summary>
        /// Public list behind StartRegisters. StartViewRegisters copies it with ToArray, so callers
        /// receive a new array each time instead of this field.
        /// </summary>
        public static readonly RegisterDescription[] StaticRegDescriptions =
        [
            new(2018u, "CasterSerialNumber", 2, false),
            new(35u, "SoftwareNumber", 4, false),
            new(36u, "RevisionMajor", 4, false),
            new(37u, "RevisionMinor", 4, false),
            new(3000u, "MSSoftwareNumber", 4, false),
            new(3001u, "MSRevisionMajor", 4, false),
            new(3002u, "MSRevisionMinor", 4, false)
        ];

        #endregion

        #region Pages - montage

        /// <summary>
        /// Referenced by index in DynamicViewRegisters: 0 is Speed, 1 is Incline, 2 is Assist
        /// Level. Reordering this array changes which register appears in each dynamic-view group.
        /// </summary>
        private static readonly RegisterDescription[] ActualPerformanceRegister =
        [
            new(2006u, "Speed", 2, false),
            new(2007u, "Incline", 2, false),
            new(2005u, "Assist Level", 2, false),
        ];

        /// <summary>
        /// Built from DistanceRegisters by index. Static initializers run in text order, so
        /// DistanceRegisters must stay declared above this field, or it is still null here and the
        /// type initializer throws.
        /// </summary>
        private static readonly RegisterDescription[] AssistedDistanceByInclineRegister =
        [
            new(DistanceRegisters[0], "0-1 °", 4, false),
            new(DistanceRegisters[1], "1-2 °", 4, false),
            new(DistanceRegisters[2], "2-3 °", 4, false),
            new(DistanceRegisters[3], "3-4 °", 4, false),
            new(DistanceRegisters[4], "4-5 °", 4, false),
            new(DistanceRegisters[5], "5-6 °", 4, false),
            new(DistanceRegisters[6], "Over 6 °", 4, false),
        ];

        /// <summary>
        /// Built from AssistSpeedRegisters by index, which has the same text-order requirement as
        /// the incline bins above. Each entry labels one speed band.
        /// </summary>
        private static readonly RegisterDescription[] AssistedDistanceBySpeedRegister =
        [
            new(AssistSpeedRegisters[0], "0-1 km/h", 4, false),
            new(AssistSpeedRegisters[1], "1-2 km/h", 4, false),
            new(AssistSpeedRegisters[2], "2-3 km/h", 4, false),
            new(AssistSpeedRegisters[3], "3-4 km/h", 4, false),
            new(AssistSpeedRegisters[4], "4-5 km/h", 4, false),
            new(AssistSpeedRegisters[5], "5-6 km/h", 4, false),
            new(AssistSpeedRegisters[6], "6+ km/h", 4, false),
        ];

        /// <summary>
        /// Index order matters because DynamicViewRegisters picks entries 0 to 6 by position.
        /// </summary>
        private static readonly RegisterDescription[] UsageDataRegister =
        [
            new(2010u, "Distance since reset", 4, false),
            new(2011u, "Distance total", 4, false),
            new(2008u, "Assisted distance since reset", 4, false),
            new(2009u, "Assisted distance total", 4, false),
            new(2022u, "Assisted distance forwards", 4, false),
            new(2023u, "Assisted distance backwards", 4, false),
            new(2012u, "Assisted sessions counter", 4, false),
        ];

        /// <summary>
        /// Three lock counters, each decoded in GetWeAssistInfo as raw value text.
        /// </summary>
        private static readonly RegisterDescription[] LockCountersRegister =
        [
            new(2019u, "Directional Lock", 4, false),
            new(2020u, "Neutral", 4, false),
            new(2021u, "Total Lock", 4, false)
        ];

        #endregion

        /// <summary>
        /// ToArray allocates a new array on every access, so changing the returned array leaves
        /// StaticRegDescriptions intact.
        /// </summary>
        private static RegisterDescription[] StartViewRegisters => StaticRegDescriptions.ToArray();

        #region Dynamic view

        /// <summary>
        /// Must be declared before DynamicViewRegisters, which reads it during static
        /// initialization.
        /// </summary>
        private static RegisterDescription AssistModeRegister =
            new RegisterDescription(2004u, "AssistMode", 2, false);

        /// <summary>
        /// Seven commented groups holding 37 entries in total. AssistModeRegister opens every
        /// group, and each ActualPerformanceRegister entry appears twice. Every incline bin, speed
        /// bin, usage register and lock counter appears exactly once.
        /// </summary>
        public static readonly RegisterDescription[] DynamicViewRegisters =
        [
            // States/Speed
            AssistModeRegister,
            ActualPerformanceRegister[0],

            AssistedDistanceByInclineRegister[0],
            AssistedDistanceByInclineRegister[1],
            AssistedDistanceByInclineRegister[2],

            // States/Incline
            AssistModeRegister,
            ActualPerformanceRegister[1],

            AssistedDistanceByInclineRegister[3],
            AssistedDistanceByInclineRegister[4],
            AssistedDistanceByInclineRegister[5],
            AssistedDistanceByInclineRegister[6],

            // Current/Speed
            AssistModeRegister,
            ActualPerformanceRegister[2],
            
            AssistedDistanceBySpeedRegister[0],
            AssistedDistanceBySpeedRegister[1],
            AssistedDistanceBySpeedRegister[2],

            // Current/Incline
            AssistModeRegister,
            ActualPerformanceRegister[0],

            AssistedDistanceBySpeedRegister[3],
            AssistedDistanceBySpeedRegister[4],
            AssistedDistanceBySpeedRegister[5],

            // Status/Distance driven
            AssistModeRegister,
            ActualPerformanceRegister[1],

            AssistedDistanceBySpeedRegister[6],
            UsageDataRegister[0],
            UsageDataRegister[1],

            // Status/Assisted distance
            AssistModeRegister,
            ActualPerformanceRegister[2],
            UsageDataRegister[2],
            UsageDataRegister[3],
            UsageDataRegister[4],

            // Status/Counters
            AssistModeRegister,
            UsageDataRegister[5],
            UsageDataRegister[6],
            LockCountersRegister[0],
            LockCountersRegister[1],
            LockCountersRegister[2]
        ];
         
        /// <summary>
        /// Nine mode texts, each beginning with its own array index from 0 to 8.
        /// </summary>
        private static string[] AssistModes = new string[]
        {
            "0 Not assisting - Idle(Brake not in DL)",
            "1 Not assisting - Ready(Brake in DL, No BI, no Pushing)",
            "2 Not assisting - Ready - No BI(Brake in DL, Pushing)",
            "3 Not assisting - Ready - No Push(Brake in DL, BI set)",
            "4 Not assisting - Ready - No command",
            "5 Assisting no acceleration(maintaining speed)",
            "6 Assisting accelerating",
            "7 Assisting decelerating",
            "8 Assisting holding"
        };

        #endregion

        #region properties

        /// <summary>
        /// Zero means the address has not been resolved yet.
        /// </summary>
        static ushort _nad = 0;
        public static ushort Nad
        {
            // Resolves the address lazily. If no matching device exists, or the found value is 0,
            // _nad stays 0 and the lookup runs again on the next access.
            get
            {
                if (_nad == 0)
                {
                    // Searches the connected-device entries for the key produced by
                    // nameof(WeAssist), which is "WeAssist".
                    var product = SDTGlobal.ConnectedDevices.FirstOrDefault(x => x.Key == nameof(WeAssist));
                    // FirstOrDefault yields the default pair when nothing matches, so comparing
                    // against it detects a missing device. The cast to ushort keeps only the low
                    // 16 bits, so 65537 becomes 1.
                    if (!product.Equals(default(KeyValuePair<string, uint>)))
                        _nad = (ushort)product.Value;
                }

                return _nad;
            }
        }


        /// <summary>
        /// Returns the same DynamicViewRegisters instance each time, unlike StartRegisters, which
        /// returns a copy.
        /// </summary>
        public static RegisterDescription[] WeAssistRegisters =>
             DynamicViewRegisters;


        public static RegisterDescription[] StartRegisters => StartViewRegisters;

        /// <summary>
        /// The collection expression builds a new one-element array on each access.
        /// </summary>
        public static RegisterDescription[] ErrorCodeRegisters => [ErrorCodeRegister];

        #endregion

        #region Get report data

        /// <summary>
        /// Clears the four shared text fields, then turns every value in the dictionary into report
        /// rows; the keys are ignored. An empty dictionary gives an empty list, and row order
        /// follows the dictionary's enumeration order.
        /// </summary>
        public static List<ReportDataExtended> GetReportWeAssistInfo(Dictionary<uint, RegisterReadData> data)
        {
            _stateOfCharge = string.Empty;
            _softwareMajorMinor = string.Empty;
            _productionWeekYear = string.Empty;
            _poSerial = string.Empty;

            var reportData = new List<ReportDataExtended>();

            foreach (var registerValue in data.Values)
            {
                // Logs the request's nid, nad and parameter with the raw value and error. This
                // happens before conversion and also for failed reads.
                SDTLogger.Debug($"{registerValue.RequestItem.request.nid};{registerValue.RequestItem.request.nad};{registerValue.RequestItem.request.parameter} : {registerValue.Value}; {registerValue.Description}; error:{registerValue.Error}");
                // A single read result can add any number of rows, as many as JsonReportReader
                // returns for it.
                reportData.AddRange(JsonReportReader.GetReportRequestItemInfo(registerValue));
            }

            return reportData;
        }

        /// <summary>
        /// Shared static state that GetReportWeAssistInfo resets to empty at the start of every
        /// report.
        /// </summary>
        static string _stateOfCharge = string.Empty, _softwareMajorMinor = string.Empty, _productionWeekYear = string.Empty;
        static string _poSerial = string.Empty;

        /// <summary>
        /// Decodes one read in three stages. An error short-circuits to a placeholder. Otherwise
        /// the value is parsed into a 64-bit value and narrower views of it, and the switch on
        /// RegNumber picks the scaling, format and unit. Every path shown returns a new record.
        /// </summary>
        public static WeAssistReportData? GetWeAssistInfo(RegisterReadData item)
        {
            // basicLongValue stays null unless Value is a ulong[]; only CasterSerialNumber reads
            // it.
            ulong ulValue = 0;
            ulong? basicLongValue = null;
            uint uintValue = 0;
            int intValue = 0;
            int shortValue = 0;

            // Any non-empty Error skips decoding entirely and yields the "N/A" record from
            // GetErrorData.
            if (!string.IsNullOrEmpty(item.Error))
            {
                SDTLogger.Debug($"Get value from register:{item.Description} error:{item.Error}");
                return GetErrorData(item);
            }

            // Array form: element 0 is the main value and element 1 an extra word, so the array
            // needs at least two elements or indexing throws.
            if (item.Value is ulong[])
            {
                var value = (ulong[])item.Value;
                ulValue = value[0];
                basicLongValue = value[1];
            }
            else if (!ulong.TryParse(item.Value.ToString(), out ulValue))
            {
                // Reached when the text is not an unsigned integer. "-5" parses here, leaving
                // intValue at -5 and ulValue at 0. Text like "1.5" fails both parses and returns
                // an Other record whose value text is item.Error, which is null or empty at this
                // point.
                if (!int.TryParse(item.Value.ToString(), out intValue))
                {
                    SDTLogger.Debug($"Get value from register:{item.Description} error:{item.Error}");
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, item.Error, "");
                }
            }

            // uintValue keeps the low 32 bits. intValue keeps a nonzero int parse, otherwise it
            // takes (int)ulValue. shortValue is the low 16 bits sign-extended, so 65535 gives
            // intValue 65535 and shortValue -1.
            uintValue = (uint)ulValue;
            intValue = intValue == 0 ? (int)ulValue : intValue;
            shortValue = (short)uintValue;

            switch (item.RegNumber)
            {
                // Shows the low byte as eight binary digits, so 5 becomes "00000101" and 0x1FF
                // becomes "11111111".
                case Status:
                    int status = intValue & 0xff;
                    string statusText = Convert.ToString(status, 2);
                    if (statusText.Length < 8)
                    {
                        statusText = statusText.PadLeft(8, '0');
                    }
                    return new WeAssistReportData(WeAssistDataType.Status, "Status", statusText, "");

                // Shows the unparsed Value text with unit mA.
                case CurrentPCPCurrent:
                case WishedPCPCurrent:
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{item.Value}", "mA");

                // Same binary low-byte format as Status, but under the fixed label "Assist Mode".
                case AssistMode:
                    int assistMode = intValue & 0xff;
                    string assistModeText = Convert.ToString(assistMode, 2);
                    if (assistModeText.Length < 8)
                    {
                        assistModeText = assistModeText.PadLeft(8, '0');
                    }
                    return new WeAssistReportData(WeAssistDataType.AssistMode, "Assist Mode", assistModeText, "");

                // Signed 16-bit tenths: 65526 gives shortValue -10, shown as "-1.0" Nm. The "0.0"
                // format follows the current culture's decimal separator.
                case AssistLevel:
                    var assist = shortValue / 10.0;
                    return new WeAssistReportData(WeAssistDataType.Assist, item.Description, assist.ToString("0.0") ?? "", "Nm");

                // Thousandths: 4250 becomes "4.250" km/h.
                case Speed:
                    return new WeAssistReportData(WeAssistDataType.Speed, item.Description, ((intValue / 1000.0)).ToString("0.000") ?? "", "km/h");

                // Signed tenths: 35 becomes "3.5" and 65501 becomes "-3.5".
                case Incline:
                    var incline = shortValue / 10.0;
                    return new WeAssistReportData(WeAssistDataType.Incline, "Incline", incline.ToString("0.0") ?? "", "%");

                // Hundredths rounded to whole metres with Math.Round's default to-even rule. 12345
                // gives "123", 12350 gives "124" and 12250 gives "122".
                case DistanceTotal:
                    return new WeAssistReportData(WeAssistDataType.DistanceTotal, item.Description, Math.Round(intValue / 100.0).ToString("0") ?? "", "m");

                case AssistedDistanceTotal:
                    return new WeAssistReportData(WeAssistDataType.AssistedDistanceTotal, item.Description, Math.Round(intValue / 100.0).ToString("0") ?? "", "m");

                // The "00" format pads to at least two digits: 7 becomes "07" and 123 stays "123".
                case AssistedSessions:
                    return new WeAssistReportData(WeAssistDataType.AssistSessions, item.Description, ((double)intValue).ToString("00") ?? "", "");

                // Bits 8 to 15 and bits 0 to 7 are each read as a signed byte. 0x05FE gives 5 and
                // -2, shown as "05 - -02".
                case DEC:
                    sbyte errorCode = (sbyte)((uintValue >> 8) & 0xff);
                    sbyte errorCode2 = (sbyte)((uintValue) & 0xff);
                    return new WeAssistReportData(WeAssistDataType.DEC, item.Description, $"{(double)errorCode:00} - {(double)errorCode2:00}", "");

                // Same hundredths-to-metres rounding as the total distance registers.
                case AssistedDistanceTrip:
                    return new WeAssistReportData(WeAssistDataType.AssistDistanceReset, item.Description, Math.Round(intValue / 100.0).ToString("0") ?? "", "m");

                case DistanceTrip:
                    return new WeAssistReportData(WeAssistDataType.DistanceReset, item.Description, Math.Round(intValue / 100.0).ToString("0") ?? "", "m");

                // Unlike the trip and total distances, these counters are shown unscaled.
                case AssistedDistanceForwards:
                    return new WeAssistReportData(WeAssistDataType.AssistDistanceForwards, item.Description, intValue.ToString(), "m");

                case AssistedDistanceBackwards:
                    return new WeAssistReportData(WeAssistDataType.AssistDistanceBackwards, item.Description, intValue.ToString(), "m");

                // Signed 16-bit values: 65436 is shown as "-100" mA.
                case AssistedCurrent:
                case RequestedCurrent:
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{shortValue}", "mA");

                case GravityCompensation:
                    return new WeAssistReportData(WeAssistDataType.GravityCompensation, "Gravity Compensation", $"{shortValue}", "mA");

                // Identification registers are all shown as the raw Value text without a unit.
                case SoftwareNumber:
                    return new WeAssistReportData(WeAssistDataType.SwNumber, item.Description, item.Value.ToString(), "");

                case RevisionMajor:
                    return new WeAssistReportData(WeAssistDataType.SwNumberVerMajor, item.Description, item.Value.ToString(), "");

                case RevisionMinor:
                    return new WeAssistReportData(WeAssistDataType.SwNumberVerMinor, item.Description, item.Value.ToString(), "");

                case MCSoftwareNumber:
                    return new WeAssistReportData(WeAssistDataType.MCSwNumber, item.Description, item.Value.ToString(), "");

                case MCSoftwareMajorRevision:
                    return new WeAssistReportData(WeAssistDataType.MCSwNumberVerMajor, item.Description, item.Value.ToString(), "");

                case MCSoftwareMinorRevision:
                    return new WeAssistReportData(WeAssistDataType.MCSwNumberVerMinor, item.Description, item.Value.ToString(), "");

                // Lock counters are shown unscaled.
                case DirectionalLock:
                    return new WeAssistReportData(WeAssistDataType.DirectionalLock, item.Description, item.Value.ToString(), "");

                case Neutral:
                    return new WeAssistReportData(WeAssistDataType.Neutral, item.Description, item.Value.ToString(), "");

                case TotalLock:
                    return new WeAssistReportData(WeAssistDataType.TotalLock, item.Description, item.Value.ToString(), "");

                // Week is bits 16 to 23 and year is bits 0 to 15. Years below 1000 get 2000 added,
                // so 0x00170018 becomes "23/2024". Only this register gets that adjustment.
                case ProductionWeekYear:
                    uint currentWeek = (uintValue >> 16) & 0xff;
                    uint currentYear = uintValue & (0xffff);

                    if (currentYear < 1000)
                        currentYear += 2000;

                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{currentWeek}/{currentYear}", "");

                // Same fields with no century adjustment, so 0x00170018 becomes "23/24".
                case EndProductionWeekYear:
                    uint currentWeekend = (uintValue >> 16) & 0xff;
                    uint currentYearend = uintValue & (0xffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{currentWeekend}/{currentYearend}", "");

                // Serial is bits 48 to 63 and PO is bits 16 to 47; bits 0 to 15 are dropped.
                // 0x0007000030390000 becomes "12345-7".
                case EndPoAndSerialNum:
                    uint serialNumberend = (uint)((ulValue >> 48) & 0xffff);
                    uint poNoend = (uint)((ulValue >> 16) & 0xffffffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{poNoend}-{serialNumberend}", "");

                // Same layout as the register above; the slip ring and motor registers below use
                // it too.
                case PCBAPOAndSerialNumber:
                    uint serialNumber = (uint)((ulValue >> 48) & 0xffff);
                    uint poNo = (uint)((ulValue >> 16) & 0xffffffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{poNo}-{serialNumber}", "");

                // Type is bits 56 to 63, POW bits 40 to 55 and serial bits 8 to 39, printed in the
                // order serial-POW-type. Bits 0 to 7 are dropped.
                case ComponentSerialNumber:
                    uint serialNumberType = (uint)((ulValue >> 56) & 0xff);
                    uint POW = (uint)((ulValue >> 40) & 0xffff);
                    uint SerialNumberCompontent = (uint)((ulValue >> 8) & 0xffffffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{SerialNumberCompontent}-{POW}-{serialNumberType}", "");

                // Lowercase hex of intValue without a prefix. A negative int gives all eight
                // two's-complement digits, so -1 becomes "ffffffff".
                case ComponentTypeIdentification:
                case GenericComponentControl:
                    var hex = Convert.ToString(intValue, 16);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, hex ?? "", "Hex");

                // The cast to long keeps all 64 bits, so values above long.MaxValue still print as
                // 16 hex digits.
                case ComponentStatusFrame:
                case ComponentCommandFrame:
                    var longHex = Convert.ToString((long)ulValue, 16);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, longHex ?? "", "Hex");

                // Same 32-bit hex formatting as the component type registers.
                case DIAG_SAFETY_LOGIC_STATUS:
                case DIAG_HAll_MOUNTED:
                case DIAG_ACC_FAIL:
                case DIAG_MOTOR_DETECTED:
                    var hexDiag = Convert.ToString(intValue, 16);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, hexDiag ?? "", "Hex");

                // Tenths with one decimal: 65 becomes "6.5" km/h.
                case CFG_MAX_ASSIST_SPEED:
                    var valueCFGMaxAssist = uintValue / 10.0;
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{valueCFGMaxAssist:F1}", "km/h");

                // Thousandths with three decimals: 6000 becomes "6.000" km/h.
                case TOP_SPEED:
                    var valueTop = uintValue / 1000.0;
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{valueTop:F3}", "km/h");

                // Builds a 12-byte buffer. The first eight bytes come from ulValue and the next
                // four from the low bytes of basicLongValue, both in BitConverter's machine byte
                // order. Without a second word those four bytes stay zero.
                case CasterSerialNumber:
                    var bytes = BitConverter.GetBytes(ulValue);
                    byte[] bytesConcat = new byte[12];
                    Array.Copy(bytes, bytesConcat, 8);

                    if (basicLongValue != null)
                    {
                        var basicLongAfterConvert = BitConverter.GetBytes(basicLongValue.Value);

                        Array.Copy(basicLongAfterConvert, 0, bytesConcat, 8, 4);
                    }
                    // Reversing turns little-endian buffers into most-significant-first text: the
                    // extra word's low four bytes come first, then ulValue. Zero bytes become
                    // leading NUL characters.
                    Array.Reverse(bytesConcat);
                    var CCS = BytesToAscii(bytesConcat);
                    return new WeAssistReportData(WeAssistDataType.CasterSerialNumber, item.Description, CCS, "");

                // Same PO/serial layout as PCBAPOAndSerialNumber.
                case SlipRingPOAndSerialNumber:
                    uint serialNumber_Slip = (uint)((ulValue >> 48) & 0xffff);
                    uint poNo_Slip = (uint)((ulValue >> 16) & 0xffffffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{poNo_Slip}-{serialNumber_Slip}", "");

                // Week/year layout without the century adjustment that ProductionWeekYear applies.
                case SlipRingProductionWeekYear:
                    uint currentWeek_Slip = (uintValue >> 16) & 0xff;
                    uint currentYear_Slip = uintValue & (0xffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{currentWeek_Slip}/{currentYear_Slip}", "");

                // Same PO/serial layout as PCBAPOAndSerialNumber.
                case MotorPOAndSerialNumber:
                    uint serialNumber_Motor = (uint)((ulValue >> 48) & 0xffff);
                    uint poNo_Motor = (uint)((ulValue >> 16) & 0xffffffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{poNo_Motor}-{serialNumber_Motor}", "");

                // Week/year layout without a century adjustment.
                case MotorProductionWeekYear:
                    uint currentWeek_Motor = (uintValue >> 16) & 0xff;
                    uint currentYear_Motor = uintValue & (0xffff);
                    return new WeAssistReportData(WeAssistDataType.Other, item.Description, $"{currentWeek_Motor}/{currentYear_Motor}", "");
                  

                // Registers without their own case are checked against the sets in order. Both bin
                // families get their type from RegisterToWeAssistType and unit m. Temperatures are
                // divided by 10; voltages and timestamps are shown raw. Anything else gets raw
                // text with no unit.
                default:
                    {
                        if (DistanceRegisters.Contains(item.RegNumber))
                        {
                            return new WeAssistReportData(RegisterToWeAssistType(item.RegNumber), item.Description, item.Value.ToString(), "m");
                        }
                        else if (AssistSpeedRegisters.Contains(item.RegNumber))
                        {
                            return new WeAssistReportData(RegisterToWeAssistType(item.RegNumber), item.Description, item.Value.ToString(), "m");
                        }
                        else if (TempRegisters.Contains(item.RegNumber))
                        {
                            return new WeAssistReportData(WeAssistDataType.Other, item.Description, (intValue / 10.0).ToString("0.0") ?? "", "°C");
                        }
                        else if (VoltageRegisters.Contains(item.RegNumber))
                        {
                            return new WeAssistReportData(WeAssistDataType.Other, item.Description, item.Value.ToString(), "mV");
                        }
                        else if (TimestampRegisters.Contains(item.RegNumber))
                        {
                            return new WeAssistReportData(WeAssistDataType.Other, item.Description, item.Value.ToString(), "ms");
                        }

                        return new WeAssistReportData(WeAssistDataType.Other, item.Description, item.Value.ToString(), "");
                    }
            }

        }

        /// <summary>
        /// Builds an "N/A" record whose type comes from RegisterToWeAssistType. For Assist Mode and
        /// Incline the label is fixed to match the successful-read labels instead of
        /// item.Description.
        /// </summary>
        private static WeAssistReportData GetErrorData(RegisterReadData item)
        {
            var type = RegisterToWeAssistType(item.RegNumber);

            switch (type)
            {
                case WeAssistDataType.Status:
                    return new WeAssistReportData(WeAssistDataType.Status, "Status", "N/A", "");

                case WeAssistDataType.AssistMode:
                    return new WeAssistReportData(WeAssistDataType.AssistMode, "Assist Mode", "N/A", "");

                case WeAssistDataType.Incline:
                    return new WeAssistReportData(WeAssistDataType.Incline, "Incline", "N/A", "");

                default:
                    return new WeAssistReportData(type, item.Description, "N/A", "");
            }
        }

        /// <summary>
        /// Maps each byte to the character with the same code, 0 to 255, keeping zero bytes as
        /// '\0'. The length always equals the byte count.
        /// </summary>
        static string BytesToAscii(byte[] data)
        {
            StringBuilder? sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                var str = data[i].ToString();
                var intValue = Convert.ToInt32(str);

                sb.Append((char)intValue);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Explicit cases return a type directly. AssistedCurrent, GravityCompensation,
        /// RequestedCurrent, CFG_MAX_ASSIST_SPEED, TOP_SPEED and unlisted numbers fall through to
        /// the bin checks below, then to Other.
        /// </summary>
        public static WeAssistDataType RegisterToWeAssistType(uint registerNum)
        {
            switch (registerNum)
            {
                case AssistMode:
                    return WeAssistDataType.AssistMode;
                case DEC:
                    return WeAssistDataType.DEC;
                case SoftwareNumber:
                    return WeAssistDataType.SwNumber;                         
                 case RevisionMajor:
                    return WeAssistDataType.SwNumberVerMajor;
                case RevisionMinor:
                    return WeAssistDataType.SwNumberVerMinor;             
                case MCSoftwareNumber:
                    return WeAssistDataType.MCSwNumber;
                case MCSoftwareMajorRevision:
                     return WeAssistDataType.MCSwNumberVerMajor;
                case MCSoftwareMinorRevision:
                    return WeAssistDataType.MCSwNumberVerMinor;
                case CasterSerialNumber:
                    return WeAssistDataType.CasterSerialNumber;
                case DistanceTrip:
                    return WeAssistDataType.DistanceReset;
                case DistanceTotal:
                    return WeAssistDataType.DistanceTotal;
                case AssistedDistanceTrip:
                    return WeAssistDataType.AssistDistanceReset;
                case AssistedDistanceForwards:
                    return WeAssistDataType.AssistDistanceForwards;
                case AssistedDistanceBackwards:
                    return WeAssistDataType.AssistDistanceBackwards;
                case AssistedDistanceTotal:
                    return WeAssistDataType.AssistedDistanceTotal;
                case AssistedSessions:
                    return WeAssistDataType.AssistSessions;
                case DirectionalLock:
                    return WeAssistDataType.DirectionalLock;
                case Neutral:
                    return WeAssistDataType.Neutral;
                case TotalLock:
                    return WeAssistDataType.TotalLock;
                case Speed:
                    return WeAssistDataType.Speed;
                case Incline:
                    return WeAssistDataType.Incline;
                case AssistLevel:
                    return WeAssistDataType.Assist;
                case AssistedCurrent:
                case GravityCompensation:
                case RequestedCurrent:
                case CFG_MAX_ASSIST_SPEED:
                case TOP_SPEED:
                default:
                    break;
            }

            // Builds the enum name from the offset in the bin list, so 2031 gives
            // "DistanceRegister6". If WeAssistDataType has no member with that exact name, the
            // result is Other.
            if (DistanceRegisters.Contains(registerNum))
            {
                string enumStr = $"DistanceRegister{registerNum - DistanceRegisters[0]}";

                if (Enum.TryParse<WeAssistDataType>(enumStr, out var temp))
                    return temp;
                else
                    return WeAssistDataType.Other;
            }
            else if (AssistSpeedRegisters.Contains(registerNum))
            {
                // Same scheme for speed bins: 2032 gives "AssistSpeedRegister0".
                string enumStr = $"AssistSpeedRegister{registerNum - AssistSpeedRegisters[0]}";
                if (Enum.TryParse<WeAssistDataType>(enumStr, out var temp))
                    return temp;
                else
                    return WeAssistDataType.Other;
            }
            else
            {
                // Any register outside both bin lists that has no explicit case ends up as Other.
                return WeAssistDataType.Other;
            }
        }

        #endregion
    }
}
