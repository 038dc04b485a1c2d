/*
 * Drives the battery page, turning readings from a register reader into view updates for one
 * battery address at a time. Until a reading parses, it keeps switching between PCP1 and PCP2 mode
 * and rebuilding the register list. After that, the software-number reading picks the battery
 * type, the layout and a fresh register list. Each full pass over the list triggers a one-shot
 * status request through the subscription service, which refreshes the connected slots before
 * continuous reading resumes. A report read swaps in a one-shot request for registers loaded from
 * an XML file, and cancelling it restarts continuous reading.
 */
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.Utils;
using System.Diagnostics;
using System.Xml.Linq;
using Trace = System.Diagnostics.Trace;

namespace RenviNix.Tabs.Battery;

/// <summary>
/// BatteryPresenter is a presenter for BatteryView. It is responsible for updating the battery state and the view
/// </summary>
public class BatteryPresenter : Presenter<BatteryView>, IDisposable
{
    private const string DataFrameName = "Global.Frame.DATA";
    private const string paramFileFormat = "{0}{1}BA21(BA22)report.xml";
    private const uint bitAliveMask = 0x00001000;

    private int CHECK_INTERVAL = 10000;
    private System.Timers.Timer? _onMainsCheckTimer;
    /// <summary>
    /// Battery address the reader is asked for. Continuous readings whose Nad differs are dropped.
    /// OnInitialized replaces the initial 1 with the helper's Nud.
    /// </summary>
    private ushort _currentBatteryNUD = 1;
    /// <summary>
    /// Number of readings handled since the register list was last replaced. When it reaches the
    /// list count, UpdateBatteryState runs and the count restarts at 0.
    /// </summary>
    private int _updatedValueCount = 0;
    /// <summary>
    /// One entry per slot, 0 to 3, filled from bits of the CBStatus word.
    /// </summary>
    private ConnectedBatteryType[] _batteryStates = new ConnectedBatteryType[4];
    /// <summary>
    /// Stays false until the first reading that parses. While false, a reading that fails to parse
    /// switches the PCP mode.
    /// </summary>
    private bool _pcpVersionIsDetected;
    private RegisterDescription[]? _currentRegisterList;
    /// <summary>
    /// Static, so every presenter instance shares the report register list after GetRegisters first
    /// fills it.
    /// </summary>
    private static List<RegisterDescription>? _reportRegisters;
    private uint savedFrameData = 0;

    private COWriteService? _writer;
    private BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>? _batteryReader;
    private SubscriptionService<MELVALINUpdateType, MELVALINDataValueType>? _subscriptionService;

    /// <summary>
    /// Starts in PCP2 mode before taking the register list and Nud from BatteryRegistersHelper, the
    /// same order the PCP switch later uses. No continuous request is added here; the first one
    /// comes from UpdateBatteryState after activation.
    /// </summary>
    public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
    {
        SDTGlobal.PCPVersion = PCPMode.PCP2;
        this._subscriptionService = serviceLocator.GetService<SubscriptionService<MELVALINUpdateType, MELVALINDataValueType>>();
        this._batteryReader = serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();
        // All four reader handlers are removed again in Dispose.
        _batteryReader.ContinuousDataReady += _batteryReader_ContinuousDataReady;
        _batteryReader.ProgressDataReading += _batteryReader_ProgressDataReading;
        _batteryReader.OneShotDataReady += _batteryReader_OneShotDataReady;
        _batteryReader.OneShotReadProgress += _batteryReader_OneShotReadProgress;

        View.ReadReportClick += View_ReadReportClick;
        View.CancelReadReportClick += View_CancelReadReportClick;

        this._writer = serviceLocator.GetService<COWriteService>();
        _currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
        _updatedValueCount = 0;
        this._currentBatteryNUD = BatteryRegistersHelper.Nud;
        View.ChangedDisplayedBattery += View_ChangedDisplayedBattery;
    }

