/*
 * Shows live data for one of up to four connected batteries in framed panels and turns user
 * actions into events for the code that reads the battery. A caller builds a layout with
 * SetBA21Layout or SetBA19Layout and tears it down with RemoveControls. While a layout is in
 * place, StartReadRegister makes the row being read blink, and UpdateBatteryData or
 * UpdateErrorData then fills that row; all three map each BatteryDataType to the same panel and
 * row. The report flow starts at the save button, raises ReadReportClick, shows a modal progress
 * dialog fed by UpdateReadReportProgress, and ends in SaveReportData, which writes the CSV to the
 * target chosen at click time.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.Utils;
using System.Diagnostics.CodeAnalysis;

namespace RenviNix.Tabs.Battery
{
    /// <summary>
    /// The layout panels are nullable because RemoveControls disposes them and sets them to null.
    /// The code that fills rows uses whether the use and health panels are null to tell which
    /// layout is active.
    /// </summary>
    public class BatteryView : SDTView
    {
        /// <summary>
        /// Raised with the battery number taken from the combo box text, for example 3 for "Battery
        /// ID3".
        /// </summary>
        public event EventHandler<CustomEventArgs<ushort>>? ChangedDisplayedBattery;
        /// <summary>
        /// Raised after the user confirms a report destination. CancelReadReportClick follows only
        /// if the progress dialog then closes with Cancel.
        /// </summary>
        public event EventHandler? ReadReportClick;
        public event EventHandler? CancelReadReportClick;

        /// <summary>
        /// Default name for the CSV file saved by the user and for the temporary file written next
        /// to the executable before an email is sent.
        /// </summary>
        const string report_file_name = "Battery_report.csv";

        /// <summary>
        /// Kept for the life of the view across layouts: row 1 holds the power indicator and row 2
        /// the state-of-charge text.
        /// </summary>
        private BlinkedInfoFramedPanel? chargingStateControl;
        private BlinkedInfoFramedPanel? healthControl;
        private BlinkedInfoFramedPanel? detailsControl;
        private BlinkedInfoFramedPanel? useControl;
        /// <summary>
        /// Created once and reused; UpdateBatteryData puts it into row 1 of the charging panel
        /// again on each valid percent value.
        /// </summary>
        private CustomPowerControl powerControl;
        private CustomBatteryControl batteryHealthControl;
        private BorderFlatComboBox batteryListComboBox;

        /// <summary>
        /// Rebuilt by UpdateBatteryList and handed to the combo box as its item list.
        /// </summary>
        List<string> batteryList = new List<string>();

        /// <summary>
        /// Reused across reports and recreated in RaiseReadReportEvent once it has been disposed.
        /// </summary>
        private ProgressDialog readProgressDialog = new ProgressDialog("Reading Data", true);

        /// <summary>
        /// Top edge of the combo box row; the second row of panels in both layouts is also measured
        /// from it.
        /// </summary>
        const int StartControlLocationY = 75;
        /// <summary>
        /// Panel whose row is currently blinking, so that StartReadRegister can stop it before
        /// starting the next one.
        /// </summary>
        private BlinkedInfoFramedPanel? updatingControl;
        private System.ComponentModel.IContainer? components = null;
        private RoundedButton _saveBtn;
        /// <summary>
        /// Created in the constructor and kept, so the path picked in saveBtn_Click is still
        /// available when SaveReportData runs.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog? saveFileDialog;
        /// <summary>
        /// Set when the user confirms the save dialog and read later by SaveReportData, so it must
        /// be set before the report data arrives.
        /// </summary>
        private SaveType _saveType;
        private Label _titleLabel;

        public BatteryView()
        {
            // Creates the title label, which the lines below restyle and extend with the version.
            InitializeComponent();
            this.SuspendLayout();

            saveFileDialog = new SaveFileDialog();

            _titleLabel.Font = FontsManager.LatoBold18;
            _titleLabel.UseCompatibleTextRendering = true;

            // Appends the version to the designer text; for example, major 2 and minor 5 add "
            // v2.5".
            _titleLabel.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";

            powerControl = new CustomPowerControl();

            // Stays in place across layouts, and both layout methods position their panels from
            // its location and width.
            chargingStateControl = new BlinkedInfoFramedPanel(400, 125, 2, "ACTUAL CHARGING STATE", 250);
            chargingStateControl.Location = new Point(35, 125);
            Controls.Add(chargingStateControl);

            batteryListComboBox = new BorderFlatComboBox();
            batteryListComboBox.Font = FontsManager.Lato10;
            batteryListComboBox.Margin = new System.Windows.Forms.Padding(10, 5, 10, 5);
            batteryListComboBox.Name = "batteryCombobox";
            batteryListComboBox.Size = new System.Drawing.Size(187, 30);
            batteryListComboBox.Location = new System.Drawing.Point(35, StartControlLocationY);
            Controls.Add(batteryListComboBox);
            // Hooked before any items exist; when UpdateBatteryList sets Text, this handler fires
            // and reports the first battery.
            batteryListComboBox.TextChanged += BatteryListComboBox_TextChanged;
            batteryListComboBox.Visible = true; 

            _saveBtn = new RoundedButton("Report", FontsManager.Lato11, Calvoro.CB.SDT.SDK.Properties.Resources.Save_Symbol_White);
            _saveBtn.Click += saveBtn_Click;
            // Hidden until a layout method decides from the user email whether reports are
            // offered.
            _saveBtn.Visible = false;
            Controls.Add(_saveBtn);

            this.ResumeLayout();
        }

        /// <summary>
        /// Returns the view to its bare state. Row 2 of the charging panel is blanked and the power
        /// indicator is reset to 0. The health, use and details panels are removed, disposed and
        /// set to null, so later null-conditional updates skip them and a layout method can build
        /// them again.
        /// </summary>
        public void RemoveControls()
        {
            chargingStateControl?.AddInfo("", "{0}", "", 2, FontsManager.Lato11);
            powerControl.updateBatteryState(0);

            if (healthControl != null)
            {
                if (Controls.Contains(healthControl))
                    Controls.Remove(healthControl);
                healthControl.Dispose();
                healthControl = null;
            }

            if (useControl != null)
            {
                if (Controls.Contains(useControl))
                    Controls.Remove(useControl);
                useControl.Dispose();
                useControl = null;
            }

            if (detailsControl != null)
            {
                if (Controls.Contains(detailsControl))
                    Controls.Remove(detailsControl);
                detailsControl.Dispose();
                detailsControl = null;
            }
        }

        /// <summary>
        /// Builds the fuller layout. The health panel sits to the right of the charging panel on
        /// the same row, with details below the charging panel and use below the health panel. Each
        /// row gets an "xx" placeholder, which UpdateBatteryData later overwrites.
        /// </summary>
        public void SetBA21Layout()
        {
            SuspendLayout();
            try
            {
                healthControl = new BlinkedInfoFramedPanel(400, 125, 8, "BATTERY HEALTH", 300);
                healthControl.Location = new Point(chargingStateControl.Location.X + chargingStateControl.Width + GlobalUI.ControlConstants.GapBetweenControls, 125);
                Controls.Add(healthControl);

                useControl = new BlinkedInfoFramedPanel(400, 100, 5, "BATTERY USE", 300);
                // The second row starts at StartControlLocationY plus the health panel's height,
                // one gap and 50 more; the details panel uses the same Y so both panels line up.
                useControl.Location = new Point(chargingStateControl.Location.X + chargingStateControl.Width + GlobalUI.ControlConstants.GapBetweenControls, StartControlLocationY + healthControl.Height + GlobalUI.ControlConstants.GapBetweenControls + 50);
                Controls.Add(useControl);

                detailsControl = new BlinkedInfoFramedPanel(400, 100, 4, "BATTERY DETAILS", 225);
                detailsControl.Location = new Point(chargingStateControl.Location.X, StartControlLocationY + healthControl.Height + GlobalUI.ControlConstants.GapBetweenControls + 50);
                Controls.Add(detailsControl);

                detailsControl.AddInfo("Battery capacity, designed", "{0} Ah", "xx", 1, FontsManager.Lato11);
                detailsControl.AddInfo("SW number / version", "{0}", "xx", 2, FontsManager.Lato11);
                detailsControl.AddInfo("Production week / year", "{0}", "xx", 3, FontsManager.Lato11);
                detailsControl.AddInfo("PO number and series number", "{0}", "xx", 4, FontsManager.Lato11);

                useControl.AddInfo("Actual temp. in battery box", "{0}", "xx", 1, FontsManager.Lato11);
                useControl.AddInfo("Actual pack current", "{0}", string.Format("{0} mA", "xx"), 2, FontsManager.Lato11);
                useControl.AddInfo("Total A*S charged into battery", "{0}", "xx A*S", 3, FontsManager.Lato11);

                // Only rows 4 to 7 get placeholders; row 3 of this panel is written only when
                // BatteryHealth data arrives.
                healthControl.AddInfo("Number of under voltage", "{0}", "xx", 4, FontsManager.Lato11);
                healthControl.AddInfo("Number of discharge overcurrent", "{0}", "xx", 5, FontsManager.Lato11);
                healthControl.AddInfo("Number of undertemperature", "{0}", "xx", 6, FontsManager.Lato11);
                healthControl.AddInfo("Number of overtemperature", "{0}", "xx", 7, FontsManager.Lato11);

                // Right-aligns the button with the use panel and places it one gap below that
                // panel.
                _saveBtn.Location = new Point(useControl.Location.X + useControl.Width - _saveBtn.Width, useControl.Location.Y + useControl.Height + GlobalUI.ControlConstants.GapBetweenControls);
                // Shown only when the email is not null, is not "Unknown" and contains the fixed
                // domain string, compared without regard to case.
                _saveBtn.Visible = SDTGlobal.UserEmail != null && SDTGlobal.UserEmail != "Unknown" && SDTGlobal.UserEmail.Contains("@calvoro.com", StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                // Logs the message, stack trace and inner exception, then rethrows so the caller
                // still sees the failure.
                SDTLogger.Debug($"Exception occured while set BA21/BA22 Layout. {ex.Message} {ex.StackTrace} InnerException: {ex.InnerException}");
                throw;
            }
            ResumeLayout();
        }

        /// <summary>
        /// Builds the smaller layout: a single six-row details panel below the charging panel. The
        /// health and use panels stay null, and that is how the update methods and
        /// StartReadRegister send ActualPackCurrent to row 6 of the details panel instead of the
        /// use panel.
        /// </summary>
        public void SetBA19Layout()
        {
            SuspendLayout();

            detailsControl = new BlinkedInfoFramedPanel(400, 130, 6, "BATTERY DETAILS", 225);
            detailsControl.Location = new Point(chargingStateControl.Location.X, StartControlLocationY + chargingStateControl.Height + GlobalUI.ControlConstants.GapBetweenControls + 50);
            Controls.Add(detailsControl);

            // Blanks the state-of-charge text row until StateOfCharge data arrives.
            chargingStateControl.AddInfo("", "{0}", "", 2, FontsManager.Lato11);

            detailsControl.AddInfo("Battery capacity, designed", "{0} Ah", "xx", 1, FontsManager.Lato11);
            detailsControl.AddInfo("SW number / version", "{0}", "xx", 2, FontsManager.Lato11);
            detailsControl.AddInfo("Production week / year", "{0}", "xx", 3, FontsManager.Lato11);
            detailsControl.AddInfo("PO number and series number", "{0}", "xx", 4, FontsManager.Lato11);
            detailsControl.AddInfo("Battery pack voltage", "{0}", "xx", 5, FontsManager.Lato11);
            detailsControl.AddInfo("Charging current", "{0}", "xx", 6, FontsManager.Lato11);

            // Right-aligned below the details panel, since this layout has no use panel.
            _saveBtn.Location = new Point(detailsControl.Location.X + detailsControl.Width - _saveBtn.Width, detailsControl.Location.Y + detailsControl.Height + GlobalUI.ControlConstants.GapBetweenControls);
            _saveBtn.Visible = SDTGlobal.UserEmail != "Unknown" && SDTGlobal.UserEmail.Contains("@calvoro.com", StringComparison.InvariantCultureIgnoreCase);

            ResumeLayout();
        }

        /// <summary>
        /// Starts a report by letting the user choose a destination and then raising the read
        /// request; nothing is raised if any dialog is dismissed.
        /// </summary>
        private void saveBtn_Click(object? sender, EventArgs e)
        {
            // Over a COM port the report needs the bus to be up; if it is not, the user is told
            // and no event is raised.
            if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.COMPort && !SDTGlobal.IsOpenbusOk)
            {
                System.Windows.Forms.MessageBox.Show("Report can't be genarated. The system is sleeping (no 8V supply). Activate system and try again.");
                return;
            }
            // Offers only the two CSV targets, and the choice is kept in _saveType for
            // SaveReportData.
            SaveReportDialog saveDialog = new SaveReportDialog(new SaveType[] { SaveType.CSVFile, SaveType.CSVEmail });
            if (saveDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                _saveType = saveDialog.CurrentSaveType;
                switch (saveDialog.CurrentSaveType)
                {
                    case SaveType.CSVFile:
                        // The path chosen here stays in saveFileDialog.FileName, and
                        // SaveReportData reads it when the data arrives; cancelling the file
                        // dialog raises nothing.
                        saveFileDialog!.AddExtension = true;
                        saveFileDialog.DefaultExt = "csv";
                        saveFileDialog.FileName = report_file_name;
                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            RaiseReadReportEvent();
                        }
                        break;
                    // Email needs no path, because SaveReportData writes its own temporary file.
                    case SaveType.CSVEmail:
                        RaiseReadReportEvent();
                        break;
                }
            }
        }

        /// <summary>
        /// Raises ReadReportClick first, then posts the modal progress dialog with BeginInvoke so
        /// it opens after the click handler has returned. The dialog starts at 0, and if it closes
        /// with Cancel, CancelReadReportClick is raised.
        /// </summary>
        private void RaiseReadReportEvent()
        {
            ReadReportClick?.Invoke(this, EventArgs.Empty);
            BeginInvoke(new Action(() => 
            {
                if (readProgressDialog == null || readProgressDialog.IsDisposed) { readProgressDialog = new ProgressDialog("Reading Data", true); }
                readProgressDialog.UpdateProgress(0);
                DialogResult result = readProgressDialog.ShowDialog(this);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    CancelReadReportClick?.Invoke(this, EventArgs.Empty);
                }
            }));
        }

        /// <summary>
        /// Bit 0 of the status flags marks mains power: for example, flags 0x5 turn it on and 0x4
        /// turn it off. The update is posted to the UI thread.
        /// </summary>
        public void UpdatePowerControl(uint CBStatusFlags)
        {
            _executeInUiThread(new Action(() => powerControl.setOnMains((CBStatusFlags & 1) != 0)));
        }

        /// <summary>
        /// Writes one value into the panel row that matches its type. These are the same rows the
        /// layout methods pre-fill and StartReadRegister blinks, and types not listed here are
        /// ignored.
        /// </summary>
        public void UpdateBatteryData(BatteryReportData data)
        {
            switch (data.DataType)
            {
                // The value must parse as an unsigned integer. For example, "75" moves the
                // indicator to 75 and places it in row 1 of the charging panel, while "75%" or an
                // empty value fails the parse and is dropped.
                case BatteryDataType.StateOfChargePersent:
                    uint v = 0;
                    bool success = UInt32.TryParse(data.Value, out v);
                    if (success)
                    {
                        powerControl.updateBatteryState(v);
                        chargingStateControl.AddControl(powerControl, 1);
                    }
                    break;
                case BatteryDataType.StateOfCharge:
                    chargingStateControl?.AddInfo(data.Value, "{0}", "", 2, FontsManager.Lato11);
                    break;
                case BatteryDataType.BatteryCapacity:
                    detailsControl?.AddInfo("Battery capacity, designed", "{0}", data.Value, 1, FontsManager.Lato11);
                    break;
                case BatteryDataType.BatteryHealth:
                    healthControl?.AddInfo("Battery health", "{0}", data.Value, 3, FontsManager.Lato11);
                    break;
                case BatteryDataType.SwNumberVersion:
                    detailsControl?.AddInfo("SW number / version", "{0}", data.Value, 2, FontsManager.Lato11);
                    break;
                case BatteryDataType.ProductionWeekYear:
                    detailsControl?.AddInfo("Production week / year", "{0}", data.Value, 3, FontsManager.Lato11);
                    break;
                case BatteryDataType.POAndSeriesNum:
                    detailsControl?.AddInfo("PO number and series number", "{0}", data.Value, 4, FontsManager.Lato11);
                    break;
                case BatteryDataType.ActualTemp:
                    useControl?.AddInfo("Actual temp. in battery box", "{0}", data.Value, 1, FontsManager.Lato11);
                    break;
                case BatteryDataType.ActualPackCurrent:
                    // A null use panel means the SetBA19Layout layout, where the pack current is
                    // shown as charging current in row 6 of the details panel.
                    if (useControl != null)
                        useControl.AddInfo("Actual pack current", "{0}", data.Value, 2, FontsManager.Lato11);
                    else
                        detailsControl.AddInfo("Charging current", "{0}", data.Value, 6, FontsManager.Lato11);   //BA19
                    break;
                case BatteryDataType.TotalCharged:
                    useControl.AddInfo("Total A*S charged into battery", "{0}", data.Value, 3, FontsManager.Lato11);
                    break;
                case BatteryDataType.NumberOfUnderVoltage:
                    healthControl.AddInfo("Number of under voltage", "{0}", data.Value, 4, FontsManager.Lato11);
                    break;
                case BatteryDataType.NumberOfDischargeOvercurrent:
                    healthControl.AddInfo("Number of discharge overcurrent", "{0}", data.Value, 5, FontsManager.Lato11);
                    break;
                case BatteryDataType.NumberOfUnderTemperature:
                    healthControl.AddInfo("Number of undertemperature", "{0}", data.Value, 6, FontsManager.Lato11);
                    break;
                case BatteryDataType.NumberOfOverTemperature:
                    healthControl.AddInfo("Number of overtemperature", "{0}", data.Value, 7, FontsManager.Lato11);
                    break;
                case BatteryDataType.BatteryPackVoltage:
                    detailsControl.AddInfo("Battery pack voltage", "{0}", data.Value, 5, FontsManager.Lato11);
                    break;
            }
        }

        /// <summary>
        /// Posts the action to the control's UI thread and returns without waiting, so calling
        /// threads do not block; the window handle must already exist.
        /// </summary>
        void _executeInUiThread(Action action)
        {
            BeginInvoke(action);
        }

        /// <summary>
        /// Lists each of the first four slots that holds a battery, numbered from 1: slots
        /// [battery, none, battery, none] give "Battery ID1" and "Battery ID3". The array needs at
        /// least four entries. If no battery is present, the combo box keeps its old items;
        /// otherwise it is filled on the UI thread and set to the first entry, which fires
        /// TextChanged.
        /// </summary>
        public void UpdateBatteryList(ConnectedBatteryType[] batteryStates)
        {
            batteryList.Clear();
            
            for(int i=0; i<4; i++)
            {
                if (batteryStates[i] != ConnectedBatteryType.NoBattery)
                    batteryList.Add($"Battery ID{i + 1}");
            }
            if (batteryList.Count > 0)
            {
                _executeInUiThread(new Action(() => {
                    batteryListComboBox.Items = batteryList;
                    batteryListComboBox.Text = batteryList[0];
                }));
            }
        }        

        /// <summary>
        /// Only the last character of the text is taken as the number, so "Battery ID3" yields 3.
        /// This fits the one-digit names UpdateBatteryList builds; empty or non-numeric text raises
        /// nothing.
        /// </summary>
        private void BatteryListComboBox_TextChanged(object? sender, EventArgs e)
        {            
            string? comboValue = (sender as BorderFlatComboBox)?.Text;           //i.e. Value "Battery ID1" on this index i.e. Value '1'
            if (string.IsNullOrEmpty(comboValue)) return;
            string comboValueStr = comboValue.Substring(comboValue.Length - 1);
            ushort comboValueAsUint;
            if (!ushort.TryParse(comboValueStr, out comboValueAsUint)) return;

            ChangedDisplayedBattery?.Invoke(this, new CustomEventArgs<ushort>(comboValueAsUint));
        }

        /// <summary>
        /// Stops blinking in the three layout panels only; the charging panel is left as it is.
        /// </summary>
        public void StopReadingData()
        {            
            detailsControl?.StopBlinking();
            useControl?.StopBlinking();
            healthControl?.StopBlinking();
        }
        /// <summary>
        /// Posted to the UI thread, and each value is passed straight to the dialog.
        /// </summary>
        public void UpdateReadReportProgress(int progressValue)
        {
            this.BeginInvoke(new System.Action(() => readProgressDialog.UpdateProgress(progressValue)));
        }

        /// <summary>
        /// Finishes a report started by RaiseReadReportEvent. It hides the progress dialog,
        /// converts the register values with BatteryRegistersHelper, and writes them as CSV to the
        /// target stored in _saveType.
        /// </summary>
        public void SaveReportData(uint nad, Dictionary<UInt32, RegisterReadData> reportValues)
        {
            this.BeginInvoke(new System.Action(() => readProgressDialog.Hide()));

            List<ReportData> reportData = RenviNix.Helpers.BatteryRegistersHelper.GetReportBatteryInfo(reportValues, true);

            switch (_saveType)
            {
                case SaveType.CSVFile:
                    // Writes to the path picked in saveFileDialog during saveBtn_Click.
                    FileHelper.CreateCSVReportFile(saveFileDialog!.FileName, "Title", reportData);
                    System.Windows.Forms.MessageBox.Show("The report has been saved as csv file.", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    break;
                case SaveType.CSVEmail:
                    // For email, the CSV is written under report_file_name in the executable's
                    // folder. It is deleted only after SendEmailReport returns true; on false the
                    // file stays and no message is shown.
                    string? appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string tempFile = System.IO.Path.Combine(appPath, report_file_name);
                    FileHelper.CreateCSVReportFile(tempFile, "Title", reportData);
                    if (EmailHelper.SendEmailReport(tempFile, "OneConnect™ for Microsoft Windows Battery report"))
                    {
                        System.IO.File.Delete(tempFile);
                        System.Windows.Forms.MessageBox.Show("The report has been sent to email.", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    }
                    break;
            }

        }

        /// <summary>
        /// Stops the panel that was blinking, then records and starts blinking the panel row the
        /// next read will fill, using the same row numbers as UpdateBatteryData. The second
        /// argument is 0 only for the charging state row. Unlisted types, such as
        /// StateOfChargePersent, only stop the previous blink.
        /// </summary>
        public void StartReadRegister(BatteryDataType dataType)
        {
            updatingControl?.StopBlinking();

            switch (dataType)
            {
                case BatteryDataType.POAndSeriesNum:
                    updatingControl = detailsControl;
                    detailsControl?.StartBlinkValue(4, 1);
                    break;
                case BatteryDataType.ProductionWeekYear:
                    updatingControl = detailsControl;
                    detailsControl?.StartBlinkValue(3, 1);
                    break;
                case BatteryDataType.ActualTemp:
                    updatingControl = useControl;
                    useControl?.StartBlinkValue(1, 1);
                    break;
                case BatteryDataType.StateOfCharge:
                    updatingControl = chargingStateControl;
                    chargingStateControl?.StartBlinkValue(2, 0);
                    break;
                case BatteryDataType.BatteryCapacity:
                    updatingControl = detailsControl;
                    detailsControl?.StartBlinkValue(1, 1);
                    break;
                case BatteryDataType.BatteryHealth:
                    updatingControl = healthControl;
                    healthControl?.StartBlinkValue(3, 1);
                    break;
                case BatteryDataType.SwNumberVersion:
                    updatingControl = detailsControl;
                    detailsControl?.StartBlinkValue(2, 1);
                    break;
                case BatteryDataType.ActualPackCurrent:
                    if (useControl != null)
                    {
                        updatingControl = useControl;
                        useControl.StartBlinkValue(2, 1);
                    }
                    else
                    {
                        updatingControl = detailsControl;
                        detailsControl?.StartBlinkValue(6, 1);
                    }
                    break;
                case BatteryDataType.TotalCharged:
                    updatingControl = useControl;
                    useControl?.StartBlinkValue(3, 1);
                    break;
                case BatteryDataType.NumberOfUnderVoltage:
                    updatingControl = healthControl;
                    healthControl?.StartBlinkValue(4, 1);
                    break;
                case BatteryDataType.NumberOfDischargeOvercurrent:
                    updatingControl = healthControl;
                    healthControl?.StartBlinkValue(5, 1);
                    break;
                case BatteryDataType.NumberOfUnderTemperature:
                    updatingControl = healthControl;
                    healthControl?.StartBlinkValue(6, 1);
                    break;
                case BatteryDataType.NumberOfOverTemperature:
                    updatingControl = healthControl;
                    healthControl?.StartBlinkValue(7, 1);
                    break;
                case BatteryDataType.BatteryPackVoltage:
                    updatingControl = detailsControl;
                    detailsControl?.StartBlinkValue(5, 1);
                    break;
            }

        }

        /// <summary>
        /// Routes each type to the same panel and row as UpdateBatteryData and also sets errorName
        /// as that row's tooltip. StateOfChargePersent is ignored here, so the power indicator
        /// keeps its last value.
        /// </summary>
        internal void UpdateErrorData(BatteryReportData data, string errorName)
        {
            switch (data.DataType)
            {
                case BatteryDataType.StateOfChargePersent:
                    break;
                case BatteryDataType.StateOfCharge:
                    chargingStateControl?.AddInfo(data.Value, "{0}", "", 2, FontsManager.Lato11);
                    chargingStateControl?.AddToolTip(2, errorName);
                    break;
                case BatteryDataType.BatteryCapacity:
                    detailsControl?.AddInfo("Battery capacity, designed", "{0}", data.Value, 1, FontsManager.Lato11);
                    detailsControl?.AddToolTip(1, errorName);
                    break;
                case BatteryDataType.BatteryHealth:
                    healthControl?.AddInfo("Battery health", "{0}", data.Value, 3, FontsManager.Lato11);
                    healthControl?.AddToolTip(3, errorName);
                    break;
                case BatteryDataType.SwNumberVersion:
                    detailsControl?.AddInfo("SW number / version", "{0}", data.Value, 2, FontsManager.Lato11);
                    detailsControl?.AddToolTip(2, errorName);
                    break;
                case BatteryDataType.ProductionWeekYear:
                    detailsControl?.AddInfo("Production week / year", "{0}", data.Value, 3, FontsManager.Lato11);
                    detailsControl?.AddToolTip(3, errorName);
                    break;
                case BatteryDataType.POAndSeriesNum:
                    detailsControl?.AddInfo("PO number and series number", "{0}", data.Value, 4, FontsManager.Lato11);
                    detailsControl?.AddToolTip(4, errorName);
                    break;
                case BatteryDataType.ActualTemp:
                    useControl?.AddInfo("Actual temp. in battery box", "{0}", data.Value, 1, FontsManager.Lato11);
                    useControl?.AddToolTip(1, errorName);
                    break;
                case BatteryDataType.ActualPackCurrent:
                    if (useControl != null)
                    {
                        useControl.AddInfo("Actual pack current", "{0}", data.Value, 2, FontsManager.Lato11);
                        useControl.AddToolTip(2, errorName);
                    }
                    else
                    {
                        detailsControl.AddInfo("Charging current", "{0}", data.Value, 6, FontsManager.Lato11);
                        detailsControl.AddToolTip(6, errorName);
                    }   //BA19
                        break;
                case BatteryDataType.TotalCharged:
                    useControl.AddInfo("Total A*S charged into battery", "{0}", data.Value, 3, FontsManager.Lato11);
                    useControl.AddToolTip(3, errorName);
                    break;
                case BatteryDataType.NumberOfUnderVoltage:
                    healthControl.AddInfo("Number of under voltage", "{0}", data.Value, 4, FontsManager.Lato11);
                    healthControl.AddToolTip(4, errorName);
                    break;
                case BatteryDataType.NumberOfDischargeOvercurrent:
                    healthControl.AddInfo("Number of discharge overcurrent", "{0}", data.Value, 5, FontsManager.Lato11);
                    healthControl.AddToolTip(5, errorName);
                    break;
                case BatteryDataType.NumberOfUnderTemperature:
                    healthControl.AddInfo("Number of undertemperature", "{0}", data.Value, 6, FontsManager.Lato11);
                    healthControl.AddToolTip(6, errorName);
                    break;
                case BatteryDataType.NumberOfOverTemperature:
                    healthControl.AddInfo("Number of overtemperature", "{0}", data.Value, 7, FontsManager.Lato11);
                    healthControl.AddToolTip(7, errorName);
                    break;
                case BatteryDataType.BatteryPackVoltage:
                    detailsControl.AddInfo("Battery pack voltage", "{0}", data.Value, 5, FontsManager.Lato11);
                    detailsControl.AddToolTip(5, errorName);
                    break;
            }
        }

        /// <summary>
        /// Unhooks the combo box handler before the base class disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing){
                batteryListComboBox.TextChanged -= BatteryListComboBox_TextChanged;
            }
            
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _titleLabel = new Label();
            SuspendLayout();
            // 
            // _titleLabel
            // 
            _titleLabel.AutoSize = true;
            _titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            _titleLabel.Location = new Point(22, 17);
            _titleLabel.Name = "_titleLabel";
            _titleLabel.Size = new Size(226, 34);
            _titleLabel.TabIndex = 1;
            _titleLabel.Text = "CALVORO Battery";
            _titleLabel.UseCompatibleTextRendering = true;
            // 
            // BatteryView
            // 
            Controls.Add(_titleLabel);
            Name = "BatteryView";
            Size = new Size(405, 300);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }

    /// <summary>
    /// Battery indicator drawn with double-buffered painting to reduce flicker and without its
    /// TextLabel; the base constructor arguments are passed through as they stand.
    /// </summary>
    public class CustomBatteryControl : BatteryControl
    {
        private System.ComponentModel.IContainer? components = null;
        public CustomBatteryControl() : base(BatteryType.Persent, 20, 40)
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer | System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

            // Taking the label out of Controls leaves only the drawn battery visible.
            this.Controls.Remove(TextLabel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
