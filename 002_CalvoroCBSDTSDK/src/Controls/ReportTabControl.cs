/*
 * A tab control that collects report rows from its tabs and lets the user save them as a PDF or
 * CSV file or email them as a PDF. Tabs implementing IDataFilled are counted as they are added,
 * and each DataFilled event raises a second counter. Once that counter reaches the count, the Save
 * button is enabled. Clicking Save asks for a save type and gathers rows from tabs implementing
 * IGetDataList. The file writing is wrapped in an Action and handed to SaveReport subscribers;
 * this class never invokes it. UpdateSaveButton(false) resets the fill counter, so every tab must
 * report again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ReportTabControl : CalvoroTabControl
    {
        private RoundedButton saveBtn;
        private Panel _savePanel;
        /// <summary>
        /// Pixel margin between the save button and the bottom-right corner of MainPanel.
        /// </summary>
        private const int SaveButtonGap = 20;
        private readonly ToolTip _saveBtnToolTip = new ToolTip();
        public event EventHandler<CustomEventArgsWith2Params<List<ReportData>, Action>> SaveReport;
        /// <summary>
        /// Number of added tabs that implement IDataFilled, compared against filledDataTabs to
        /// decide when saving is allowed.
        /// </summary>
        private int tabWithDataFillCount;
        /// <summary>
        /// Counts DataFilled events, not distinct tabs: one tab firing twice counts twice.
        /// </summary>
        private int filledDataTabs;
        private string _emailReportSubject;
        private string _fileName;

        public ReportTabControl(string emailReportSubject, string filename)
        {
            InitializeComponent();
            Initialize();
            _emailReportSubject = emailReportSubject;
            _fileName = filename;
        }

        protected virtual void Initialize()
        {
            // The button starts disabled and is enabled only by OnDataFilled or UpdateSaveButton
            // once every counted tab has reported.
            saveBtn = new RoundedButton("Save", GlobalUI.FontsManager.Lato11, Resources.Save_Symbol_White) { Enabled = false };
            _saveBtnToolTip.InitialDelay = 0;
            saveBtn.Click += OnSaveBtnClick;
            _savePanel = new Panel() { Name = "savePanel" };
            _savePanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _savePanel.Controls.Add(saveBtn);
            // The tooltip handlers sit on the surrounding panel because a disabled WinForms button
            // does not receive mouse events itself.
            _savePanel.MouseEnter += OnSaveAreaMousEnter;
            _savePanel.MouseLeave += OnSaveAreaMouseLeave;
            _savePanel.Width = saveBtn.Width + 3;
            _savePanel.Height = saveBtn.Height + 3;
            MainPanel.Controls.Add(_savePanel);
            // Places the panel at the bottom-right corner. For example, with a 400x300 MainPanel
            // and a 100x40 button, the location is (400-20-100-1, 300-20-40-1) = (279, 239). The
            // anchor keeps it there on resize.
            _savePanel.Location = new Point(MainPanel.Width - SaveButtonGap - saveBtn.Width - 1, MainPanel.Height - SaveButtonGap - saveBtn.Height - 1);
        }

        public override void AddTab(string name, Control tab)
        {
            base.AddTab(name, tab);

            // A tab without IDataFilled adds nothing to the count. If no tab has IDataFilled, the
            // count stays 0, and only UpdateSaveButton(true) can enable saving.
            if (tab is IDataFilled dataFilledControl)
            {
                dataFilledControl.DataFilled += OnDataFilled;
                tabWithDataFillCount++;
            }
        }

        private void OnSaveAreaMousEnter(object sender, EventArgs e)
        {
            if (!saveBtn.Enabled)
            {
                _saveBtnToolTip.Show("The data is loading", saveBtn, saveBtn.Location.X, saveBtn.Location.Y + saveBtn.Height + 2);
            }
        }

        private void OnSaveAreaMouseLeave(object sender, EventArgs e)
        {
            _saveBtnToolTip.Hide(saveBtn);
        }

        private void OnDataFilled(object sender, EventArgs e)
        {
            filledDataTabs++;
            // Uses >= so that events arriving after the threshold keep the button enabled.
            if (filledDataTabs >= tabWithDataFillCount)
            {
                saveBtn.SetEnabled(true);
            }
        }

        private void OnSaveBtnClick(object sender, EventArgs e)
        {
            var saveReportDialog = new SaveReportDialog(new[] { SaveType.PDFFile, SaveType.CSVFile, SaveType.PDFEmail });

            // Rows are gathered before the dialog opens, so they reflect the tabs' state at the
            // moment of the click.
            List<ReportData> reportData = GetDataList();

            if (saveReportDialog.ShowDialog(this) == DialogResult.OK)
            {
                switch (saveReportDialog.CurrentSaveType)
                {
                    case SaveType.PDFFile:
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.DefaultExt = "pdf";
                        saveFileDialog.FileName = _fileName + ".pdf";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The lambda reads saveFileDialog.FileName when it runs, not when it
                            // is created.
                            Action action = () => FileHelper.CreatePDFReportFile(saveFileDialog.FileName, Title, reportData);
                            OnSaveReport(reportData, action);
                            MessageBox.Show("The report has been saved as pdf file.", "Info", MessageBoxButtons.OK, 
                                MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        break;

                    case SaveType.CSVFile:
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.DefaultExt = "csv";
                        saveFileDialog.FileName = _fileName + ".csv";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            Action action = () => FileHelper.CreateCSVReportFile(saveFileDialog.FileName, Title, reportData);
                            OnSaveReport(reportData, action);
                            MessageBox.Show("The report has been saved as csv file.", "Info", MessageBoxButtons.OK, 
                                MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        break;

                    case SaveType.PDFEmail:
                        // The emailed PDF is written next to the executing assembly under the
                        // configured file name.
                        string fullPDFPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _fileName + ".pdf");
                        Action saveDataAction = () => FileHelper.CreatePDFReportFile(fullPDFPath, Title, reportData);
                        OnSaveReport(reportData, saveDataAction);

                        // The email is sent right after the event returns, so the PDF exists only
                        // if a subscriber ran the action during the event. The file is deleted
                        // only when sending reports success; otherwise it stays on disk.
                        if (EmailHelper.SendEmailReport(fullPDFPath, _emailReportSubject))
                        {
                            System.IO.File.Delete(fullPDFPath);
                            MessageBox.Show("The report has been sent to email.");
                        }
                        break;
                }
            }
        }

        private void OnSaveReport(List<ReportData> reportData, Action saveDataAction)
        {
            // With no subscribers nothing happens, and no file is written.
            if (SaveReport != null)
                SaveReport.Invoke(this, new CustomEventArgsWith2Params<List<ReportData>, Action>(reportData, saveDataAction));
        }

        private List<ReportData> GetDataList()
        {
            // Rows are concatenated tab by tab in the order Tabs.Values yields them. Tabs without
            // IGetDataList contribute nothing.
            List<ReportData> dateList = new List<ReportData>();

            foreach (var tab in Tabs.Values)
            {
                if (tab is IGetDataList getData)
                    dateList.AddRange(getData.GetData());
            }

            return dateList;
        }

        /// <summary>
        /// Enabling takes effect only when every counted tab has reported. Disabling also zeroes
        /// filledDataTabs, so each tab must raise DataFilled again before saving is possible.
        /// </summary>
        public void UpdateSaveButton(bool enable)
        {
            if (enable && filledDataTabs == tabWithDataFillCount)
            {
                saveBtn.SetEnabled(enable);
                _saveBtnToolTip.Hide(saveBtn);
            }
            else if (!enable)
            {
                filledDataTabs = 0;
                saveBtn.SetEnabled(enable);
            }
        }

        #region IDisposable

        /// <summary>
        /// Unhooks this control's handlers from the child controls before disposing them, so
        /// disposed children keep no references back to this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _savePanel.MouseEnter -= OnSaveAreaMousEnter;
                _savePanel.MouseLeave -= OnSaveAreaMouseLeave;
                foreach (var c in _savePanel.Controls)
                {
                    Control control = c as Control;
                    if (control is RoundedButton)
                        (control as RoundedButton).Click -= OnSaveBtnClick;
                    control.Dispose();
                }
                _savePanel.Controls.Clear();
                // Enumerates a copy of MainPanel.Controls because disposing a control removes it
                // from its parent's collection, which would break iteration over the live
                // collection. _savePanel is itself one of these controls and is disposed here.
                foreach (var c in new System.Collections.ArrayList(MainPanel.Controls))
                {
                    Control control = c as Control;
                    if (control is IDataFilled)
                        (control as IDataFilled).DataFilled -= OnDataFilled;
                    control.Dispose();
                }
                MainPanel.Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Code generated by WinForm designer

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// One save dialog is shared by the PDF and CSV cases; each case sets its extension and
        /// default name before showing it.
        /// </summary>
        private SaveFileDialog saveFileDialog;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            this.Name = "ReportTabControl";
            this.Size = new System.Drawing.Size(444, 327);
            this.ResumeLayout(false);

        }

        #endregion
    }

    /// <summary>
    /// A named string value tagged with a BatteryDataType. Value is a property while Name and
    /// DataType are fields.
    /// </summary>
    public struct BatteryReportData
    {
        public string Name;
        public string Value { get; set; }
        public BatteryDataType DataType;

        public BatteryReportData(BatteryDataType dataType, string name, string value)
        {
            DataType = dataType;

            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// One name/value row of a report, as returned by tabs and passed to FileHelper for the PDF and
    /// CSV output.
    /// </summary>
    public struct ReportData
    {
        public string Name;
        public string Value;

        public ReportData(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
