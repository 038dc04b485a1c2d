namespace Lift
{
    using Calvoro.CB.SDT.SDK;
    using Tabs.Battery;
    using Tabs.SummaryView;
    using static Calvoro.CB.SDT.SDK.SDTGlobal;
    using Tabs.Controls;
    using Calvoro.CB.SDT.SDK.Communication.Services.Subscription.Data;
    using GlobalCommunication;
    using Calvoro.CB.SDT.SDK.Communication.Core;
    using Calvoro.CB.SDT.SDK.Communication.Types;
    using Calvoro.CB.SDT.SDK.Communication.Xml;
    using Calvoro.CB.SDT.SDK.Logging;
    using Tabs.Report;
    using Tabs.AdvancedSettings;
    using System.Xml.Linq;
    using Tabs.Actuators;
    using System.IO;
    using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
    using System.Collections.Generic;
    using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
    using Calvoro.CB.SDT.Utils;
    using Lift.Helpers;
    using System.Globalization;
    using Calvoro.CB.SDT.SDK.Controls;
    using Tabs.SystemControl;
    using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
    using System;
    using Tabs.PJ2;

    /// <summary>
    /// Represents the configuration of the supported devices.
    /// </summary>
    internal class LiftConfiguration : Configuration
    {

        /// <inheritdoc/>
        public override void Initialize(XmlRegistersList xmlRegisters, DialogService dialogService)
        {
            // Each call pairs a tab view with the presenter type that drives it; of these views,
            // only the PJ2 and system control views get a visibility condition registered below.
            this.RegisterViewPresenter<SummaryView, SummaryPresenter>();
            this.RegisterViewPresenter<ActuatorsView, ActuatorsPresenter>();
            this.RegisterViewPresenter<ControlsView, ContolsPresenter>();
            this.RegisterViewPresenter<ReportView, ReportPresenter>();
            this.RegisterViewPresenter<AdvSettingsView, AdvSettingsPresenter>();
            this.RegisterViewPresenter<SystemControlView, SystemContolPresenter>();
            this.RegisterViewPresenter<BatteryView, BatteryPresenter>();
            this.RegisterViewPresenter<Pj2View, Pj2Presenter>();

            // The count of four matches the four external addresses 5 to 8 that
            // GetConfigurationChannels and ScanForExternalChannels query, and the four-element
            // foundDevices array returned by the scan.
            this.RegisterExternalChannelsForScan(4);

            // Besides deciding visibility, the condition recomputes PJ2Defined from the global
            // Pj2SwNumbers. The first pair counts as defined when address 5 or 6 has an entry and
            // LA42Defined is false. The return value reads the two ...AndSupported globals rather
            // than the two flags set just before it.
            this.RegisterViewIsVisibleCondition<Pj2View>(serviceLocator =>
            {
                // Check if any external channels are PJ2 actuators
                PJ2Defined = !LA42Defined && (Pj2SwNumbers.ContainsKey(5u) || Pj2SwNumbers.ContainsKey(6u));

                // The second pair works the same way on addresses 7 and 8, gated by
                // LA42SecondDefined. Example: with entries only for 7 and both LA42 flags false,
                // PJ2Defined becomes false and PJ2SecondDefined true.
                PJ2SecondDefined = !LA42SecondDefined && (Pj2SwNumbers.ContainsKey(7u) || Pj2SwNumbers.ContainsKey(8u));

                return PJ2DefinedAndSupported || PJ2SecondDefinedAndSupported;
            });

            this.RegisterViewIsVisibleCondition<SystemControlView>(serviceLocator =>
            {
                // The system control tab needs a connection other than NoCommunication and either
                // local authorization or a device that does not support authorization; with
                // NoCommunication it stays hidden whatever the authorization state.
                return SDTGlobal.CommunicationType != CommunicationTypeEnum.NoCommunication &&
                (SDTGlobal.IsLocalAuthorization || SDTGlobal.AuthorizationNotSupported);
            });

            // Each request type names the registers read together under one LiftUpdateType.
            // ValidateDevice and GetConfigurationChannels ask for such groups (DeviceNumber,
            // DefinedActuator) and read the answers under the LiftDataValueType keys registered
            // further down.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.IBCodeStatus, "CB_B_CODE_STATUS", "CB_I_CODE_STATUS");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.CBStatus, "Status.CBStatusFlags");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.BattaryState, "Status.CBStatusFlags", "Status.Battery.ActualCapacityPercent");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.ErrorStatus, "Status.CBErrorState");
            // Channels 1 to 3 are addressed through the Actuator1 to Actuator3 register names,
            // while channels 4 to 7 use the external addresses as prefixes. So Ch4 reads address 5
            // and Ch7 reads address 8, the same pairing AddActiveChannels uses.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch1Status, "Actuator1.State", "Actuator1.Position_mm_x10");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch2Status, "Actuator2.State", "Actuator2.Position_mm_x10");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch3Status, "Actuator3.State", "Actuator3.Position_mm_x10");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch4Status, "5.ActuatorStatus", "5.CurrentPosition");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch5Status, "6.ActuatorStatus", "6.CurrentPosition");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch6Status, "7.ActuatorStatus", "7.CurrentPosition");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch7Status, "8.ActuatorStatus", "8.CurrentPosition");
            // The Data, Work and ExtendData groups keep the same split. The external channels
            // report starts, work, runtime and motor current limits under Statistics... and
            // MotorCurrentLimit... names in place of the Actuator names.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch1Data, "Actuator1.ActivationsIn", "Actuator1.ActivationsOut", "Actuator1.OverloadsIn", "Actuator1.OverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch2Data, "Actuator2.ActivationsIn", "Actuator2.ActivationsOut", "Actuator2.OverloadsIn", "Actuator2.OverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch3Data, "Actuator3.ActivationsIn", "Actuator3.ActivationsOut", "Actuator3.OverloadsIn", "Actuator3.OverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch4Data, "5.StatisticsStartsIn", "5.StatisticsStartsOut", "5.StatisticsOverloadsIn", "5.StatisticsOverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch5Data, "6.StatisticsStartsIn", "6.StatisticsStartsOut", "6.StatisticsOverloadsIn", "6.StatisticsOverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch6Data, "7.StatisticsStartsIn", "7.StatisticsStartsOut", "7.StatisticsOverloadsIn", "7.StatisticsOverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch7Data, "8.StatisticsStartsIn", "8.StatisticsStartsOut", "8.StatisticsOverloadsIn", "8.StatisticsOverloadsOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch1Work, "Actuator1.WorkIn", "Actuator1.WorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch2Work, "Actuator2.WorkIn", "Actuator2.WorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch3Work, "Actuator3.WorkIn", "Actuator3.WorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch4Work, "5.StatisticsWorkIn", "5.StatisticsWorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch5Work, "6.StatisticsWorkIn", "6.StatisticsWorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch6Work, "7.StatisticsWorkIn", "7.StatisticsWorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch7Work, "8.StatisticsWorkIn", "8.StatisticsWorkOut");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch1ExtendData, "Actuator1.AccTimeIn", "Actuator1.AccTimeOut", "Actuator1.Cfg.CurrentLimit");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch2ExtendData, "Actuator2.AccTimeIn", "Actuator2.AccTimeOut", "Actuator2.Cfg.CurrentLimit");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch3ExtendData, "Actuator3.AccTimeIn", "Actuator3.AccTimeOut", "Actuator3.Cfg.CurrentLimit");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch4ExtendData, "5.StatisticsRuntimeIn", "5.StatisticsRuntimeOut", "5.MotorCurrentLimitOut", "5.MotorCurrentLimitIn");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch5ExtendData, "6.StatisticsRuntimeIn", "6.StatisticsRuntimeOut", "6.MotorCurrentLimitOut", "6.MotorCurrentLimitIn");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch6ExtendData, "7.StatisticsRuntimeIn", "7.StatisticsRuntimeOut", "7.MotorCurrentLimitOut", "7.MotorCurrentLimitIn");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch7ExtendData, "8.StatisticsRuntimeIn", "8.StatisticsRuntimeOut", "8.MotorCurrentLimitOut", "8.MotorCurrentLimitIn");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.Ch1CyclesTotal, "Actuator1TotalCycles");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.InitialServiceCounters, "CyclesBetweenService", "DaysBetweenService");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.ServiceCounters, "CyclesSinceService", "CurrentLTCDays");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.ServiceInfo, "ServiceResetsNumber", "Actuator1TotalCycles");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.ServiceData, "ServiceCode1", "ServiceCode2");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.DeviceNumber, "viewAndDeviceNumber", "FwVersionMajor", "FwVersionMinor");
            // AllFrames is the union of HAFrames and OtherFrames, so one request covers what the
            // two smaller ones read separately.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.AllFrames, "Frame.HB", "Frame.ACP", "Frame.SERVICE", "Frame.RES1", "Frame.RES2", "Frame.RES3");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.HAFrames, "Frame.HB", "Frame.ACP");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.OtherFrames, "Frame.SERVICE", "Frame.RES1", "Frame.RES2", "Frame.RES3");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.PowerRequest, "PowerRequest");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.PowerRequestLCI, "PowerRequestLCI");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.AppSoftwareNumber, "AppSoftwareNumber", "AppVersionMajor", "AppVersionMinor");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.BatteryInfo, "1.NumberOfUnderVoltage");
            // DefinedActuator reads five type registers, but GetConfigurationChannels tests only
            // the first three of them.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.DefinedActuator, "Actuator1.Cfg.Type", "Actuator2.Cfg.Type", "Actuator3.Cfg.Type", "Actuator5.Cfg.Type", "Actuator6.Cfg.Type");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.LearnData, "AdvLearnCurrent_1_2", "AdvLearnCurrent_3_4", "AdvLearnCurrent_5_6", "AdvLearnCurrent_7_8", "SimpleLearnСurrent");
            // ShortCommandResponse is CommandResponse without Commands.ResponseValue_2.
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.ShortCommandResponse, "Commands.ResponseCommand", "Commands.ResponseInfo", "Commands.ResponseValue_1");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.CommandResponse, "Commands.ResponseCommand", "Commands.ResponseInfo", "Commands.ResponseValue_1", "Commands.ResponseValue_2");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.PJ2Info, "SoftwareNumber", "EndProductionOrderAndSerialNum", "EndProductionWeekYear", "SoftwareMajorRevison", "SoftwareMinorRevison");
            this.RegisterRequestType<LiftUpdateType>(LiftUpdateType.FrameData, "Frame.DATA");

            // Data types map a register name to the LiftDataValueType key its value appears under
            // in results such as UintValues, and to the conversion registered for that key;
            // several names can share one key, and one name can be given several keys.
            this.RegisterDataType<LiftDataValueType>("Status.CBStatusFlags", LiftDataValueType.CBStatus);
            this.RegisterDataType<LiftDataValueType>("Status.Battery.ActualCapacityPercent", LiftDataValueType.BatteryActualCapacityPercent);
            this.RegisterDataType<LiftDataValueType>("Status.CBErrorState", LiftDataValueType.ErrorState);
            // All position registers share DirectionPosition, so the single conversion registered
            // after them passes every raw position to ActuatorDataHelper.ConvertPositionToMM,
            // ignoring the first argument.
            this.RegisterDataType<LiftDataValueType>("Actuator1.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Actuator2.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Actuator3.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Actuator4.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Actuator5.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Actuator6.Position_mm_x10", LiftDataValueType.DirectionPosition);
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.DirectionPosition, (n, v) => ActuatorDataHelper.ConvertPositionToMM(v));
            this.RegisterDataType<LiftDataValueType>("Actuator1.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("Actuator2.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("Actuator3.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("Actuator4.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("Actuator5.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("Actuator6.State", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("CyclesBetweenService", LiftDataValueType.CyclesBetweenService);
            this.RegisterDataType<LiftDataValueType>("DaysBetweenService", LiftDataValueType.DaysBetweenService);
            this.RegisterDataType<LiftDataValueType>("CyclesSinceService", LiftDataValueType.CyclesSinceService);
            // The register name and key differ here: CurrentLTCDays feeds DaysSinceService, which
            // the ServiceCounters request reads together with CyclesSinceService.
            this.RegisterDataType<LiftDataValueType>("CurrentLTCDays", LiftDataValueType.DaysSinceService);
            this.RegisterDataType<LiftDataValueType>("Actuator1TotalCycles", LiftDataValueType.TotalCycles);
            this.RegisterDataType<LiftDataValueType>("ServiceResetsNumber", LiftDataValueType.ServiceResetsNumber);
            // Registered without the 1. prefix that the BatteryInfo request uses.
            this.RegisterDataType<LiftDataValueType>("NumberOfUnderVoltage", LiftDataValueType.BatteryLowLevelTotal);
            // Each AdvLearnCurrent register is mapped to two keys. Their conversions read the low
            // and the high byte of the same 16-bit word, so one register yields two cut-off
            // limits.
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_1_2", LiftDataValueType.AdvLearnCutOffLimit1);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_1_2", LiftDataValueType.AdvLearnCutOffLimit2);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_3_4", LiftDataValueType.AdvLearnCutOffLimit3);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_3_4", LiftDataValueType.AdvLearnCutOffLimit4);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_5_6", LiftDataValueType.AdvLearnCutOffLimit5);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_5_6", LiftDataValueType.AdvLearnCutOffLimit6);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_7_8", LiftDataValueType.AdvLearnCutOffLimit7);
            this.RegisterDataType<LiftDataValueType>("AdvLearnCurrent_7_8", LiftDataValueType.AdvLearnCutOffLimit8);
            // This name and the one in the LearnData request must match exactly.
            this.RegisterDataType<LiftDataValueType>("SimpleLearnСurrent", LiftDataValueType.StandardLearnCutOffLimit);
            this.RegisterDataType<LiftDataValueType>("viewAndDeviceNumber", LiftDataValueType.ViewAndDeviceNumber);
            this.RegisterDataType<LiftDataValueType>("FwVersionMajor", LiftDataValueType.FwVersionMajor);
            this.RegisterDataType<LiftDataValueType>("FwVersionMinor", LiftDataValueType.FwVersionMinor);
            this.RegisterDataType<LiftDataValueType>("ServiceCode1", LiftDataValueType.ServiceCode1);
            this.RegisterDataType<LiftDataValueType>("ServiceCode2", LiftDataValueType.ServiceCode2);
            this.RegisterDataType<LiftDataValueType>("AppSoftwareNumber", LiftDataValueType.AppSoftwareNumber);
            this.RegisterDataType<LiftDataValueType>("AppVersionMajor", LiftDataValueType.AppVersionMajor);
            this.RegisterDataType<LiftDataValueType>("AppVersionMinor", LiftDataValueType.AppVersionMinor);
            this.RegisterDataType<LiftDataValueType>("Actuator1.WorkIn", LiftDataValueType.WorkIn);
            this.RegisterDataType<LiftDataValueType>("Actuator1.WorkOut", LiftDataValueType.WorkOut);
            this.RegisterDataType<LiftDataValueType>("Actuator1.OverloadsIn", LiftDataValueType.OverloadIn);
            this.RegisterDataType<LiftDataValueType>("Actuator1.OverloadsOut", LiftDataValueType.OverloadOut);
            this.RegisterDataType<LiftDataValueType>("Actuator1.ActivationsIn", LiftDataValueType.ActivationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator1.ActivationsOut", LiftDataValueType.ActivationOut);
            // Actuators 1 to 3 keep both cut-off limits in one Cfg.CurrentLimit register, so it is
            // mapped to both In and Out; for num below 4 the conversions split it into its low and
            // high bytes.
            this.RegisterDataType<LiftDataValueType>("Actuator1.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            this.RegisterDataType<LiftDataValueType>("Actuator1.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            this.RegisterDataType<LiftDataValueType>("Actuator1.AccTimeIn", LiftDataValueType.AccDurationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator1.AccTimeOut", LiftDataValueType.AccDurationOut);
            this.RegisterDataType<LiftDataValueType>("Actuator2.WorkIn", LiftDataValueType.WorkIn);
            this.RegisterDataType<LiftDataValueType>("Actuator2.WorkOut", LiftDataValueType.WorkOut);
            this.RegisterDataType<LiftDataValueType>("Actuator2.OverloadsIn", LiftDataValueType.OverloadIn);
            this.RegisterDataType<LiftDataValueType>("Actuator2.OverloadsOut", LiftDataValueType.OverloadOut);
            this.RegisterDataType<LiftDataValueType>("Actuator2.ActivationsIn", LiftDataValueType.ActivationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator2.ActivationsOut", LiftDataValueType.ActivationOut);
            this.RegisterDataType<LiftDataValueType>("Actuator2.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            this.RegisterDataType<LiftDataValueType>("Actuator2.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            this.RegisterDataType<LiftDataValueType>("Actuator2.AccTimeIn", LiftDataValueType.AccDurationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator2.AccTimeOut", LiftDataValueType.AccDurationOut);
            this.RegisterDataType<LiftDataValueType>("Actuator3.WorkIn", LiftDataValueType.WorkIn);
            this.RegisterDataType<LiftDataValueType>("Actuator3.WorkOut", LiftDataValueType.WorkOut);
            this.RegisterDataType<LiftDataValueType>("Actuator3.OverloadsIn", LiftDataValueType.OverloadIn);
            this.RegisterDataType<LiftDataValueType>("Actuator3.OverloadsOut", LiftDataValueType.OverloadOut);
            this.RegisterDataType<LiftDataValueType>("Actuator3.ActivationsIn", LiftDataValueType.ActivationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator3.ActivationsOut", LiftDataValueType.ActivationOut);
            this.RegisterDataType<LiftDataValueType>("Actuator3.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitIn);
            this.RegisterDataType<LiftDataValueType>("Actuator3.Cfg.CurrentLimit", LiftDataValueType.CutOffLimitOut);
            this.RegisterDataType<LiftDataValueType>("Actuator3.AccTimeIn", LiftDataValueType.AccDurationIn);
            this.RegisterDataType<LiftDataValueType>("Actuator3.AccTimeOut", LiftDataValueType.AccDurationOut);
            // The external-channel registers are registered once under their bare names, while the
            // request types ask for the prefixed forms 5. to 8.
            this.RegisterDataType<LiftDataValueType>("StatisticsWorkIn", LiftDataValueType.WorkIn);
            this.RegisterDataType<LiftDataValueType>("StatisticsWorkOut", LiftDataValueType.WorkOut);
            this.RegisterDataType<LiftDataValueType>("StatisticsOverloadsIn", LiftDataValueType.OverloadIn);
            this.RegisterDataType<LiftDataValueType>("StatisticsOverloadsOut", LiftDataValueType.OverloadOut);
            this.RegisterDataType<LiftDataValueType>("StatisticsStartsIn", LiftDataValueType.ActivationIn);
            this.RegisterDataType<LiftDataValueType>("StatisticsStartsOut", LiftDataValueType.ActivationOut);
            // External channels report the two limits in separate registers; for num of 4 and
            // above the conversions below scale the whole value by 0.001 instead of splitting
            // bytes.
            this.RegisterDataType<LiftDataValueType>("MotorCurrentLimitIn", LiftDataValueType.CutOffLimitIn);
            this.RegisterDataType<LiftDataValueType>("MotorCurrentLimitOut", LiftDataValueType.CutOffLimitOut);
            this.RegisterDataType<LiftDataValueType>("StatisticsRuntimeIn", LiftDataValueType.AccDurationIn);
            this.RegisterDataType<LiftDataValueType>("StatisticsRuntimeOut", LiftDataValueType.AccDurationOut);
            this.RegisterDataType<LiftDataValueType>("ActuatorStatus", LiftDataValueType.DirectionStatus);
            this.RegisterDataType<LiftDataValueType>("CurrentPosition", LiftDataValueType.DirectionPosition);
            this.RegisterDataType<LiftDataValueType>("Frame.HB", LiftDataValueType.FrameHB);
            this.RegisterDataType<LiftDataValueType>("PowerRequest", LiftDataValueType.PowerRequest);
            this.RegisterDataType<LiftDataValueType>("Frame.ACP", LiftDataValueType.FrameACP);
            this.RegisterDataType<LiftDataValueType>("Frame.SERVICE", LiftDataValueType.FrameService);
            this.RegisterDataType<LiftDataValueType>("Frame.RES1", LiftDataValueType.FrameExBits);
            this.RegisterDataType<LiftDataValueType>("Frame.RES2", LiftDataValueType.FrameRes);
            this.RegisterDataType<LiftDataValueType>("Frame.RES3", LiftDataValueType.FrameScale);
            // Actuator5.Cfg.Type and Actuator6.Cfg.Type land on Actuator4Type and Actuator5Type,
            // one index lower than their register names.
            this.RegisterDataType<LiftDataValueType>("Actuator1.Cfg.Type", LiftDataValueType.Actuator1Type);
            this.RegisterDataType<LiftDataValueType>("Actuator2.Cfg.Type", LiftDataValueType.Actuator2Type);
            this.RegisterDataType<LiftDataValueType>("Actuator3.Cfg.Type", LiftDataValueType.Actuator3Type);
            this.RegisterDataType<LiftDataValueType>("Actuator5.Cfg.Type", LiftDataValueType.Actuator4Type);
            this.RegisterDataType<LiftDataValueType>("Actuator6.Cfg.Type", LiftDataValueType.Actuator5Type);
            // FeedbackType is in no request type here; GetConfigurationChannels asks for it
            // directly through a PJ2IdsDescription under the ActuatorType key.
            this.RegisterDataType<LiftDataValueType>("FeedbackType", LiftDataValueType.ActuatorType);
            this.RegisterDataType<LiftDataValueType>("SoftwareNumber", LiftDataValueType.Pj2SoftwareNumber);
            this.RegisterDataType<LiftDataValueType>("EndProductionOrderAndSerialNum", LiftDataValueType.Pj2ProductionOrderAndSerialNum);
            this.RegisterDataType<LiftDataValueType>("EndProductionWeekYear", LiftDataValueType.Pj2ProductionWeekAndYear);
            this.RegisterDataType<LiftDataValueType>("SoftwareMajorRevison", LiftDataValueType.Pj2SoftwareMajorRevison);
            this.RegisterDataType<LiftDataValueType>("SoftwareMinorRevison", LiftDataValueType.Pj2SoftwareMinorRevison);
            this.RegisterDataType<LiftDataValueType>("Commands.ResponseCommand", LiftDataValueType.CommandResponse);
            this.RegisterDataType<LiftDataValueType>("Commands.ResponseInfo", LiftDataValueType.CommandsResponseInfo);
            this.RegisterDataType<LiftDataValueType>("Commands.ResponseValue_1", LiftDataValueType.ResponseValue);
            this.RegisterDataType<LiftDataValueType>("Commands.ResponseValue_2", LiftDataValueType.ResponseValue2);
            this.RegisterDataType<LiftDataValueType>("Frame.DATA", LiftDataValueType.FrameData);
            this.RegisterDataType<LiftDataValueType>("CB_B_CODE_STATUS", LiftDataValueType.BCodeStatus);
            this.RegisterDataType<LiftDataValueType>("CB_I_CODE_STATUS", LiftDataValueType.ICodeStatus);
            // PowerRequestLCI shares the PowerRequest key and therefore also its bit-extracting
            // conversion.
            this.RegisterDataType<LiftDataValueType>("PowerRequestLCI", LiftDataValueType.PowerRequest);

            // Converts the In cut-off limit. For num below 4, the low byte of the packed word
            // counts in tenths; from 4 up, the whole value counts in thousandths. Example: val
            // 0x1E32 with num 1 gives 0x32 = 50, so 5.0; val 2500 with num 5 gives 2.5.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.CutOffLimitIn, (num, val) =>
            {
                double cutOffLimit = 0;
                if (num < 4)
                {
                    cutOffLimit = (val & 0xFF) * 0.1;
                }
                else
                {
                    cutOffLimit = val * 0.001;
                }

                // Truncates to three decimals to remove floating-point residue from the
                // multiplication; for example, 3 * 0.1 is 0.30000000000000004 and becomes 0.3.
                // Because it uses Floor, it never rounds up.
                cutOffLimit = Math.Floor(cutOffLimit * 1000) / 1000;
                return cutOffLimit;
            });

            // The Out counterpart takes the high byte. For val 0x1E32 and num below 4, (0x1E32 &
            // 0xFF00) >> 8 is 0x1E = 30, giving 3.0. For num 4 and up it scales exactly like In,
            // so both keys give the same number for the same raw value.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.CutOffLimitOut, (num, val) =>
            {
                double cutOffLimit = 0;
                if (num < 4)
                {
                    cutOffLimit = ((val & 0xFF00) >> 8) * 0.1;
                }
                else
                {
                    cutOffLimit = val * 0.001;
                }

                cutOffLimit = Math.Floor(cutOffLimit * 1000) / 1000;
                return cutOffLimit;
            });

            // The learn limits always use the byte form, whatever num is. Odd-numbered limits take
            // the low byte and even-numbered ones the high byte of the shared register. Example:
            // AdvLearnCurrent_1_2 = 0x2D19 gives limit 1 = 0x19 = 25, so 2.5, and limit 2 = 0x2D =
            // 45, so 4.5.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit1, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = (val & 0xFF) * 0.1;
                // Truncates to one decimal. Since a byte times 0.1 already has at most one
                // decimal, this only strips floating-point residue, and results range from 0.0 to
                // 25.5.
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            // Limit 2 reads the high byte of the AdvLearnCurrent_1_2 word whose low byte limit 1
            // reads.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit2, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = ((val & 0xFF00) >> 8) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            // Limits 3 to 8 repeat the same low/high byte pattern on AdvLearnCurrent_3_4, _5_6 and
            // _7_8.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit3, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = (val & 0xFF) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit4, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = ((val & 0xFF00) >> 8) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit5, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = (val & 0xFF) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit6, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = ((val & 0xFF00) >> 8) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit7, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = (val & 0xFF) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.AdvLearnCutOffLimit8, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = ((val & 0xFF00) >> 8) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });
            // The standard learn limit uses only the low byte of its register, so the high byte
            // never affects the result.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.StandardLearnCutOffLimit, (num, val) =>
            {
                double cutOffLimit = 0;
                cutOffLimit = (val & 0xFF) * 0.1;
                cutOffLimit = Math.Floor(cutOffLimit * 10) / 10;

                return cutOffLimit;
            });

            // With a connection, only bit 4 of the raw value is kept, so the result is 0 or 1:
            // 0x30 gives (0x30 >> 4) & 1 = 1, and 0x20 gives 0. With NoCommunication the raw value
            // is returned unchanged.
            this.RegisterConvertion<LiftDataValueType>(LiftDataValueType.PowerRequest, (num, val) =>
            {
                uint result = val;
                if (SDTGlobal.CommunicationType != CommunicationTypeEnum.NoCommunication)
                {
                    result = (val >> 4) & 1;
                }

                return result;
            });
        }

        /// <inheritdoc/>
        public override bool ValidateDevice(DirectAccessServiceLocator serviceLocator)
        {
            // Asks once for the DeviceNumber group. A null result makes the device invalid without
            // the XML file being read.
            SubscriptionService<LiftUpdateType, LiftDataValueType> subServ = serviceLocator.GetService<SubscriptionService<LiftUpdateType, LiftDataValueType>>();
            RequestDataReadyArgs<LiftUpdateType, LiftDataValueType> resultDev = subServ.RequestRegisters(LiftUpdateType.DeviceNumber, SDTSubscriptionMode.OneShot);
            if (resultDev == null)
            {
                return false;
            }

            List<uint> devices = this.LoadDeviceNumber();
            // The device passes only if its ViewAndDeviceNumber equals one of the numbers loaded
            // from DeviceNumber.xml, so an empty list always fails.
            return devices.Exists(n => n == resultDev.UintValues[LiftDataValueType.ViewAndDeviceNumber]);
        }

        /// <summary>
        /// Reads the accepted device numbers from DeviceName/DeviceNumber.xml under
        /// SDTGlobal.DevicePath. Each DeviceNumber child of the root that has a Value attribute
        /// contributes one hex number, and elements without the attribute are skipped.
        /// XDocument.Load throws if the file is missing or malformed, and nothing here catches
        /// that.
        /// </summary>
        private List<uint> LoadDeviceNumber()
        {
            List<uint> devices = new List<uint>();
            string devNumPath = Path.Combine(SDTGlobal.DevicePath, $"{SDTGlobal.DeviceName}{Path.DirectorySeparatorChar}DeviceNumber.xml");
            XDocument doc = XDocument.Load(devNumPath);
            var numbers = doc.Root.Elements("DeviceNumber");

            foreach (var num in numbers)
            {
                XAttribute att = num.Attribute("Value");

                if (att != null)
                {
                    string hexString = att.Value;
                    // Replace removes every lowercase 0x, then NumberStyles.HexNumber parses the
                    // rest and allows surrounding whitespace, so "0x1A2B" becomes 1A2B = 6699. Any
                    // other non-hex character, an uppercase 0X included, makes uint.Parse throw
                    // FormatException; values above 0xFFFFFFFF throw OverflowException.
                    hexString = hexString.Replace("0x", string.Empty);

                    devices.Add(uint.Parse(hexString, NumberStyles.HexNumber));
                }
            }

            return devices;
        }

        /// <inheritdoc/>
        public override ActiveChannels GetConfigurationChannels(DirectAccessServiceLocator serviceLocator)
        {
            // A disposed locator yields None before any service is fetched.
            if (serviceLocator.IsDisposed)
            {
                return ActiveChannels.None;
            }

            SDTLogger.Debug("LiftCOnfiguration: GetConfigurationChannels");
            SubscriptionService<LiftUpdateType, LiftDataValueType> subServ = serviceLocator.GetService<SubscriptionService<LiftUpdateType, LiftDataValueType>>();
            // The subscription service is resumed only for the one-shot DefinedActuator read and
            // paused right after it, so every exit past this point leaves it paused.
            subServ.Resume();
            RequestDataReadyArgs<LiftUpdateType, LiftDataValueType> resultActuators = subServ.RequestRegisters(LiftUpdateType.DefinedActuator, SDTSubscriptionMode.OneShot);
            subServ.Pause();

            // Starts from NotActivated and ORs in one flag per detected channel. With nothing
            // found the result stays NotActivated, unlike the None returned when the locator is
            // disposed or the read returns null.
            ActiveChannels resEnum = ActiveChannels.NotActivated;

            if (resultActuators == null)
            {
                return ActiveChannels.None;
            }

            SDTLogger.Debug("LiftCOnfiguration: " + resultActuators.UpdateType.ToString());

            // A nonzero type register marks the built-in channel as present; only Actuator1Type to
            // Actuator3Type are checked here.
            if (resultActuators.UintValues[LiftDataValueType.Actuator1Type] != 0)
            {
                resEnum |= ActiveChannels.Channel1;
            }

            if (resultActuators.UintValues[LiftDataValueType.Actuator2Type] != 0)
            {
                resEnum |= ActiveChannels.Channel2;
            }

            if (resultActuators.UintValues[LiftDataValueType.Actuator3Type] != 0)
            {
                resEnum |= ActiveChannels.Channel3;
            }

            SDTLogger.Debug($"LiftCOnfiguration: {resEnum}");

            //Add active external channels
            int nadStart = 5;
            int nadEnd = 8;

            // Both branches probe addresses 5 to 8 for identifier 1015. Each responding address
            // adds Channel4 to Channel7 through AddActiveChannels and sets
            // ExternalChannelDefined[address - 5]; entries are only ever set to true here, never
            // cleared.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.NoCommunication)
            {
                // With NoCommunication the PJ2 reader is resumed for the loop and paused after it,
                // and each address gets its own one-shot request.
                PJ2DataReader<LiftUpdateType, LiftDataValueType> commonReader = serviceLocator.GetService<PJ2DataReader<LiftUpdateType, LiftDataValueType>>();
                commonReader.Resume();

                Dictionary<LiftDataValueType, PJ2IdsDescription> deviceSwNumber = new Dictionary<LiftDataValueType, PJ2IdsDescription>
                {
                    { LiftDataValueType.ActuatorType, new PJ2IdsDescription(1015, "FeedbackType", 2) }
                };

                for (int i = nadStart; i <= nadEnd; i++)
                {
                    int swNumber = commonReader.GetOneShotRequestValue((byte)i, deviceSwNumber);

                    // Only a value above zero counts as present; zero or negative leaves the
                    // channel inactive. Example: if only address 6 answers, Channel5 is added and
                    // ExternalChannelDefined[1] is set.
                    if (swNumber > 0)
                    {
                        resEnum = AddActiveChannels(resEnum, (byte)i);

                        SDTGlobal.ExternalChannelDefined[i - 5] = true;
                    }
                }

                commonReader.Pause();
            }
            else
            {
                // With a connection, all four addresses go into one immediate request of
                // RegisterDescription(34, address, 1015) entries.
                BA21RegisterReader<LiftUpdateType, LiftDataValueType> reader = serviceLocator.GetService<BA21RegisterReader<LiftUpdateType, LiftDataValueType>>();

                List<RegisterDescription> listReg = new List<RegisterDescription>();
                for (int i = nadStart; i <= nadEnd; i++)
                {
                    listReg.Add(new RegisterDescription(34, (uint)i, 1015));
                }

                Dictionary<uint, RegisterReadData> resReading = reader.RequestImmidiateData(listReg);

                // if error reading
                foreach (KeyValuePair<uint, RegisterReadData> item in resReading)
                {
                    string resultVal = item.Value.Value.ToString();

                    // Entries with an error, or whose text is N/A in any letter case, are skipped.
                    // So are values that do not parse as ulong, and only nonzero values add a
                    // channel; the address is taken from item.Value.Nad, not from the dictionary
                    // key.
                    if (item.Value.Error != null || resultVal?.ToUpper() == "N/A")
                    {
                        continue;
                    }

                    if (ulong.TryParse(resultVal, out ulong val))
                    {
                        if (val != 0)
                        {
                            resEnum = AddActiveChannels(resEnum, (byte)item.Value.Nad);

                            SDTGlobal.ExternalChannelDefined[(int)item.Value.Nad - 5] = true;
                        }
                    }
                }
            }

            return resEnum;
        }

        /// <inheritdoc/>
        public override (bool[] foundDevices, Dictionary<uint, ulong> swVerifyDictionary) ScanForExternalChannels(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            // foundDevices holds one slot per external address at index address - 5;
            // swVerifyDictionary maps an answering address to its software number, read with
            // identifier 35.
            Dictionary<uint, ulong> swVerifyDictionary = new Dictionary<uint, ulong>();
            bool[] foundDevices = new bool[4];

            uint nadStart = 5;
            uint nadEnd = 8;

            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.NoCommunication)
            {
                PJ2DataReader<LiftUpdateType, LiftDataValueType> pj2Reader = serviceLocator.GetService<PJ2DataReader<LiftUpdateType, LiftDataValueType>>();
                Dictionary<LiftDataValueType, PJ2IdsDescription> swIdDictionary = new Dictionary<LiftDataValueType, PJ2IdsDescription>
                {
                    { LiftDataValueType.AppSoftwareNumber, new PJ2IdsDescription(35, "SoftwareNumber", 4) }
                };

                // With NoCommunication the addresses are probed in pairs, 5/6 and then 7/8. When
                // the first of a pair reports a nonzero software number, both slots are marked
                // found and only that address is recorded; otherwise the second address is asked
                // on its own.
                for (uint nad = nadStart; nad <= nadEnd; nad += 2)
                {
                    int swMain = pj2Reader.GetOneShotRequestValue((byte)nad, swIdDictionary);

                    if (swMain != 0)
                    {
                        // mark both connectors as found
                        foundDevices[nad - nadStart] = true;
                        // Example: address 5 returns 1234, so foundDevices[0] and [1] become true
                        // and the dictionary holds {5: 1234}, with no entry for 6.
                        foundDevices[nad - nadStart + 1] = true;

                        swVerifyDictionary.Add(nad, (ulong)swMain);
                    }
                    else
                    {
                        foundDevices[nad - nadStart] = false;

                        // Example: address 7 returns 0 and address 8 returns 42, giving
                        // foundDevices[2] false, foundDevices[3] true and the entry {8: 42}.
                        int swAux = pj2Reader.GetOneShotRequestValue((byte)(nad + 1), swIdDictionary);
                        if (swAux != 0)
                        {
                            foundDevices[nad - nadStart + 1] = true;

                            swVerifyDictionary.Add(nad + 1, (ulong)swAux);
                        }
                        else
                        {
                            foundDevices[nad - nadStart + 1] = false;
                        }
                    }
                }

                // Pauses the PJ2 reader once both pairs are probed.
                pj2Reader.Pause();
            }
            else
            {
                // With a connection, all four addresses are read in one immediate request, so
                // unlike the pair logic above, each address is judged on its own answer.
                BA21RegisterReader<LiftUpdateType, LiftDataValueType> reader = serviceLocator.GetService<BA21RegisterReader<LiftUpdateType, LiftDataValueType>>();

                List<RegisterDescription> listReg = new List<RegisterDescription>();
                for (uint i = nadStart; i <= nadEnd; i++)
                {
                    listReg.Add(new RegisterDescription(34, i, 35));
                }

                Dictionary<uint, RegisterReadData> resReading = reader.RequestImmidiateData(listReg);

                // if error reading
                foreach (KeyValuePair<uint, RegisterReadData> item in resReading)
                {
                    string resultVal = item.Value.Value.ToString();

                    // An error or N/A marks the address absent. Any other answer marks it present
                    // even if it does not parse as a number, in which case no software number is
                    // recorded.
                    if (item.Value.Error != null || resultVal?.ToUpper() == "N/A")
                    {
                        foundDevices[item.Value.Nad - nadStart] = false;
                        continue;
                    }

                    foundDevices[item.Value.Nad - nadStart] = true;

                    if (ulong.TryParse(resultVal, out ulong val))
                    {
                        // Dictionary.Add throws ArgumentException if the same address appears
                        // twice among the results.
                        swVerifyDictionary.Add(item.Value.Nad, val);
                    }
                }
            }

            // Slots neither path writes keep the false default of the new bool array.
            return (foundDevices, swVerifyDictionary);
        }

        /// <summary>
        /// Maps an external address to its channel flag, from 5 as Channel4 up to 8 as Channel7,
        /// and ORs it into the given set; any other address returns the set unchanged. Example:
        /// Channel1 with address 6 yields Channel1 | Channel5.
        /// </summary>
        private ActiveChannels AddActiveChannels(ActiveChannels resEnum, byte nad)
        {
            switch (nad)
            {
                case 5:
                    resEnum |= ActiveChannels.Channel4;
                    break;
                case 6:
                    resEnum |= ActiveChannels.Channel5;
                    break;
                case 7:
                    resEnum |= ActiveChannels.Channel6;
                    break;
                case 8:
                    resEnum |= ActiveChannels.Channel7;
                    break;
            }

            return resEnum;
        }
    }
}
