/*
 * Builds a WinForms tab that shows register readings from an assist unit in four framed panels,
 * and writes them to a CSV report that is saved to a file or sent by email. Callers announce each
 * register read with StartReadRegister, which makes the matching panel row blink. They then
 * deliver the result through UpdateData on success or UpdateErrorData on failure, and each of
 * these writes the value into that same row. The Generate Report button picks a save type and
 * raises ReadReportClick behind a modal progress dialog. Callers then push progress through
 * UpdateReadReportProgress and finish with SaveReportData, which uses the save type and file name
 * stored earlier. The error colour, error code and the three blinking-panel fields are shared
 * state that these calls read and overwrite.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.Controls;
using System.Threading;
using RenviNix.Tabs.Battery;

namespace RenviNix.Tabs.WeAssist
{
    /// <summary>
    /// Every panel row is addressed by a 1-based row index. The constructor, UpdateData,
    /// UpdateErrorData and StartReadRegister must all use the same index for a given quantity.
    /// Moving, inserting or removing a row therefore means changing all four places, or values will
    /// land in the wrong row or blink the wrong row.
    /// </summary>
    public class WeAssist : SDTView
    {
        private readonly int GAP = 100;
        /// <summary>
        /// Serves two purposes: it is the default name offered in the save-file dialog, and it is
        /// the name of the temporary CSV that the email path writes next to the executing assembly
        /// and deletes after a successful send.
        /// </summary>
        private const string report_file_name = "WeAssist_report.csv";
        private const string NoErrorPresent = "No error present";

        private readonly string[] brakeStatuses = new string[] {
            "Free",
            "Directional lock",
            "Total lock",
            "Undefined / Error"
        };

        /// <summary>
        /// Created eagerly so that UpdateReadReportProgress and SaveReportData can use it without a
        /// null check. RaiseReadReportEvent replaces it with a new instance once it has been
        /// disposed.
        /// </summary>
        private ProgressDialog readProgressDialog = new ProgressDialog("Reading Data", true);
        private BlinkedInfoFramedPanel assistStatusControl;
        private BlinkedInfoFramedPanel lockStateControl;
        private BlinkedInfoFramedPanel usageDataControl;
        private BlinkedInfoFramedPanel liveDataControl;
        private BlinkedInfoFramedPanel serviceDataControl;
        private RoundedButton _saveBtn;
        /// <summary>
        /// These three fields hold whichever panels StartReadRegister last set blinking. That lets
        /// the next StartReadRegister, StopReadingData and the save button stop exactly those
        /// panels. They stay null until the first read, which is why every use goes through the
        /// null-conditional operator.
        /// </summary>
        private BlinkedInfoFramedPanel updatingControl;
        private BlinkedInfoFramedPanel updatingControl2;
        private BlinkedInfoFramedPanel updatingControl3;
        private Label testLabel;
        /// <summary>
        /// Set in saveBtn_Click once the save-type dialog returns OK, and read later by
        /// SaveReportData to choose between file and email. SaveReportData therefore depends on a
        /// completed button click before it runs.
        /// </summary>
        private SaveType _saveType;

        /// <summary>
        /// _error and _errorStatusColor come from the last AssistMode value decoded by UpdateData.
        /// _errorCode comes from the last DEC value. UpdateErrorData reuses the colour without
        /// decoding anything, so the indicator keeps the last known colour even after a failed
        /// read.
        /// </summary>
        private bool _error = false;
        private Color _errorStatusColor = Color.Transparent;
        private string _errorCode = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private Label titleLabel;
        private Label labelInfo;
        private SaveFileDialog saveFileDialog;

        /// <summary>
        /// ReadReportClick is raised before the progress dialog opens. CancelReadReportClick is
        /// raised only when that dialog returns Cancel.
        /// </summary>
        public event EventHandler ReadReportClick;
        public event EventHandler CancelReadReportClick;
        /// <summary>
        /// The version suffix is appended to the title only after InitializeComponent has created
        /// the label. For example, if VersionMajor is 2 and VersionMinor is 5, the title becomes
        /// "WeAssist™ - Integral assist v2.5".
        /// </summary>
        public WeAssist()
        {
            InitializeComponent();
            titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            titleLabel.Text = $"{titleLabel.Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            titleLabel.UseCompatibleTextRendering = true;

            // All five LEDs start as Normal. UpdateData later switches each one to Off, Normal or
            // Error from the bits of the AssistMode value, and UpdateErrorData puts them back to
            // Normal.
            assistStatusControl = new BlinkedInfoFramedPanel(400, 120, 5, "Integral assist™ ASSIST STATUS ", 20, true, GlobalUI.FontsManager.Lato11);
            assistStatusControl.Location = new Point(20, 80);
            assistStatusControl.AddLedInfo("Directional lock", LedStatus.Normal, 1, GlobalUI.FontsManager.Lato11);
            assistStatusControl.AddLedInfo("External hardware signal", LedStatus.Normal, 2, GlobalUI.FontsManager.Lato11);
            assistStatusControl.AddLedInfo("Movement", LedStatus.Normal, 3, GlobalUI.FontsManager.Lato11);
            assistStatusControl.AddLedInfo("System Enable", LedStatus.Normal, 4, GlobalUI.FontsManager.Lato11);
            assistStatusControl.AddLedInfo("Error", LedStatus.Normal, 5, GlobalUI.FontsManager.Lato11);
            Controls.Add(assistStatusControl);

            // Rows with the trailing true and the bold font (1, 6 and 15) act as section headers.
            // The rows with empty labels (5 and 14) are spacers. Texts such as "x.x km/h" are
            // placeholders shown until UpdateData or UpdateErrorData writes a real value into the
            // row.
            liveDataControl = new BlinkedInfoFramedPanel(400, 400, 22, "Integral assist™ LIVE DATA ", 225);
            liveDataControl.AddInfo("Actual performance", "", "", 1, GlobalUI.FontsManager.LatoBold12, true);
            liveDataControl.AddInfo("Speed", "{0}", "x.x km/h", 2, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("Incline", "{0}", "x.x °", 3, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("Assist level", "{0}", "x.x km/h", 4, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("", "", "", 5, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("Assisted distance by incline", "", "", 6, GlobalUI.FontsManager.LatoBold12, true);
            liveDataControl.AddInfo("0-1 °", "{0}", "x m", 7, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("1-2 °", "{0}", "x m", 8, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("2-3 °", "{0}", "x m", 9, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("3-4 °", "{0}", "x m", 10, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("4-5 °", "{0}", "x m", 11, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("5-6 °", "{0}", "x m", 12, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("Over 6 °", "{0}", "x m", 13, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("", "", "", 14, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("Assisted distance by speed", "", "", 15, GlobalUI.FontsManager.LatoBold12, true);
            liveDataControl.AddInfo("0-1 km/h", "{0}", "x m", 16, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("1-2 km/h", "{0}", "x m", 17, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("2-3 km/h", "{0}", "x m", 18, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("3-4 km/h", "{0}", "x m", 19, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("4-5 km/h", "{0}", "x m", 20, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("5-6 km/h", "{0}", "x m", 21, GlobalUI.FontsManager.Lato11, false);
            liveDataControl.AddInfo("6+ km/h", "{0}", "x m", 22, GlobalUI.FontsManager.Lato11, false);
            // Stacked under the status panel with a 20 px gap. The status panel sits at Y=80 with
            // height 120, so this panel starts at 80 + 120 + 20 = 220.
            liveDataControl.Location = new Point(20, assistStatusControl.Top + assistStatusControl.Height + 20);
            Controls.Add(liveDataControl);

            // Start of the right-hand column: the left panel's X of 20, plus its width of 400,
            // plus a 40 px gap, giving X=460.
            int nextX = assistStatusControl.Location.X + assistStatusControl.Width + 40;
            // These three LEDs reflect the lock-selection bits of AssistMode. UpdateData turns all
            // three to Error when the bits select more than one lock.
            lockStateControl = new BlinkedInfoFramedPanel(400, 80, 3, "Integral assist™ LOCK STATE", 20);
            lockStateControl.Location = new Point(nextX, 80);
            lockStateControl.AddLedInfo("Directional lock", LedStatus.Normal, 1, GlobalUI.FontsManager.Lato11);
            lockStateControl.AddLedInfo("Free lock", LedStatus.Normal, 2, GlobalUI.FontsManager.Lato11);
            lockStateControl.AddLedInfo("Total lock", LedStatus.Normal, 3, GlobalUI.FontsManager.Lato11);
            Controls.Add(lockStateControl);

            serviceDataControl = new BlinkedInfoFramedPanel(400, 160, 8, "Integral assist™ SERVICE DATA", 225);
            // Below the lock panel: 80 + 80 + 20 gives Y=180. Row 5 is left empty as a separator
            // between the two software-number groups, so no data type ever writes to it.
            serviceDataControl.Location = new Point(nextX, lockStateControl.Top + lockStateControl.Height + 20);
            serviceDataControl.AddInfo("Castor serial number.", "{0}", "xxxxxxx", 1, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("AC SW no.", "{0}", "xxxxxxx", 2, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("AC SW no. major revision", "{0}", "x", 3, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("AC SW no. minor revision", "{0}", "x", 4, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("", "", "", 5, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("MC SW no.", "{0}", "xxxxxxx", 6, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("MC SW no. major revision", "{0}", "x", 7, GlobalUI.FontsManager.Lato11, false);
            serviceDataControl.AddInfo("MC SW no. minor revision", "{0}", "x", 8, GlobalUI.FontsManager.Lato11, false);
            Controls.Add(serviceDataControl);

            usageDataControl = new BlinkedInfoFramedPanel(400, 245, 12, "Integral assist™ USAGE DATA", 225);
            // Below the service panel: 180 + 160 + 20 gives Y=360. Rows 1 and 10 are headers and
            // row 9 is a spacer. Data rows are 2 to 8 and 11 to 13.
            usageDataControl.Location = new Point(nextX, serviceDataControl.Top + serviceDataControl.Height + 20);
            usageDataControl.AddInfo("Distance", "", "", 1, GlobalUI.FontsManager.LatoBold12, true);
            usageDataControl.AddInfo("Distance since reset", "{0}", "x m", 2, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Distance total", "{0}", "x m", 3, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Assistance distance since reset", "{0}", "x m", 4, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Assistance distance total", "{0}", "x m", 5, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Assistance distance forwards", "{0}", "x m", 6, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Assistance distance backwards", "{0}", "x m", 7, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Assist sessions counter", "{0}", "x", 8, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("", "", "", 9, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Lock counters", "", "x", 10, GlobalUI.FontsManager.LatoBold12, true);
            usageDataControl.AddInfo("Directional lock", "{0}", "x", 11, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Neutral", "{0}", "x", 12, GlobalUI.FontsManager.Lato11, false);
            usageDataControl.AddInfo("Total lock", "{0}", "x", 13, GlobalUI.FontsManager.Lato11, false);

            Controls.Add(usageDataControl);

            _saveBtn = new RoundedButton("Generate Report", GlobalUI.FontsManager.Lato11, 50, 80);
            // Enabled from the start. Callers can switch it off and on through EnableSaveButton.
            _saveBtn.SetEnabled(true);
            _saveBtn.Click += saveBtn_Click;
            // Right-aligns the button with the usage panel and places it 7 px below it. That gives
            // X = 460 + 400 - button width and Y = 360 + 245 + 7 = 612.
            _saveBtn.Location = new Point(
                usageDataControl.Location.X
                    + usageDataControl.Width
                    - _saveBtn.Size.Width,
                usageDataControl.Location.Y
                    + usageDataControl.Height + 7);

            Controls.Add(_saveBtn);
        }

        /// <summary>
        /// Starts report generation. The method refuses while the bus is down, lets the user pick
        /// CSV file or CSV email, and for a file also asks for the path. Only after all of these
        /// choices succeed does it stop any register blinking and raise the read event. Cancelling
        /// either dialog leaves everything unread.
        /// </summary>
        private void saveBtn_Click(object sender, EventArgs e)
        {
                // The bus check applies only when the communication type is CB. Any other
                // communication type skips it and goes straight to the save-type dialog.
                if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.CB && !SDTGlobal.IsOpenbusOk)
            {
                MessageBox.Show("Report can't be genarated. The system is sleeping (no 8V supply). Activate system and try again.");
                return;
            }

            SaveReportDialog saveReportDialog = new SaveReportDialog(new SaveType[] {
                    SaveType.CSVFile,
                    SaveType.CSVEmail});

            if (saveReportDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Stored before the file dialog opens. If the user then cancels the file dialog,
                // _saveType has still changed, but no read is raised, so SaveReportData is not
                // reached through this path.
                _saveType = saveReportDialog.CurrentSaveType;

                switch (saveReportDialog.CurrentSaveType)
                {
                    case SaveType.CSVFile:
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.DefaultExt = "csv";
                        // Pre-fills the default name. Once the dialog returns OK, FileName holds
                        // the user's chosen path, which SaveReportData reads after the registers
                        // have been read.
                        saveFileDialog.FileName = report_file_name;

                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // Stops whatever row a live register read left blinking, so the panels
                            // are still before the modal progress dialog covers the report read.
                            updatingControl?.StopBlinking();
                            updatingControl2?.StopBlinking();
                            updatingControl3?.StopBlinking();
                            RaiseReadReportEvent();
                        }
                        break;
                    // The email path needs no file dialog, because SaveReportData builds the file
                    // path itself next to the executing assembly.
                    case SaveType.CSVEmail:
                        updatingControl?.StopBlinking();
                        updatingControl2?.StopBlinking();
                        updatingControl3?.StopBlinking();
                        RaiseReadReportEvent();
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters here. ReadReportClick handlers run first, and only then does ShowDialog
        /// open the progress dialog and block this thread until it closes. The dialog appears only
        /// after every handler has returned, so the read must carry on elsewhere and report back
        /// through UpdateReadReportProgress and SaveReportData.
        /// </summary>
        private void RaiseReadReportEvent()
        {
            if (ReadReportClick != null)
            {
                ReadReportClick(this, EventArgs.Empty);
            }
            // A dialog that has been closed and disposed cannot be shown again, so a fresh one is
            // built with the same title.
            if (readProgressDialog == null || readProgressDialog.IsDisposed)
            {
                readProgressDialog = new ProgressDialog("Reading Data", true);
            }

            // Resets the bar to 0 so that a second report does not start from the 100% left by the
            // previous one.
            readProgressDialog.UpdateProgress(0);
            DialogResult result = readProgressDialog.ShowDialog(this);
            // Only a Cancel result notifies listeners. Every other result ends the method without
            // raising any event.
            if (result == DialogResult.Cancel)
            {
                if (CancelReadReportClick != null)
                {
                    CancelReadReportClick(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Lets callers block report generation, for example while a read is in progress, without
        /// reaching into the button itself.
        /// </summary>
        public void EnableSaveButton(bool enable)
        {
            _saveBtn.SetEnabled(enable);
        }

        /// <summary>
        /// Shows a modal 350×130 message with one Ok button mapped to DialogResult.Yes. Callers
        /// that may be on another thread wrap the call in Invoke so that it runs on the UI thread.
        /// </summary>
        private DialogResult ShowNotificationDialog(string text)
        {
            BaseDialog dialog = new BaseDialog();
            dialog.Width = 350;
            dialog.Height = 130;

            dialog.InitMessage(text);
            dialog.InitButton("Ok", DialogResult.Yes, true);
            return dialog.ShowDialog(this);
        }

        /// <summary>
        /// Completes a report read. A null dictionary only produces an error message. Otherwise the
        /// method closes the progress dialog, turns the register values into report rows, and
        /// writes them according to _saveType. The UI work goes through Invoke or BeginInvoke, so
        /// the method can be called from a worker thread.
        /// </summary>
        public void SaveReportData(Dictionary<uint, Calvoro.CB.SDT.Utils.RegisterReadData> reportValues)
        {
            // Null means the read failed. The progress dialog is hidden, the user is told, and no
            // file is written. Because Invoke is synchronous, the calling thread waits here until
            // the user dismisses the message.
            if (reportValues == null)
            {
                Invoke(new Action(() =>
                {
                    readProgressDialog.Hide();
                    ShowNotificationDialog("Error getting report values.");
                }));

                return;
            }

            // Queues the 100% update through the normal progress path before the dialog is hidden,
            // so the bar shows completion.
            UpdateReadReportProgress(100);
            
            // BeginInvoke returns at once, so the CSV building below runs while the UI thread
            // shows 100% and then hides the dialog. The Thread.Sleep runs on the UI thread, which
            // is paused for those 100 ms.
            BeginInvoke(new Action(() =>
            {
                readProgressDialog.UpdateProgress(100);

                // just for a moment to present 100% on the progress bar
                Thread.Sleep(100);
                readProgressDialog.Hide();
            }));

            // The helper converts the raw register reads into the extended rows that the CSV
            // writer expects. The same list is used for both save types.
            List<Calvoro.CB.SDT.Utils.ReportDataExtended> reportData = WeAssistRegistersHelper.GetReportWeAssistInfo(reportValues);

            switch (_saveType)
            {
                case SaveType.CSVFile:
                    // Writes to the path the user chose in saveBtn_Click. That path is still held
                    // by saveFileDialog because the dialog instance is reused.
                    FileHelper.CreateCSVReportFileExtended(saveFileDialog.FileName, "Title", reportData);

                    // Invoke needs a window handle. Without one, the file is still written but no
                    // confirmation is shown.
                    if (IsHandleCreated)
                    {
                        Invoke(new Action(() =>
                        {
                            ShowNotificationDialog("The report has been saved as csv file.");
                        }));
                    }
                    break;
                case SaveType.CSVEmail:
                    // The email attachment is written next to the executing assembly under
                    // report_file_name, so each emailed report reuses the same path.
                    string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), report_file_name);
                    FileHelper.CreateCSVReportFileExtended(filePath, "Title", reportData);
                    // The file is deleted and the user notified only when sending reports success.
                    // When sending fails, the file stays where it is and no message is shown.
                    if (EmailHelper.SendEmailReport(filePath, "OneConnect™ for Microsoft Windows Integral assist report"))
                    {
                        File.Delete(filePath);

                        Invoke(new Action(() =>
                        {
                            ShowNotificationDialog("The report has been sent to email.");
                        }));
                    }
                    break;
            }
        }

        /// <summary>
        /// Queues the progress update on the UI thread and returns immediately, so it can be called
        /// from any thread. BeginInvoke requires that the control's handle already exists.
        /// </summary>
        public void UpdateReadReportProgress(int progressValue)
        {
            BeginInvoke(new Action(() => readProgressDialog.UpdateProgress(progressValue)));
        }

        /// <summary>
        /// Handles a register read that failed. It writes data.Value as-is, with none of the unit
        /// suffixes that UpdateData adds, into the same row that UpdateData would use, and attaches
        /// errorName as that row's tooltip. Exceptions are logged rather than thrown, so one bad
        /// value cannot stop the caller's read loop.
        /// </summary>
        public void UpdateErrorData(WeAssistReportData data, string errorName)
        {
            try
            {
                switch (data.DataType)
                {
                    // A failed AssistMode read cannot be decoded, so every LED in both panels goes
                    // back to its Normal start state. The indicator keeps the colour from the last
                    // decoded value but loses its text.
                    case WeAssistDataType.AssistMode:
                        assistStatusControl.AddLedInfo("Directional lock", LedStatus.Normal, 1, GlobalUI.FontsManager.Lato11);
                        assistStatusControl.AddLedInfo("External hardware signal", LedStatus.Normal, 2, GlobalUI.FontsManager.Lato11);
                        assistStatusControl.AddLedInfo("Movement", LedStatus.Normal, 3, GlobalUI.FontsManager.Lato11);
                        assistStatusControl.AddLedInfo("System Enable", LedStatus.Normal, 4, GlobalUI.FontsManager.Lato11);
                        assistStatusControl.AddLedInfo("Error", LedStatus.Normal, 5, GlobalUI.FontsManager.Lato11);

                        lockStateControl.AddLedInfo("Directional lock", LedStatus.Normal, 1, GlobalUI.FontsManager.Lato11);
                        lockStateControl.AddLedInfo("Free lock", LedStatus.Normal, 2, GlobalUI.FontsManager.Lato11);
                        lockStateControl.AddLedInfo("Total lock", LedStatus.Normal, 3, GlobalUI.FontsManager.Lato11);

                        assistStatusControl.UpdateStatusIndicator(_errorStatusColor, "", GlobalUI.FontsManager.Lato11);
                        break;
                    // Clears the indicator text but keeps the colour. _errorCode itself is not
                    // touched, so the next successful AssistMode with the error bit set shows the
                    // old code again.
                    case WeAssistDataType.DEC:
                        assistStatusControl.UpdateStatusIndicator(_errorStatusColor, "", GlobalUI.FontsManager.Lato11);
                        break;
                    case WeAssistDataType.CasterSerialNumber:
                        // The label and row index match the constructor, for example row 1 for the
                        // serial number. The tooltip index must match the same row.
                        serviceDataControl.AddInfo("Castor serial number.", "{0}", data.Value, 1, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(1, errorName);
                        break;
                    case WeAssistDataType.SwNumber:
                        serviceDataControl.AddInfo("AC SW no.", "{0}", data.Value, 2, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(2, errorName);
                        break;
                    case WeAssistDataType.SwNumberVerMajor:
                        serviceDataControl.AddInfo("AC SW no. major revision", "{0}", data.Value, 3, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(3, errorName);
                        break;
                    case WeAssistDataType.SwNumberVerMinor:
                        serviceDataControl.AddInfo("AC SW no. minor revision", "{0}", data.Value, 4, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(4, errorName);
                        break;
                    case WeAssistDataType.MCSwNumber:
                        serviceDataControl.AddInfo("MC SW no.", "{0}", data.Value, 6, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(6, errorName);
                        break;
                    case WeAssistDataType.MCSwNumberVerMajor:
                        serviceDataControl.AddInfo("MC SW no. major revision", "{0}", data.Value, 7, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(7, errorName);
                        break;
                    case WeAssistDataType.MCSwNumberVerMinor:
                        serviceDataControl.AddInfo("MC SW no. minor revision", "{0}", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        serviceDataControl.AddToolTip(8, errorName);
                        break;
                    // Unlike UpdateData, no unit is added to live values here, so the row shows
                    // only whatever data.Value holds.
                    case WeAssistDataType.Speed:
                        liveDataControl.AddInfo("Speed", "{0}", data.Value, 2, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(2, errorName);
                        break;
                    case WeAssistDataType.Incline:
                        liveDataControl.AddInfo("Incline", "{0}", data.Value, 3, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(3, errorName);
                        break;
                    case WeAssistDataType.Assist:
                        liveDataControl.AddInfo("Assist level", "{0}", data.Value, 4, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(4, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister0:
                        liveDataControl.AddInfo("0-1 °", "{0}", data.Value, 7, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(7, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister1:
                        liveDataControl.AddInfo("1-2 °", "{0}", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(8, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister2:
                        liveDataControl.AddInfo("2-3 °", "{0}", data.Value, 9, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(9, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister3:
                        liveDataControl.AddInfo("3-4 °", "{0}", data.Value, 10, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(10, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister4:
                        liveDataControl.AddInfo("4-5 °", "{0}", data.Value, 11, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(11, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister5:
                        liveDataControl.AddInfo("5-6 °", "{0}", data.Value, 12, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(12, errorName);
                        break;
                    case WeAssistDataType.DistanceRegister6:
                        liveDataControl.AddInfo("Over 6 °", "{0}", data.Value, 13, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(13, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister0:
                        liveDataControl.AddInfo("0-1 km/h", "{0}", data.Value, 16, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(16, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister1:
                        liveDataControl.AddInfo("1-2 km/h", "{0}", data.Value, 17, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(17, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister2:
                        liveDataControl.AddInfo("2-3 km/h", "{0}", data.Value, 18, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(18, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister3:
                        liveDataControl.AddInfo("3-4 km/h", "{0}", data.Value, 19, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(19, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister4:
                        liveDataControl.AddInfo("4-5 km/h", "{0}", data.Value, 20, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(20, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister5:
                        liveDataControl.AddInfo("5-6 km/h", "{0}", data.Value, 21, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(21, errorName);
                        break;
                    case WeAssistDataType.AssistSpeedRegister6:
                        liveDataControl.AddInfo("6+ km/h", "{0}", data.Value, 22, GlobalUI.FontsManager.Lato11, false);
                        liveDataControl.AddToolTip(22, errorName);
                        break;
                    // data.Units is not appended on this path, so usage rows show the bare value
                    // together with the tooltip.
                    case WeAssistDataType.DistanceReset:
                        usageDataControl.AddInfo("Distance since reset", "{0}", data.Value, 2, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(2, errorName);
                        break;
                    case WeAssistDataType.DistanceTotal:
                        usageDataControl.AddInfo("Distance total", "{0}", data.Value, 3, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(3, errorName);
                        break;
                    case WeAssistDataType.AssistDistanceReset:
                        usageDataControl.AddInfo("Assistance distance since reset", "{0}", data.Value, 4, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(4, errorName);
                        break;
                    case WeAssistDataType.AssistedDistanceTotal:
                        usageDataControl.AddInfo("Assistance distance total", "{0}", data.Value, 5, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(5, errorName);
                        break;
                    case WeAssistDataType.AssistDistanceForwards:
                        usageDataControl.AddInfo("Assistance distance forwards", "{0}", data.Value, 6, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(6, errorName);
                        break;
                    case WeAssistDataType.AssistDistanceBackwards:
                        usageDataControl.AddInfo("Assistance distance backwards", "{0}", data.Value, 7, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(7, errorName);
                        break;
                    case WeAssistDataType.AssistSessions:
                        usageDataControl.AddInfo("Assist sessions counter", "{0}", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(8, errorName);
                        break;
                    case WeAssistDataType.DirectionalLock:
                        usageDataControl.AddInfo("Directional lock", "{0}", data.Value, 11, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(11, errorName);
                        break;
                    case WeAssistDataType.Neutral:
                        usageDataControl.AddInfo("Neutral", "{0}", data.Value, 12, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(12, errorName);
                        break;
                    case WeAssistDataType.TotalLock:
                        usageDataControl.AddInfo("Total lock", "{0}", data.Value, 13, GlobalUI.FontsManager.Lato11, false);
                        usageDataControl.AddToolTip(13, errorName);
                        break;
                }
            }
            catch (Exception ex)
            {
                SDTLogger.Debug(string.Format("WeAssist: UpdateErrorData Exception: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Handles a successful register read by writing the value into the panel row for its data
        /// type. AssistMode is decoded bit by bit into LEDs and a status colour, and DEC supplies
        /// the error code shown beside that colour. Status, GravityCompensation and any unlisted
        /// type are accepted but change nothing. Exceptions are logged rather than thrown.
        /// </summary>
        public void UpdateData(WeAssistReportData data)
        {
            try
            {
                switch (data.DataType)
                {
                    case WeAssistDataType.AssistMode:
                        // The pattern needs at least one character and allows only 0 and 1. An
                        // empty string or any other character skips the whole case and leaves
                        // LEDs, colour and indicator exactly as they were.
                        string pattern = @"^[01]+$"; // Regex to check for valid binary string

                        if (System.Text.RegularExpressions.Regex.IsMatch(data.Value, pattern))
                        {
                            // Convert binary string to an integer
                            int assistMode = Convert.ToInt32(data.Value, 2);

                            // 1: System enable
                            bool systemEnabled = (assistMode & (1 << 0)) != 0;

                            // 2: Directional lock selected
                            bool directionalLockSelected = (assistMode & (1 << 1)) != 0;

                            // 3: Total lock selected
                            bool totalLockSelected = (assistMode & (1 << 2)) != 0;

                            // Not a bit of its own: free lock counts as selected only when neither
                            // bit 1 nor bit 2 is set. For example, "1" (value 1) gives free lock
                            // true, and "10" (value 2) gives false.
                            bool freeLockSelected = !directionalLockSelected && !totalLockSelected;

                            // 4: Movement present
                            bool movementPresent = (assistMode & (1 << 3)) != 0;

                            // 5: Hardware signal input OK
                            bool hardwareSignalOk = (assistMode & (1 << 4)) != 0;

                            // 6: Error
                            _error = ((assistMode & (1 << 5)) != 0);

                            // Colour priority, checked in order: red when the error bit is set;
                            // green when all four of enable, directional lock, movement and
                            // hardware signal are set; gold when at least one of them is set;
                            // transparent otherwise. Worked values: "11011" = 27 sets bits 0, 1, 3
                            // and 4, giving green. "1" gives gold. "0" stays transparent. "100111"
                            // = 39 has bit 5 set, giving red. The single & on bools evaluates both
                            // sides but gives the same result as &&.
                            _errorStatusColor = Color.Transparent;
                            if (_error)
                            {
                                _errorStatusColor = System.Drawing.Color.Red;
                            }
                            else if (systemEnabled & directionalLockSelected & movementPresent & hardwareSignalOk)
                            {
                                _errorStatusColor = System.Drawing.Color.FromArgb(0, 176, 80);
                            }
                            else if (systemEnabled || directionalLockSelected || movementPresent || hardwareSignalOk)
                            {
                                _errorStatusColor = System.Drawing.Color.Gold;
                            }


                            // Update UI elements
                            assistStatusControl.AddLedInfo("Directional lock", directionalLockSelected ? LedStatus.Normal : LedStatus.Off, 1, GlobalUI.FontsManager.Lato11);
                            assistStatusControl.AddLedInfo("External hardware signal", hardwareSignalOk ? LedStatus.Normal : LedStatus.Off, 2, GlobalUI.FontsManager.Lato11);
                            assistStatusControl.AddLedInfo("Movement", movementPresent ? LedStatus.Normal : LedStatus.Off, 3, GlobalUI.FontsManager.Lato11);
                            assistStatusControl.AddLedInfo("System Enable", systemEnabled ? LedStatus.Normal : LedStatus.Off, 4, GlobalUI.FontsManager.Lato11);
                            assistStatusControl.AddLedInfo("Error", _error ? LedStatus.Error : LedStatus.Off, 5, GlobalUI.FontsManager.Lato11);

                            // More than one lock selected puts all three lock LEDs into Error.
                            // Because freeLockSelected is false whenever either other lock is
                            // selected, this branch is taken only when bits 1 and 2 are both set.
                            // For example, "110" = 6 or 39 leads here, while 2 or 4 does not.
                            if ((totalLockSelected & directionalLockSelected) ||
                                (totalLockSelected & freeLockSelected) ||
                                (directionalLockSelected & freeLockSelected) ||
                                (totalLockSelected & freeLockSelected & directionalLockSelected))
                            {
                                lockStateControl.AddLedInfo("Directional lock", LedStatus.Error, 1, GlobalUI.FontsManager.Lato11);
                                lockStateControl.AddLedInfo("Free lock", LedStatus.Error, 2, GlobalUI.FontsManager.Lato11);
                                lockStateControl.AddLedInfo("Total lock", LedStatus.Error, 3, GlobalUI.FontsManager.Lato11);
                            }
                            else
                            {
                                // Exactly one of the three LEDs is Normal here. For example, "0"
                                // lights only Free lock, and "100" = 4 lights only Total lock.
                                lockStateControl.AddLedInfo("Directional lock", directionalLockSelected ? LedStatus.Normal : LedStatus.Off, 1, GlobalUI.FontsManager.Lato11);
                                lockStateControl.AddLedInfo("Free lock", freeLockSelected ? LedStatus.Normal : LedStatus.Off, 2, GlobalUI.FontsManager.Lato11);
                                lockStateControl.AddLedInfo("Total lock", totalLockSelected ? LedStatus.Normal : LedStatus.Off, 3, GlobalUI.FontsManager.Lato11);
                            }

                            // With the error bit clear, the stored code is emptied so that a stale
                            // DEC text is not shown next to a non-red colour. With the bit set,
                            // the last DEC code stays visible.
                            if (!_error) _errorCode = "";
                            assistStatusControl.UpdateStatusIndicator(_errorStatusColor, _errorCode, GlobalUI.FontsManager.Lato11);
                        }
                        break;
                    case WeAssistDataType.DEC:

                        // DEC supplies only the text. It is painted with the colour from the last
                        // AssistMode decode, or with Transparent if no AssistMode has been decoded
                        // yet.
                        _errorCode = data.Value;

                        assistStatusControl.UpdateStatusIndicator(_errorStatusColor, _errorCode, GlobalUI.FontsManager.Lato11);
                        break;
                    case WeAssistDataType.CasterSerialNumber:
                        serviceDataControl.AddInfo("Castor serial number.", "{0}", data.Value, 1, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.SwNumber:
                        serviceDataControl.AddInfo("AC SW no.", "{0}", data.Value, 2, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.SwNumberVerMajor:
                        serviceDataControl.AddInfo("AC SW no. major revision", "{0}", data.Value, 3, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.SwNumberVerMinor:
                        serviceDataControl.AddInfo("AC SW no. minor revision", "{0}", data.Value, 4, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.MCSwNumber:
                        serviceDataControl.AddInfo("MC SW no.", "{0}", data.Value, 6, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.MCSwNumberVerMajor:
                        serviceDataControl.AddInfo("MC SW no. major revision", "{0}", data.Value, 7, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.MCSwNumberVerMinor:
                        serviceDataControl.AddInfo("MC SW no. minor revision", "{0}", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.Speed:
                        // For the three live readings, the unit is part of the format string given
                        // to the row, not part of data.Value.
                        liveDataControl.AddInfo("Speed", "{0} km/h", data.Value, 2, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.Incline:
                        liveDataControl.AddInfo("Incline", "{0} °", data.Value, 3, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.Assist:
                        liveDataControl.AddInfo("Assist level", "{0} Nm", data.Value, 4, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister0:
                        // Incline-bucket distances also carry their unit in the format string,
                        // which here is metres.
                        liveDataControl.AddInfo("0-1 °", "{0} m", data.Value, 7, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister1:
                        liveDataControl.AddInfo("1-2 °", "{0} m", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister2:
                        liveDataControl.AddInfo("2-3 °", "{0} m", data.Value, 9, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister3:
                        liveDataControl.AddInfo("3-4 °", "{0} m", data.Value, 10, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister4:
                        liveDataControl.AddInfo("4-5 °", "{0} m", data.Value, 11, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister5:
                        liveDataControl.AddInfo("5-6 °", "{0} m", data.Value, 12, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceRegister6:
                        liveDataControl.AddInfo("Over 6 °", "{0} m", data.Value, 13, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister0:
                        // The speed-bucket rows get a bare "{0}" format, so they show data.Value
                        // with no unit added.
                        liveDataControl.AddInfo("0-1 km/h", "{0}", data.Value, 16, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister1:
                        liveDataControl.AddInfo("1-2 km/h", "{0}", data.Value, 17, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister2:
                        liveDataControl.AddInfo("2-3 km/h", "{0}", data.Value, 18, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister3:
                        liveDataControl.AddInfo("3-4 km/h", "{0}", data.Value, 19, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister4:
                        liveDataControl.AddInfo("4-5 km/h", "{0}", data.Value, 20, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister5:
                        liveDataControl.AddInfo("5-6 km/h", "{0}", data.Value, 21, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSpeedRegister6:
                        liveDataControl.AddInfo("6+ km/h", "{0}", data.Value, 22, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceReset:
                        // The usage distances join the value and data.Units into one string and
                        // pass it through a bare "{0}". For example, "150" and "m" give "150 m".
                        usageDataControl.AddInfo("Distance since reset", "{0}", data.Value + " " + data.Units, 2, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DistanceTotal:
                        usageDataControl.AddInfo("Distance total", "{0}", data.Value + " " + data.Units, 3, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistDistanceReset:
                        usageDataControl.AddInfo("Assistance distance since reset", "{0}", data.Value + " " + data.Units, 4, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistedDistanceTotal:
                        usageDataControl.AddInfo("Assistance distance total", "{0}", data.Value + " " + data.Units, 5, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistDistanceForwards:
                        usageDataControl.AddInfo("Assistance distance forwards", "{0}", data.Value + " " + data.Units, 6, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistDistanceBackwards:
                        usageDataControl.AddInfo("Assistance distance backwards", "{0}", data.Value + " " + data.Units, 7, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.AssistSessions:
                        // Counters are plain numbers, so neither a unit nor Units is added.
                        usageDataControl.AddInfo("Assist sessions counter", "{0}", data.Value, 8, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.DirectionalLock:
                        usageDataControl.AddInfo("Directional lock", "{0}", data.Value, 11, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.Neutral:
                        usageDataControl.AddInfo("Neutral", "{0}", data.Value, 12, GlobalUI.FontsManager.Lato11, false);
                        break;
                    case WeAssistDataType.TotalLock:
                        usageDataControl.AddInfo("Total lock", "{0}", data.Value, 13, GlobalUI.FontsManager.Lato11, false);
                        break;
                    // These types reach this method but have no row in any panel, so they are
                    // ignored on purpose.
                    case WeAssistDataType.Status:
                        break;
                    case WeAssistDataType.GravityCompensation:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                SDTLogger.Debug(string.Format("WeAssist: UpdateData Exception: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Stops the service panel unconditionally, as well as the tracked panels. The tracking
        /// fields are not cleared, so a later stop or read call stops the same panels again.
        /// </summary>
        public void StopReadingData()
        {
            serviceDataControl?.StopBlinking();
            updatingControl?.StopBlinking();
            updatingControl2?.StopBlinking();
            updatingControl3?.StopBlinking();
        }

        /// <summary>
        /// Called before a register is read. It stops whatever the previous read left blinking,
        /// records which panel or panels it is about to animate, and starts blinking the row the
        /// value will be written to. The row numbers must match those in UpdateData and
        /// UpdateErrorData.
        /// </summary>
        internal void StartReadRegister(WeAssistDataType dataType)
        {
            updatingControl?.StopBlinking();
            updatingControl2?.StopBlinking();
            updatingControl3?.StopBlinking();

            // Each case assigns updatingControl and sets the unused trackers to null, so the next
            // stop call does not touch a panel that is no longer animated by this read.
            switch (dataType)
            {
                case WeAssistDataType.CasterSerialNumber:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(1, 1);
                    break;
                case WeAssistDataType.SwNumber:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(2, 1);
                    break;
                case WeAssistDataType.SwNumberVerMajor:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(3, 1);
                    break;
                case WeAssistDataType.SwNumberVerMinor:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(4, 1);
                    break;
                case WeAssistDataType.MCSwNumber:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(6, 1);
                    break;
                case WeAssistDataType.MCSwNumberVerMajor:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(7, 1);
                    break;
                case WeAssistDataType.MCSwNumberVerMinor:
                    updatingControl = serviceDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    serviceDataControl?.StartBlinkValue(8, 1);
                    break;
                // AssistMode feeds two panels, so column 0 of both the status LEDs and the lock
                // LEDs blinks. Both panels are tracked so that they can be stopped later.
                case WeAssistDataType.AssistMode:
                    updatingControl = assistStatusControl;
                    assistStatusControl?.StartBlinkAllColumn(0);
                    updatingControl2 = lockStateControl;
                    lockStateControl?.StartBlinkAllColumn(0);
                    updatingControl3 = null;
                    break;
                // DEC only changes the indicator text, so the indicator blinks rather than a row.
                case WeAssistDataType.DEC:
                    updatingControl = assistStatusControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    assistStatusControl?.StartBlinkIndicatorValue();
                    break;
                case WeAssistDataType.Speed:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(2, 1);
                    break;
                case WeAssistDataType.Incline:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(3, 1);
                    break;
                case WeAssistDataType.Assist:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(4, 1);
                    break;
                case WeAssistDataType.DistanceRegister0:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(7, 1);
                    break;
                case WeAssistDataType.DistanceRegister1:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(8, 1);
                    break;
                case WeAssistDataType.DistanceRegister2:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(9, 1);
                    break;
                case WeAssistDataType.DistanceRegister3:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(10, 1);
                    break;
                case WeAssistDataType.DistanceRegister4:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(11, 1);
                    break;
                case WeAssistDataType.DistanceRegister5:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(12, 1);
                    break;
                case WeAssistDataType.DistanceRegister6:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(13, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister0:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(16, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister1:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(17, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister2:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(18, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister3:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(19, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister4:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(20, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister5:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(21, 1);
                    break;
                case WeAssistDataType.AssistSpeedRegister6:
                    updatingControl = liveDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    liveDataControl?.StartBlinkValue(22, 1);
                    break;
                case WeAssistDataType.DistanceReset:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(2, 1);
                    break;
                case WeAssistDataType.DistanceTotal:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(3, 1);
                    break;
                case WeAssistDataType.AssistDistanceReset:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(4, 1);
                    break;
                case WeAssistDataType.AssistedDistanceTotal:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(5, 1);
                    break;
                case WeAssistDataType.AssistDistanceForwards:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(6, 1);
                    break;
                case WeAssistDataType.AssistDistanceBackwards:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(7, 1);
                    break;
                case WeAssistDataType.AssistSessions:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(8, 1);
                    break;
                case WeAssistDataType.DirectionalLock:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(11, 1);
                    break;
                case WeAssistDataType.Neutral:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(12, 1);
                    break;
                case WeAssistDataType.TotalLock:
                    updatingControl = usageDataControl;
                    updatingControl2 = null;
                    updatingControl3 = null;
                    usageDataControl?.StartBlinkValue(13, 1);
                    break;
                // For any unlisted type, including Status and GravityCompensation, the previous
                // blinking has already been stopped and the trackers keep their old references.
                // Nothing new blinks.
                default:
                    break;
            }
        }

        /// <summary>
        /// Disposes the component container, if one was created, before the base control releases
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the title label, the info label and the save-file dialog, and sets the tab's
        /// size and scrolling. The constructor calls this first because it then restyles
        /// titleLabel, and saveBtn_Click and SaveReportData rely on saveFileDialog existing.
        /// SuspendLayout and ResumeLayout bracket the setup so that layout runs once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            titleLabel = new Label();
            labelInfo = new Label();
            saveFileDialog = new SaveFileDialog();
            SuspendLayout();

            titleLabel.AutoSize = true;
            titleLabel.Location = new Point(22, 17);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(67, 13);
            titleLabel.TabIndex = 0;
            titleLabel.Text = "WeAssist™ - Integral assist";

            AutoScroll = true;
            Controls.Add(labelInfo);
            Controls.Add(titleLabel);
            Name = "WeelView";
            Size = new Size(530, 87);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
