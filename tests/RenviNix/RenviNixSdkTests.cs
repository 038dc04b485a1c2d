/*
 * Checks the RenviNix view DLL without a page or a box: raw register values go through the
 * conversions MELVALINConfiguration registers, and the helpers the tabs use decode flags, CRCs,
 * service notes, battery and WeAssist registers. Other tests read the shipped register map,
 * Tabs.xml, Commands.xml, DeviceNumber.xml and ReportInput.json from the source folders. Tests
 * that register bindings or change SDTGlobal statics restore or clear them, because those
 * registries and globals are process-wide and shared with the page tests.
 */
extern alias renvinix;
using System.Xml.Linq;
using Calvoro.CB.SDT.Utils;
using GlobalCommunication;
using renvinix::Calvoro.CB.SDT.SDK;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Types;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Xml;
using renvinix::Calvoro.CB.SDT.SDK.Controls;
using renvinix::Lift.Helpers;
using renvinix::RenviNix;
using renvinix::RenviNix.Helpers;
using renvinix::RenviNix.Tabs.WeAssist;

namespace Calvoro.Tests
{
    /// <summary>
    /// The RenviNix configuration's bindings and conversions as the SDK applies them, the helpers the tabs use,
    /// and the shipped data the configuration and the tabs read (register map, Tabs.xml, Commands.xml, report inputs).
    /// </summary>
    public class RenviNixSdkTests
    {
        /// <summary>
        /// The source device folder, not the built one under bin: the shipped register map,
        /// DeviceNumber.xml and ReportInput.json are read from here.
        /// </summary>
        public static readonly string DeviceDir = Path.Combine(SimulatedBox.Root, "005_CalvoroCBSDTGUI/AppData/Devices/MELVALIN");
        public static readonly string ViewData = Path.Combine(SimulatedBox.Root, "011_RenviNix/ViewData");

        /// <summary>
        /// xunit builds a new instance for each test, so the view DLL is loaded before any test
        /// body names one of its types.
        /// </summary>
        public RenviNixSdkTests()
        {
            RenviNixView.Load();
        }

        [Fact]
        public void Configuration_ConvertsCutOffLimitsMcuTypeAndPosition()
        {
            // RegisterConfiguration clears both registries first, so bindings left by an earlier
            // test do not add to these.
            RenviNixView.RegisterConfiguration();
            // Channels 1-4: low byte In, high byte Out, 0.1 A steps; external channels: 0.001 A steps.
            var internalLimit = RenviNixView.Convert(MELVALINUpdateType.Ch1ExtendData, "Actuator1.Cfg.CurrentLimit", 0x1E32);
            // 0x1E32: low byte 0x32 is 50, at 0.1 A that is 5.0 A in.
            Assert.Equal(5.0, internalLimit.DoubleValues[MELVALINDataValueType.CutOffLimitIn], 3);
            // High byte 0x1E is 30, so 3.0 A out.
            Assert.Equal(3.0, internalLimit.DoubleValues[MELVALINDataValueType.CutOffLimitOut], 3);
            // An external channel takes the whole value in mA steps: 2500 gives 2.5 A.
            var externalLimit = RenviNixView.Convert(MELVALINUpdateType.Ch5ExtendData, "MotorCurrentLimitIn", 2500);
            Assert.Equal(2.5, externalLimit.DoubleValues[MELVALINDataValueType.CutOffLimitIn], 3);

            Assert.Equal(3u, RenviNixView.Convert(MELVALINUpdateType.AppSoftwareNumber, "MCUType", 0x3A12).UintValues[MELVALINDataValueType.HardwareIdentifier]);
            // Converted directly through DataConverter, with the registered conversion, because
            // this register name needs no channel.
            var error = DataConverter.Convert<MELVALINUpdateType, MELVALINDataValueType>(MELVALINUpdateType.ErrorStatus,
                new Dictionary<string, ulong> { ["Status.CBErrorState_errorCode"] = 0x31 });
            Assert.Equal("RequestOutOfRange", error.ErrorValues[MELVALINDataValueType.ErrorState]);
        }