    /// <summary>
    /// Blocks on a one-shot CBStatus request, so OnActivated runs it on a thread-pool thread. It is
    /// also called from the continuous-data handler after a full pass. The reader is paused and the
    /// subscription service resumed while the request is outstanding.
    /// </summary>
    void UpdateBatteryState()
    {
        this._batteryReader!.Pause();
        _subscriptionService!.Resume();
        // Copy of the slot states before they are overwritten, used only to detect a change.
        ConnectedBatteryType[] oldBatteryStates = new ConnectedBatteryType[4];
        Array.Copy(_batteryStates, oldBatteryStates, 4);
        var request = _subscriptionService.RequestRegisters(MELVALINUpdateType.CBStatus, SDTSubscriptionMode.OneShot);
        // Left while waiting (the request was let go): the reader now serves the page shown.
        if (!this.IsActive) return;
        if (request != null && request.UintValues.ContainsKey(MELVALINDataValueType.CBStatus))
        {
            var value = request.UintValues[MELVALINDataValueType.CBStatus];
            // Bits 8 to 11 map to slots 0 to 3. For example, a value of 0x0500 marks slots 0 and 2
            // connected and slots 1 and 3 not connected.
            _batteryStates[0] = (value & 0x0100) == 0 ? ConnectedBatteryType.NotConnected : ConnectedBatteryType.Connected;
            _batteryStates[1] = (value & 0x0200) == 0 ? ConnectedBatteryType.NotConnected : ConnectedBatteryType.Connected;
            _batteryStates[2] = (value & 0x0400) == 0 ? ConnectedBatteryType.NotConnected : ConnectedBatteryType.Connected;
            _batteryStates[3] = (value & 0x0800) == 0 ? ConnectedBatteryType.NotConnected : ConnectedBatteryType.Connected;

            View.UpdatePowerControl(request.UintValues[MELVALINDataValueType.CBStatus]);
            bool isChanged = false;
            // Stops at the first slot that differs. The battery list is redrawn only when some
            // slot changed.
            for (int i = 0; i < 4; i++)
            {
                if (oldBatteryStates[i] != _batteryStates[i])
                {
                    isChanged = true;
                    break;
                }
            }
            if (isChanged)
                View.UpdateBatteryList(_batteryStates);
        }
        // Reached even when the request is null or lacks CBStatus, so continuous reading restarts
        // for the current address either way.
        this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, this._currentRegisterList!);
        this._batteryReader.ResumeAutomatically = true;
        this._batteryReader.Resume();
    }

    /// <summary>
    /// Uses Stop and Start rather than Pause and Resume, with a freshly built register list for the
    /// current address.
    /// </summary>
    private void View_CancelReadReportClick(object? sender, EventArgs e)
    {
        this._batteryReader!.Stop();
        this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, BatteryRegistersHelper.GetBatteryRegisters());
        this._batteryReader.Start();
    }

    /// <summary>
    /// Handles the ReadReportClick event of the View control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void View_ReadReportClick(object? sender, EventArgs e)
    {
        // Pauses the reader and stops the view's continuous display before queuing the one-shot
        // report request for the current address.
        this._batteryReader!.Pause();
        this.View.StopReadingData();
        this._batteryReader.AddOneShotRequest(this._currentBatteryNUD, this.GetRegisters());
        this._batteryReader.Resume();
    }

    private void _batteryReader_OneShotDataReady(Dictionary<uint, RegisterReadData> data)
    {
        // The reader is paused while the view saves the data. When data is null nothing is saved,
        // but the reader is still resumed.
        this._batteryReader!.Pause();
        if (data != null)
            View.SaveReportData(_currentBatteryNUD, data);
        this._batteryReader.Resume();
    }

    /// <summary>
    /// Builds the path from DevicePath plus DeviceName, the directory separator and
    /// "BA21(BA22)report.xml". With DeviceName "Dev" on '/', that gives Dev/BA21(BA22)report.xml
    /// under DevicePath. Each param element under a root params element yields one register.
    /// isSigned is true only for "true" in any letter case, and a missing root leaves the cached
    /// list empty.
    /// </summary>
    private IEnumerable<RegisterDescription> GetRegisters()
    {
        if (_reportRegisters != null) return _reportRegisters;
        _reportRegisters = new List<RegisterDescription>();
        string filePathFormat = paramFileFormat;
        string filePath = Path.Combine(SDTGlobal.DevicePath!, string.Format(filePathFormat, SDTGlobal.DeviceName, Path.DirectorySeparatorChar));
        XDocument doc = XDocument.Load(filePath);
        XElement? paramsElement = doc.Element("params");
        if (paramsElement != null)
        {
            foreach (XElement param in paramsElement.Elements("param"))
            {
                // Missing attributes are not checked; the null-forgiving access throws, and Parse
                // throws on text that is not a number.
                uint register = uint.Parse(param.Attribute("Register")!.Value);
                byte size = byte.Parse(param.Attribute("size")!.Value);
                bool isSigned = param.Attribute("isSigned")!.Value.ToLower() == "true";
                string description = param.Attribute("Description")!.Value;
                _reportRegisters.Add(new RegisterDescription(register, description, size, isSigned));
            }
        }
        return _reportRegisters;
    }

    private void View_ChangedDisplayedBattery(object? sender, CustomEventArgs<ushort> e)
    {
        ushort nud = e.Paremeter;
        // Picking the battery already shown does nothing.
        if (this._currentBatteryNUD == nud)
            return;
        this._batteryReader!.Pause();
        // Resetting to Unknown makes the next SwNumber reading classify the newly shown battery.
        SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.Unknown;
        this._currentBatteryNUD = nud;
        this._updatedValueCount = 0;
        this.View.RemoveControls();
        this._currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
        this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, this._currentRegisterList);
        SDTLogger.Debug($"Changed Displayed Battery. NUD:{this._currentBatteryNUD}");
        this._batteryReader.Resume();
    }

    public override void OnActivated()
    {
        // Replays the subscription's last request, then queues UpdateBatteryState so its blocking
        // status request runs off the calling thread.
        this._subscriptionService!.ForceLastRequest();
        ThreadPool.QueueUserWorkItem(state =>
        {
            UpdateBatteryState();
        });
    }

    public override void OnDeactivated()
    {
        // Pausing stops new readings, and the handlers also check IsActive for any that still
        // arrive.
        this._batteryReader!.Pause();
        this.View.StopReadingData();
    }

    /// <summary>
    /// Handles the ContinuousDataReady event of the batteryReader control.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void _batteryReader_ContinuousDataReady(RegisterReadData obj)
    {
        // Readings are dropped while the view is inactive. They are also dropped when their
        // NAD or register is not the current request's, such as readings from a list that has
        // since been replaced.
        if (!this.IsActive || obj.Nad != this._currentBatteryNUD || !this._currentRegisterList!.Any(x => x.RegNumber == obj.RegNumber)) return;
        SDTLogger.Debug($"batteryReader_ContinuousDataReady. Reg:{obj.RegNumber} Value:{obj.Value} Description: {obj.Description}");
        var data = BatteryRegistersHelper.GetViewBatteryInfo(obj);
        // Probe path. A reading that does not parse while the mode is unknown causes a 1 s wait, a
        // PCP1/PCP2 switch, a rebuilt list and address, and a new request. For example, PCP2
        // fails, then PCP1 is tried, then PCP2 again, until a reading parses.
        if (!data.HasValue && !this._pcpVersionIsDetected)
        {
            this._batteryReader!.Pause();
            Thread.Sleep(1000);
            SDTGlobal.PCPVersion = SDTGlobal.PCPVersion == PCPMode.PCP1 ? PCPMode.PCP2 : PCPMode.PCP1;
            this._currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
            this._updatedValueCount = 0;
            this._batteryReader.AddContinuousRequest(BatteryRegistersHelper.Nud, this._currentRegisterList);
            // Set after the request, and from the helper rather than the user's choice, so later
            // readings are filtered against the address actually requested.
            this._currentBatteryNUD = BatteryRegistersHelper.Nud;
            Trace.WriteLine($"Try to read registers from battery using {SDTGlobal.PCPVersion} NUD:{this._currentBatteryNUD}");
            SDTLogger.Debug($"Try to read registers from battery using {SDTGlobal.PCPVersion} NUD:{this._currentBatteryNUD}");
            this._batteryReader.Resume();
        }
        else if(data.HasValue)
        {
            // The first parsed reading fixes the mode. Only PCP1 switches to the BA21 layout here.
            if (!this._pcpVersionIsDetected)
            {
                if (SDTGlobal.PCPVersion == PCPMode.PCP1) this.View.BeginInvoke(new MethodInvoker(() => this.View.SetBA21Layout()));
                this._pcpVersionIsDetected = true;
                SDTLogger.Debug($"PCPVersion is detected: {SDTGlobal.PCPVersion}");
            }
            // Runs only while the battery type is Unknown, so each battery is classified once
            // until the displayed battery changes. An unmatched suffix leaves it Unknown, and the
            // next SwNumber reading tries again.
            if (data.Value.DataType == BatteryDataType.SwNumber && 
                SDTGlobal.InteligentBatteryConnected == ConnectedBatteryType.Unknown)
            {
                // Each matching branch pauses, clears the counter, posts a layout change, and
                // restarts with a fresh list. BA22 reuses the BA21 layout.
                if (data.Value.Value.EndsWith("086"))
                {
                    SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.BA21;
                    SDTLogger.Debug($"Connected battery: BA21");
                    this._batteryReader!.Pause();
                    this._updatedValueCount = 0;
                    this.View.BeginInvoke(new MethodInvoker(() => this.View.SetBA21Layout()));
                    this._currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
                    this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, this._currentRegisterList);
                    this._batteryReader.Resume();
                }
                else if (data.Value.Value.EndsWith("099"))
                {
                    SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.BA19;
                    SDTLogger.Debug($"Connected battery: BA19");
                    this._batteryReader!.Pause();
                    this._updatedValueCount = 0;
                    this.View.BeginInvoke(new MethodInvoker(() => this.View.SetBA19Layout()));
                    this._currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
                    this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, this._currentRegisterList);
                    this._batteryReader.Resume();
                }
                else if (data.Value.Value.EndsWith("00100002")
                    || data.Value.Value.EndsWith("00100000")
                    || data.Value.Value.EndsWith("00100006"))
                {
                    SDTGlobal.InteligentBatteryConnected = ConnectedBatteryType.BA22;
                    SDTLogger.Debug($"Connected battery: BA22");
                    this._batteryReader!.Pause();
                    this._updatedValueCount = 0;
                    this.View.BeginInvoke(new MethodInvoker(() => this.View.SetBA21Layout()));
                    this._currentRegisterList = BatteryRegistersHelper.GetBatteryRegisters();
                    this._batteryReader.AddContinuousRequest(this._currentBatteryNUD, this._currentRegisterList);
                    this._batteryReader.Resume();
                }
            }
            if (this.View != null && !this.View.IsDisposed)
            {
                // An "N/A" value is shown with the reader's error text. That text is copied to a
                // local before the posted lambda captures it.
                if (data.Value.Value == "N/A")
                {
                    string error = obj.Error!;
                    this.View.BeginInvoke(new MethodInvoker(() => this.View.UpdateErrorData(data.Value, error)));
                }
                else
                    this.View.BeginInvoke(new MethodInvoker(() => this.View.UpdateBatteryData(data.Value)));
            }
            // Counts the reading even right after reclassification, so it counts as 1 toward the
            // new list. With a 20-register list, the 20th reading triggers the status refresh.
            _updatedValueCount++;
            if (!(this._updatedValueCount < this._currentRegisterList.Count()))
            {
                this.UpdateBatteryState();
                this._updatedValueCount = 0;
            }
        }
        else if (obj.Error != null)
        {
            this._batteryReader!.Pause();
            Trace.WriteLine($"Error {obj.Error} when reading Reg:{obj.RegNumber}. Try to restart process reading registers from battery using {SDTGlobal.PCPVersion} NUD:{this._currentBatteryNUD}");
            this._batteryReader.Resume();
        }
    }

    /// <summary>
    /// Handles the ProgressDataReading event of the batteryReader control.
    /// </summary>
    /// <param name="reg">The reg.</param>
    private void _batteryReader_ProgressDataReading(RegisterDescription reg)
    {
        if(!this.IsActive) return;
        // Registers of type Other get no progress mark in the view, nor does a view whose window
        // is gone (the page closed while the reader still runs).
        var type = BatteryRegistersHelper.RegisterToBatteryType(reg.RegNumber);
        if(type != BatteryDataType.Other && this.View.IsHandleCreated)
            this.View.BeginInvoke(new MethodInvoker(() => this.View.StartReadRegister(type)));
    }

    /// <summary>
    /// Handles the OneShotReadProgress event of the batteryReader control.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void _batteryReader_OneShotReadProgress(int obj)
    {
        // Calls the view directly, not through BeginInvoke as the continuous handlers do.
        this.View.UpdateReadReportProgress(obj);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public override void Dispose()
    {
        if (_onMainsCheckTimer != null)
        {
            _onMainsCheckTimer.Stop();
            _onMainsCheckTimer.Dispose();
        }

        if (this._batteryReader != null)
        {
            this._batteryReader.ContinuousDataReady -= _batteryReader_ContinuousDataReady;
            this._batteryReader.ProgressDataReading -= _batteryReader_ProgressDataReading;
            this._batteryReader.OneShotDataReady -= _batteryReader_OneShotDataReady;
            this._batteryReader.OneShotReadProgress -= _batteryReader_OneShotReadProgress;
        }
        View.ChangedDisplayedBattery -= View_ChangedDisplayedBattery;
        base.Dispose();
    }
}
