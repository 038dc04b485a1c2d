/*
 * A tab control that collects report rows from its tabs and lets the user save them as a PDF or
 * CSV file or send them by email as a PDF. The Save button starts disabled and is enabled once
 * each counted IDataFilled tab has raised DataFilled; while it is disabled, hovering near it shows
 * a tooltip. A click opens SaveReportDialog and asks for a path where needed. It then raises
 * SaveReport with the rows and an action that writes the file; the control never runs that action
 * itself, so a subscriber must invoke it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ReportTabControl : CalvoroTabControl
    {
        private RoundedButton saveBtn;
        private Panel _savePanel;
        private const int SaveButtonGap = 20;
        private ToolTip _saveBtnToolTip = new ToolTip();
        /// <summary>
        /// Count of added tabs that implement IDataFilled; Save is enabled when filledDataTabs
        /// reaches this count.
        /// </summary>
        private int tabWithDataFillCount;
        private int filledDataTabs;
        private string _emailReportSubject;
        private string _fileName;

        private SaveFileDialog saveFileDialog;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Carries the report rows and a file-writing action; handlers decide whether and when the
        /// action runs.
        /// </summary>
        public event EventHandler<CustomEventArgsWith2Params<List<ReportData>, Action>> SaveReport;

        /// <summary>
        /// InitializeComponent must run first because it creates saveFileDialog; Initialize runs
        /// before the subject and file name are stored, so an override of Initialize sees them as
        /// null.
        /// </summary>
        public ReportTabControl(string emailReportSubject, string filename)
        {
            InitializeComponent();
            Initialize();
            _emailReportSubject = emailReportSubject;
            _fileName = filename;
        }
        protected virtual void Initialize()
        {
            saveBtn = new RoundedButton("Save", FontsManager.Lato11, Resources.Save_Symbol_White)
            {
                Enabled = false
            };
            _saveBtnToolTip.InitialDelay = 0;
            saveBtn.Click += OnSaveBtnClick;

            _savePanel = new Panel { Name = "savePanel"};
            _savePanel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            _savePanel.Controls.Add(saveBtn);
            _savePanel.MouseEnter += OnSaveAreaMousEnter;
            _savePanel.MouseLeave += OnSaveAreaMouseLeave;
            
            // The panel is 3 pixels larger than the button in each dimension, so the hover
            // handlers on the panel fire around the button's edge.
            _savePanel.Width = saveBtn.Width+3;
            _savePanel.Height = saveBtn.Height+3;
            MainPanel.Controls.Add(_savePanel);
            // Puts the panel SaveButtonGap pixels in from MainPanel's bottom-right corner; the
            // Right|Bottom anchor keeps it there when MainPanel is resized.
            _savePanel.Location = new Point(MainPanel.Width - SaveButtonGap - saveBtn.Width - 1, MainPanel.Height - SaveButtonGap - saveBtn.Height - 1);
        }

        public override void AddTab(string name, Control tab)
        {
            base.AddTab(name,tab);
            // Only tabs that implement IDataFilled are subscribed and counted toward enabling
            // Save.
            if (tab is IDataFilled dataFilledTab)
            {
                dataFilledTab.DataFilled += OnDataFilled;
                tabWithDataFillCount++;
            }
        }

        private void OnSaveAreaMousEnter(object? sender, EventArgs e)
        {
            // The tooltip appears only while the button is disabled, placed just below it.
            if (!saveBtn.Enabled)
                _saveBtnToolTip.Show("The data is loading", saveBtn, saveBtn.Location.X, saveBtn.Location.Y + saveBtn.Height + 2);
        }
        private void OnSaveAreaMouseLeave(object? sender, EventArgs e)
        {
            _saveBtnToolTip.Hide(saveBtn);
        }
        private void OnDataFilled(object? sender, EventArgs e)
        {
            filledDataTabs++;
            // Example: with three counted tabs, the third DataFilled event brings the counter to 3
            // and enables Save; later events leave it at or above the count.
            if(filledDataTabs >= tabWithDataFillCount)
            {
                saveBtn.SetEnabled(true);
            }
        }

        private void OnSaveBtnClick(object sender, EventArgs e)
        {
            SaveReportDialog saveDialog = new SaveReportDialog(new SaveType[] { SaveType.PDFFile, SaveType.CSVFile, SaveType.PDFEmail });
            // Rows are gathered before the dialog opens, so every branch below uses this same
            // list.
            var dataList = GetDataList();
            if (saveDialog.ShowDialog(this) == DialogResult.OK)
            {
                switch (saveDialog.CurrentSaveType)
                {
                    case SaveType.PDFFile:
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.DefaultExt = "pdf";
                        saveFileDialog.FileName = _fileName + ".pdf";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The lambda reads saveFileDialog.FileName when the action runs, not
                            // when it is created.
                            var action = new Action(() => FileHelper.CreatePDFReportFile(saveFileDialog.FileName, Title, dataList));
                            OnSaveReport(dataList, action);
                            // The message appears as soon as the event returns, whether or not any
                            // handler ran the action.
                            MessageBox.Show("The report has been saved as pdf file.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        break;
                    case SaveType.CSVFile:
                        saveFileDialog.AddExtension = true;
                        saveFileDialog.DefaultExt = "csv";
                        saveFileDialog.FileName = _fileName + ".csv";
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            var action = new Action(() => FileHelper.CreateCSVReportFile(saveFileDialog.FileName, Title, dataList));
                            OnSaveReport(dataList, action);
                            MessageBox.Show("The report has been saved as csv file.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        break;
                    case SaveType.PDFEmail:
                        // Example: with _fileName "Report" the PDF path is the assembly's folder
                        // plus "\Report.pdf"; no file dialog is shown on this branch.
                        string fullPDFPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + _fileName + ".pdf";
                        var action2 = new Action(() => FileHelper.CreatePDFReportFile(fullPDFPath, Title, dataList));
                        OnSaveReport(dataList, action2);
                        
                        // The PDF is deleted only when SendEmailReport returns true; otherwise it
                        // stays in the assembly folder.
                        if (EmailHelper.SendEmailReport(fullPDFPath, _emailReportSubject))
                        {
                            File.Delete(fullPDFPath);
                            MessageBox.Show("The report has been sent to email.");
                        }
                        break;
                    default:
                        break;
                }
                
            }
        }

        private void OnSaveReport(List<ReportData> reportData, Action saveDataAction) 
        { 

            // With no subscribers nothing is raised, so the action is never invoked.
            if (SaveReport is not null)
            {
                SaveReport(this, new CustomEventArgsWith2Params<List<ReportData>, Action>(reportData, saveDataAction));
            }
        }

        private List<ReportData> GetDataList()
        {
            var result = new List<ReportData>();
            // Rows are appended in Tabs.Values order, and tabs that do not implement IGetDataList
            // add nothing.
            foreach (var tab in Tabs.Values)
            {
                if (tab is IGetDataList dataList)
                {
                    result.AddRange(dataList.GetData());
                }
            }
            return result;
        }
        public void UpdateSaveButton(bool enable)
        {
            // Enabling works only after every counted tab has reported; with no IDataFilled tabs
            // both counts are zero, so enable=true always succeeds.
            if (enable && filledDataTabs == tabWithDataFillCount)
            {
                saveBtn.SetEnabled(enable);
                _saveBtnToolTip.Hide(saveBtn);
            }
            else if (!enable)
            {
                // Disabling resets the counter, so every counted tab must raise DataFilled again
                // before Save can be re-enabled.
                filledDataTabs = 0;
                saveBtn.SetEnabled(enable);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _savePanel.MouseEnter -= OnSaveAreaMousEnter;
                _savePanel.MouseLeave -= OnSaveAreaMouseLeave;
                foreach (var child in _savePanel.Controls)
                {
                    var childControl = child as Control;
                    if (childControl is RoundedButton)
                    {
                        (childControl as RoundedButton).Click -= OnSaveBtnClick;
                    }
                    childControl.Dispose();
                }
                _savePanel.Controls.Clear();

                // Loops over a copy because disposing a control removes it from its parent's
                // Controls collection, which would change the live collection while it is being
                // enumerated.
                foreach (var child in new System.Collections.ArrayList(MainPanel.Controls))
                {
                    var childControl = child as Control;
                    if (childControl is IDataFilled)
                    {
                        (childControl as IDataFilled).DataFilled -= OnDataFilled;
                    }
                    childControl.Dispose();
                }
                MainPanel.Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // ReportTabControl
            // 
            this.Name = "ReportTabControl";
            this.Size = new System.Drawing.Size(444, 327);
            this.ResumeLayout(false);

        }
    }
}