        [Fact]
        public void TroubleshootingErrorFlag_ReadsEachChannelsStatusLayout()
        {
            // Channels 1-4: bits 2-3 both set is an error, one of them alone an end of stroke; external channels: bits 0-1.
            Assert.True(ActuatorDataHelper.GetErrorStatusOnChannel(1, 0x0C));
            // Bit 2 alone is an end of stroke, not an error.
            Assert.False(ActuatorDataHelper.GetErrorStatusOnChannel(1, 0x04));
            // 0x30 sets bits 4-5, outside bits 2-3 that channels 1-4 read, so no error.
            Assert.False(ActuatorDataHelper.GetErrorStatusOnChannel(4, 0x30));
            // Channel 5 is external and reads bits 0-1; bit 0 set is enough.
            Assert.True(ActuatorDataHelper.GetErrorStatusOnChannel(5, 0x01));
        }

        [Fact]
        public void RoundedButton_WithADialogResult_ClosesItsModalDialog()
        {
            using var form = new Form();
            var button = new RoundedButton("Ok", GlobalUI.FontsManager.Lato11) { DialogResult = DialogResult.OK };
            form.Controls.Add(button);
            // The click runs once the dialog is shown, since ShowDialog blocks until the dialog
            // closes.
            form.Shown += (sender, e) => button.PerformClick();
            // A dialog the click leaves open is closed with Cancel.
            using var timer = new System.Windows.Forms.Timer { Interval = 5000 };
            // Keeps the test from hanging: if the click does not close the dialog, Cancel ends it
            // and the assertion fails.
            timer.Tick += (sender, e) => form.DialogResult = DialogResult.Cancel;
            timer.Start();
            Assert.Equal(DialogResult.OK, form.ShowDialog());
        }

        [Fact]
        public void Configuration_PowerRequestIsBit4ExceptOverLci()
        {
            RenviNixView.RegisterConfiguration();
            // CommunicationType is static and read by the conversion, so it is restored whatever
            // the outcome.
            var saved = SDTGlobal.CommunicationType;
            try
            {
                SDTGlobal.CommunicationType = CommunicationTypeEnum.OpenBus;
                // 0x13 is binary 10011; bit 4 is set, so the request converts to 1.
                Assert.Equal(1u, RenviNixView.Convert(MELVALINUpdateType.PowerRequest, "PowerRequest", 0x13).UintValues[MELVALINDataValueType.PowerRequest]);
                SDTGlobal.CommunicationType = CommunicationTypeEnum.LCICommunication;
                // Over LCI the raw value passes unchanged.
                Assert.Equal(0x13u, RenviNixView.Convert(MELVALINUpdateType.PowerRequest, "PowerRequest", 0x13).UintValues[MELVALINDataValueType.PowerRequest]);
            }
            finally
            {
                SDTGlobal.CommunicationType = saved;
            }
        }

        [Fact]
        public void ShippedRegisterMap_HoldsEveryNameTheConfigurationRequests()
        {
            RenviNixView.RegisterConfiguration();
            var map = new XmlRegistersList(Path.Combine(DeviceDir, "MELVALIN.xml"));
            var pj2Names = CommandParamsHelper.Pj2IdList.Select(p => p.Name).ToList();
            foreach (MELVALINUpdateType type in Enum.GetValues(typeof(MELVALINUpdateType)))
            {
                // Types without a registered binding have no names to check.
                if (!BindingsRegistry<MELVALINUpdateType>.GetInstance().IsRegistered(type)) continue;
                foreach (string name in BindingsRegistry<MELVALINUpdateType>.GetInstance().GetBinding(type))
                {
                    int dot = name.IndexOf('.');
                    // A leading integer before the first dot marks a per-channel PJ2 name;
                    // "Actuator1.WorkIn" fails TryParse and goes to the map.
                    if (dot > 0 && int.TryParse(name.Substring(0, dot), out _))
                        Assert.Contains(name.Substring(dot + 1), pj2Names);   // "N.Name": a PJ2 parameter of channel N
                    else
                        Assert.True(map.NameToIdDictionaty.ContainsKey(name), name + " is not in MELVALIN.xml");
                }
            }
            // Written by the SDK: the command registers and the DATA frame.
            foreach (string name in new[] { "Commands.RequestCommand", "Commands.RequestArgument1", "Commands.RequestArgument2", "Commands.RequestCRC", "OldCommands.RequestCRC" })
                Assert.True(map.NameToIdDictionaty.ContainsKey(name), name);
            // Frame.DATA is addressed through the Global prefix, the one Read uses for
            // DataType.Openbus.
            Assert.Equal("Global.Frame.DATA", map.NameToIdDictionaty["Frame.DATA"][0]);
            Assert.Equal(RegisterProtocol.Openbus, map.RegistersList["PowerRequest"]);
            // RequestArgument1 maps to two register ids.
            Assert.Equal(2, map.NameToIdDictionaty["Commands.RequestArgument1"].Length);
        }

