/*
 * Sets up the SDK for MELVALIN devices: Initialize pairs each tab view with its presenter, gives
 * five tabs visibility conditions, maps each update type to the register names read together, maps
 * register names to data value types, and registers conversions for raw values. The remaining
 * overrides run against a live connection: ValidateDevice checks the device ID against
 * DeviceNumber.xml, ScanForExternalChannels probes node addresses 5 to 12, ScanForDevices probes
 * 13 to 20, and GetConfigurationChannels turns actuator and feedback types into ActiveChannels
 * flags. On LCI links external nodes are queried one by one through PJ2DataReader; on other links
 * they are read in batches through BA21RegisterReader. State is shared through SDTGlobal: the link
 * type, the device ID, the external channel flags and the PJ2 software numbers are read here, and
 * the battery and LA42 conditions write the battery type and the LA42 and PJ2 flags back.
 */
using RenviNix.Helpers;
using RenviNix.Tabs.Actuators;
using RenviNix.Tabs.AdvancedSettings;
using RenviNix.Tabs.Controls;
using RenviNix.Tabs.LA42;
using RenviNix.Tabs.PJ2;
using RenviNix.Tabs.Report;
using RenviNix.Tabs.SummaryView;
using RenviNix.Tabs.SystemControl;
using RenviNix.Tabs.TroubleShooting;
using RenviNix.Tabs.WeAssist;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace RenviNix
{
    /// <summary>
    /// Supplies the device-specific setup to the SDK Configuration base: Initialize fills the
    /// registries, and the other overrides query the connected device through a
    /// DirectAccessServiceLocator each time they are invoked.
    /// </summary>
    public class MELVALINConfiguration : global::Calvoro.CB.SDT.SDK.Configuration
    {
        /// <summary>
        /// Makes registrations only and reads nothing from the device itself. The lambdas passed to
        /// RegisterViewIsVisibleCondition run later, on each evaluation, and two of them (battery
        /// and LA42) read registers or write SDTGlobal state as a side effect, so their results can
        /// change between evaluations.
        /// </summary>
        public override void Initialize(XmlRegistersList xmlRegisters, DialogService dialogService)
        {
            // Pairs each tab view type with its presenter type. Only SystemControlView, WeAssist,
            // BatteryView, LA42View and Pj2View get a visibility condition below; the rest have
            // none registered here.
            RegisterViewPresenter<SummaryView, SummaryPresenter>();
            RegisterViewPresenter<ActuatorsView, ActuatorsPresenter>();
            RegisterViewPresenter<ControlsView, ContolsPresenter>();
            RegisterViewPresenter<ControlsAnalogView, ContolsAnalogPresenter>();
            RegisterViewPresenter<ReportView, ReportPresenter>();
            RegisterViewPresenter<AdvSettingsView, AdvSettingsPresenter>();
            RegisterViewPresenter<TroubleShootingView, TroubleShootingPresenter>();
            RegisterViewPresenter<SystemControlView, SystemContolPresenter>();
            RegisterViewPresenter<Tabs.Battery.BatteryView, Tabs.Battery.BatteryPresenter>();
            RegisterViewPresenter<LA42View, LA42Presenter>();
            RegisterViewPresenter<Pj2View, Pj2Presenter>();
            RegisterViewPresenter<WeAssist, WeAssistPresenter>();

            // The count 8 agrees with the eight-element array that ScanForExternalChannels
            // returns, one slot per node address 5 to 12 (index = address - 5).
            RegisterExternalChannelsForScan(8);
            // Binds the WeAssist view to the device code held in SDTGlobal.WeAssistCode; its
            // visibility below separately requires a "WeAssist" key in SDTGlobal.ConnectedDevices.
            RegisterDeviceForScan<WeAssist>(SDTGlobal.WeAssistCode);
            // Hidden on LCI links. On any other link it shows when authorization is local or not
            // supported at all; both flags are read from SDTGlobal on each evaluation, so a change
            // in authorization state takes effect the next time visibility is checked.
            RegisterViewIsVisibleCondition<SystemControlView>((serviceLocator) => SDTGlobal.CommunicationType != CommunicationTypeEnum.LCICommunication
                                                                                  && (SDTGlobal.IsLocalAuthorization || SDTGlobal.AuthorizationNotSupported));
            // Both parts must hold: a non-LCI link and a connected device under the exact key
            // "WeAssist". On LCI the tab stays hidden even if such a key exists.
            RegisterViewIsVisibleCondition<WeAssist>((serviceLocator) => SDTGlobal.CommunicationType != CommunicationTypeEnum.LCICommunication
                                                                         && SDTGlobal.ConnectedDevices.Keys.Contains("WeAssist"));
            // Decides battery tab visibility from a live register read and also records the
            // battery type in SDTGlobal.InteligentBatteryConnected, so evaluating this condition
            // updates that global. The subscription service is resumed and then asked for the
            // CBStatus update type, whose only register is Status.CBStatusFlags.
            RegisterViewIsVisibleCondition<Tabs.Battery.BatteryView>((serviceLocator) =>
            {
                SubscriptionService<MELVALINUpdateType, MELVALINDataValueType> _subscriptionService = serviceLocator.GetService<SubscriptionService<MELVALINUpdateType, MELVALINDataValueType>>();
                _subscriptionService.Resume();
                RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> batteryIsSupport = _subscriptionService.RequestRegisters(MELVALINUpdateType.CBStatus, SDTSubscriptionMode.OneShot);

                // A failed one-shot read is tried once more. If the device still does not answer,
                // the tab stays hidden and the stored battery type keeps its previous value.
                if (batteryIsSupport == null)
                {
                    SDTLogger.Debug("MELVALINConfiguration - MELVALINUpdateType.CBStatus was not read, try again");
                    batteryIsSupport = _subscriptionService.RequestRegisters(MELVALINUpdateType.CBStatus, SDTSubscriptionMode.OneShot);
                }
                if (batteryIsSupport == null)
                    return false;

                // Only bit 2 (mask 0x04) of the CBStatus value matters here. Example: flags 0x05
                // give 0x05 & 0x04 = 0x04, so the battery counts as supported; flags 0x03 give 0,
                // so it does not.
                bool batterySupported = (batteryIsSupport.UintValues[MELVALINDataValueType.CBStatus] & 0x04) != 0;
                // Written only after a successful read: a supported battery is stored as
                // InteligentBattery, otherwise as ControlsBox. After a successful evaluation the
                // tab's visibility and this stored type always agree.
                SDTGlobal.InteligentBatteryConnected = batterySupported == true ? ConnectedBatteryType.InteligentBattery : ConnectedBatteryType.ControlsBox;
                SDTLogger.Debug($"MELVALINConfiguration - get battery status: InteligentBatteryConnected = {SDTGlobal.InteligentBatteryConnected}");

                return batterySupported;
            });
            // Decides LA42 tab visibility and, as a side effect, recomputes the LA42 and PJ2
            // definition flags for all four channel pairs in SDTGlobal. It reads
            // SDTGlobal.ExternalChannelDefined and SDTGlobal.Pj2SwNumbers, whose keys 5 to 12
            // match the node addresses used by ScanForExternalChannels.
            RegisterViewIsVisibleCondition<LA42View>((serviceLocator) =>
            {

                try
                {
                    int defCount = 0;
                    // With no external channel array, or with every entry false, the tab is hidden
                    // and the LA42 and PJ2 flags keep their previous values, since the reset below
                    // is never reached.
                    if (SDTGlobal.ExternalChannelDefined == null)
                        return false;

                    // Counts the flagged slots; only whether the count is zero is used.
                    foreach (bool def in SDTGlobal.ExternalChannelDefined)
                    {
                        if (def)
                            defCount++;
                    }
                    if (defCount == 0)
                        return false;

                    // Blocks the evaluating thread until WinForms has a form: the active form if
                    // there is one at the start, else the first open form, polling OpenForms every
                    // 10 ms while none is open. Only after that are the definition flags
                    // recomputed.
                    var activeForm = System.Windows.Forms.Form.ActiveForm;
                    while (activeForm == null)
                    {
                        if (System.Windows.Forms.Application.OpenForms.Count > 0)
                            activeForm = System.Windows.Forms.Application.OpenForms[0];
                        else
                            System.Threading.Thread.Sleep(10);

                    }

                    // All four LA42 flags are cleared first so a pair that no longer reports the
                    // LA42 software number does not keep a value from an earlier evaluation.
                    SDTGlobal.LA42Defined = false;
                    SDTGlobal.LA42SecondDefined = false;
                    SDTGlobal.LA42ThirdDefined = false;
                    SDTGlobal.LA42ForthDefined = false;
                    // Node addresses are grouped in pairs (5/6, 7/8, 9/10, 11/12), one flag per
                    // pair; keys outside 5 to 12 are ignored. A pair's flag becomes true when
                    // either address reports the software number 0xF4070, and the !flag guard
                    // keeps it true once set, whatever order the dictionary yields. Example: key 5
                    // = 0x1234 and key 6 = 0xF4070 give LA42Defined true; the reverse order gives
                    // the same.
                    foreach (var el in SDTGlobal.Pj2SwNumbers)
                    {
                        switch (el.Key)
                        {
                            case 5:
                            case 6:
                                if (!SDTGlobal.LA42Defined)
                                    SDTGlobal.LA42Defined = el.Value == 0xF4070;
                                break;
                            case 7:
                            case 8:
                                if (!SDTGlobal.LA42SecondDefined)
                                    SDTGlobal.LA42SecondDefined = el.Value == 0xF4070;
                                break;
                            case 9:
                            case 10:
                                if (!SDTGlobal.LA42ThirdDefined)
                                    SDTGlobal.LA42ThirdDefined = el.Value == 0xF4070;
                                break;
                            case 11:
                            case 12:
                                if (!SDTGlobal.LA42ForthDefined)
                                    SDTGlobal.LA42ForthDefined = el.Value == 0xF4070;
                                break;
                        }

                    }

                    // A pair counts as PJ2 when at least one of its addresses has an entry and the
                    // pair is not LA42. Example: key 7 present with 0x1234 and key 8 absent give
                    // LA42SecondDefined false and PJ2SecondDefined true; if key 7 held 0xF4070
                    // instead, PJ2SecondDefined would be false.
                    SDTGlobal.PJ2Defined = !SDTGlobal.LA42Defined && (SDTGlobal.Pj2SwNumbers.ContainsKey(5) || SDTGlobal.Pj2SwNumbers.ContainsKey(6));
                    SDTGlobal.PJ2SecondDefined = !SDTGlobal.LA42SecondDefined && (SDTGlobal.Pj2SwNumbers.ContainsKey(7) || SDTGlobal.Pj2SwNumbers.ContainsKey(8));
                    SDTGlobal.PJ2ThirdDefined = !SDTGlobal.LA42ThirdDefined && (SDTGlobal.Pj2SwNumbers.ContainsKey(9) || SDTGlobal.Pj2SwNumbers.ContainsKey(10));
                    SDTGlobal.PJ2ForthDefined = !SDTGlobal.LA42ForthDefined && (SDTGlobal.Pj2SwNumbers.ContainsKey(11) || SDTGlobal.Pj2SwNumbers.ContainsKey(12));
                }
                catch (Exception ex)
                {
                    // The exception is logged with message, stack trace and inner exception, then
                    // rethrown unchanged, so the caller still sees the failure; the flags may be
                    // partly updated at that point.
                    SDTLogger.Debug($"Exception occured during ExternalChannelDefined: {ex.Message} {ex.StackTrace} InnerException: {ex.InnerException}");
                    throw;
                }

                // Visible when any pair holds an LA42 component; the PJ2 flags set above do not
                // affect this result.
                return SDTGlobal.LA42Defined || SDTGlobal.LA42SecondDefined || SDTGlobal.LA42ThirdDefined || SDTGlobal.LA42ForthDefined;
            });
           
            // Reads the four ...DefinedAndSupported flags from SDTGlobal without contacting the
            // device; these are separate properties from the PJ2...Defined flags the LA42
            // condition writes.
            RegisterViewIsVisibleCondition<Pj2View>((serviceLocator) =>
            {
                return SDTGlobal.PJ2DefinedAndSupported || SDTGlobal.PJ2SecondDefinedAndSupported || SDTGlobal.PJ2ThirdDefinedAndSupported || SDTGlobal.PJ2ForthDefinedAndSupported;
            });
            // Each update type names the registers read together in one request. Results are
            // looked up by data value type, as in the UintValues reads further down; the mapping
            // from register name to data type is in the Data values region.
            RegisterRequestType(MELVALINUpdateType.IBCodeStatus, ["CB_B_CODE_STATUS", "CB_I_CODE_STATUS"]);
            RegisterRequestType(MELVALINUpdateType.CBStatus, ["Status.CBStatusFlags"]);
            // Reads the same flags register as CBStatus, plus the battery capacity percentage, in
            // one request.
            RegisterRequestType(MELVALINUpdateType.BattaryState, ["Status.CBStatusFlags", "Status.Battery.ActualCapacityPercent"]);
            RegisterRequestType(MELVALINUpdateType.ErrorStatus, ["Status.CBErrorState"]);
            // Channels 1 to 4 use registers named ActuatorN.*, while channels 5 to 12 below use
            // names prefixed with the node address ("5." to "12."); this split recurs in every
            // per-channel group.
            RegisterRequestType(MELVALINUpdateType.Ch1Status, ["Actuator1.State", "Actuator1.Position_mm_x10"]);
            RegisterRequestType(MELVALINUpdateType.Ch2Status, ["Actuator2.State", "Actuator2.Position_mm_x10"]);
            RegisterRequestType(MELVALINUpdateType.Ch3Status, ["Actuator3.State", "Actuator3.Position_mm_x10"]);
            RegisterRequestType(MELVALINUpdateType.Ch4Status, ["Actuator4.State", "Actuator4.Position_mm_x10"]);

            // The Data values region maps these external-channel registers by their bare names
            // (ActuatorStatus, CurrentPosition) rather than the prefixed names listed here, and
            // onto the same DirectionStatus and DirectionPosition types as channels 1 to 4.
            RegisterRequestType(MELVALINUpdateType.Ch5Status, ["5.ActuatorStatus", "5.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch6Status, ["6.ActuatorStatus", "6.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch7Status, ["7.ActuatorStatus", "7.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch8Status, ["8.ActuatorStatus", "8.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch9Status, ["9.ActuatorStatus", "9.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch10Status, ["10.ActuatorStatus", "10.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch11Status, ["11.ActuatorStatus", "11.CurrentPosition"]);
            RegisterRequestType(MELVALINUpdateType.Ch12Status, ["12.ActuatorStatus", "12.CurrentPosition"]);

            // Every channel requests three error counters, and all twelve groups share the
            // ActuatorError1Count to ActuatorError3Count types; each request holds one channel
            // only, so within a result the types do not collide.
            RegisterRequestType(MELVALINUpdateType.Ch1Errors, ["Actuator1.Type1Errors", "Actuator1.Type2Errors", "Actuator1.Type3Errors"]);
            RegisterRequestType(MELVALINUpdateType.Ch2Errors, ["Actuator2.Type1Errors", "Actuator2.Type2Errors", "Actuator2.Type3Errors"]);
            RegisterRequestType(MELVALINUpdateType.Ch3Errors, ["Actuator3.Type1Errors", "Actuator3.Type2Errors", "Actuator3.Type3Errors"]);
            RegisterRequestType(MELVALINUpdateType.Ch4Errors, ["Actuator4.Type1Errors", "Actuator4.Type2Errors", "Actuator4.Type3Errors"]);
            RegisterRequestType(MELVALINUpdateType.Ch5Errors, ["5.StatisticsError1", "5.StatisticsError2", "5.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch6Errors, ["6.StatisticsError1", "6.StatisticsError2", "6.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch7Errors, ["7.StatisticsError1", "7.StatisticsError2", "7.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch8Errors, ["8.StatisticsError1", "8.StatisticsError2", "8.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch9Errors, ["9.StatisticsError1", "9.StatisticsError2", "9.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch10Errors, ["10.StatisticsError1", "10.StatisticsError2", "10.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch11Errors, ["11.StatisticsError1", "11.StatisticsError2", "11.StatisticsError3"]);
            RegisterRequestType(MELVALINUpdateType.Ch12Errors, ["12.StatisticsError1", "12.StatisticsError2", "12.StatisticsError3"]);

            // Work counters come as in/out pairs per channel; the update type, not the data type,
            // tells which channel a WorkIn or WorkOut value belongs to.
            RegisterRequestType(MELVALINUpdateType.Ch1Work, ["Actuator1.WorkIn", "Actuator1.WorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch2Work, ["Actuator2.WorkIn", "Actuator2.WorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch3Work, ["Actuator3.WorkIn", "Actuator3.WorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch4Work, ["Actuator4.WorkIn", "Actuator4.WorkOut"]);

            RegisterRequestType(MELVALINUpdateType.Ch5Work, ["5.StatisticsWorkIn", "5.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch6Work, ["6.StatisticsWorkIn", "6.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch7Work, ["7.StatisticsWorkIn", "7.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch8Work, ["8.StatisticsWorkIn", "8.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch9Work, ["9.StatisticsWorkIn", "9.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch10Work, ["10.StatisticsWorkIn", "10.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch11Work, ["11.StatisticsWorkIn", "11.StatisticsWorkOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch12Work, ["12.StatisticsWorkIn", "12.StatisticsWorkOut"]);

            // Activation and overload counters, in and out, per channel; on channels 5 to 12 the
            // activations are the StatisticsStarts registers, mapped to the same ActivationIn and
            // ActivationOut types.
            RegisterRequestType(MELVALINUpdateType.Ch1Data, ["Actuator1.ActivationsIn",
                                                         "Actuator1.ActivationsOut",
                                                         "Actuator1.OverloadsIn",
                                                         "Actuator1.OverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch2Data, ["Actuator2.ActivationsIn",
                                                         "Actuator2.ActivationsOut",
                                                         "Actuator2.OverloadsIn",
                                                         "Actuator2.OverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch3Data, ["Actuator3.ActivationsIn",
                                                         "Actuator3.ActivationsOut",
                                                         "Actuator3.OverloadsIn",
                                                         "Actuator3.OverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch4Data, ["Actuator4.ActivationsIn",
                                                         "Actuator4.ActivationsOut",
                                                         "Actuator4.OverloadsIn",
                                                         "Actuator4.OverloadsOut"]);

            RegisterRequestType(MELVALINUpdateType.Ch5Data, ["5.StatisticsStartsIn",
                                                         "5.StatisticsStartsOut",
                                                         "5.StatisticsOverloadsIn",
                                                         "5.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch6Data, ["6.StatisticsStartsIn",
                                                         "6.StatisticsStartsOut",
                                                         "6.StatisticsOverloadsIn",
                                                         "6.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch7Data, ["7.StatisticsStartsIn",
                                                         "7.StatisticsStartsOut",
                                                         "7.StatisticsOverloadsIn",
                                                         "7.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch8Data, ["8.StatisticsStartsIn",
                                                         "8.StatisticsStartsOut",
                                                         "8.StatisticsOverloadsIn",
                                                         "8.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch9Data, ["9.StatisticsStartsIn",
                                                         "9.StatisticsStartsOut",
                                                         "9.StatisticsOverloadsIn",
                                                         "9.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch10Data, ["10.StatisticsStartsIn",
                                                         "10.StatisticsStartsOut",
                                                         "10.StatisticsOverloadsIn",
                                                         "10.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch11Data, ["11.StatisticsStartsIn",
                                                         "11.StatisticsStartsOut",
                                                         "11.StatisticsOverloadsIn",
                                                         "11.StatisticsOverloadsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch12Data, ["12.StatisticsStartsIn",
                                                         "12.StatisticsStartsOut",
                                                         "12.StatisticsOverloadsIn",
                                                         "12.StatisticsOverloadsOut"]);

            // Channels 1 to 4 list a single Cfg.CurrentLimit register holding both current limits;
            // the CutOffLimitIn and CutOffLimitOut conversions further down each take one byte of
            // it.
            RegisterRequestType(MELVALINUpdateType.Ch1ExtendData, ["Actuator1.AccTimeIn", "Actuator1.AccTimeOut", "Actuator1.Cfg.CurrentLimit", "Actuator1.Replacements", "Actuator1.EndstopsIn", "Actuator1.EndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch2ExtendData, ["Actuator2.AccTimeIn", "Actuator2.AccTimeOut", "Actuator2.Cfg.CurrentLimit", "Actuator2.Replacements", "Actuator2.EndstopsIn", "Actuator2.EndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch3ExtendData, ["Actuator3.AccTimeIn", "Actuator3.AccTimeOut", "Actuator3.Cfg.CurrentLimit", "Actuator3.Replacements", "Actuator3.EndstopsIn", "Actuator3.EndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch4ExtendData, ["Actuator4.AccTimeIn", "Actuator4.AccTimeOut", "Actuator4.Cfg.CurrentLimit", "Actuator4.Replacements", "Actuator4.EndstopsIn", "Actuator4.EndstopsOut"]);

            // Channels 5 to 12 read separate MotorCurrentLimitOut and MotorCurrentLimitIn
            // registers, so their list has seven names against six for channels 1 to 4.
            RegisterRequestType(MELVALINUpdateType.Ch5ExtendData, ["5.StatisticsRuntimeIn", "5.StatisticsRuntimeOut", "5.MotorCurrentLimitOut", "5.MotorCurrentLimitIn", "5.StatisticsReplacements", "5.StatisticsEndstopsIn", "5.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch6ExtendData, ["6.StatisticsRuntimeIn", "6.StatisticsRuntimeOut", "6.MotorCurrentLimitOut", "6.MotorCurrentLimitIn", "6.StatisticsReplacements", "6.StatisticsEndstopsIn", "6.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch7ExtendData, ["7.StatisticsRuntimeIn", "7.StatisticsRuntimeOut", "7.MotorCurrentLimitOut", "7.MotorCurrentLimitIn", "7.StatisticsReplacements", "7.StatisticsEndstopsIn", "7.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch8ExtendData, ["8.StatisticsRuntimeIn", "8.StatisticsRuntimeOut", "8.MotorCurrentLimitOut", "8.MotorCurrentLimitIn", "8.StatisticsReplacements", "8.StatisticsEndstopsIn", "8.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch9ExtendData, ["9.StatisticsRuntimeIn", "9.StatisticsRuntimeOut", "9.MotorCurrentLimitOut", "9.MotorCurrentLimitIn", "9.StatisticsReplacements", "9.StatisticsEndstopsIn", "9.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch10ExtendData, ["10.StatisticsRuntimeIn", "10.StatisticsRuntimeOut", "10.MotorCurrentLimitOut", "10.MotorCurrentLimitIn", "10.StatisticsReplacements", "10.StatisticsEndstopsIn", "10.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch11ExtendData, ["11.StatisticsRuntimeIn", "11.StatisticsRuntimeOut", "11.MotorCurrentLimitOut", "11.MotorCurrentLimitIn", "11.StatisticsReplacements", "11.StatisticsEndstopsIn", "11.StatisticsEndstopsOut"]);
            RegisterRequestType(MELVALINUpdateType.Ch12ExtendData, ["12.StatisticsRuntimeIn", "12.StatisticsRuntimeOut", "12.MotorCurrentLimitOut", "12.MotorCurrentLimitIn", "12.StatisticsReplacements", "12.StatisticsEndstopsIn", "12.StatisticsEndstopsOut"]);

            // One position-lost counter per channel, all mapped to PositionLostCount.
            RegisterRequestType(MELVALINUpdateType.Ch1PosLostCount, ["Actuator1.PositionLost"]);
            RegisterRequestType(MELVALINUpdateType.Ch2PosLostCount, ["Actuator2.PositionLost"]);
            RegisterRequestType(MELVALINUpdateType.Ch3PosLostCount, ["Actuator3.PositionLost"]);
            RegisterRequestType(MELVALINUpdateType.Ch4PosLostCount, ["Actuator4.PositionLost"]);
            RegisterRequestType(MELVALINUpdateType.Ch5PosLostCount, ["5.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch6PosLostCount, ["6.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch7PosLostCount, ["7.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch8PosLostCount, ["8.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch9PosLostCount, ["9.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch10PosLostCount, ["10.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch11PosLostCount, ["11.StatisticsPositionLosts"]);
            RegisterRequestType(MELVALINUpdateType.Ch12PosLostCount, ["12.StatisticsPositionLosts"]);

            RegisterRequestType(MELVALINUpdateType.ServiceData, ["ServiceCode1", "ServiceCode2"]);
            // AllFrames is the union of HAFrames (Frame.HB and Frame.ACP) and OtherFrames; HFrames
            // and FrameData each read a single frame register.
            RegisterRequestType(MELVALINUpdateType.AllFrames, ["Frame.HB",
                                                           "Frame.ACP",
                                                           "Frame.DATA",
                                                           "Frame.SERVICE",
                                                           "Frame.RES1",
                                                           "Frame.RES2",
                                                           "Frame.RES3"]);
            RegisterRequestType(MELVALINUpdateType.HAFrames, ["Frame.HB", "Frame.ACP"]);
            RegisterRequestType(MELVALINUpdateType.HFrames, ["Frame.HB"]);
            RegisterRequestType(MELVALINUpdateType.OtherFrames, ["Frame.DATA",
                                                             "Frame.SERVICE",
                                                             "Frame.RES1",
                                                             "Frame.RES2",
                                                             "Frame.RES3"]);
            // PowerRequest and PowerRequestLCI both map to the PowerRequest data type, so the
            // conversion registered at the end of this method applies to both; PowerRequestBLE has
            // its own type and no conversion here.
            RegisterRequestType(MELVALINUpdateType.PowerRequest, ["PowerRequest"]);
            RegisterRequestType(MELVALINUpdateType.PowerRequestLCI, ["PowerRequestLCI"]);
            RegisterRequestType(MELVALINUpdateType.PowerRequestBLE, ["PowerRequestBLE"]);
            RegisterRequestType(MELVALINUpdateType.CBErrorsCount, ["CB.PowerRequestErrors", "CB.FetErrors", "CB.DcgTrips"]);
            // ShortCommandResponse is CommandResponse without ResponseValue_2; both share the
            // CommandResponse, CommandsResponseInfo and ResponseValue data types.
            RegisterRequestType(MELVALINUpdateType.ShortCommandResponse, ["Commands.ResponseCommand",
                                                                      "Commands.ResponseInfo",
                                                                      "Commands.ResponseValue_1"]);
            RegisterRequestType(MELVALINUpdateType.CommandResponse, ["Commands.ResponseCommand",
                                                                 "Commands.ResponseInfo",
                                                                 "Commands.ResponseValue_1",
                                                                 "Commands.ResponseValue_2"]);
            // The OldCommands registers map to the same CommandResponse and ResponseValue types,
            // so a result from either request exposes the command and value under the same data
            // value types.
            RegisterRequestType(MELVALINUpdateType.OldCommandResponse, ["OldCommands.ResponseCommand",
                                                                    "OldCommands.ResponseValue"]);
            // MCUType maps to HardwareIdentifier, whose conversion keeps only bits 12 to 15.
            RegisterRequestType(MELVALINUpdateType.AppSoftwareNumber, ["AppSoftwareNumber",
                                                                   "AppVersionMajor",
                                                                   "AppVersionMinor",
                                                                   "MCUType"]);
            // Read by ValidateDevice when no device ID is held yet; viewAndDeviceNumber becomes
            // SDTGlobal.DeviceId.
            RegisterRequestType(MELVALINUpdateType.DeviceNumber, ["viewAndDeviceNumber",
                                                                   "FwVersionMajor",
                                                                   "FwVersionMinor"]);
            // Read by GetConfigurationChannels: a nonzero type for ActuatorN marks ChannelN as
            // active. Only actuators 1 to 4 are in this request.
            RegisterRequestType(MELVALINUpdateType.DefinedActuator, ["Actuator1.Cfg.Type",
                                                                 "Actuator2.Cfg.Type",
                                                                 "Actuator3.Cfg.Type",
                                                                 "Actuator4.Cfg.Type"]);
            RegisterRequestType(MELVALINUpdateType.ApplicationStatus, ["ApplicationStatus1",
                                                                   "ApplicationStatus2",
                                                                   "ApplicationStatus3",
                                                                   "ApplicationStatus4",
                                                                   "ApplicationStatus5"]);
            RegisterRequestType(MELVALINUpdateType.PJ2ComponentStatus, ["ComponentTypeIdentification", "ComponentStatus"]);
            // PJ2 identity registers; the software number here lands in Pj2SoftwareNumber.
            RegisterRequestType(MELVALINUpdateType.PJ2Info, [ "SoftwareNumber", "EndProductionOrderAndSerialNum", "EndProductionWeekYear",
                                                       "SoftwareMajorRevison", "SoftwareMinorRevison"]);
            RegisterRequestType(MELVALINUpdateType.FrameData, ["Frame.DATA"]);
            #region Data values
            // Maps each register name to the data value type under which its value appears in a
            // request result. Several names share one type, but in each request list above at most
            // one of the names sharing a type appears.
            RegisterDataType("Commands.ResponseCommand", MELVALINDataValueType.CommandResponse);
            RegisterDataType("Commands.ResponseInfo", MELVALINDataValueType.CommandsResponseInfo);
            RegisterDataType("Commands.ResponseValue_1", MELVALINDataValueType.ResponseValue);
            RegisterDataType("Commands.ResponseValue_2", MELVALINDataValueType.ResponseValue2);
            RegisterDataType("OldCommands.ResponseCommand", MELVALINDataValueType.CommandResponse);
            RegisterDataType("OldCommands.ResponseValue", MELVALINDataValueType.ResponseValue);
            RegisterDataType("CB.PowerRequestErrors", MELVALINDataValueType.ControlsErrorCount);
            RegisterDataType("CB.FetErrors", MELVALINDataValueType.CotrolBoxErrorCount);
            RegisterDataType("CB.DcgTrips", MELVALINDataValueType.DcgCount);
            // Feeds ValidateDevice, which keeps the whole value as DeviceId and its second byte as
            // the DeviceNumber text.
            RegisterDataType("viewAndDeviceNumber", MELVALINDataValueType.ViewAndDeviceNumber);
            RegisterDataType("FwVersionMajor", MELVALINDataValueType.FwVersionMajor);
            RegisterDataType("FwVersionMinor", MELVALINDataValueType.FwVersionMinor);
            // Cfg.Type registers map to ActuatorNType; GetConfigurationChannels reads the first
            // four.
            RegisterDataType("Actuator1.Cfg.Type", MELVALINDataValueType.Actuator1Type);
            RegisterDataType("Actuator2.Cfg.Type", MELVALINDataValueType.Actuator2Type);
            RegisterDataType("Actuator3.Cfg.Type", MELVALINDataValueType.Actuator3Type);
            RegisterDataType("Actuator4.Cfg.Type", MELVALINDataValueType.Actuator4Type);
            RegisterDataType("Actuator5.Cfg.Type", MELVALINDataValueType.Actuator5Type);
            RegisterDataType("Actuator6.Cfg.Type", MELVALINDataValueType.Actuator6Type);
            RegisterDataType("Actuator7.Cfg.Type", MELVALINDataValueType.Actuator7Type);
            RegisterDataType("Actuator8.Cfg.Type", MELVALINDataValueType.Actuator8Type);
            RegisterDataType("ComponentTypeIdentification", MELVALINDataValueType.ComponentType);
            RegisterDataType("ComponentStatus", MELVALINDataValueType.ComponentStatus);

            RegisterDataType("Frame.HB", MELVALINDataValueType.FrameHB);
            RegisterDataType("PowerRequest", MELVALINDataValueType.PowerRequest);
            RegisterDataType("Frame.ACP", MELVALINDataValueType.FrameACP);
            RegisterDataType("Frame.SERVICE", MELVALINDataValueType.FrameService);
            RegisterDataType("Frame.RES1", MELVALINDataValueType.FrameExBits);
            RegisterDataType("Frame.RES2", MELVALINDataValueType.FrameRes);
            RegisterDataType("Frame.RES3", MELVALINDataValueType.FrameScale);
            RegisterDataType("Frame.DATA", MELVALINDataValueType.FrameData);

            RegisterDataType("CB_B_CODE_STATUS", MELVALINDataValueType.BCodeStatus);
            RegisterDataType("CB_I_CODE_STATUS", MELVALINDataValueType.ICodeStatus);

            // Sharing the PowerRequest type means the bit-4 extraction below also applies to
            // PowerRequestLCI, except when the link itself is LCI.
            RegisterDataType("PowerRequestLCI", MELVALINDataValueType.PowerRequest);
            RegisterDataType("PowerRequestBLE", MELVALINDataValueType.PowerRequestBLE);
            RegisterDataType("Status.CBStatusFlags", MELVALINDataValueType.CBStatus);

            RegisterDataType("Status.Battery.ActualCapacityPercent", MELVALINDataValueType.BatteryActualCapacityPercent);

            RegisterDataType("Status.CBErrorState", MELVALINDataValueType.ErrorState);
            // The same error count type serves every actuator; the channel is known from the
            // update type (Ch1Errors and so on), not from the data type.
            RegisterDataType("Actuator1.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator2.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator3.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator4.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator5.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator6.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator7.Type1Errors", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("Actuator8.Type1Errors", MELVALINDataValueType.ActuatorError1Count);

            RegisterDataType("Actuator1.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator2.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator3.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator4.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator5.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator6.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator7.Type2Errors", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("Actuator8.Type2Errors", MELVALINDataValueType.ActuatorError2Count);

            RegisterDataType("Actuator1.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator2.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator3.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator4.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator5.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator6.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator7.Type3Errors", MELVALINDataValueType.ActuatorError3Count);
            RegisterDataType("Actuator8.Type3Errors", MELVALINDataValueType.ActuatorError3Count);

            // All position registers share DirectionPosition and go through the position
            // conversion registered next.
            RegisterDataType("Actuator1.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator2.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator3.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator4.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator5.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator6.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator7.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            RegisterDataType("Actuator8.Position_mm_x10", MELVALINDataValueType.DirectionPosition);
            // Ignores num and hands the raw value to ActuatorDataHelper.ConvertPositionToMM, so
            // internal and external channels get the same position conversion.
            RegisterConvertion(MELVALINDataValueType.DirectionPosition, (num, val) =>
            {
                return ActuatorDataHelper.ConvertPositionToMM(val);
            });

            // State registers share DirectionStatus, which the external channels' ActuatorStatus
            // also uses; no conversion is registered for it here.
            RegisterDataType("Actuator1.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator2.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator3.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator4.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator5.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator6.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator7.State", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("Actuator8.State", MELVALINDataValueType.DirectionStatus);

            RegisterDataType("Actuator1.WorkIn", MELVALINDataValueType.WorkIn);
            RegisterDataType("Actuator1.WorkOut", MELVALINDataValueType.WorkOut);
            RegisterDataType("Actuator1.OverloadsIn", MELVALINDataValueType.OverloadIn);
            RegisterDataType("Actuator1.OverloadsOut", MELVALINDataValueType.OverloadOut);
            RegisterDataType("Actuator1.ActivationsIn", MELVALINDataValueType.ActivationIn);
            RegisterDataType("Actuator1.ActivationsOut", MELVALINDataValueType.ActivationOut);
            RegisterDataType("Actuator1.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitIn);
            // The one Cfg.CurrentLimit register is registered twice, under CutOffLimitIn and
            // CutOffLimitOut; the two conversions pull the low and the second byte of the same raw
            // value. The same pattern repeats for actuators 2 to 4.
            RegisterDataType("Actuator1.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator1.AccTimeIn", MELVALINDataValueType.AccDurationIn);
            RegisterDataType("Actuator1.AccTimeOut", MELVALINDataValueType.AccDurationOut);
            RegisterDataType("Actuator1.EndstopsIn", MELVALINDataValueType.EndStopsIn);
            RegisterDataType("Actuator1.EndstopsOut", MELVALINDataValueType.EndStopsOut);
            RegisterDataType("Actuator1.Replacements", MELVALINDataValueType.ActuatorReplacementsCount);

            RegisterDataType("Actuator2.WorkIn", MELVALINDataValueType.WorkIn);
            RegisterDataType("Actuator2.WorkOut", MELVALINDataValueType.WorkOut);
            RegisterDataType("Actuator2.OverloadsIn", MELVALINDataValueType.OverloadIn);
            RegisterDataType("Actuator2.OverloadsOut", MELVALINDataValueType.OverloadOut);
            RegisterDataType("Actuator2.ActivationsIn", MELVALINDataValueType.ActivationIn);
            RegisterDataType("Actuator2.ActivationsOut", MELVALINDataValueType.ActivationOut);
            RegisterDataType("Actuator2.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator2.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator2.AccTimeIn", MELVALINDataValueType.AccDurationIn);
            RegisterDataType("Actuator2.AccTimeOut", MELVALINDataValueType.AccDurationOut);
            RegisterDataType("Actuator2.EndstopsIn", MELVALINDataValueType.EndStopsIn);
            RegisterDataType("Actuator2.EndstopsOut", MELVALINDataValueType.EndStopsOut);
            RegisterDataType("Actuator2.Replacements", MELVALINDataValueType.ActuatorReplacementsCount);

            RegisterDataType("Actuator3.WorkIn", MELVALINDataValueType.WorkIn);
            RegisterDataType("Actuator3.WorkOut", MELVALINDataValueType.WorkOut);
            RegisterDataType("Actuator3.OverloadsIn", MELVALINDataValueType.OverloadIn);
            RegisterDataType("Actuator3.OverloadsOut", MELVALINDataValueType.OverloadOut);
            RegisterDataType("Actuator3.ActivationsIn", MELVALINDataValueType.ActivationIn);
            RegisterDataType("Actuator3.ActivationsOut", MELVALINDataValueType.ActivationOut);
            RegisterDataType("Actuator3.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator3.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator3.AccTimeIn", MELVALINDataValueType.AccDurationIn);
            RegisterDataType("Actuator3.AccTimeOut", MELVALINDataValueType.AccDurationOut);
            RegisterDataType("Actuator3.EndstopsIn", MELVALINDataValueType.EndStopsIn);
            RegisterDataType("Actuator3.EndstopsOut", MELVALINDataValueType.EndStopsOut);
            RegisterDataType("Actuator3.Replacements", MELVALINDataValueType.ActuatorReplacementsCount);

            RegisterDataType("Actuator4.WorkIn", MELVALINDataValueType.WorkIn);
            RegisterDataType("Actuator4.WorkOut", MELVALINDataValueType.WorkOut);
            RegisterDataType("Actuator4.OverloadsIn", MELVALINDataValueType.OverloadIn);
            RegisterDataType("Actuator4.OverloadsOut", MELVALINDataValueType.OverloadOut);
            RegisterDataType("Actuator4.ActivationsIn", MELVALINDataValueType.ActivationIn);
            RegisterDataType("Actuator4.ActivationsOut", MELVALINDataValueType.ActivationOut);
            RegisterDataType("Actuator4.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitIn);
            RegisterDataType("Actuator4.Cfg.CurrentLimit", MELVALINDataValueType.CutOffLimitOut);
            RegisterDataType("Actuator4.AccTimeIn", MELVALINDataValueType.AccDurationIn);
            RegisterDataType("Actuator4.AccTimeOut", MELVALINDataValueType.AccDurationOut);
            RegisterDataType("Actuator4.EndstopsIn", MELVALINDataValueType.EndStopsIn);
            RegisterDataType("Actuator4.EndstopsOut", MELVALINDataValueType.EndStopsOut);
            RegisterDataType("Actuator4.Replacements", MELVALINDataValueType.ActuatorReplacementsCount);

            // External channel registers are mapped by bare name, without the "5." to "12." prefix
            // used in the request lists, onto the same data types as actuators 1 to 4.
            RegisterDataType("StatisticsWorkIn", MELVALINDataValueType.WorkIn);
            RegisterDataType("StatisticsWorkOut", MELVALINDataValueType.WorkOut);
            RegisterDataType("StatisticsOverloadsIn", MELVALINDataValueType.OverloadIn);
            RegisterDataType("StatisticsOverloadsOut", MELVALINDataValueType.OverloadOut);
            RegisterDataType("StatisticsStartsIn", MELVALINDataValueType.ActivationIn);
            RegisterDataType("StatisticsStartsOut", MELVALINDataValueType.ActivationOut);
            // MotorCurrentLimitIn and Out are separate registers, so for num 5 and up the limit
            // conversions scale the whole value instead of splitting bytes.
            RegisterDataType("MotorCurrentLimitIn", MELVALINDataValueType.CutOffLimitIn);
            RegisterDataType("MotorCurrentLimitOut", MELVALINDataValueType.CutOffLimitOut);
            RegisterDataType("StatisticsRuntimeIn", MELVALINDataValueType.AccDurationIn);
            RegisterDataType("StatisticsRuntimeOut", MELVALINDataValueType.AccDurationOut);
            RegisterDataType("StatisticsEndstopsIn", MELVALINDataValueType.EndStopsIn);
            RegisterDataType("StatisticsEndstopsOut", MELVALINDataValueType.EndStopsOut);
            RegisterDataType("StatisticsReplacements", MELVALINDataValueType.ActuatorReplacementsCount);
            RegisterDataType("StatisticsError1", MELVALINDataValueType.ActuatorError1Count);
            RegisterDataType("StatisticsError2", MELVALINDataValueType.ActuatorError2Count);
            RegisterDataType("StatisticsError3", MELVALINDataValueType.ActuatorError3Count);

            // FeedbackType to ActuatorType is the pairing GetConfigurationChannels uses on LCI
            // links to test whether an external channel has an actuator.
            RegisterDataType("FeedbackType", MELVALINDataValueType.ActuatorType);
            RegisterDataType("ActuatorStatus", MELVALINDataValueType.DirectionStatus);
            RegisterDataType("CurrentPosition", MELVALINDataValueType.DirectionPosition);

            RegisterDataType("SoftwareNumber", MELVALINDataValueType.Pj2SoftwareNumber);
            RegisterDataType("EndProductionOrderAndSerialNum", MELVALINDataValueType.Pj2ProductionOrderAndSerialNum);
            RegisterDataType("EndProductionWeekYear", MELVALINDataValueType.Pj2ProductionWeekAndYear);
            RegisterDataType("SoftwareMajorRevison", MELVALINDataValueType.Pj2SoftwareMajorRevison);
            RegisterDataType("SoftwareMinorRevison", MELVALINDataValueType.Pj2SoftwareMinorRevison);

            RegisterDataType("ServiceCode1", MELVALINDataValueType.ServiceCode1);
            RegisterDataType("ServiceCode2", MELVALINDataValueType.ServiceCode2);

            RegisterDataType("AppSoftwareNumber", MELVALINDataValueType.AppSoftwareNumber);
            RegisterDataType("AppVersionMajor", MELVALINDataValueType.AppVersionMajor);
            RegisterDataType("AppVersionMinor", MELVALINDataValueType.AppVersionMinor);
            // MCUType is exposed as HardwareIdentifier; see its conversion below.
            RegisterDataType("MCUType", MELVALINDataValueType.HardwareIdentifier);

            RegisterDataType("Actuator1.PositionLost", MELVALINDataValueType.PositionLostCount);
            RegisterDataType("Actuator2.PositionLost", MELVALINDataValueType.PositionLostCount);
            RegisterDataType("Actuator3.PositionLost", MELVALINDataValueType.PositionLostCount);
            RegisterDataType("Actuator4.PositionLost", MELVALINDataValueType.PositionLostCount);
            RegisterDataType("StatisticsPositionLosts", MELVALINDataValueType.PositionLostCount);

            RegisterDataType("ApplicationStatus1", MELVALINDataValueType.ApplicationStatus1);
            RegisterDataType("ApplicationStatus2", MELVALINDataValueType.ApplicationStatus2);
            RegisterDataType("ApplicationStatus3", MELVALINDataValueType.ApplicationStatus3);
            RegisterDataType("ApplicationStatus4", MELVALINDataValueType.ApplicationStatus4);
            RegisterDataType("ApplicationStatus5", MELVALINDataValueType.ApplicationStatus5);
            #endregion //Data values

            // Keeps bits 12 to 15 of the raw value as a number 0 to 15. Example: 0x3ABC & 0xF000 =
            // 0x3000, shifted right by 12 gives 3.
            RegisterConvertion(MELVALINDataValueType.HardwareIdentifier, (num, val) => (val & 0xF000) >> 12);
            // For num below 5 the in-limit is the low byte of the packed register in tenths;
            // otherwise the whole value is scaled by 0.001. Example: raw 0x1E32 with num 2 gives
            // 0x32 = 50, times 0.1 = 5.0; raw 2500 with num 7 gives 2.5.
            RegisterConvertion(MELVALINDataValueType.CutOffLimitIn, (num, val) =>
            {
                // UInt32.MaxValue is returned unscaled, so that value stays distinguishable from
                // any scaled limit.
                if (val == UInt32.MaxValue)
                {
                    return UInt32.MaxValue;
                }

                double res = 0;
                if (num < 5)
                    res = ((val & 0xFF) * 0.1);
                else
                    res = val * 0.001;

                // Truncates to three decimals rather than rounding. Example: a low byte of 3 gives
                // 3 * 0.1 = 0.30000000000000004 in double; times 1000 is 300.00000000000006,
                // floored to 300, divided back to 0.3.
                res = Math.Floor(res * 1000) / 1000;
                return res;
            });

            // Same scheme as CutOffLimitIn, but for num below 5 it takes the second byte. Example:
            // raw 0x1E32 gives (0x1E00 >> 8) = 30, times 0.1 = 3.0; for num 5 and up the whole
            // value is scaled by 0.001, exactly as for the in-limit.
            RegisterConvertion(MELVALINDataValueType.CutOffLimitOut, (num, val) =>
            {
                if (val == UInt32.MaxValue)
                {
                    return UInt32.MaxValue;
                }

                double res = 0;
                if (num < 5)
                    res = (((val & 0xFF00) >> 8) * 0.1);
                else
                    res = val * 0.001;

                res = Math.Floor(res * 1000) / 1000;
                return res;
            });

            // On non-LCI links only bit 4 of the raw value is kept, giving 0 or 1; on LCI links
            // the raw value is returned unchanged. Example: raw 0x13 on a non-LCI link gives (0x13
            // >> 4) & 1 = 1; raw 0x0F gives 0.
            RegisterConvertion(MELVALINDataValueType.PowerRequest, (num, val) =>
            {
                uint res = val;
                // The link type is read from SDTGlobal each time a value is converted, not once at
                // registration, so a later change of link changes the result.
                if (SDTGlobal.CommunicationType != CommunicationTypeEnum.LCICommunication)
                    res = (res >> 4) & 0x01;

                return res;
            });
        }

        /// <summary>
        /// Returns true when the device ID is in the list from DeviceNumber.xml. A nonzero
        /// SDTGlobal.DeviceId is reused without contacting the device; 0 triggers a DeviceNumber
        /// read first.
        /// </summary>
        public override bool ValidateDevice(DirectAccessServiceLocator serviceLocator)
        {
            if (SDTGlobal.DeviceId == 0)
            {
                SubscriptionService<MELVALINUpdateType, MELVALINDataValueType> _subscriptionService = serviceLocator.GetService<SubscriptionService<MELVALINUpdateType, MELVALINDataValueType>>();
                RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> reqResult = _subscriptionService.RequestRegisters(MELVALINUpdateType.DeviceNumber);
                // A failed read returns false and leaves DeviceId at 0, so the next call reads
                // again.
                if (reqResult == null)
                    return false;

                // DeviceId keeps the full register value for the comparison below; DeviceNumber is
                // only a display string of its second byte in uppercase hex without leading zeros.
                SDTGlobal.DeviceId = reqResult.UintValues[MELVALINDataValueType.ViewAndDeviceNumber];
                // Example: DeviceId 0x1A05 gives (0x1A05 & 0xFF00) >> 8 = 0x1A, so DeviceNumber
                // becomes "0x1A".
                SDTGlobal.DeviceNumber = $"0x{(SDTGlobal.DeviceId & 0xFF00) >> 8:X}";
            }
            // The XML list is loaded again on every call, including when DeviceId was already
            // held.
            var allDeviceNumbers = LoadDeviceNumber();
            return allDeviceNumbers.Exists(n => n == SDTGlobal.DeviceId);
        }

        /// <summary>
        /// Builds the ActiveChannels flags for the connected device: channels 1 to 4 from the
        /// actuator type registers, channels 5 to 12 by asking each external node flagged in
        /// SDTGlobal.ExternalChannelDefined for its feedback type.
        /// </summary>
        public override ActiveChannels GetConfigurationChannels(DirectAccessServiceLocator serviceLocator)
        {
            // A disposed locator yields None without any reads.
            if (serviceLocator.IsDisposed)
                return ActiveChannels.None;
            SDTLogger.Debug($"COXXCOnfiguration: GetConfigurationChannels");

            SubscriptionService<MELVALINUpdateType, MELVALINDataValueType> _subscriptionService = serviceLocator.GetService<SubscriptionService<MELVALINUpdateType, MELVALINDataValueType>>(); 
            // The subscription service is resumed only around the one-shot DefinedActuator read
            // and paused again straight after, before the result is inspected.
            _subscriptionService.Resume();
            RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> defActResult = _subscriptionService.RequestRegisters(MELVALINUpdateType.DefinedActuator, SDTSubscriptionMode.OneShot);
            _subscriptionService.Pause();
            // None signals that nothing could be read; NotActivated is the starting value when the
            // read works, and stays so if no actuator type is nonzero.
            ActiveChannels definedChannels = ActiveChannels.NotActivated;
            if (defActResult == null)
            {
                return ActiveChannels.None;
            }

            SDTLogger.Debug($"COXXCOnfiguration: {defActResult.UpdateType}");
            // A nonzero type marks the channel. Example: types 3, 0, 1, 0 for actuators 1 to 4
            // give Channel1 | Channel3.
            if (defActResult.UintValues[MELVALINDataValueType.Actuator1Type] != 0) definedChannels |= ActiveChannels.Channel1;
            if (defActResult.UintValues[MELVALINDataValueType.Actuator2Type] != 0) definedChannels |= ActiveChannels.Channel2;
            if (defActResult.UintValues[MELVALINDataValueType.Actuator3Type] != 0) definedChannels |= ActiveChannels.Channel3;
            if (defActResult.UintValues[MELVALINDataValueType.Actuator4Type] != 0) definedChannels |= ActiveChannels.Channel4;
            SDTLogger.Debug($"COXXCOnfiguration: {definedChannels}");

            // SDTGlobal.ExternalChannelDefined must be set at this point, since Enumerable.Any
            // throws on a null array. With no external channel flagged, the first four channels
            // are the whole answer.
            if (!SDTGlobal.ExternalChannelDefined.Any(c => c))
                return definedChannels;
            // External node addresses run 5 to 12 inclusive; index val - 5 maps them onto slots 0
            // to 7 of ExternalChannelDefined.
            int val = 5;
            int maxVal = 12;
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.LCICommunication)
            {
                // On LCI links each external node is asked in turn through the PJ2 reader, resumed
                // for the loop and paused afterwards. The single requested value is FeedbackType,
                // described by the PJ2IdsDescription arguments 1015 and 2 and keyed as
                // ActuatorType.
                PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType> dataReader = serviceLocator.GetService<PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType>>();
                dataReader.Resume();
                var el = new Dictionary<MELVALINDataValueType, PJ2IdsDescription>
                {
                    { MELVALINDataValueType.ActuatorType, new PJ2IdsDescription(1015, "FeedbackType", 2)}
                };
                while (val <= maxVal)
                {
                    // Nodes not flagged in ExternalChannelDefined are skipped without a request.
                    if (!SDTGlobal.ExternalChannelDefined[val - 5])
                    {
                        val++;
                        continue;
                    }

                    // A result above zero adds the channel; zero or a negative result leaves it
                    // out.
                    int res = dataReader.GetOneShotRequestValue((byte)val, el);
                    if (res > 0)
                        definedChannels = AddActiveChannels(definedChannels, (byte)val);

                    val++;
                }
                dataReader.Pause();
            }
            else
            {

                // On other links the requests for all flagged nodes go out in one batch through
                // the BA21 register reader, with 34 and 1015 as the fixed RegisterDescription
                // arguments and the node address between them.
                BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType> _registerReader = serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();

                List<RegisterDescription> registerDescriptionModelsList = new List<RegisterDescription>();
                while (val <= maxVal)
                {
                    if (SDTGlobal.ExternalChannelDefined[val - 5])
                        registerDescriptionModelsList.Add(new RegisterDescription(34, (uint)val, 1015));
                    val++;
                }
                // Each entry is matched back to its channel through ex.Value.Nad, not through its
                // position in the request list.
                var extendData = _registerReader.RequestImmidiateData(registerDescriptionModelsList);
                foreach (var ex in extendData)
                {
                    // The value is formatted as text so an "N/A" answer and a number can be told
                    // apart; entries carrying an error are skipped before that text is used.
                    string FbType = $"{ex.Value.Value}";
                    if (ex.Value.Error != null)
                        continue;

                    if (FbType == null || FbType.ToUpper() == "N/A")
                        continue;
                    else
                    {
                        ulong fValue;
                        // Only text that parses as an unsigned integer counts, and only a nonzero
                        // value adds the channel; any other text, such as a negative or decimal
                        // number, leaves it out.
                        if (ulong.TryParse(FbType, out fValue))
                        {
                            if (fValue != 0)
                                definedChannels = AddActiveChannels(definedChannels, (byte)ex.Value.Nad);
                        }
                    }
                }
            }

            return definedChannels;
        }

        /// <summary>
        /// Sets the ActiveChannels flag for node address nad 5 to 12 on a copy of resEnum and
        /// returns it; any other address returns resEnum unchanged. Channels 1 to 4 are set
        /// directly in GetConfigurationChannels, not here.
        /// </summary>
        private ActiveChannels AddActiveChannels(ActiveChannels resEnum, byte nad)
        {
            switch (nad)
            {
                case 5:
                    resEnum |= ActiveChannels.Channel5;
                    break;
                case 6:
                    resEnum |= ActiveChannels.Channel6;
                    break;
                case 7:
                    resEnum |= ActiveChannels.Channel7;
                    break;
                case 8:
                    resEnum |= ActiveChannels.Channel8;
                    break;
                case 9:
                    resEnum |= ActiveChannels.Channel9;
                    break;
                case 10:
                    resEnum |= ActiveChannels.Channel10;
                    break;
                case 11:
                    resEnum |= ActiveChannels.Channel11;
                    break;
                case 12:
                    resEnum |= ActiveChannels.Channel12;
                    break;
            }
            return resEnum;
        }

        /// <summary>
        /// Probes node addresses 5 to 12 for a software number. Returns an eight-slot array where
        /// slot nad - 5 tells whether that node counts as present, and a dictionary from node
        /// address to the software number read. Slots never written stay false.
        /// </summary>
        public override (bool[], Dictionary<uint, ulong>) ScanForExternalChannels(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            Dictionary<uint, ulong> externalLcxId = new Dictionary<uint, ulong>();
            bool[] extChannelDef = new bool[8];

            uint st = 5;
            uint ed = 12;
            uint val = st;

            // LCI links query nodes one at a time in pairs (5/6, 7/8, 9/10, 11/12); other links
            // send one batch for all eight addresses.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.LCICommunication)
            {
                PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType> dataReader = serviceLocator.GetService<PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType>>();
                // Requests the single SoftwareNumber value, described with arguments 35 and 4,
                // under the AppSoftwareNumber key.
                var el = new Dictionary<MELVALINDataValueType, PJ2IdsDescription>()
                {
                    { MELVALINDataValueType.AppSoftwareNumber , new PJ2IdsDescription(35, "SoftwareNumber", 4)}
                };
                while (val <= ed)
                {
                    int res = dataReader.GetOneShotRequestValue((byte)val, el);
                    // When the first address of a pair answers nonzero, both slots of the pair are
                    // marked present, only the first address is recorded, and the second is not
                    // queried. Example: val 5 returning 0x1234 sets slots 0 and 1 and adds {5:
                    // 0x1234}.
                    if (res != 0)
                    {
                        extChannelDef[val - 5] = true;
                        extChannelDef[val - 4] = true;
                        externalLcxId.Add(val, (ulong)res);
                    }
                    else
                    {
                        // Otherwise the second address is tried. Example: val 7 returning 0 and 8
                        // returning 0x2A set slot 2 false and slot 3 true and add {8: 0x2A}; if
                        // both return 0, both slots are false.
                        extChannelDef[val - 5] = false;
                        res = dataReader.GetOneShotRequestValue((byte)(val + 1), el);
                        if (res != 0)
                        {
                            extChannelDef[val - 4] = true;
                            externalLcxId.Add(val + 1, (ulong)res);
                        }
                        else
                            extChannelDef[val - 4] = false;
                    }
                    // Steps to the next pair; val takes 5, 7, 9 and 11, so val - 4 never exceeds 7
                    // and stays inside the array.
                    val += 2;
                }
                // The PJ2 reader is paused after the scan, as GetConfigurationChannels also does
                // after its loop.
                dataReader.Pause();
            }
            else
            {
                BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType> _registerReader = serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();
                List<RegisterDescription> registerDescriptionModelsList = new List<RegisterDescription>();
                // Every address 5 to 12 is requested, with 34 and 35 as the fixed
                // RegisterDescription arguments.
                while (val <= ed)
                {
                    registerDescriptionModelsList.Add(new RegisterDescription(34, val, 35));
                    val++;
                }
                var result = _registerReader.RequestImmidiateData(registerDescriptionModelsList);
                foreach (var res in result)
                {
                    string val1 = $"{res.Value.Value}";
                    // An error marks the node absent.
                    if (res.Value.Error != null)
                    {
                        extChannelDef[res.Value.Nad - 5] = false;
                        continue;
                    }

                    // An "N/A" answer, in any letter case, also marks the node absent.
                    if (val1 == null || val1.ToUpper() == "N/A")
                    {
                        extChannelDef[res.Value.Nad - 5] = false;
                        continue;
                    }
                    else
                    {
                        // Any other answer marks the node present, even when it is not numeric;
                        // only a value that parses as an unsigned integer also goes into the
                        // dictionary, so a present slot can lack a dictionary entry.
                        extChannelDef[res.Value.Nad - 5] = true;
                        ulong lcxSwNumber;
                        if (ulong.TryParse(val1, out lcxSwNumber))
                            externalLcxId.Add(res.Value.Nad, lcxSwNumber);
                    }
                }
            }
            return (extChannelDef, externalLcxId);
        }

        /// <summary>
        /// Reads one register from each of node addresses 13 to 20 in a single BA21 batch, with 34
        /// and 44 as the fixed RegisterDescription arguments, and returns node address to value for
        /// every answer without an error. Unlike the external channel scan it has no LCI branch and
        /// no "N/A" handling.
        /// </summary>
        public override Dictionary<uint, ulong> ScanForDevices(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType> _registerReader = serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();

            Dictionary<uint, ulong> externalLcxId = new Dictionary<uint, ulong>();

            uint st = 13;
            uint ed = 20;
            uint val = st;
            List<RegisterDescription> registerDescriptionModelsList = new List<RegisterDescription>();
            while (val <= ed)
            {
                registerDescriptionModelsList.Add(new RegisterDescription(34, val, 44));
                val++;
            }

            var result = _registerReader.RequestImmidiateData(registerDescriptionModelsList);

            foreach (var res in result)
            {
                // Nodes that answered with an error are absent from the result; an empty
                // dictionary means none answered without an error.
                if (res.Value.Error == null)
                    externalLcxId.Add(res.Value.Nad, (ulong)res.Value.Value);
            }
            return externalLcxId;
        }

        /// <summary>
        /// Queues the progress update onto the form's UI thread with BeginInvoke and returns
        /// without waiting for it to run.
        /// </summary>
        private void UpdateProgress(DialogService dialogService, System.Windows.Forms.Form activeForm, int persent)
        {
            activeForm.BeginInvoke((System.Windows.Forms.MethodInvoker)(() =>
            {
                // Values above 100 are clamped to 100 inside the queued call; lower values,
                // including negative ones, are passed on as they are.
                if (persent > 100)
                    persent = 100;

                dialogService.UpdateProgress(persent);
            }));
        }

        /// <summary>
        /// Reads the accepted device IDs from DeviceName/DeviceNumber.xml under
        /// SDTGlobal.DevicePath. Only DeviceNumber children of the root that carry a Value
        /// attribute contribute; others are skipped.
        /// </summary>
        private List<uint> LoadDeviceNumber()
        {
            List<uint> deviceNumbers = new List<uint>();

            // Path.DirectorySeparatorChar keeps the inner separator right for the platform; a
            // missing file makes XDocument.Load throw, and the exception reaches ValidateDevice's
            // caller.
            var xml = XDocument.Load(System.IO.Path.Combine(SDTGlobal.DevicePath, $"{SDTGlobal.DeviceName}{Path.DirectorySeparatorChar}DeviceNumber.xml"));

            IEnumerable<XElement> presets = xml.Root.Elements("DeviceNumber");
            foreach (var preset in presets)
            {
                var val = preset.Attribute("Value");
                if (val != null)
                {
                    // convert to uint
                    var num = val.Value;
                    // Every "0x" substring is removed and the rest parsed as hexadecimal. Example:
                    // "0x1A05" becomes "1A05", parsed to 6661. Text that is not valid hex makes
                    // uint.Parse throw a FormatException.
                    num = num.Replace("0x", string.Empty);
                    deviceNumbers.Add(uint.Parse(num, System.Globalization.NumberStyles.HexNumber));
                }
            }
            return deviceNumbers;
        }

    }
}
