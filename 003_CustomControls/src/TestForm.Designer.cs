using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    partial class TestForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            checkBox4 = new CheckBox();
            label6 = new Label();
            label5 = new Label();
            label4 = new Label();
            label3 = new Label();
            checkBox3 = new CheckBox();
            checkBox2 = new CheckBox();
            checkBox1 = new CheckBox();
            label2 = new Label();
            trackBar1 = new TrackBar();
            label1 = new Label();
            listBox1 = new ListBox();
            batteryControlGroupBox = new GroupBox();
            groupBox2 = new GroupBox();
            trackBar2 = new TrackBar();
            trackBar3 = new TrackBar();
            groupBox3 = new GroupBox();
            button1 = new Button();
            panel1 = new Panel();
            trackBar4 = new TrackBar();
            label7 = new Label();
            gaugeBarControl1 = new GaugeBarControl();
            meterControl1 = new MeterControl();
            batteryControl1 = new PowerControl();
            actuatorControl1 = new ActuatorControl();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar1).BeginInit();
            batteryControlGroupBox.SuspendLayout();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)trackBar3).BeginInit();
            groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar4).BeginInit();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(checkBox4);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(checkBox3);
            groupBox1.Controls.Add(checkBox2);
            groupBox1.Controls.Add(checkBox1);
            groupBox1.Controls.Add(actuatorControl1);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(trackBar1);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(404, 336);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Actuator control";
            // 
            // checkBox4
            // 
            checkBox4.Location = new Point(21, 278);
            checkBox4.Name = "checkBox4";
            checkBox4.Size = new Size(69, 24);
            checkBox4.TabIndex = 12;
            checkBox4.Text = "Enable";
            checkBox4.UseVisualStyleBackColor = true;
            checkBox4.CheckedChanged += CheckBox4CheckedChanged;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(286, 184);
            label6.Name = "label6";
            label6.Size = new Size(0, 13);
            label6.TabIndex = 11;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(286, 159);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 10;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(219, 184);
            label4.Name = "label4";
            label4.Size = new Size(40, 13);
            label4.TabIndex = 9;
            label4.Text = "Status:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(219, 159);
            label3.Name = "label3";
            label3.Size = new Size(47, 13);
            label3.TabIndex = 8;
            label3.Text = "Position:";
            // 
            // checkBox3
            // 
            checkBox3.AutoSize = true;
            checkBox3.Location = new Point(21, 120);
            checkBox3.Name = "checkBox3";
            checkBox3.Size = new Size(82, 17);
            checkBox3.TabIndex = 7;
            checkBox3.Text = "Position lost";
            checkBox3.UseVisualStyleBackColor = true;
            checkBox3.CheckedChanged += checkBox3_CheckedChanged;
            // 
            // checkBox2
            // 
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(21, 96);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new Size(146, 17);
            checkBox2.TabIndex = 6;
            checkBox2.Text = "Balance error / EOS error";
            checkBox2.UseVisualStyleBackColor = true;
            checkBox2.CheckedChanged += checkBox2_CheckedChanged;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(21, 72);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(69, 17);
            checkBox1.TabIndex = 5;
            checkBox1.Text = "Overload";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(339, 36);
            label2.Name = "label2";
            label2.Size = new Size(13, 13);
            label2.TabIndex = 3;
            label2.Text = "0";
            // 
            // trackBar1
            // 
            trackBar1.Location = new Point(83, 36);
            trackBar1.Name = "trackBar1";
            trackBar1.Size = new Size(250, 45);
            trackBar1.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(18, 36);
            label1.Name = "label1";
            label1.Size = new Size(47, 13);
            label1.TabIndex = 1;
            label1.Text = "Position:";
            // 
            // listBox1
            // 
            listBox1.FormattingEnabled = true;
            listBox1.Items.AddRange(new object[] { "Unknown", "Low", "Medium", "High" });
            listBox1.Location = new Point(393, 34);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(88, 56);
            listBox1.TabIndex = 4;
            listBox1.SelectedIndexChanged += listBox1_SelectedIndexChanged;
            // 
            // batteryControlGroupBox
            // 
            batteryControlGroupBox.Controls.Add(listBox1);
            batteryControlGroupBox.Controls.Add(batteryControl1);
            batteryControlGroupBox.Location = new Point(438, 12);
            batteryControlGroupBox.Name = "batteryControlGroupBox";
            batteryControlGroupBox.Size = new Size(487, 127);
            batteryControlGroupBox.TabIndex = 6;
            batteryControlGroupBox.TabStop = false;
            batteryControlGroupBox.Text = "Battery control";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(trackBar2);
            groupBox2.Controls.Add(meterControl1);
            groupBox2.Location = new Point(438, 145);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(218, 203);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            groupBox2.Text = "Meter control";
            // 
            // trackBar2
            // 
            trackBar2.Location = new Point(16, 20);
            trackBar2.Maximum = 100;
            trackBar2.Name = "trackBar2";
            trackBar2.Size = new Size(196, 45);
            trackBar2.TabIndex = 1;
            // 
            // trackBar3
            // 
            trackBar3.Location = new Point(10, 467);
            trackBar3.Maximum = 15;
            trackBar3.Name = "trackBar3";
            trackBar3.Size = new Size(213, 45);
            trackBar3.TabIndex = 9;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(button1);
            groupBox3.Location = new Point(438, 368);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(337, 125);
            groupBox3.TabIndex = 10;
            groupBox3.TabStop = false;
            groupBox3.Text = "groupBox3";
            // 
            // button1
            // 
            button1.Location = new Point(16, 20);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button1.Text = "button1";
            button1.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            panel1.BackColor = Color.Transparent;
            panel1.Enabled = false;
            panel1.Location = new Point(438, 375);
            panel1.Name = "panel1";
            panel1.Size = new Size(337, 118);
            panel1.TabIndex = 1;
            panel1.Visible = false;
            // 
            // trackBar4
            // 
            trackBar4.Location = new Point(245, 375);
            trackBar4.Maximum = 15;
            trackBar4.Minimum = 1;
            trackBar4.Name = "trackBar4";
            trackBar4.Size = new Size(150, 45);
            trackBar4.TabIndex = 11;
            trackBar4.Value = 7;
            trackBar4.Scroll += trackBar4_Scroll;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(243, 359);
            label7.Name = "label7";
            label7.Size = new Size(51, 13);
            label7.TabIndex = 12;
            label7.Text = "FontSize:";
            // 
            // gaugeBarControl1
            // 
            gaugeBarControl1.BackColor = SystemColors.ActiveCaption;
            gaugeBarControl1.EnableBoundariesText = false;
            gaugeBarControl1.EnablePointerText = false;
            gaugeBarControl1.EnableRangeText = false;
            gaugeBarControl1.GaugeBarSize = new Size(170, 17);
            gaugeBarControl1.Location = new Point(13, 354);
            gaugeBarControl1.MainRange = null;
            gaugeBarControl1.MeasurmentUnits = null;
            gaugeBarControl1.Name = "gaugeBarControl1";
            gaugeBarControl1.Pointer = null;
            gaugeBarControl1.Size = new Size(210, 70);
            gaugeBarControl1.TabIndex = 8;
            // 
            // meterControl1
            // 
            meterControl1.Location = new Point(51, 86);
            meterControl1.Name = "meterControl1";
            meterControl1.Size = new Size(100, 100);
            meterControl1.TabIndex = 0;
            meterControl1.Text = "meterControl1";
            // 
            // batteryControl1
            // 
            batteryControl1.BackColor = Color.Transparent;
            batteryControl1.Location = new Point(16, 34);
            batteryControl1.Name = "batteryControl1";
            batteryControl1.Size = new Size(355, 67);
            batteryControl1.TabIndex = 5;
            batteryControl1.Text = "batteryControl1";
            // 
            // actuatorControl1
            // 
            actuatorControl1.ActuatorOrientation = Orientation.Horizontal;
            actuatorControl1.BackColor = Color.LightGray;
            actuatorControl1.EnablePositionInfo = true;
            actuatorControl1.EnableStatusInfo = true;
            actuatorControl1.FontFamily = "Arial";
            actuatorControl1.FontSize = 8;
            actuatorControl1.Location = new Point(21, 159);
            actuatorControl1.Name = "actuatorControl1";
            actuatorControl1.Size = new Size(170, 80);
            actuatorControl1.TabIndex = 4;
            actuatorControl1.Text = "actuatorControl1";
            // 
            // TestForm
            // 
            ClientSize = new Size(937, 512);
            Controls.Add(label7);
            Controls.Add(trackBar4);
            Controls.Add(panel1);
            Controls.Add(groupBox3);
            Controls.Add(trackBar3);
            Controls.Add(gaugeBarControl1);
            Controls.Add(groupBox2);
            Controls.Add(batteryControlGroupBox);
            Controls.Add(groupBox1);
            Name = "TestForm";
            Text = "TestForm";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar1).EndInit();
            batteryControlGroupBox.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar2).EndInit();
            ((System.ComponentModel.ISupportInitialize)trackBar3).EndInit();
            groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBar4).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private CheckBox checkBox4;
        private ActuatorControl actuatorControl1;
        private GroupBox groupBox1;
        private Label label1;
        private ListBox listBox1;
        private PowerControl batteryControl1;
        private GroupBox batteryControlGroupBox;
        private Label label2;
        private TrackBar trackBar1;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private CheckBox checkBox3;
        private Label label6;
        private Label label5;
        private Label label4;
        private Label label3;
        private GroupBox groupBox2;
        private MeterControl meterControl1;
        private TrackBar trackBar2;
        private GaugeBarControl gaugeBarControl1;
        private TrackBar trackBar3;
        private GroupBox groupBox3;
        private Button button1;
        private Panel panel1;
        private TrackBar trackBar4;
        private Label label7;

        private void CheckBox4CheckedChanged(object sender, EventArgs e)
        {
            actuatorControl1.IsActive = checkBox4.Checked;
        }
    }
}