        [Fact]
        public void ShippedViewData_NamesEveryTabAndCommand()
        {
            // className attributes are read as written; each must name a type in the view
            // assembly.
            var tabs = XDocument.Load(Path.Combine(ViewData, "Tabs.xml")).Descendants("tab").Select(t => (string)t.Attribute("className")).ToList();
            // Twelve tab entries are expected; a tab added to or removed from Tabs.xml changes
            // this count.
            Assert.Equal(12, tabs.Count);
            foreach (string className in tabs)
                Assert.NotNull(typeof(MELVALINConfiguration).Assembly.GetType(className));
            foreach (var images in XDocument.Load(Path.Combine(ViewData, "Tabs.xml")).Descendants("images"))
                Assert.True(File.Exists(Path.Combine(ViewData, (string)images.Attribute("btn"))));

            // The "Write " prefix is removed so command names can be matched against register
            // names.
            var commands = XDocument.Load(Path.Combine(ViewData, "Commands.xml")).Descendants("Command")
                .Select(c => ((string)c.Attribute("name")).Replace("Write ", "")).ToList();
            Assert.Contains(commands, c => c.Contains("ReplaceActuator"));
            Assert.Contains(commands, c => c.Contains("UDS_rctl start"));
            Assert.Contains(commands, c => c.Contains("ServiceCode1"));
            foreach (var type in new[] { MELVALINDataValueType.WorkIn, MELVALINDataValueType.AccDurationOut, MELVALINDataValueType.EndStopsIn })
                Assert.Contains(commands, c => c.Contains(DataTypeConverter.TypeToRegister(type, 4)));
            Assert.Contains(commands, c => c.Contains("write NAD 012"));

            // The simulated box's device number is one the configuration accepts.
            var numbers = XDocument.Load(Path.Combine(DeviceDir, "DeviceNumber.xml")).Root.Elements("DeviceNumber").Select(d => (string)d.Attribute("Value"));
            // The same device number the tab tests expect SDTGlobal.DeviceId to hold after
            // validation.
            Assert.Contains("0x1A2B", numbers);
        }

        [Fact]
        public void CommandCrc_IsCrc16CcittOverCommandAndArguments()
        {
            // A fixed command and arguments give a fixed CRC value.
            Assert.Equal(0x6E88u, CrcCalculator.CalculateExtendedCrc2(0x0501, 35, 4));
            // Only the last argument differs here, so the arguments are part of the CRC input.
            Assert.NotEqual(CrcCalculator.CalculateExtendedCrc2(0x0501, 35, 4), CrcCalculator.CalculateExtendedCrc2(0x0501, 35, 2));
            // Even with both arguments at uint.MaxValue the result stays within 16 bits.
            Assert.True(CrcCalculator.CalculateExtendedCrc2(0x0102, uint.MaxValue, uint.MaxValue) <= 0xFFFF);
        }

        [Fact]
        public void ServiceNotes_PackOneCodePerByte()
        {
            // Each note's number before the colon fills one byte from the low end: 3 gives 0x03,
            // 11 gives 0x0B, so 0x0B03; "x" has no number and adds nothing.
            uint code = ServiceNoteHelper.GetServiceNoteCode(new List<string> { "3:Handset replaced", "11:Actuator 1 replaced", "x" });
            Assert.Equal(0x0B03u, code);
            // Unpacking gives four byte slots, unused ones as 0.
            Assert.Equal(new uint[] { 3, 11, 0, 0 }, ServiceNoteHelper.GetCodeList(code));
            // A zero code yields no notes rather than four zeros.
            Assert.Empty(ServiceNoteHelper.GetCodeList(0));
        }

