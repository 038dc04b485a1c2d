/*
 * Builds modal yes/cancel confirmation dialogs and plain OK message dialogs on top of BaseDialog.
 * Each of the four preset kinds sets a size and a question, then adds a Yes radio option and a
 * Cancel button. Choosing Yes confirms at once, except for the overwrite question, which then
 * offers a Save button. The text constructor instead shows a given message with an OK button.
 */
using System;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class SaveDataDialog : BaseDialog
    {
        private DialogType type;

        public enum DialogType
        {
            SavedReport = 0,
            SureOverwright,
            ReplacedActuator,
            SureResetData
        }
		private System.ComponentModel.IContainer components = null;

        public DialogType Type
        {
            get => type;
            set
            {
                type = value;
                switch (value)
                {
                    case DialogType.SavedReport:
                        Width = 350;
                        Height = 170;
                        InitMessage("Have you saved the old Data as a report?");
                        InitYesRadioBtn();
                        InitButton("Cancel", DialogResult.Cancel);
                        break;
                    case DialogType.SureOverwright:
                        Width = 550;
                        Height = 170;
                        InitMessage("Are you sure you want to overwrite the old Data with the new Data?");
                        InitYesRadioBtn();
                        InitButton("Cancel", DialogResult.Cancel);
                        break;
                    case DialogType.ReplacedActuator:
                        Width = 300;
                        Height = 170;
                        InitMessage("Have you replaced the actuator?");
                        InitYesRadioBtn();
                        InitButton("Cancel", DialogResult.Cancel);
                        break;
                    case DialogType.SureResetData:
                        Width = 500;
                        Height = 170;
                        InitMessage("Are you sure that you will reset all actuator statistics?");
                        InitYesRadioBtn();
                        InitButton("Cancel", DialogResult.Cancel);
                        break;
                }
            }
        }

		public SaveDataDialog(DialogType type)
        {
            InitializeComponent();
            // Assigned through the property so the preset layout is applied after the component
            // container exists.
            Type = type;
        }

        public SaveDataDialog(string text, int width, int height)
        {
            InitializeComponent();
            Initialize(text, width, height);
        }

        protected virtual void Initialize(string text, int width, int height)
        {
            Width = width;
            Height = height;
            InitMessage(text);
            InitButton("Ok", DialogResult.OK);
        }

        protected virtual void InitYesRadioBtn()
        {
            CustomRadioButton yesBtn = new CustomRadioButton();
            yesBtn.AutoSize = true;
            // Centered on the whole dialog, so Width and Height must already be set. The 350x170
            // report question puts an option of size w by h at ((350 - w) / 2, (170 - h) / 2).
            yesBtn.Location = new System.Drawing.Point((Width - yesBtn.Width) / 2, (Height - yesBtn.Height) / 2);
            yesBtn.OptionText = "Yes";
            yesBtn.Selected = false;
            yesBtn.ButtonSelected += yesButton_Selected;
            yesBtn.Font = FontsManager.Lato10;
            Controls.Add(yesBtn);
        }

        public virtual void SetAdditionalText(string completeMsg)
        {
            InitAdditionalMessage(completeMsg);
        }

        private void yesButton_Selected(object sender, EventArgs e)
        {
            // Overwrite takes a second step: Yes only brings up a Save button that returns OK. For
            // the other kinds, setting DialogResult closes the modal dialog right away with OK.
            if (type == DialogType.SureOverwright)
            {
                InitButton("Save", DialogResult.OK);
            }
            else
                this.DialogResult = DialogResult.OK;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
			    // A copy of the list is walked because disposing a child removes it from Controls.
			    // The Yes option's handler is unhooked before it is disposed.
			    foreach (var c in new System.Collections.ArrayList(Controls))
			    {
			        var cntrl = c as Control;
			        if (cntrl is CustomRadioButton)
			        {
			            (cntrl as CustomRadioButton).ButtonSelected -= yesButton_Selected;
			        }
                    cntrl?.Dispose();
			    }

                Controls.Clear();
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
    }
}
