/*
 * Shows a fixed-size dialog with a message, a progress bar and, optionally, a Cancel button. For
 * non-marquee bars, the caller passes percentages to UpdateProgress. It moves the bar and rewrites
 * the message as the text followed by the percentage. At 100 it starts a timer whose first tick
 * closes the dialog with DialogResult.Yes after 700 ms. Marquee bars only animate: their message
 * has no percentage and UpdateProgress ignores them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Dialog that represents plain progress
    /// </summary>
    public class ProgressDialog : BaseDialog
    {
        private ProgressBar progress;
        private RoundedButton cancelButton;

        private string progressText;
        private System.Windows.Forms.Timer closeTimer;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Ctor #1
        /// </summary>
        /// <param name="text">Text</param>
        public ProgressDialog(string text) : this(text, false, ProgressBarStyle.Continuous)
        {
        }

        /// <summary>
        /// Ctor #2
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="cancelAbility">Cancel ability flag</param>
        public ProgressDialog(string text, bool cancelAbility) : this(text, cancelAbility, ProgressBarStyle.Continuous)
        {
        }

        /// <summary>
        /// Ctor #3
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="cancelAbility">Cancel ability flag</param>
        /// <param name="style">Progress bar style</param>
        public ProgressDialog(string text, bool cancelAbility, ProgressBarStyle style)
        {
            // The text is kept so that each update can rebuild the message from it.
            this.progressText = text;

            InitializeComponent();

            // The size is set before the bar and button are created, because both are centred from
            // Width and Height.
            this.Width = 350;
            this.Height = 170;

            if(style == ProgressBarStyle.Marquee)
            {
                InitMessage(text);
            }
            else
            {
                // Non-marquee styles start the message at 0%, in the same format that
                // UpdateProgress writes later.
                InitMessage($"{text} {0}%");
            }
            InitProgressBar(style);
            if (cancelAbility)
            {
                InitCancelButton();
            }

            // add the closing timer
            this.closeTimer = new System.Windows.Forms.Timer();
            this.closeTimer.Interval = 700;
            closeTimer.Tick += CloseTimer_Tick;            
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Unhooking and stopping first makes the tick act only once, instead of firing again
            // every 700 ms.
            closeTimer.Tick -= CloseTimer_Tick;
            closeTimer.Stop();
            DialogResult = DialogResult.Yes;
            Close();
        }

        /// <summary>
        /// Update progress method
        /// </summary>
        /// <param name="percentage">Progress percentage</param>
        public void UpdateProgress(int percentage)
        {
            if (progress.Style != ProgressBarStyle.Marquee)
            {
                // ProgressBar rejects values outside 0 to 100 with an ArgumentOutOfRangeException,
                // so percentage must stay in that range.
                progress.Value = percentage;
                progress.Refresh();
                UpdateMessage($"{progressText} {percentage}%");

                // With Maximum at 100, this is reached only when percentage is exactly 100.
                if (progress.Value >= 100)
                {
                    closeTimer.Start();
                }
            }
        }

        protected virtual void InitProgressBar(ProgressBarStyle style)
        {
            this.progress = new ProgressBar();
            this.progress.Style = style;
            if (style == ProgressBarStyle.Marquee)
            {
                this.progress.MarqueeAnimationSpeed = 30;
            }
            this.progress.Width = 280;
            this.progress.Height = 15;
            this.progress.Maximum = 100;
            // With the 350x170 dialog and the 280x15 bar, this places the bar at (35, 77).
            this.progress.Location = new System.Drawing.Point((this.Width - progress.Width) / 2, (this.Height - this.progress.Height) / 2);
            this.Controls.Add(progress);
        }

        private void InitCancelButton()
        {           
            cancelButton = new RoundedButton("Cancel", GlobalUI.FontsManager.Lato11);
            // Centred horizontally, with its bottom edge 20 px above the dialog's bottom edge.
            cancelButton.Location = new System.Drawing.Point((this.Width - cancelButton.Width) / 2, this.Height - cancelButton.Height - 20);
            cancelButton.Click += CancelButton_Click;
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(cancelButton);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modally shown form closes it, so Cancel ends the dialog
            // with DialogResult.Cancel.
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached only if the Cancel button was created, and whether or not
            // disposing is true.
            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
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
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
