/*
 * Drives a tab that shows live register values from one device node and saves a report on demand.
 * Once initialized it holds a BA21 register reader and the view's report buttons; each activation
 * starts a continuous read of the start registers. As replies arrive, the six static registers are
 * tracked until each has a good read, with failed ones asked for again, and then the request
 * switches to the dynamic view registers. An assist-mode reply with bit 5 set starts a one-shot
 * read of the error code. A report pauses the continuous read and runs a one-shot read, whose
 * result the view saves. Reader events come off the UI thread, so view updates go through
 * BeginInvoke, and every handler does nothing while the tab is inactive.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring;
using Calvoro.CB.SDT.SDK.Communication.Services;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.Utils;
using System.IO;
using System.Xml.Linq;

namespace RenviNix.Tabs.WeAssist
{
    internal class WeAssistPresenter : Presenter<WeAssist>
    {
        /// <summary>
        /// Set in OnInitialized; every other handler assumes it is already there.
        /// </summary>
        private BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>? _dataReader;
        /// <summary>
        /// Becomes true on the first valid reply, so the save button is enabled only once per
        /// presenter.
        /// </summary>
        private bool _pcpVersionIsDetected = false;

        ///<summary>
        /// Used for report reader
        /// </summary>
        private const string paramFileFormat = @"{0}{1}{0}report.xml";
        /// <summary>
        /// Static cache shared by all instances, filled once by GetRegisters from the XML named by
        /// paramFileFormat.
        /// </summary>
        private static List<RegisterDescription> _reportRegisters;

        /// <summary>
        /// Used for fast register reading
        /// </summary>
        private FastFrameMonitor<MELVALINUpdateType, MELVALINDataValueType> _frameService;

        /// <summary>
        /// True while a report one-shot read is pending; it gates progress updates and sends
        /// one-shot results to SaveReportData instead of the error-code path.
        /// </summary>
        private bool _reportRequest = false;

        ///<summary>
        /// Static registers read once at start.
        /// An entry is set to 0 once its register has been read without error;
        /// registers that failed to read are requested again.
        /// </summary>
        private uint[] _staticDataLoaded = new uint[] { 35, 36, 37, 3000, 3001, 3002 };
        /// <summary>
        /// Static registers whose reply carried an error in the current round; they are asked for
        /// again once _staticDataCount reaches zero.
        /// </summary>
        private List<uint> _errorReadedStaticRegisters = new List<uint>();
        /// <summary>
        /// Replies still expected in the current round; starts at 6 to match _staticDataLoaded and
        /// is reset to the number of failed registers on each retry.
        /// </summary>
        private uint _staticDataCount = 6;

        /// <summary>
        /// True during the static phase; cleared when the request switches to the dynamic
        /// registers.
        /// </summary>
        private bool _staticDataStartRead = false;
        /// <summary>
        /// Registers of the active continuous request; replies for any other register are dropped.
        /// </summary>
        private RegisterDescription[] _currentRegisterList;

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            SDTGlobal.PCPVersion = PCPMode.PCP2;

            _dataReader = serviceLocator.GetService<BA21RegisterReader<MELVALINUpdateType, MELVALINDataValueType>>();
            _dataReader.ContinuousDataReady += _dataReader_ContinuousDataReady; ;
            _dataReader.ProgressDataReading += _dataReader_ProgressDataReading;
            _dataReader.OneShotDataReady += _dataReader_OneShotDataReady;
            _dataReader.OneShotReadProgress += _dataReader_OneShotReadProgress;
            // Keeps the reader from running until the tab is activated.
            _dataReader.ResumeAutomatically = false;

            View.ReadReportClick += View_ReadReportClick;
            View.CancelReadReportClick += View_CancelReadReportClick;
        }

        /// <summary>
        /// _staticDataLoaded is not reset here, so on a later activation where all its entries are
        /// already 0, the first valid reply switches straight to the dynamic list.
        /// </summary>
        public override void OnActivated()
        {
            _dataReader.ResumeAutomatically = true;
            _dataReader.Start();
            _currentRegisterList = WeAssistRegistersHelper.StartRegisters;

            _staticDataStartRead = true;
            _dataReader.AddContinuousRequest(WeAssistRegistersHelper.Nad, _currentRegisterList);
            _dataReader.Resume();
        }

        public override void OnDeactivated()
        {
            // Pauses rather than stops, so the request stays queued for the next activation.
            _dataReader.Pause();
            View.StopReadingData();
        }
        
        private void _dataReader_ProgressDataReading(RegisterDescription reg)
        {
            // Events that arrive while the tab is inactive are ignored, and so are those that come
            // after the view's window is gone (the page closed while the reader still runs).
            if (!IsActive)
                return;
            // Only known data types get a reading indicator in the view.
            WeAssistDataType type = WeAssistRegistersHelper.RegisterToWeAssistType(reg.RegNumber);
            if (type != WeAssistDataType.Other && View.IsHandleCreated)
                View.BeginInvoke(new MethodInvoker(() => View.StartReadRegister(type)));
        }

        private void View_CancelReadReportClick(object? sender, EventArgs? e)
        {
            // Stops the report, then restarts the continuous request for whichever register list
            // was active.
            _dataReader.CancelOneShotReading();
            _reportRequest = false;
            _dataReader.Stop();
            _dataReader.AddContinuousRequest(WeAssistRegistersHelper.Nad, _currentRegisterList);
            _dataReader.Start();
        }

        private void View_ReadReportClick(object? sender, EventArgs? e)
        {
            _dataReader.Pause();
            // Drops the continuous request so the report read has the reader to itself;
            // View_CancelReadReportClick adds it back.
            _dataReader.CancelRequest();
            _reportRequest = true;
            // For device "Dev" and '/', this gives "Dev/ReportInput.json" under DevicePath; a
            // known user email in one specific domain selects the other input file.
            string file = SDTGlobal.DeviceName + Path.DirectorySeparatorChar + "ReportInput.json";
            if (SDTGlobal.UserEmail != "Unknown" && SDTGlobal.UserEmail.Contains("@calvoro.com", StringComparison.InvariantCultureIgnoreCase))
                file = SDTGlobal.DeviceName + Path.DirectorySeparatorChar + "CalvoroReportInput.json";
            ReportRequestItems inputs = JsonReportReader.ReadJson(Path.Combine(SDTGlobal.DevicePath, file));
            _dataReader.AddOneShotRequest(inputs);
            _dataReader.Resume();
        }

        private void View_OldReadReportClick(object? sender, EventArgs? e)
        {
            _dataReader.Pause();
            _reportRequest = true;
            // Reads the XML register list from GetRegisters instead of the JSON input.
            _dataReader.AddOneShotRequest(WeAssistRegistersHelper.Nad, GetRegisters());
            _dataReader.Resume();
        }

        private void _dataReader_OneShotReadProgress(int obj)
        {
            if (!IsActive)
                return;

            if (_reportRequest)
                View.UpdateReadReportProgress(obj);
        }

        private void _dataReader_ContinuousDataReady(RegisterReadData obj)
        {
            if (!IsActive)
                return;
            // Replies for registers outside the current request (its NAD and registers) are ignored.
            if (obj.Nad != WeAssistRegistersHelper.Nad || !_currentRegisterList.Any(x => x.RegNumber == obj.RegNumber))    // Do not allow unexpected data - large active commands caused other data to show
                return;
            try
            {
                SDTLogger.Debug($"Data ready for register {obj.RegNumber} {obj.Value}");
                System.Diagnostics.Trace.WriteLine($"Data ready for register {obj.RegNumber} {obj.Value}");
                WeAssistReportData? info = WeAssistRegistersHelper.GetWeAssistInfo(obj);
                // "N/A" marks a failed read: the error text is shown and the static phase does not
                // advance.
                if (info.Value.Value == "N/A")
                {
                    string errorName = obj.Error;

                    if (View != null && !View.IsDisposed)
                        View.BeginInvoke(new MethodInvoker(() => View.UpdateErrorData(info.Value, errorName)));
                    return;
                }

                if (info != null)
                {
                    if (!_pcpVersionIsDetected)
                    {
                        _pcpVersionIsDetected = true;
                        View.BeginInvoke(new MethodInvoker(() => View.EnableSaveButton(true)));
                    }

                    // Example: of the six registers, 36 replies with an error, so it goes into the
                    // error list while the count falls 6→0; the retry then sets the count to 1 and
                    // asks for 2004 and register 36, and a good reply zeroes 36's slot.
                    if (_staticDataStartRead && _staticDataLoaded.Contains(obj.RegNumber))//Preload registers
                    {
                        // A register already in the error list that errors again takes the else
                        // branch and is marked done.
                        if (obj.Error != null && !_errorReadedStaticRegisters.Contains(obj.RegNumber))
                            _errorReadedStaticRegisters.Add(obj.RegNumber);
                        else
                        {
                            int ixd = Array.IndexOf(_staticDataLoaded, obj.RegNumber);
                            if (ixd > -1)
                                _staticDataLoaded[ixd] = 0; //finished
                        }

                        // The count is a uint, so this guard keeps it from wrapping below zero.
                        if (_staticDataCount != 0)
                            _staticDataCount--;

                        if (_staticDataCount == 0 && _errorReadedStaticRegisters.Count > 0)
                        {
                            _staticDataCount = (uint)_errorReadedStaticRegisters.Count;
                            List<RegisterDescription> reading = new List<RegisterDescription>();
                            foreach (uint reg in _errorReadedStaticRegisters)
                            {
                                // Register 2004 is included in each retry pair, so it stays in
                                // _currentRegisterList and its replies pass the filter.
                                reading.Add(new(2004, "AssistMode", 2, false));
                                // StaticRegDescriptions is indexed by register number.
                                reading.Add(WeAssistRegistersHelper.StaticRegDescriptions[(int)reg]);
                            }

                            _currentRegisterList = reading.ToArray();
                            _dataReader.AddContinuousRequest(WeAssistRegistersHelper.Nad, reading);
                            _errorReadedStaticRegisters.Clear();
                        }
                    }

                    // Once every static slot is 0, the request switches to the dynamic view
                    // registers.
                    if (_staticDataStartRead && _staticDataLoaded.All(x => x == 0)) //Read dynamic data
                    {
                        _staticDataStartRead = false;//Next read dynamic data
                        _currentRegisterList = WeAssistRegistersHelper.DynamicViewRegisters;
                        _dataReader.AddContinuousRequest(WeAssistRegistersHelper.Nad, _currentRegisterList);
                        _errorReadedStaticRegisters.Clear();
                    }
                    if (info.Value.DataType == WeAssistDataType.AssistMode)
                    {
                        // The value is a string of binary digits; "100000" parses to 32, which
                        // sets bit 5 and starts an error-code read.
                        int assistMode = Convert.ToInt32(info.Value.Value, 2);
                        bool AssistErrorBit = (assistMode >> 5 & 1) != 0;
                        if (AssistErrorBit)
                        {
                            SDTLogger.Debug($"Error readed start reading error code");
                            // The result arrives in _dataReader_OneShotDataReady under key 2024.
                            _dataReader.AddOneShotRequest(WeAssistRegistersHelper.Nad, WeAssistRegistersHelper.ErrorCodeRegisters);
                            View.BeginInvoke(new MethodInvoker(() => View.StartReadRegister(WeAssistDataType.DEC)));
                        }
                    }
                    View.BeginInvoke(new MethodInvoker(() => View.UpdateData(info.Value)));
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so one bad reply does not stop later events.
                Calvoro.CB.SDT.SDK.Logging.SDTLogger.Debug("WeAssistPresenter: Exception occured in _dataReader_ContinuousDataReady: " + e.Message + " ");
            }
        }

        private void _dataReader_OneShotDataReady(Dictionary<uint, RegisterReadData> data)
        {
            if (!IsActive)
                return;
            if (_reportRequest)
            {
                // The reader is paused while the view saves the data, and then resumed.
                _dataReader.Pause();
                _reportRequest = false;
                View.SaveReportData(data);
                _dataReader.Resume();
            }
            else if (data != null && data.ContainsKey(2024))
            {
                // Reading Error code - in case of assist error
                RegisterReadData errReg = data.First(x => x.Key == 2024).Value;
                // Outside a report, only a result that has key 2024 is shown; anything else is
                // ignored.
                WeAssistReportData? info = WeAssistRegistersHelper.GetWeAssistInfo(errReg);
                SDTLogger.Debug($"Readed value - Error code: " + info.Value.Value);
                View.BeginInvoke(new MethodInvoker(() => View.UpdateData(info.Value)));
            }
        }

        private IEnumerable<RegisterDescription>? GetRegisters()
        {
            if (_reportRegisters != null)
                return _reportRegisters;

            _reportRegisters = new List<RegisterDescription>();
            string filePaht = paramFileFormat;
            // For device "Dev" and '/', this gives "Dev/Devreport.xml" under DevicePath.
            string p = Path.Combine(SDTGlobal.DevicePath, string.Format(filePaht, SDTGlobal.DeviceName, Path.DirectorySeparatorChar));
            XDocument xDocument = XDocument.Load(p);
            var paramsElement = xDocument.Element("params");
            if (paramsElement != null)
                foreach (XElement paramElement in paramsElement.Elements("param"))
                {
                    // Each param needs all four attributes; if one is missing or does not parse,
                    // an exception is thrown.
                    uint regNumber = uint.Parse(paramElement.Attribute("Register")!.Value);
                    byte size = byte.Parse(paramElement.Attribute("size")!.Value);
                    bool isSigned = paramElement.Attribute("isSigned")!.Value.ToLower() == "true";
                    string description = paramElement.Attribute("Description")!.Value;
                    _reportRegisters.Add(new RegisterDescription(regNumber, description, size, isSigned));
                }

            return _reportRegisters;
        }

        public override void Dispose()
        {
            // Handlers are removed before the reader is stopped, so none of them runs during
            // teardown.
            View.ReadReportClick -= View_ReadReportClick;
            View.CancelReadReportClick -= View_CancelReadReportClick;
            if (_dataReader != null)
            {
                _dataReader.ContinuousDataReady -= _dataReader_ContinuousDataReady; ;
                _dataReader.ProgressDataReading -= _dataReader_ProgressDataReading;
                _dataReader.OneShotDataReady -= _dataReader_OneShotDataReady;
                _dataReader.OneShotReadProgress -= _dataReader_OneShotReadProgress;
            }
            if (_frameService != null)
            {
                _frameService.Pause();
                _frameService.Stop();
                _frameService.Dispose();
            }
            if (_dataReader != null)
            {
                _dataReader.Pause();
                _dataReader.Stop();
                _dataReader.Dispose();
            }

            base.Dispose();
        }
    }
}
