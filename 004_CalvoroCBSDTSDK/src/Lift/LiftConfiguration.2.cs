/*
 * Sets up the SDK's support for the lift device and checks that a connected device is one of them.
 * Initialize fills several tables. It registers the tab views with their presenters and the
 * conditions that show two of those tabs. It groups register names into request sets keyed by
 * LiftUpdateType and gives each register name a LiftDataValueType. It also attaches conversions
 * that turn raw register values into scaled numbers. ValidateDevice and GetConfigurationChannels
 * then each make a one-shot request through the subscription service, using the DeviceNumber and
 * DefinedActuator groups registered here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Lift.Tabs.Actuators;
using Lift.Tabs.AdvancedSettings;
using Lift.Tabs.Battery;
using Lift.Tabs.Controls;
using Lift.Tabs.PJ2;
using Lift.Tabs.Report;
using Lift.Tabs.SummaryView;
using Lift.Tabs.SystemControl;
using Calvoro.CB.SDT.SDK.Communication;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Lift.Helpers;

namespace Lift
{
    /// <summary>
    /// Both query methods depend on the request groups and data types set up in Initialize, so
    /// renaming a register there also changes what those methods read.
    /// </summary>
    class LiftConfiguration : Configuration
    {
        #region Overrides of Configuration

        /// <summary>
        /// Initializes the specified XML registers.
        /// </summary>
        /// <param name="xmlRegisters">The XML registers.</param>
        /// <param name="dialogService">The dialog service.</param>
        public override void Initialize(Calvoro.CB.SDT.SDK.Communication.Xml.XmlRegistersList xmlRegisters, DialogService dialogService)
        {
            //Register View / Presenters
            //RegisterViewPresenter needs to be same order as the tab order, in order for jumping to bookmark to work
            RegisterViewPresenter<SummaryView, SummaryPresenter>();
            RegisterViewPresenter<ActuatorsView, ActuatorsPresenter>();
            RegisterViewPresenter<ControlsView, ContolsPresenter>();
            RegisterViewPresenter<ReportView, ReportPresenter>();
            RegisterViewPresenter<AdvSettingsView, AdvSettingsPresenter>();
            RegisterViewPresenter<SystemControlView, SystemContolPresenter>();
            RegisterViewPresenter<BatteryView, BatteryPresenter>();
            RegisterViewPresenter<Pj2View, Pj2Presenter>();

            // The visibility lambdas ignore their service locator argument and read only SDTGlobal
            // flags.
            RegisterViewIsVisibleCondition<Pj2View>((serviceLocator) => SDTGlobal.PJ2DefinedAndSupported);
            // The system control tab is hidden on a UART connection. Otherwise it shows only when
            // authorization is local or not supported at all.
            RegisterViewIsVisibleCondition<SystemControlView>(serviceLocator => SDTGlobal.CommunicationType != CommunicationTypeEnum.UART && (SDTGlobal.IsLocalAuthorization || SDTGlobal.AuthorizationNotSupported));

            // Each request type names the registers fetched together for it. A register may appear
            // in several groups, so the same value can arrive through different update types.
            RegisterRequestType(LiftUpdateType.IBCodeStatus, "CB_B_CODE_STATUS", "CB_I_CODE_STATUS");
            RegisterRequestType(LiftUpdateType.CBStatus, "Status.CBStatusFlags");
            // Status.CBStatusFlags is also in the CBStatus group, so a battery request brings the
            // status flags along with the capacity.
            RegisterRequestType(LiftUpdateType.BattaryState, "Status.CBStatusFlags", "Status.Battery.ActualCapacityPercent");
            RegisterRequestType(LiftUpdateType.ErrorStatus, "Status.CBErrorState");
            RegisterRequestType(LiftUpdateType.Ch1Status, "Actuator1.State", "Actuator1.Position_mm_x10");
            RegisterRequestType(LiftUpdateType.Ch2Status, "Actuator2.State", "Actuator2.Position_mm_x10");
            RegisterRequestType(LiftUpdateType.Ch3Status, "Actuator3.State", "Actuator3.Position_mm_x10");
            // Channels 4 and 5 read the Actuator5 and Actuator6 registers, not Actuator4 and
            // Actuator5. The actuator type mapping further down follows the same offset.
            RegisterRequestType(LiftUpdateType.Ch4Status, "Actuator5.State", "Actuator5.Position_mm_x10");
            RegisterRequestType(LiftUpdateType.Ch5Status, "Actuator6.State", "Actuator6.Position_mm_x10");
            RegisterRequestType(LiftUpdateType.Ch1Data, "Actuator1.ActivationsIn", "Actuator1.ActivationsOut", "Actuator1.OverloadsIn", "Actuator1.OverloadsOut");
            RegisterRequestType(LiftUpdateType.Ch2Data, "Actuator2.ActivationsIn", "Actuator2.ActivationsOut", "Actuator2.OverloadsIn", "Actuator2.OverloadsOut");
            RegisterRequestType(LiftUpdateType.Ch3Data, "Actuator3.ActivationsIn", "Actuator3.ActivationsOut", "Actuator3.OverloadsIn", "Actuator3.OverloadsOut");
            // Channels 4 and 5 use "5."- and "6."-prefixed Statistics registers, where channels 1
            // to 3 use Actuator-named ones.
            RegisterRequestType(LiftUpdateType.Ch4Data, "5.StatisticsStartsIn", "5.StatisticsStartsOut", "5.StatisticsOverloadsIn", "5.StatisticsOverloadsOut");
            RegisterRequestType(LiftUpdateType.Ch5Data, "6.StatisticsStartsIn", "6.StatisticsStartsOut", "6.StatisticsOverloadsIn", "6.StatisticsOverloadsOut");
            RegisterRequestType(LiftUpdateType.Ch1Work, "Actuator1.WorkIn", "Actuator1.WorkOut");
            RegisterRequestType(LiftUpdateType.Ch2Work, "Actuator2.WorkIn", "Actuator2.WorkOut");
            RegisterRequestType(LiftUpdateType.Ch3Work, "Actuator3.WorkIn", "Actuator3.WorkOut");
            RegisterRequestType(LiftUpdateType.Ch4Work, "5.StatisticsWorkIn", "5.StatisticsWorkOut");
            RegisterRequestType(LiftUpdateType.Ch5Work, "6.StatisticsWorkIn", "6.StatisticsWorkOut");
            RegisterRequestType(LiftUpdateType.Ch1ExtendData, "Actuator1.AccTimeIn", "Actuator1.AccTimeOut", "Actuator1.Cfg.CurrentLimit");
            RegisterRequestType(LiftUpdateType.Ch2ExtendData, "Actuator2.AccTimeIn", "Actuator2.AccTimeOut", "Actuator2.Cfg.CurrentLimit");
            RegisterRequestType(LiftUpdateType.Ch3ExtendData, "Actuator3.AccTimeIn", "Actuator3.AccTimeOut", "Actuator3.Cfg.CurrentLimit");
            // For channels 4 and 5, the current limit comes from separate In and Out registers.
            // Channels 1 to 3 get both from a single Cfg.CurrentLimit register.
            RegisterRequestType(LiftUpdateType.Ch4ExtendData, "5.StatisticsRuntimeIn", "5.StatisticsRuntimeOut", "5.MotorCurrentLimitOut", "5.MotorCurrentLimitIn");
            RegisterRequestType(LiftUpdateType.Ch5ExtendData, "6.StatisticsRuntimeIn", "6.StatisticsRuntimeOut", "6.MotorCurrentLimitOut", "6.MotorCurrentLimitIn");
            RegisterRequestType(LiftUpdateType.Ch1CyclesTotal, "Actuator1TotalCycles");
            RegisterRequestType(LiftUpdateType.InitialServiceCounters, "CyclesBetweenService", "DaysBetweenService");
            RegisterRequestType(LiftUpdateType.ServiceCounters, "CyclesSinceService", "CurrentLTCDays");
            // Actuator1TotalCycles is also in the Ch1CyclesTotal group.
            RegisterRequestType(LiftUpdateType.ServiceInfo, "ServiceResetsNumber", "Actuator1TotalCycles");
            RegisterRequestType(LiftUpdateType.ServiceData, "ServiceCode1", "ServiceCode2");
            RegisterRequestType(LiftUpdateType.DeviceNumber, "viewAndDeviceNumber", "FwVersionMajor", "FwVersionMinor");
            // AllFrames is the union of HAFrames and OtherFrames.
            RegisterRequestType(LiftUpdateType.AllFrames, "Frame.HB", "Frame.ACP", "Frame.SERVICE", "Frame.RES1", "Frame.RES2", "Frame.RES3");
            RegisterRequestType(LiftUpdateType.HAFrames, "Frame.HB", "Frame.ACP");
            RegisterRequestType(LiftUpdateType.OtherFrames, "Frame.SERVICE", "Frame.RES1", "Frame.RES2", "Frame.RES3");            
            RegisterRequestType(LiftUpdateType.PowerRequest, "PowerRequest");
            RegisterRequestType(LiftUpdateType.PowerRequestLCI, "PowerRequestLCI");
            RegisterRequestType(LiftUpdateType.AppSoftwareNumber, "AppSoftwareNumber", "AppVersionMajor", "AppVersionMinor");
            RegisterRequestType(LiftUpdateType.BatteryInfo, "1.NumberOfUnderVoltage");
            // GetConfigurationChannels reads these five type registers to decide which channels
            // are active.
            RegisterRequestType(LiftUpdateType.DefinedActuator, "Actuator1.Cfg.Type", "Actuator2.Cfg.Type", "Actuator3.Cfg.Type", "Actuator5.Cfg.Type", "Actuator6.Cfg.Type");
            // Each AdvLearnCurrent register holds two limits, one per byte. They are split apart
            // by the paired data types and conversions below.
            RegisterRequestType(LiftUpdateType.LearnData, "AdvLearnCurrent_1_2", "AdvLearnCurrent_3_4", "AdvLearnCurrent_5_6", "AdvLearnCurrent_7_8", "SimpleLearnСurrent");
            // ShortCommandResponse is CommandResponse without the second response value.
            RegisterRequestType(LiftUpdateType.ShortCommandResponse, "Commands.ResponseCommand", "Commands.ResponseInfo", "Commands.ResponseValue_1");
            RegisterRequestType(LiftUpdateType.CommandResponse, "Commands.ResponseCommand", "Commands.ResponseInfo", "Commands.ResponseValue_1", "Commands.ResponseValue_2");
            RegisterRequestType(LiftUpdateType.PJ2Info, "SoftwareNumber", "EndProductionOrderAndSerialNum", "EndProductionWeekYear", "SoftwareMajorRevison", "SoftwareMinorRevison");
            RegisterRequestType(LiftUpdateType.FrameData, "Frame.DATA");
            
            //Register DataRequest
            RegisterDataType("Status.CBStatusFlags", LiftDataValueType.CBStatus);
            // Each register name is bound to a value type. The type decides which conversion, if
            // any, applies to that register's raw value.
            RegisterDataType("Status.Battery.ActualCapacityPercent", LiftDataValueType.BatteryActualCapacityPercent);
            RegisterDataType("Status.CBErrorState", LiftDataValueType.ErrorState);
            RegisterDataType("Actuator1.Position_mm_x10", LiftDataValueType.DirectionPosition);
            RegisterDataType("Actuator2.Position_mm_x10", LiftDataValueType.DirectionPosition);
            RegisterDataType("Actuator3.Position_mm_x10", LiftDataValueType.DirectionPosition);
            // Registers are typed for all six actuators, including Actuator4, which no request
            // group above lists.
            RegisterDataType("Actuator4.Position_mm_x10", LiftDataValueType.DirectionPosition);
            RegisterDataType("Actuator5.Position_mm_x10", LiftDataValueType.DirectionPosition);
            RegisterDataType("Actuator6.Position_mm_x10", LiftDataValueType.DirectionPosition);
            // Every register typed DirectionPosition, for each of the six actuators, is passed
            // through ActuatorDataHelper.ConvertPositionToMM.
            RegisterConvertion(LiftDataValueType.DirectionPosition, (n, v) => ActuatorDataHelper.ConvertPositionToMM(v));
            RegisterDataType("Actuator1.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("Actuator2.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("Actuator3.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("Actuator4.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("Actuator5.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("Actuator6.State", LiftDataValueType.DirectionStatus);
            RegisterDataType("CyclesBetweenService", LiftDataValueType.CyclesBetweenService);
            RegisterDataType("DaysBetweenService", LiftDataValueType.DaysBetweenService);
            RegisterDataType("CyclesSinceService", LiftDataValueType.CyclesSinceService);
            RegisterDataType("CurrentLTCDays", LiftDataValueType.DaysSinceService);
            RegisterDataType("Actuator1TotalCycles", LiftDataValueType.TotalCycles);
            RegisterDataType("ServiceResetsNumber", LiftDataValueType.ServiceResetsNumber);
            // The request group lists this register as "1.NumberOfUnderVoltage". It is registered
            // here without that prefix.
            RegisterDataType("NumberOfUnderVoltage", LiftDataValueType.BatteryLowLevelTotal);
            RegisterDataType("AdvLearnCurrent_1_2", LiftDataValueType.AdvLearnCutOffLimit1);
            // The same register name is bound to two types. The AdvLearnCutOffLimit1 conversion
            // takes the low byte and the Limit2 conversion takes the high byte. Each packed
            // register pair below works the same way.
            RegisterDataType("AdvLearnCurrent_1_2", LiftDataValueType.AdvLearnCutOffLimit2);
            RegisterDataType("AdvLearnCurrent_3_4", LiftDataValueType.AdvLearnCutOffLimit3);
            RegisterDataType("AdvLearnCurrent_3_4", LiftDataValueType.AdvLearnCutOffLimit4);
            RegisterDataType("AdvLearnCurrent_5_6", LiftDataValueType.AdvLearnCutOffLimit5);
            RegisterDataType("AdvLearnCurrent_5_6", LiftDataValueType.AdvLearnCutOffLimit6);
            RegisterDataType("AdvLearnCurrent_7_8", LiftDataValueType.AdvLearnCutOffLimit7);
            RegisterDataType("AdvLearnCurrent_7_8", LiftDataValueType.AdvLearnCutOffLimit8);
            RegisterDataType("SimpleLearnСurrent", LiftDataValueType.StandardLearnCutOffLimit);
            RegisterDataType("viewAndDeviceNumber", LiftDataValueType.ViewAndDeviceNumber);
            RegisterDataType("FwVersionMajor", LiftDataValueType.FwVersionMajor);
            RegisterDataType("FwVersionMinor", LiftDataValueType.FwVersionMinor);
            RegisterDataType("ServiceCode1", LiftDataValueType.ServiceCode1);
            RegisterDataType("ServiceCode2", LiftDataValueType.ServiceCode2);
            RegisterDataType("AppSoftwareNumber", LiftDataValueType.AppSoftwareNumber);
            RegisterDataType("AppVersionMajor", LiftDataValueType.AppVersionMajor);
            RegisterDataType("AppVersionMinor", LiftDataValueType.AppVersionMinor);
            RegisterDataType("Actuator1.WorkIn", LiftDataValueType.WorkIn);
            RegisterDataType("Actuator1.WorkOut", LiftDataValueType.WorkOut);
            RegisterDataType("Actuator1.OverloadsIn", LiftDataValueType.OverloadIn);
            RegisterDataType("Actuator1.OverloadsOut", LiftDataValueType.OverloadOut);
            RegisterDataType("Actuator1.ActivationsIn", LiftDataValueType.ActivationIn);
            RegisterDataType("Actuator1.ActivationsOut", LiftDataValueType.ActivationOut);
            // Actuator1–3 have one CurrentLimit register typed both In and Out. The CutOffLimit
            // conversions then pick its low or high byte.
            RegisterDataType("Actuator1.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator1.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator1.AccTimeIn", LiftDataValueType.AccDurationIn);
            RegisterDataType("Actuator1.AccTimeOut", LiftDataValueType.AccDurationOut);
            RegisterDataType("Actuator2.WorkIn", LiftDataValueType.WorkIn);
            RegisterDataType("Actuator2.WorkOut", LiftDataValueType.WorkOut);
            RegisterDataType("Actuator2.OverloadsIn", LiftDataValueType.OverloadIn);
            RegisterDataType("Actuator2.OverloadsOut", LiftDataValueType.OverloadOut);
            RegisterDataType("Actuator2.ActivationsIn", LiftDataValueType.ActivationIn);
            RegisterDataType("Actuator2.ActivationsOut", LiftDataValueType.ActivationOut);
            RegisterDataType("Actuator2.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator2.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator2.AccTimeIn", LiftDataValueType.AccDurationIn);
            RegisterDataType("Actuator2.AccTimeOut", LiftDataValueType.AccDurationOut);
            RegisterDataType("Actuator3.WorkIn", LiftDataValueType.WorkIn);
            RegisterDataType("Actuator3.WorkOut", LiftDataValueType.WorkOut);
            RegisterDataType("Actuator3.OverloadsIn", LiftDataValueType.OverloadIn);
            RegisterDataType("Actuator3.OverloadsOut", LiftDataValueType.OverloadOut);
            RegisterDataType("Actuator3.ActivationsIn", LiftDataValueType.ActivationIn);
            RegisterDataType("Actuator3.ActivationsOut", LiftDataValueType.ActivationOut);
            RegisterDataType("Actuator3.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator3.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator3.AccTimeIn", LiftDataValueType.AccDurationIn);
            RegisterDataType("Actuator3.AccTimeOut", LiftDataValueType.AccDurationOut);
            // The channel 4 and 5 statistics are registered once by their bare names. The request
            // groups above list them with "5." and "6." prefixes.
            RegisterDataType("StatisticsWorkIn", LiftDataValueType.WorkIn);
            RegisterDataType("StatisticsWorkOut", LiftDataValueType.WorkOut);
            RegisterDataType("StatisticsOverloadsIn", LiftDataValueType.OverloadIn);
            RegisterDataType("StatisticsOverloadsOut", LiftDataValueType.OverloadOut);
            RegisterDataType("StatisticsStartsIn", LiftDataValueType.ActivationIn);
            RegisterDataType("StatisticsStartsOut", LiftDataValueType.ActivationOut);
            // These separate In and Out registers go through the 0.001 scaling branch of the
            // CutOffLimit conversions rather than the byte split.
            RegisterDataType("MotorCurrentLimitIn", LiftDataValueType.CutOffLimitIn);
            RegisterDataType("MotorCurrentLimitOut", LiftDataValueType.CutOffLimitOut);
            RegisterDataType("StatisticsRuntimeIn", LiftDataValueType.AccDurationIn);
            RegisterDataType("StatisticsRuntimeOut", LiftDataValueType.AccDurationOut);
            RegisterDataType("Frame.HB", LiftDataValueType.FrameHB);
            RegisterDataType("PowerRequest", LiftDataValueType.PowerRequest);
            RegisterDataType("Frame.ACP", LiftDataValueType.FrameACP);
            RegisterDataType("Frame.SERVICE", LiftDataValueType.FrameService);
            RegisterDataType("Frame.RES1", LiftDataValueType.FrameExBits);
            RegisterDataType("Frame.RES2", LiftDataValueType.FrameRes);
            RegisterDataType("Frame.RES3", LiftDataValueType.FrameScale);
            RegisterDataType("Actuator1.Cfg.Type", LiftDataValueType.Actuator1Type);
            RegisterDataType("Actuator2.Cfg.Type", LiftDataValueType.Actuator2Type);
            RegisterDataType("Actuator3.Cfg.Type", LiftDataValueType.Actuator3Type);
            // Actuator5's type feeds Actuator4Type and Actuator6's feeds Actuator5Type, matching
            // the channel 4 and 5 offset in the request groups.
            RegisterDataType("Actuator5.Cfg.Type", LiftDataValueType.Actuator4Type);
            RegisterDataType("Actuator6.Cfg.Type", LiftDataValueType.Actuator5Type);
            RegisterDataType("SoftwareNumber", LiftDataValueType.Pj2SoftwareNumber);
            RegisterDataType("EndProductionOrderAndSerialNum", LiftDataValueType.Pj2ProductionOrderAndSerialNum);
            RegisterDataType("EndProductionWeekYear", LiftDataValueType.Pj2ProductionWeekAndYear);
            RegisterDataType("SoftwareMajorRevison", LiftDataValueType.Pj2SoftwareMajorRevison);
            RegisterDataType("SoftwareMinorRevison", LiftDataValueType.Pj2SoftwareMinorRevison);
            RegisterDataType("Commands.ResponseCommand", LiftDataValueType.CommandResponse);
            RegisterDataType("Commands.ResponseInfo", LiftDataValueType.CommandsResponseInfo);
            RegisterDataType("Commands.ResponseValue_1", LiftDataValueType.ResponseValue);
            RegisterDataType("Commands.ResponseValue_2", LiftDataValueType.ResponseValue2);
            RegisterDataType("Frame.DATA", LiftDataValueType.FrameData);
            RegisterDataType("CB_B_CODE_STATUS", LiftDataValueType.BCodeStatus);
            RegisterDataType("CB_I_CODE_STATUS", LiftDataValueType.ICodeStatus);
            // PowerRequestLCI shares the PowerRequest type, so it gets the same UART-dependent
            // conversion.
            RegisterDataType("PowerRequestLCI", LiftDataValueType.PowerRequest);
            
            // Converts the In current limit. The branch depends on the first argument.
            RegisterConvertion(LiftDataValueType.CutOffLimitIn, (num, val) => 
            {
                double value = 0.0;  
                // Below 4, the low byte is in tenths. For example, val 0x1E32 gives 0x32 = 50, and
                // 50 * 0.1 = 5.0. Otherwise the whole value is in thousandths, so 2500 gives 2.5.
                if (num < 4)
                    value = (val & 0xFF) * 0.1;
                else
                    value = val * 0.001;
                 // Truncates to three decimals. This drops binary fractions such as 3 * 0.1 =
                 // 0.30000000000000004, leaving 0.3.
                 value = Math.Floor(value * 1000) / 1000;
                return value;
            });

            // Mirror of the In conversion. Below 4 it takes the high byte, so for val 0x1E32 it
            // gives 0x1E = 30, which becomes 3.0.
            RegisterConvertion(LiftDataValueType.CutOffLimitOut, (num, val) => 
            {
                double value = 0.0;
                if (num < 4)
                    value = ((val & 0xFF00) >> 8) * 0.1;
                else
                    value = val * 0.001;
                value = Math.Floor(value * 1000) / 1000;
                return value;
            });
            
            // Advanced learn limits are in tenths and are truncated to one decimal. For example,
            // low byte 0x19 = 25 gives 2.5.
            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit1, (num, val) =>
            {
                double value = 0.0;
                value = (val & 0xFF) * 0.1;
                // Truncating after multiplying by 10 removes rounding noise. For example, 3 * 0.1
                // = 0.30000000000000004 becomes floor(3.0000000000000004) / 10 = 0.3.
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            // The even-numbered advanced limits come from the high byte. For example, val 0x2800
            // gives 0x28 = 40, which becomes 4.0.
            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit2, (num, val) =>
            {
                double value = 0.0;
                value = ((val & 0xFF00) >> 8) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit3, (num, val) =>
            {
                double value = 0.0;
                value = (val & 0xFF) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit4, (num, val) =>
            {
                double value = 0.0;
                value = ((val & 0xFF00) >> 8) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit5, (num, val) =>
            {
                double value = 0.0;
                value = (val & 0xFF) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit6, (num, val) =>
            {
                double value = 0.0;
                value = ((val & 0xFF00) >> 8) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit7, (num, val) =>
            {
                double value = 0.0;
                value = (val & 0xFF) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            RegisterConvertion(LiftDataValueType.AdvLearnCutOffLimit8, (num, val) =>
            {
                double value = 0.0;
                value = ((val & 0xFF00) >> 8) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            // The standard learn limit uses only the low byte of its register.
            RegisterConvertion(LiftDataValueType.StandardLearnCutOffLimit, (num, val) =>
            {
                double value = 0.0;
                value = (val & 0xFF) * 0.1;
                value = Math.Floor(value * 10) / 10;
                return value;
            });

            // Over UART the raw value is returned unchanged. On other connections only bit 4 is
            // kept. For example, 0x30 gives (0x30 >> 4) & 1 = 1, and 0x20 gives 0.
            RegisterConvertion(LiftDataValueType.PowerRequest, (num, val) =>
            {
                if (SDTGlobal.CommunicationType == CommunicationTypeEnum.UART)
                    return val;
                else
                    return (val >> 4) & 1;
            });
        }

        /// <summary>
        /// The device counts as valid when the device number it reports matches one listed in the
        /// device's DeviceNumber.xml.
        /// </summary>
        public override bool ValidateDevice(DirectAccessServiceLocator serviceLocator)
        {
            var device = serviceLocator.GetService<SubscriptionService<LiftUpdateType, LiftDataValueType>>();

            // The one-shot request reads viewAndDeviceNumber together with both firmware version
            // registers. Only the device number is compared.
            var res = device.RequestRegisters(LiftUpdateType.DeviceNumber, SDTSubscriptionMode.OneShot);

            // A failed or empty request is reported as an invalid device, not as an error.
            if (res == null)
                return false;

            // An empty list from the XML always yields false. Exceptions from loading or parsing
            // the file are not caught here and reach the caller.
            return LoadDeviceNumber().Exists(n => n == res.UintValues[LiftDataValueType.ViewAndDeviceNumber]);
        }

        /// <summary>
        /// Builds the list of accepted device numbers from the XML file each time it is called.
        /// Nothing is cached.
        /// </summary>
        private List<uint> LoadDeviceNumber()
        {
            List<uint> numbers = new List<uint>();
            // The file is looked up in a subfolder named after the device under
            // SDTGlobal.DevicePath. XDocument.Load throws if it is missing or malformed.
            XDocument document = XDocument.Load(Path.Combine(SDTGlobal.DevicePath, $"{SDTGlobal.DeviceName}{Path.DirectorySeparatorChar}DeviceNumber.xml"));

            // Only DeviceNumber elements that are direct children of the root element are read.
            var config = document.Root.Elements("DeviceNumber");

            foreach (XElement item in config)
            {
                XAttribute number = item.Attribute("Value");

                // Elements without a Value attribute are skipped silently.
                if(number != null)
                {
                    string val = number.Value;

                    // Only the lowercase "0x" prefix is removed, because NumberStyles.HexNumber
                    // accepts no prefix. For example, "0x1A2B" becomes "1A2B", which parses to
                    // 6699. A value written as "0X1A2B" makes uint.Parse throw.
                    val = val.Replace("0x", string.Empty);

                    // Non-hex text or a number above uint.MaxValue makes uint.Parse throw, which
                    // ends the whole load.
                    numbers.Add(uint.Parse(val, NumberStyles.HexNumber));
                }
            }

            // Duplicates are kept. They do not affect the Exists check in ValidateDevice.
            return numbers;
        }

        /// <summary>
        /// Builds the active channel flags from the actuator type registers. A type of zero means
        /// the channel is not configured.
        /// </summary>
        public override ActiveChannels GetConfigurationChannels(DirectAccessServiceLocator serviceLocator)
        {
            var device = serviceLocator.GetService<SubscriptionService<LiftUpdateType, LiftDataValueType>>();
            // One read returns all five Cfg.Type values, mapped to Actuator1Type through
            // Actuator5Type.
            RequestDataReadyArgs<LiftUpdateType, LiftDataValueType> channels = device.RequestRegisters(LiftUpdateType.DefinedActuator, SDTSubscriptionMode.OneShot);

            // Starting from NotActivated means a device with every type at zero returns
            // NotActivated, which is distinct from the None returned when the request fails.
            ActiveChannels ch = ActiveChannels.NotActivated;

            // A null result means the request did not succeed, so the result is None.
            if (channels == null)
                return ActiveChannels.None;
            else
            {
                // Each nonzero type adds its channel flag. For example, types 2, 1, 0, 0, 0 give
                // NotActivated | Channel1 | Channel2.
                if (channels.UintValues[LiftDataValueType.Actuator1Type] != 0)
                    ch |= ActiveChannels.Channel1;
                if (channels.UintValues[LiftDataValueType.Actuator2Type] != 0)
                    ch |= ActiveChannels.Channel2;
                if (channels.UintValues[LiftDataValueType.Actuator3Type] != 0)
                    ch |= ActiveChannels.Channel3;
                // Channel4 is set from Actuator4Type, which holds the Actuator5.Cfg.Type register.
                if (channels.UintValues[LiftDataValueType.Actuator4Type] != 0)
                    ch |= ActiveChannels.Channel4;
                if (channels.UintValues[LiftDataValueType.Actuator5Type] != 0)
                    ch |= ActiveChannels.Channel5;

                // Any combination of the five channel flags can be returned, since each is tested
                // on its own.
                return ch;
            }
        }

        #endregion
    }
}
