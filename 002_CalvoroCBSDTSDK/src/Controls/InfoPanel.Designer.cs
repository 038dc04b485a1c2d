namespace Calvoro.CB.SDT.SDK.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Calvoro.CB.SDT.SDK.Properties;
    using Calvoro.CB.SDT.Utils;

    /// <summary>
    /// Info panel.
    /// </summary>
    public class InfoPanel : UserControl
    {
        private System.ComponentModel.IContainer components;

        #region protected fields

        /// <summary>The troubleshoot button</summary>
        protected PictureBox troubleshootButton;

        /// <summary>The help button</summary>
        protected PictureBox helpButton;

        /// <summary>The info button</summary>
        protected PictureBox infoButton;

        /// <summary>
        /// The flow layout panel
        /// </summary>
        protected FlowLayoutPanel flowLayoutPanel;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoPanel"/> class.
        /// </summary>
        public InfoPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets or sets the pdf path.</summary>
        /// <value>The pdf path.</value>
        public string PdfPath { get; set; }

        /// <summary>
        /// Gets or sets the helps.
        /// </summary>
        /// <value>The helps.</value>
        public Dictionary<string, TabInfo> Helps { get; set; }

        /// <summary>Gets or sets the active tab.</summary>
        /// <value>The active tab.</value>
        public string ActiveTab { get; set; }

        /// <summary>Gets or sets a value indicating whether this <see cref="T:Calvoro.CB.SDT.SDK.Controls.InfoPanel"></see> is info button visible.</summary>
        /// <value><c>true</c> if info button visible; otherwise, <c>false</c>.</value>
        public bool InfoButtonVisible
        {
            get { return this.infoButton.Visible; }
            set { this.infoButton.Visible = value; }
        }

        /// <summary>Gets or sets a value indicating whether this instance is help button visible.</summary>
        /// <value><c>true</c> if this instance is help button visible; otherwise, <c>false</c>.</value>
        public bool HelpButtonVisible
        {
            get { return this.helpButton.Visible; }
            set { this.helpButton.Visible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="T:Calvoro.CB.SDT.SDK.Controls.InfoPanel"/> is troubleshoot
        /// button visible.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if troubleshoot button visible;
        /// otherwise, <see langword="false"/>.
        /// </value>
        public bool TroubleshootButtonVisible
        {
            get { return this.troubleshootButton.Visible; }
            set { this.troubleshootButton.Visible = value; }
        }
        #region Functions

        #region Events

        #region Events_functions
        /// <summary>Handles the Click event of the troubleshootButton control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void troubleshootButton_Click(object sender, EventArgs e)
        {
            TabInfo helpInfo;
            this.Helps.TryGetValue(this.ActiveTab, out helpInfo);

            if (helpInfo != null && helpInfo.TroubleshootFile != null && helpInfo.TroubleshootFile != string.Empty)
            {
                FileHelper.OpenPDF(this.PdfPath, helpInfo.TroubleshootFile);
            }
            else
            {
                MessageBox.Show("Troubleshoot file is not specified");
            }
        }

        /// <summary>Handles the Click event of the helpButton control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void helpButton_Click(object sender, EventArgs e)
        {
            TabInfo helpInfo;
            this.Helps.TryGetValue(this.ActiveTab, out helpInfo);

            if (helpInfo != null && !string.IsNullOrEmpty(helpInfo.HelpFileName))
            {
                FileHelper.OpenPDF(this.PdfPath, helpInfo.HelpFileName);
            }
            else
            {
                MessageBox.Show("Help file is not specified");
            }
        }

        /// <summary>Handles the Click event of the infoButton control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void infoButton_Click(object sender, EventArgs e)
        {
            TabInfo helpInfo;
            this.Helps.TryGetValue(this.ActiveTab, out helpInfo);

            if (helpInfo != null && !string.IsNullOrEmpty(helpInfo.InfoFileName))
            {
                FileHelper.OpenPDF(this.PdfPath, helpInfo.InfoFileName);
            }
            else
            {
                MessageBox.Show("Info file is not specified");
            }
        }
        #region errors
        /// <summary>Errors the on view.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Calvoro.CB.SDT.Utils.CustomEventArgs{System.Boolean}"/> instance containing the event data.</param>
        protected void ErrorOnView(object sender, CustomEventArgs<bool> e)
        {
            if (e.Paremeter)
            {
                this.troubleshootButton.Image = Resources.Troubleshooting_ON;
            }
            else
            {
                this.troubleshootButton.Image = Resources.Troubleshooting;
            }
        }
        #endregion


        #endregion

        #region TabSubscribe

        /// <summary>
        /// Tabs the subscribe.
        /// </summary>
        /// <param name="view">The view.</param>
        public void TabSubscribe(ITroubleshootView view)
        {
            view.DeviceError += this.ErrorOnView;
            view.TroubleshootClick += this.troubleshootButton_Click;
        }
        #endregion

        /// <summary>Troubles the icon reset.</summary>
        public void TroubleIconReset()
        {
            this.troubleshootButton.Image = Resources.Troubleshooting;
        }
        #endregion functions

        #endregion

        #region ComponentDesigner

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            this.infoButton.Click -= this.infoButton_Click;
            this.helpButton.Click -= this.helpButton_Click;
            this.troubleshootButton.Click -= this.troubleshootButton_Click;
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.infoButton  = new PictureBox();
            this.helpButton = new PictureBox();
            this.troubleshootButton = new PictureBox();
            this.flowLayoutPanel = new FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.infoButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.helpButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.troubleshootButton)).BeginInit();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // infoButton
            // 
            this.infoButton.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Information;
            this.infoButton.Location = new System.Drawing.Point(131, 7);
            this.infoButton.Margin = new Padding(7, 7, 7, 7);
            this.infoButton.Name = "infoButton";
            this.infoButton.Size = new System.Drawing.Size(40, 42);
            this.infoButton.TabIndex = 2;
            this.infoButton.TabStop = false;
            this.infoButton.Click += this.infoButton_Click;
            // 
            // helpButton
            // 
            this.helpButton.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Help;
            this.helpButton.Location = new System.Drawing.Point(76, 7);
            this.helpButton.Margin = new Padding(7, 7, 7, 7);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(41, 42);
            this.helpButton.TabIndex = 1;
            this.helpButton.TabStop = false;
            this.helpButton.Click += this.helpButton_Click;
            // 
            // troubleshootButton
            // 
            this.troubleshootButton.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Troubleshooting;
            this.troubleshootButton.Location = new System.Drawing.Point(22, 7);
            this.troubleshootButton.Margin = new Padding(7, 7, 7, 7);
            this.troubleshootButton.Name = "troubleshootButton";
            this.troubleshootButton.Size = new System.Drawing.Size(40, 42);
            this.troubleshootButton.TabIndex = 0;
            this.troubleshootButton.TabStop = false;
            this.troubleshootButton.Click += this.troubleshootButton_Click;
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.Controls.Add(this.infoButton);
            this.flowLayoutPanel.Controls.Add(this.helpButton);
            this.flowLayoutPanel.Controls.Add(this.troubleshootButton);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(178, 56);
            this.flowLayoutPanel.TabIndex = 5;
            // 
            // InfoPanel
            // 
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

        #endregion component designer
    }
}
