namespace Calvoro.CB.SDT.GUI
{
    partial class BLEDeviceItem
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelName = new Label();
            labelInfo = new Label();
            labelInfo2 = new Label();
            buttonConnect = new CustomControls.CustomButton();
            signalBox = new PictureBox();
            statusBox2 = new PictureBox();
            statusBox1 = new PictureBox();
            statusBox3 = new PictureBox();
            statusBox4 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)signalBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)statusBox2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)statusBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)statusBox3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)statusBox4).BeginInit();
            SuspendLayout();
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            labelName.Location = new Point(3, 9);
            labelName.Name = "labelName";
            labelName.Size = new Size(58, 15);
            labelName.TabIndex = 0;
            labelName.Text = "Device1";
            // 
            // labelInfo
            // 
            labelInfo.AutoSize = true;
            labelInfo.Font = new Font("Microsoft Sans Serif", 8F);
            labelInfo.Location = new Point(3, 34);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new Size(25, 13);
            labelInfo.TabIndex = 1;
            labelInfo.Text = "Info";
            // 
            // labelInfo2
            // 
            labelInfo2.AutoSize = true;
            labelInfo2.Font = new Font("Arial", 7F);
            labelInfo2.Location = new Point(3, 59);
            labelInfo2.Name = "labelInfo2";
            labelInfo2.Size = new Size(25, 13);
            labelInfo2.TabIndex = 9;
            labelInfo2.Text = "Info";
            // 
            // buttonConnect
            // 
            buttonConnect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonConnect.BackColor = Color.FromArgb(30, 34, 38);
            buttonConnect.Font = new Font("Microsoft Sans Serif", 9F);
            buttonConnect.ForeColor = Color.White;
            buttonConnect.Location = new Point(207, 50);
            buttonConnect.Name = "buttonConnect";
            buttonConnect.Size = new Size(75, 23);
            buttonConnect.TabIndex = 2;
            buttonConnect.Text = "Connect";
            buttonConnect.Click += buttonConnect_Click;
            // 
            // signalBox
            // 
            signalBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            signalBox.BackgroundImageLayout = ImageLayout.None;
            signalBox.Image = Properties.Resources.signal_strangth1;
            signalBox.Location = new Point(243, 0);
            signalBox.Name = "signalBox";
            signalBox.Size = new Size(39, 43);
            signalBox.TabIndex = 4;
            signalBox.TabStop = false;
            // 
            // statusBox2
            // 
            statusBox2.BackgroundImageLayout = ImageLayout.None;
            statusBox2.Location = new Point(141, 9);
            statusBox2.Name = "statusBox2";
            statusBox2.Size = new Size(20, 20);
            statusBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            statusBox2.TabIndex = 5;
            statusBox2.TabStop = false;
            // 
            // statusBox1
            // 
            statusBox1.BackgroundImageLayout = ImageLayout.None;
            statusBox1.Location = new Point(116, 9);
            statusBox1.Name = "statusBox1";
            statusBox1.Size = new Size(20, 20);
            statusBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            statusBox1.TabIndex = 6;
            statusBox1.TabStop = false;
            // 
            // statusBox3
            // 
            statusBox3.BackgroundImageLayout = ImageLayout.None;
            statusBox3.Location = new Point(166, 9);
            statusBox3.Name = "statusBox3";
            statusBox3.Size = new Size(20, 20);
            statusBox3.SizeMode = PictureBoxSizeMode.AutoSize;
            statusBox3.TabIndex = 7;
            statusBox3.TabStop = false;
            // 
            // statusBox4
            // 
            statusBox4.BackgroundImageLayout = ImageLayout.None;
            statusBox4.Location = new Point(141, 39);
            statusBox4.Name = "statusBox4";
            statusBox4.Size = new Size(18, 18);
            statusBox4.SizeMode = PictureBoxSizeMode.StretchImage;
            statusBox4.TabIndex = 8;
            statusBox4.TabStop = false;
            // 
            // BLEDeviceItem
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(labelInfo2);
            Controls.Add(statusBox1);
            Controls.Add(statusBox2);
            Controls.Add(statusBox3);
            Controls.Add(statusBox4);
            Controls.Add(signalBox);
            Controls.Add(buttonConnect);
            Controls.Add(labelInfo);
            Controls.Add(labelName);
            Name = "BLEDeviceItem";
            Size = new Size(294, 77);
            ((System.ComponentModel.ISupportInitialize)signalBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)statusBox2).EndInit();
            ((System.ComponentModel.ISupportInitialize)statusBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)statusBox3).EndInit();
            ((System.ComponentModel.ISupportInitialize)statusBox4).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private Label labelName;
        private Label labelInfo;
        private CustomControls.CustomButton buttonConnect;
        private PictureBox signalBox;
        private PictureBox statusBox2;
        private PictureBox statusBox1;
        private PictureBox statusBox3;
        private PictureBox statusBox4;
        private Label labelInfo2;
    }
}
