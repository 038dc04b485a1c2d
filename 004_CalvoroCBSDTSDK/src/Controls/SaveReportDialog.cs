/*
 * A borderless modal dialog with one radio button per requested SaveType plus a Cancel button.
 * Selecting a radio button records its SaveType in CurrentSaveType and sets DialogResult to OK,
 * which closes the dialog and ends the caller's ShowDialog; Cancel returns DialogResult.Cancel.
 * The buttons are stacked vertically, and the dialog is resized to fit however many there are.
 */
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class SaveReportDialog:BaseDialog
    {
        public event EventHandler<CustomEventArgs<SaveType>> OnSaveEvent;

        private Dictionary<SaveType, CustomRadioButton> saveButtons;
        private const int HeightBetweenBtn = 35;
        private const int FirstBtnY = 20;
        private const int BtnX = 15;
        public SaveType CurrentSaveType { get; set; }

        /// <summary>
        /// Each SaveType passed to the constructor needs an entry here; otherwise the lookup in
        /// InitSaveRadioButtons throws.
        /// </summary>
        private readonly Dictionary<SaveType, string> ButtonsText = new Dictionary<SaveType, string>
        {
            {SaveType.PDFFile, "Save as PDF"},
            {SaveType.CSVFile, "Save as CSV"},
            {SaveType.PDFEmail, "Send to Email as PDF"},
            {SaveType.CSVEmail, "Send to Email as CSV" }                        
        };
        public SaveReportDialog(SaveType[] saveTypes) 
        { 
            InitializeComponent();
            InitButton("Cancel", DialogResult.Cancel, false);
            InitSaveRadioButtons(saveTypes);
            // PDFFile stays the value until a button is selected, so it is also what a cancelled
            // dialog reports.
            CurrentSaveType = SaveType.PDFFile;
        }

        private void radioButton_Selected(object? sender, EventArgs e)
        {
            if(sender is CustomRadioButton selectedBtn)
            {
                // Finds the button's SaveType by reference; if no entry matches, FirstOrDefault
                // returns the enum's default value.
                CurrentSaveType = saveButtons.Where(s => s.Value == selectedBtn).Select(s => s.Key).FirstOrDefault();
                DialogResult = DialogResult.OK;
            }
        }
        private void OnClickRadioBtn(SaveType type)
        {
            if (OnSaveEvent is not null)
            {
                OnSaveEvent(this, new CustomEventArgs<SaveType>(type));
            }
        }
        protected virtual void InitSaveRadioButtons(SaveType [] saveTypes)
        {
            var yPos = FirstBtnY;
            saveButtons = new Dictionary<SaveType, CustomRadioButton>();

            foreach (var type in saveTypes)
            {
                var radioButton = new CustomRadioButton();
                // Each type may appear only once; a repeated type makes Dictionary.Add throw.
                saveButtons.Add(type, radioButton);
                radioButton.Font = FontsManager.Lato9;
                radioButton.AutoSize = true;
                radioButton.Location = new Point(BtnX, yPos);
                radioButton.Name = type.ToString();
                radioButton.OptionText = ButtonsText[type];
                radioButton.Selected = false;
                radioButton.ButtonSelected += radioButton_Selected;
                Controls.Add(radioButton);
                yPos += HeightBetweenBtn;
            }
            // Example: three types leave yPos at 20 + 3×35 = 125, so 190 is passed to ResizeDialog
            // along with the current width.
            ResizeDialog(Width, yPos+65);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in Controls)
                {
                    var childControl = child as Control;
                    if(childControl is CustomRadioButton)
                    {
                        (childControl as CustomRadioButton).ButtonSelected -= radioButton_Selected;
                    }
                    childControl.Dispose();
                }
                Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.BackColor = ControlConstants.WindowColor;
            this.ClientSize = new System.Drawing.Size(282, 165);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SaveReportDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Form1";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
