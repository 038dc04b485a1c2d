/*
 * A BaseDialog showing a message, a centered 0-100 progress bar and an optional Cancel button.
 * UpdateProgress moves the bar and rewrites the message with the percentage; reaching the maximum
 * starts a 700 ms timer whose tick sets DialogResult.Yes and closes the dialog. Marquee style
 * shows the text alone and ignores progress updates.
 */
using Calvoro.CB.SDT.SDK.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ProgressDialog : BaseDialog
    {
        ProgressBar progress;
        RoundedButton cancelButton;
        string progressText;
        private Timer closeTimer;

        /// <summary>
        /// Defaults to a continuous bar with no Cancel button.
        /// </summary>
        public ProgressDialog(string text) : this(text, false, ProgressBarStyle.Continuous)
        {           
        }

        public ProgressDialog(string text, bool cancelAbility) : this(text, cancelAbility, ProgressBarStyle.Continuous)
        {
        }

        private IContainer components = null;
        public ProgressDialog(string text, bool cancelAbility, ProgressBarStyle style)
        {
            progressText = text;
            InitializeComponent();
            // The size is set before the bar and button are built, because both center themselves
            // from Width and Height.
            this.Width = 350;
            this.Height = 170;
            // A continuous bar starts with " 0%" after the text; a marquee bar shows no
            // percentage.
            if (style == ProgressBarStyle.Marquee)
            InitMessage(text);
            else
                InitMessage(text + $" {0}%");
            InitProgressBar(style);

            if (cancelAbility)
            {
                InitCancelButton();
            }
            closeTimer = new Timer();
            closeTimer.Interval = 700;            
            closeTimer.Tick += CloseTimer_Tick;
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Unsubscribes itself and stops the timer so the close happens only once.
            closeTimer.Tick -= CloseTimer_Tick;
            closeTimer.Stop();
            this.DialogResult = DialogResult.Yes;
            Close();
        }

        /// <summary>
        /// Values outside 0-100 make ProgressBar.Value throw ArgumentOutOfRangeException. Refresh
        /// repaints the bar at once, and reaching 100 starts the close timer, so the dialog closes
        /// about 700 ms later.
        /// </summary>
        public void UpdateProgress(int percentage)
        {
            if(progress.Style != ProgressBarStyle.Marquee)
            {
                progress.Value = percentage;
                progress.Refresh();           
                UpdateMessage(progressText + $" {percentage}%");

                if(progress.Value >= progress.Maximum)
                {
                    closeTimer.Start();
                }
            }
        }
    

        protected virtual void InitProgressBar(ProgressBarStyle style)
        {            
            progress = new ProgressBar();
            progress.Style = style;
            if (style == ProgressBarStyle.Marquee)            
                progress.MarqueeAnimationSpeed = 30;
            
            progress.Width = 280;
            progress.Height = 15;
            progress.Maximum = 100;
            // Centers the 280x15 bar, which in the 350x170 dialog puts it at (35, 77).
            progress.Location = new Point((Width - progress.Width) / 2, (Height - progress.Height) / 2);
            Controls.Add(progress);
        }

        void InitCancelButton()
        {
            cancelButton = new RoundedButton("Cancel", GlobalUI.FontsManager.Lato11);
            // Centered horizontally, 20 px above the bottom edge.
            cancelButton.Location = new Point((Width - cancelButton.Width) / 2, Height - cancelButton.Height - 20);
            cancelButton.Click += CancelButton_Click;
            // Clicking a button whose DialogResult is set gives that result to its form, which
            // closes a dialog shown with ShowDialog.
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(cancelButton);
        }
        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        protected override void Dispose(bool disposing)
        {
            if (cancelButton != null) cancelButton.Click -= CancelButton_Click;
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