        [Fact]
        public void BatteryRegisters_DecodeForTheBatteryTab()
        {
            // Battery type and PCP version are static and read by the helper, so both are restored
            // in finally.
            var saved = SDTGlobal.InteligentBatteryConnected;
            var savedPcp = SDTGlobal.PCPVersion;
            try
            {
                SDTGlobal.PCPVersion = PCPMode.PCP2;
                SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.InteligentBattery;
                Assert.Equal(1, BatteryRegistersHelper.Nud);
                // The register list depends on the connected battery type: the smart battery's
                // holds the software number, BA21's the over-temperature counter.
                Assert.Contains(BatteryRegistersHelper.GetBatteryRegisters(), r => r.RegNumber == BatteryRegistersHelper.SoftwareNumber);
                SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.BA21;
                Assert.Contains(BatteryRegistersHelper.GetBatteryRegisters(), r => r.RegNumber == BatteryRegistersHelper.NumberOfOverTemperature);

                var sw = BatteryRegistersHelper.GetViewBatteryInfo(new RegisterReadData(1, 35, "SW number", null, 21086UL));
                Assert.Equal(BatteryDataType.SwNumber, sw.Value.DataType);
                // Only the tail is checked: the formatted software number ends with its last three
                // digits.
                Assert.EndsWith("086", sw.Value.Value);
                // 0x000C07E8: upper 16 bits are 12, lower are 0x07E8 = 2024, shown as month/year.
                Assert.Equal("12/2024", BatteryRegistersHelper.GetViewBatteryInfo(new RegisterReadData(1, 33, "week", null, 0x000C07E8UL)).Value.Value);
                // The signed value is in tenths of a degree: -15 gives -1.5 °C.
                Assert.Equal("-1.5 °C", BatteryRegistersHelper.GetViewBatteryInfo(new RegisterReadData(1, 2104, "temp", null, -15L)).Value.Value);
                // A read that failed carries "N/A" and an error text, and the row shows N/A.
                Assert.Equal("N/A", BatteryRegistersHelper.GetViewBatteryInfo(new RegisterReadData(1, 2103, "health", null, "N/A", "Timeout error")).Value.Value);
                // A register the helper does not know gives null, so the tab skips it.
                Assert.Null(BatteryRegistersHelper.GetViewBatteryInfo(new RegisterReadData(1, 9999, "unknown", null, 1UL)));

                var report = BatteryRegistersHelper.GetReportBatteryInfo(new Dictionary<uint, RegisterReadData>
                {
                    [2100] = new RegisterReadData(1, 2100, "State of charge", null, 85UL)
                }, false);
                // Report rows are named with a "Battery: " prefix before the register's name.
                Assert.Equal("Battery: State of charge", report.Single().Name);
                Assert.Equal("85", report.Single().Value);
            }
            finally
            {
                SDTGlobal.InteligentBatteryConnected = saved;
                SDTGlobal.PCPVersion = savedPcp;
            }
        }

        [Fact]
        public void WeAssistReport_ReadsReportInputAndFormatsRows()
        {
            ReportRequestItems inputs = JsonReportReader.ReadJson(Path.Combine(DeviceDir, "ReportInput.json"));
            // Finds the speed entry by its parameter number; Single fails if the JSON lists it
            // twice.
            RequestItem speed = inputs.requestItems.Single(i => i.request.parameter == 2006);
            Assert.Equal(13u, speed.request.nad);
            var row = JsonReportReader.GetReportRequestItemInfo(new RegisterReadData(13, 2006, "Speed", speed, 1500UL)).Single();
            // 1500 is shown with three decimals as 1.500.
            Assert.Equal("1.500", row.Value);
            Assert.Equal("km/h", row.Units);

            RequestItem dec = inputs.requestItems.Single(i => i.request.parameter == 2024);
            // 0x0203 shows each byte as two digits: "02 - 03".
            Assert.Equal("02 - 03", JsonReportReader.GetReportRequestItemInfo(new RegisterReadData(13, 2024, "DEC", dec, 0x0203UL)).Single().Value);
            Assert.Equal("N/A", JsonReportReader.GetReportRequestItemInfo(new RegisterReadData(13, 2024, "DEC", dec, "N/A", "Timeout error")).Single().Value);

            // Register numbers map to WeAssist data types; 2027 and 2038 pin two points of that
            // mapping.
            Assert.Equal(WeAssistDataType.DistanceRegister2, WeAssistRegistersHelper.RegisterToWeAssistType(2027));
            Assert.Equal(WeAssistDataType.AssistSpeedRegister6, WeAssistRegistersHelper.RegisterToWeAssistType(2038));
            // The WeAssist helper formats 0x0203 as the report reader does, even without a request
            // item.
            Assert.Equal("02 - 03", WeAssistRegistersHelper.GetWeAssistInfo(new RegisterReadData(13, 2024, "DEC", null, 0x0203UL)).Value.Value);
        }
    }
}
