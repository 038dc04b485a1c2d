/*
 * Shows a strip of three picture-box buttons (troubleshoot, help, info) laid out right to left at
 * the top. Each click looks up ActiveTab in Helps and opens the matching PDF under PdfPath through
 * FileHelper, or shows a message box when no file name is set. A view passed to TabSubscribe can
 * switch the troubleshoot image with its DeviceError event and open the troubleshoot file with its
 * own click event. Helps and ActiveTab must be set before any click: Dictionary.TryGetValue throws
 * on a null key, and a null Helps throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class InfoPanel : UserControl
    {
        protected PictureBox troubleshootButton;
        protected PictureBox helpButton;
        protected PictureBox infoButton;
        protected FlowLayoutPanel flowLayoutPanel;

        private System.ComponentModel.IContainer components = null;

        #region [Fields]

        public string PdfPath { get; set; }
        public Dictionary<string, TabInfo> Helps { get; set; }
        public string ActiveTab { get; set; }

        public bool InfoButtonVisible
        {
            get { return this.infoButton.Visible; }
            set { this.infoButton.Visible = value; }
        }

        public bool HelpButtonVisible
        {
            get { return this.helpButton.Visible; }
            set { this.helpButton.Visible = value; }
        }

        public bool TroubleshootButtonVisible
        {
            get { return this.troubleshootButton.Visible; }
            set { this.troubleshootButton.Visible = value; }
        }
        #endregion

        public InfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds another pair of handlers to the view. Nothing here removes them.
        /// </summary>
        public void TabSubscribe(ITroubleshootView view)
        {
            view.DeviceError += this.ErrorOnView;
            view.TroubleshootClick += new EventHandler(troubleshootButton_Click);
        }

        /// <summary>
        /// Restores the normal image after a lit state set by ErrorOnView.
        /// </summary>
        public void TroubleIconReset()
        {
            this.troubleshootButton.Image = Resources.Troubleshooting;
        }

        protected void ErrorOnView(object sender, CustomEventArgs<bool> e)
        {
            // true shows the lit troubleshoot image, and false restores the normal one.
            if (e.Paremeter)
                this.troubleshootButton.Image = Resources.Troubleshooting_ON;
            else
                this.troubleshootButton.Image = Resources.Troubleshooting;
        }

        protected void troubleshootButton_Click(object sender, EventArgs e)
        {
            TabInfo tabInfo;
            // When the tab has no entry, tabInfo stays null and the message branch runs.
            this.Helps.TryGetValue(this.ActiveTab, out tabInfo);

            // A null or empty troubleshoot file name shows the message instead of opening a file.
            if (tabInfo != null && tabInfo.TroubleshootFile != null && tabInfo.TroubleshootFile != string.Empty)
            {
                FileHelper.OpenPDF(this.PdfPath, tabInfo.TroubleshootFile);
            }
            else
            {
                MessageBox.Show("Troubleshoot file is not specified");
            }
        }

        protected void helpButton_Click(object sender, EventArgs e)
        {
            TabInfo tabInfo;
            this.Helps.TryGetValue(this.ActiveTab, out tabInfo);
            if (tabInfo != null && !string.IsNullOrEmpty(tabInfo.HelpFileName))
            {
                FileHelper.OpenPDF(this.PdfPath, tabInfo.HelpFileName);
            }
            else
            {
                MessageBox.Show("Help file is not specified");
            }
        }

        protected void infoButton_Click(object sender, EventArgs e)
        {
            TabInfo tabInfo;
            this.Helps.TryGetValue(this.ActiveTab, out tabInfo);
            if (tabInfo != null && !string.IsNullOrEmpty(tabInfo.InfoFileName))
            {
                FileHelper.OpenPDF(this.PdfPath, tabInfo.InfoFileName);
            }
            else
            {
                MessageBox.Show("Info file is not specified");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Click handlers are detached before the base disposal runs.
            this.infoButton.Click -= new
            System.EventHandler(this.infoButton_Click);
            this.helpButton.Click -= new
            System.EventHandler(this.helpButton_Click);
            this.troubleshootButton.Click -= new
            System.EventHandler(this.troubleshootButton_Click);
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
            this.infoButton = new PictureBox();
            this.helpButton = new PictureBox();
            this.troubleshootButton = new PictureBox();
            this.flowLayoutPanel = new FlowLayoutPanel();

            ((System.ComponentModel.ISupportInitialize)(this.infoButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.helpButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.troubleshootButton)).BeginInit();

            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            this.infoButton.Image = Resources.Information;
            this.infoButton.Location = new System.Drawing.Point(131, 7);
            this.infoButton.Margin = new System.Windows.Forms.Padding(7);
            this.infoButton.Name = "infoButton";
            this.infoButton.Size = new System.Drawing.Size(40, 42);
            this.infoButton.TabIndex = 2;
            this.infoButton.TabStop = false;
            this.infoButton.Click += this.infoButton_Click;

            this.helpButton.Image = Resources.Help;
            this.helpButton.Location = new System.Drawing.Point(76, 7);
            this.helpButton.Margin = new System.Windows.Forms.Padding(7);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(41, 42);
            this.helpButton.TabIndex = 1;
            this.helpButton.TabStop = false;
            this.helpButton.Click += this.helpButton_Click;

            this.troubleshootButton.Image = Resources.Troubleshooting;
            this.troubleshootButton.Location = new System.Drawing.Point(22, 7);
            this.troubleshootButton.Margin = new Padding(7);
            this.troubleshootButton.Name = "troubleshootButton";
            this.troubleshootButton.Size = new System.Drawing.Size(40, 42);
            this.troubleshootButton.TabIndex = 0;
            this.troubleshootButton.TabStop = false;
            this.troubleshootButton.Click += this.troubleshootButton_Click;

            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.Controls.Add(this.infoButton);
            this.flowLayoutPanel.Controls.Add(this.helpButton);
            this.flowLayoutPanel.Controls.Add(this.troubleshootButton);
            this.flowLayoutPanel.Dock = DockStyle.Top;
            this.flowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(178, 56);
            this.flowLayoutPanel.TabIndex = 5;

            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "InfoPanel";
            this.Size = new System.Drawing.Size(178, 482);
            ((System.ComponentModel.ISupportInitialize)(this.infoButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.helpButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.troubleshootButton)).EndInit();

            this.flowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
