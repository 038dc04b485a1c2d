namespace Calvoro.CB.SDT.GUI
{
    partial class Main
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.msMain = new System.Windows.Forms.MenuStrip();
            this.tsmiFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.tssFile1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiImportZip = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportZip = new System.Windows.Forms.ToolStripMenuItem();
            this.tssFile2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiPdfReport = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCommunication = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenBus = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCable = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiBLE = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRemoteAccess = new System.Windows.Forms.ToolStripMenuItem();
            this.tssCommunication1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiPort = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAutoDetect = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiWorkOffline = new System.Windows.Forms.ToolStripMenuItem();
            this.tssCommunication2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiLocalAuthorization = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiBLEDevices = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRemoteAccessCode = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiHelpMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlMenu = new System.Windows.Forms.Panel();
            this.menu = new Calvoro.CB.SDT.GUI.UserControls.Menu();
            this.tabMenu = new Calvoro.CB.SDT.GUI.UserControls.CustomTabMenu();
            this.ssMain = new System.Windows.Forms.StatusStrip();
            this.tsslStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.msMain.SuspendLayout();
            this.pnlMenu.SuspendLayout();
            this.ssMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // msMain
            // 
            this.msMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFile,
            this.tsmiCommunication,
            this.tsmiHelpMenu});
            this.msMain.Location = new System.Drawing.Point(0, 0);
            this.msMain.Name = "msMain";
            this.msMain.Renderer = new Calvoro.CB.SDT.GUI.UserControls.CustomMenuRenderer();
            this.msMain.Size = new System.Drawing.Size(1224, 24);
            this.msMain.TabIndex = 0;
            // 
            // tsmiFile
            // 
            this.tsmiFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiOpenConfiguration,
            this.tsmiSaveConfiguration,
            this.tssFile1,
            this.tsmiImportZip,
            this.tsmiExportZip,
            this.tssFile2,
            this.tsmiPdfReport});
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Text = "&File";
            // 
            // tsmiOpenConfiguration
            // 
            this.tsmiOpenConfiguration.Image = Calvoro.CB.SDT.GUI.Properties.Resources.openHS;
            this.tsmiOpenConfiguration.Name = "tsmiOpenConfiguration";
            this.tsmiOpenConfiguration.Text = "&Open configuration...";
            this.tsmiOpenConfiguration.Click += new System.EventHandler(this.tsmiOpenConfiguration_Click);
            // 
            // tsmiSaveConfiguration
            // 
            this.tsmiSaveConfiguration.Image = Calvoro.CB.SDT.GUI.Properties.Resources.saveHS;
            this.tsmiSaveConfiguration.Name = "tsmiSaveConfiguration";
            this.tsmiSaveConfiguration.Text = "&Save configuration...";
            this.tsmiSaveConfiguration.Click += new System.EventHandler(this.tsmiSaveConfiguration_Click);
            // 
            // tsmiImportZip
            // 
            this.tsmiImportZip.Name = "tsmiImportZip";
            this.tsmiImportZip.Text = "&Import zip archive...";
            this.tsmiImportZip.Click += new System.EventHandler(this.tsmiImportZip_Click);
            // 
            // tsmiExportZip
            // 
            this.tsmiExportZip.Name = "tsmiExportZip";
            this.tsmiExportZip.Text = "&Export zip archive...";
            this.tsmiExportZip.Click += new System.EventHandler(this.tsmiExportZip_Click);
            // 
            // tsmiPdfReport
            // 
            this.tsmiPdfReport.Name = "tsmiPdfReport";
            this.tsmiPdfReport.Text = "&PDF report of this view...";
            this.tsmiPdfReport.Click += new System.EventHandler(this.tsmiPdfReport_Click);
            // 
            // tsmiCommunication
            // 
            this.tsmiCommunication.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiOpenBus,
            this.tsmiCable,
            this.tsmiBLE,
            this.tsmiRemoteAccess,
            this.tssCommunication1,
            this.tsmiPort,
            this.tsmiAutoDetect,
            this.tsmiWorkOffline,
            this.tssCommunication2,
            this.tsmiLocalAuthorization,
            this.tsmiBLEDevices,
            this.tsmiRemoteAccessCode});
            this.tsmiCommunication.Name = "tsmiCommunication";
            this.tsmiCommunication.Text = "&Communication";
            this.tsmiCommunication.DropDownOpening += new System.EventHandler(this.tsmiCommunication_DropDownOpening);
            // 
            // tsmiOpenBus
            // 
            this.tsmiOpenBus.Name = "tsmiOpenBus";
            this.tsmiOpenBus.Tag = GlobalCommunication.CommunicationTypeEnum.OpenBus;
            this.tsmiOpenBus.Text = "IB30 (Extended Openbus™)";
            this.tsmiOpenBus.Click += new System.EventHandler(this.tsmiCommunicationType_Click);
            // 
            // tsmiCable
            // 
            this.tsmiCable.Image = Calvoro.CB.SDT.GUI.Properties.Resources.USB;
            this.tsmiCable.Name = "tsmiCable";
            this.tsmiCable.Tag = GlobalCommunication.CommunicationTypeEnum.Cable;
            this.tsmiCable.Text = "Wired LCi™";
            this.tsmiCable.Click += new System.EventHandler(this.tsmiCommunicationType_Click);
            // 
            // tsmiBLE
            // 
            this.tsmiBLE.Name = "tsmiBLE";
            this.tsmiBLE.Tag = GlobalCommunication.CommunicationTypeEnum.BLE;
            this.tsmiBLE.Text = "Bluetooth LE";
            this.tsmiBLE.Click += new System.EventHandler(this.tsmiCommunicationType_Click);
            // 
            // tsmiRemoteAccess
            // 
            this.tsmiRemoteAccess.Name = "tsmiRemoteAccess";
            this.tsmiRemoteAccess.Tag = GlobalCommunication.CommunicationTypeEnum.RemoteAccess;
            this.tsmiRemoteAccess.Text = "Remote access";
            this.tsmiRemoteAccess.Click += new System.EventHandler(this.tsmiCommunicationType_Click);
            // 
            // tsmiPort
            // 
            this.tsmiPort.Name = "tsmiPort";
            this.tsmiPort.Text = "&Port";
            // 
            // tsmiAutoDetect
            // 
            this.tsmiAutoDetect.CheckOnClick = true;
            this.tsmiAutoDetect.Name = "tsmiAutoDetect";
            this.tsmiAutoDetect.Text = "&Auto-detect devices";
            this.tsmiAutoDetect.Click += new System.EventHandler(this.tsmiAutoDetect_Click);
            // 
            // tsmiWorkOffline
            // 
            this.tsmiWorkOffline.CheckOnClick = true;
            this.tsmiWorkOffline.Name = "tsmiWorkOffline";
            this.tsmiWorkOffline.Text = "Work &offline";
            this.tsmiWorkOffline.Click += new System.EventHandler(this.tsmiWorkOffline_Click);
            // 
            // tsmiLocalAuthorization
            // 
            this.tsmiLocalAuthorization.Name = "tsmiLocalAuthorization";
            this.tsmiLocalAuthorization.Text = "&Local authorization settings...";
            this.tsmiLocalAuthorization.Click += new System.EventHandler(this.tsmiLocalAuthorization_Click);
            // 
            // tsmiBLEDevices
            // 
            this.tsmiBLEDevices.Name = "tsmiBLEDevices";
            this.tsmiBLEDevices.Text = "Bluetooth &devices...";
            this.tsmiBLEDevices.Click += new System.EventHandler(this.tsmiBLEDevices_Click);
            // 
            // tsmiRemoteAccessCode
            // 
            this.tsmiRemoteAccessCode.Name = "tsmiRemoteAccessCode";
            this.tsmiRemoteAccessCode.Text = "Remote access &code...";
            this.tsmiRemoteAccessCode.Click += new System.EventHandler(this.tsmiRemoteAccessCode_Click);
            // 
            // tsmiHelpMenu
            // 
            this.tsmiHelpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiHelp});
            this.tsmiHelpMenu.Name = "tsmiHelpMenu";
            this.tsmiHelpMenu.Text = "&Help";
            // 
            // tsmiHelp
            // 
            this.tsmiHelp.Name = "tsmiHelp";
            this.tsmiHelp.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.tsmiHelp.Text = "Help for this view";
            this.tsmiHelp.Click += new System.EventHandler(this.tsmiHelp_Click);
            // 
            // pnlMenu
            // 
            this.pnlMenu.AutoScroll = true;
            this.pnlMenu.Controls.Add(this.menu);
            this.pnlMenu.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlMenu.Location = new System.Drawing.Point(0, 24);
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Size = new System.Drawing.Size(155, 714);
            this.pnlMenu.TabIndex = 1;
            // 
            // menu
            // 
            this.menu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.menu.ForeColor = System.Drawing.SystemColors.ControlText;
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(155, 714);
            this.menu.TabIndex = 0;
            // 
            // tabMenu
            // 
            this.tabMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMenu.Location = new System.Drawing.Point(155, 24);
            this.tabMenu.Name = "tabMenu";
            this.tabMenu.SelectedIndex = 0;
            this.tabMenu.Size = new System.Drawing.Size(1069, 714);
            this.tabMenu.TabIndex = 2;
            // 
            // ssMain
            // 
            this.ssMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslStatus});
            this.ssMain.Location = new System.Drawing.Point(0, 738);
            this.ssMain.Name = "ssMain";
            this.ssMain.Size = new System.Drawing.Size(1224, 22);
            this.ssMain.TabIndex = 3;
            // 
            // tsslStatus
            // 
            this.tsslStatus.Name = "tsslStatus";
            this.tsslStatus.Spring = true;
            this.tsslStatus.Text = "Idle";
            this.tsslStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.ClientSize = new System.Drawing.Size(1224, 760);
            this.Controls.Add(this.tabMenu);
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.ssMain);
            this.Controls.Add(this.msMain);
            this.Icon = Calvoro.CB.SDT.GUI.Properties.Resources.icon_servicedatatool_32x32;
            this.MainMenuStrip = this.msMain;
            this.Name = "Main";
            this.Text = "Calvoro Service Data Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.msMain.ResumeLayout(false);
            this.msMain.PerformLayout();
            this.pnlMenu.ResumeLayout(false);
            this.ssMain.ResumeLayout(false);
            this.ssMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip msMain;
        private System.Windows.Forms.ToolStripMenuItem tsmiFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenConfiguration;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveConfiguration;
        private System.Windows.Forms.ToolStripSeparator tssFile1;
        private System.Windows.Forms.ToolStripMenuItem tsmiImportZip;
        private System.Windows.Forms.ToolStripMenuItem tsmiExportZip;
        private System.Windows.Forms.ToolStripSeparator tssFile2;
        private System.Windows.Forms.ToolStripMenuItem tsmiPdfReport;
        private System.Windows.Forms.ToolStripMenuItem tsmiCommunication;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenBus;
        private System.Windows.Forms.ToolStripMenuItem tsmiCable;
        private System.Windows.Forms.ToolStripMenuItem tsmiBLE;
        private System.Windows.Forms.ToolStripMenuItem tsmiRemoteAccess;
        private System.Windows.Forms.ToolStripSeparator tssCommunication1;
        private System.Windows.Forms.ToolStripMenuItem tsmiPort;
        private System.Windows.Forms.ToolStripMenuItem tsmiAutoDetect;
        private System.Windows.Forms.ToolStripMenuItem tsmiWorkOffline;
        private System.Windows.Forms.ToolStripSeparator tssCommunication2;
        private System.Windows.Forms.ToolStripMenuItem tsmiLocalAuthorization;
        private System.Windows.Forms.ToolStripMenuItem tsmiBLEDevices;
        private System.Windows.Forms.ToolStripMenuItem tsmiRemoteAccessCode;
        private System.Windows.Forms.ToolStripMenuItem tsmiHelpMenu;
        private System.Windows.Forms.ToolStripMenuItem tsmiHelp;
        private System.Windows.Forms.Panel pnlMenu;
        private Calvoro.CB.SDT.GUI.UserControls.Menu menu;
        private Calvoro.CB.SDT.GUI.UserControls.CustomTabMenu tabMenu;
        private System.Windows.Forms.StatusStrip ssMain;
        private System.Windows.Forms.ToolStripStatusLabel tsslStatus;
    }
}
