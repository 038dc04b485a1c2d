using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.Business;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Info panel with device images. Application logo and main device picture. Also contains currect device name.
    /// </summary>
    public class DeviceInfoPanel : InfoPanel
    {
        /// <summary>
        /// Name of device, that is disaplyed when no device is connected.
        /// </summary>
        private const string NoDeviceInfo = "Undefined device";
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel logoPanel;
        private System.Windows.Forms.ContextMenuStrip changePictureMenu;
        private System.Windows.Forms.ToolStripMenuItem selectPictureFile;

        /// <summary>
        /// Picture of the device
        /// </summary>
        protected PictureBox devicePicture;

        /// <summary>
        /// Company LOGO
        /// </summary>
        protected PictureBox logoPicture;

        /// <summary>
        /// Icon of the Application
        /// </summary>
        protected PictureBox appPicture;

        /// <summary>
        /// Text label of the device.
        /// </summary>
        protected Label deviceLabel;

        /// <summary>
        /// Fires when user selects a new picture for LOGO or ICON of the Application.
        /// </summary>
        public event EventHandler<PictureChangedEventArgs> PictureChanged;

        /// <summary>
        /// Constructor with Image files.
        /// </summary>
        /// <param name="appImageFile"></param>
        /// <param name="logoImageFile"></param>
        public DeviceInfoPanel(string appImageFile, string logoImageFile)
        {
            InitializeComponent();

            // The logo panel and the picture-changing menu are hidden and disabled here, so
            // selectFile_Click cannot be reached from the interface.
            logoPanel.Visible = false; // production version
            selectPictureFile.Visible = false; // production version
            selectPictureFile.Enabled = false; // production version
            appPicture.Enabled = false; // production version
            // ResetDevice runs after InitializeComponent so the label and picture exist. The label
            // is centred using the designer width at this point.
            ResetDevice();

            // The static event holds a reference to this panel until Dispose unsubscribes it.
            SDTGlobal.DisplayDeviceNameUpdated += OnDisplayDeviceUpdated;

            // Any failure while loading an image is swallowed, so the panel still opens and just
            // leaves that picture blank.
            try
            {
                if (File.Exists(appImageFile))
                {
                    this.appPicture.Image = Image.FromFile(appImageFile);
                }

                if (File.Exists(logoImageFile))
                {
                    this.logoPicture.Image = Image.FromFile(logoImageFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Callback of event DisplayDeviceNameUpdated.
        /// </summary>
        public void OnDisplayDeviceUpdated()
        {
            // The label is not re-centred here, unlike in SetDevice.
            deviceLabel.Text = SDTGlobal.DeviceDisplayName;
        }

        /// <summary>
        /// Set the new name and picture of the device.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceImg"></param>
        public void SetDevice(string deviceName, Bitmap deviceImg)
        {
            deviceLabel.Text = deviceName;
            // Positioning device name label in the middle of info panel
            int center = (this.Width - deviceLabel.Width) / 2;
            // The label is AutoSize, so its Width already matches the new text when the centre is
            // worked out. For example, (178 - 91) / 2 = 43.
            deviceLabel.Location = new Point(center, deviceLabel.Location.Y);
            devicePicture.Image = deviceImg;
        }

        /// <summary>
        /// Reset device name and picture to undefined.
        /// </summary>
        public void ResetDevice()
        {
            deviceLabel.Text = NoDeviceInfo;
            // Positioning device name label in the middle of info panel
            int center = (this.Width - deviceLabel.Width) / 2;
            deviceLabel.Location = new Point(center, deviceLabel.Location.Y);
            devicePicture.Image = null;
        }

        /// <summary>
        /// Event invoket when user selects a new picture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectFile_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png, *.jpg, *.bmp)|*.png; *.jpg; *.bmp";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // SourceControl is the picture box that opened the menu. Anything other than
                    // the logo is treated as the application picture.
                    if (changePictureMenu.SourceControl as PictureBox == this.logoPicture)
                    {
                        this.logoPicture.Image = new Bitmap(openFileDialog.FileName);
                        OnInfoPictureChanged(openFileDialog.FileName, InfoPictureType.Logo);
                    }
                    else
                    {
                        this.appPicture.Image = new Bitmap(openFileDialog.FileName);
                        OnInfoPictureChanged(openFileDialog.FileName, InfoPictureType.Application);
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Fires custom event PictureChanged
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="type"></param>
        private void OnInfoPictureChanged(string filePath, InfoPictureType type)
        {
            // Nothing is raised when there are no subscribers.
            if (this.PictureChanged != null)
            {
                var args = new PictureChangedEventArgs(filePath, type);
                PictureChanged(this, args);
            }
        }

        #region Hide

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing from the static event lets the global event source release this
                // panel.
                SDTGlobal.DisplayDeviceNameUpdated -= OnDisplayDeviceUpdated;
                selectPictureFile.Click -= selectFile_Click;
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
            this.devicePicture = new System.Windows.Forms.PictureBox();
            this.deviceLabel = new System.Windows.Forms.Label();
            this.logoPicture = new System.Windows.Forms.PictureBox();
            this.changePictureMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectPictureFile = new System.Windows.Forms.ToolStripMenuItem();
            this.logoPanel = new System.Windows.Forms.Panel();
            this.appPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.devicePicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).BeginInit();
            this.changePictureMenu.SuspendLayout();
            this.logoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.appPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // devicePicture
            // 
            this.devicePicture.Location = new System.Drawing.Point(30, 100);
            this.devicePicture.Margin = new System.Windows.Forms.Padding(20, 40, 0, 0);
            this.devicePicture.Name = "devicePicture";
            this.devicePicture.Size = new System.Drawing.Size(100, 100);
            this.devicePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.devicePicture.TabIndex = 3;
            this.devicePicture.TabStop = false;
            // 
            // deviceLabel
            // 
            this.deviceLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new System.Drawing.Point(33, 205);
            this.deviceLabel.Margin = new System.Windows.Forms.Padding(50, 0, 3, 0);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new System.Drawing.Size(91, 13);
            this.deviceLabel.TabIndex = 5;
            this.deviceLabel.Text = "Undefined device";
            // 
            // logoPicture
            // 
            this.logoPicture.ContextMenuStrip = this.changePictureMenu;
            this.logoPicture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logoPicture.Location = new System.Drawing.Point(0, 0);
            this.logoPicture.Name = "logoPicture";
            this.logoPicture.Size = new System.Drawing.Size(178, 108);
            this.logoPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logoPicture.TabIndex = 7;
            this.logoPicture.TabStop = false;
            // 
            // changePictureMenu
            // 
            this.changePictureMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectPictureFile});
            this.changePictureMenu.Name = "changeLogoMenu";
            this.changePictureMenu.Size = new System.Drawing.Size(146, 26);
            // 
            // selectPictureFile
            // 
            this.selectPictureFile.Name = "selectPictureFile";
            this.selectPictureFile.Size = new System.Drawing.Size(145, 22);
            this.selectPictureFile.Text = "Select picture";
            this.selectPictureFile.Click += new System.EventHandler(this.selectFile_Click);
            // 
            // logoPanel
            // 
            this.logoPanel.Controls.Add(this.logoPicture);
            this.logoPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.logoPanel.Location = new System.Drawing.Point(0, 374);
            this.logoPanel.Name = "logoPanel";
            this.logoPanel.Size = new System.Drawing.Size(178, 108);
            this.logoPanel.TabIndex = 8;
            // 
            // appPicture
            // 
            this.appPicture.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.appPicture.ContextMenuStrip = this.changePictureMenu;
            this.appPicture.Location = new System.Drawing.Point(0, 250);
            this.appPicture.Name = "appPicture";
            this.appPicture.Size = new System.Drawing.Size(178, 112);
            this.appPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.appPicture.TabIndex = 10;
            this.appPicture.TabStop = false;
            // 
            // DeviceInfoPanel
            // 
            this.Controls.Add(this.logoPanel);
            this.Controls.Add(this.appPicture);
            this.Controls.Add(this.devicePicture);
            this.Controls.Add(this.deviceLabel);
            this.Name = "InfoPanel";
            this.Size = new System.Drawing.Size(178, 482);
            ((System.ComponentModel.ISupportInitialize)(this.devicePicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoPicture)).EndInit();
            this.changePictureMenu.ResumeLayout(false);
            this.logoPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.appPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Event args class fired with Info panel changes the device images.
    /// </summary>
    public class PictureChangedEventArgs : EventArgs
    {
        /// <summary>
        /// File of the new picture.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Type of picture that was changed.
        /// </summary>
        public InfoPictureType FileType {get; set; }

        /// <summary>
        /// Pictures change event data.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="type"></param>
        public PictureChangedEventArgs(string filePath, InfoPictureType type)
        {
            this.FilePath = filePath;
            this.FileType = type;
        }
    }
}
