namespace Calvoro.CB.SDT.GUI
{
    partial class LocalAuthSettingsForm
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
            this.btnOk = new CustomControls.CustomButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.pemFileTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new CustomControls.CustomButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonServiceDataRead = new Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton();
            this.radioButtonCalvoroData = new Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton();
            this.radioButtonServiceDataRW = new Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton();
            this.radioButtonCareRead = new Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton();
            this.radioButtonPublic = new Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton();
            this.checkBoxSystemControl = new Calvoro.CB.SDT.GUI.UserControls.CustomCheckBox();
            this.labelKeyNumber = new System.Windows.Forms.Label();
            this.comboBoxKeyNumbers = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(340, 227);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "Save";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // pemFileTextBox
            // 
            this.pemFileTextBox.Location = new System.Drawing.Point(22, 43);
            this.pemFileTextBox.Name = "pemFileTextBox";
            this.pemFileTextBox.Size = new System.Drawing.Size(310, 23);
            this.pemFileTextBox.TabIndex = 6;
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(340, 43);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 7;
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 15);
            this.label1.TabIndex = 8;
            this.label1.Text = "Select PEM file:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonServiceDataRead);
            this.groupBox1.Controls.Add(this.radioButtonCalvoroData);
            this.groupBox1.Controls.Add(this.radioButtonServiceDataRW);
            this.groupBox1.Controls.Add(this.radioButtonCareRead);
            this.groupBox1.Controls.Add(this.radioButtonPublic);
            this.groupBox1.Location = new System.Drawing.Point(22, 117);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(393, 83);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Access Level";
            // 
            // radioButtonServiceDataRead
            // 
            this.radioButtonServiceDataRead.AutoSize = true;
            this.radioButtonServiceDataRead.Location = new System.Drawing.Point(97, 47);
            this.radioButtonServiceDataRead.Name = "radioButtonServiceDataRead";
            this.radioButtonServiceDataRead.Size = new System.Drawing.Size(114, 19);
            this.radioButtonServiceDataRead.TabIndex = 0;
            this.radioButtonServiceDataRead.TabStop = true;
            this.radioButtonServiceDataRead.Text = "Service data read";
            this.radioButtonServiceDataRead.UseVisualStyleBackColor = true;
            this.radioButtonServiceDataRead.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonCalvoroData
            // 
            this.radioButtonCalvoroData.AutoSize = true;
            this.radioButtonCalvoroData.Location = new System.Drawing.Point(235, 47);
            this.radioButtonCalvoroData.Name = "radioButtonCalvoroData";
            this.radioButtonCalvoroData.Size = new System.Drawing.Size(79, 19);
            this.radioButtonCalvoroData.TabIndex = 0;
            this.radioButtonCalvoroData.TabStop = true;
            this.radioButtonCalvoroData.Text = "Calvoro data";
            this.radioButtonCalvoroData.UseVisualStyleBackColor = true;
            this.radioButtonCalvoroData.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonServiceDataRW
            // 
            this.radioButtonServiceDataRW.AutoSize = true;
            this.radioButtonServiceDataRW.Location = new System.Drawing.Point(235, 22);
            this.radioButtonServiceDataRW.Name = "radioButtonServiceDataRW";
            this.radioButtonServiceDataRW.Size = new System.Drawing.Size(114, 19);
            this.radioButtonServiceDataRW.TabIndex = 0;
            this.radioButtonServiceDataRW.TabStop = true;
            this.radioButtonServiceDataRW.Text = "Service data R/W";
            this.radioButtonServiceDataRW.UseVisualStyleBackColor = true;
            this.radioButtonServiceDataRW.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonCareRead
            // 
            this.radioButtonCareRead.AutoSize = true;
            this.radioButtonCareRead.Location = new System.Drawing.Point(97, 22);
            this.radioButtonCareRead.Name = "radioButtonCareRead";
            this.radioButtonCareRead.Size = new System.Drawing.Size(75, 19);
            this.radioButtonCareRead.TabIndex = 0;
            this.radioButtonCareRead.TabStop = true;
            this.radioButtonCareRead.Text = "Care read";
            this.radioButtonCareRead.UseVisualStyleBackColor = true;
            this.radioButtonCareRead.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonPublic
            // 
            this.radioButtonPublic.AutoSize = true;
            this.radioButtonPublic.Location = new System.Drawing.Point(6, 22);
            this.radioButtonPublic.Name = "radioButtonPublic";
            this.radioButtonPublic.Size = new System.Drawing.Size(58, 19);
            this.radioButtonPublic.TabIndex = 0;
            this.radioButtonPublic.TabStop = true;
            this.radioButtonPublic.Text = "Public";
            this.radioButtonPublic.UseVisualStyleBackColor = true;
            this.radioButtonPublic.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // checkBoxSystemControl
            // 
            this.checkBoxSystemControl.AutoSize = true;
            this.checkBoxSystemControl.Location = new System.Drawing.Point(22, 206);
            this.checkBoxSystemControl.Name = "checkBoxSystemControl";
            this.checkBoxSystemControl.Size = new System.Drawing.Size(107, 19);
            this.checkBoxSystemControl.TabIndex = 10;
            this.checkBoxSystemControl.Text = "System Control";
            this.checkBoxSystemControl.UseVisualStyleBackColor = true;
            this.checkBoxSystemControl.CheckedChanged += new System.EventHandler(this.checkBoxSystemControl_CheckedChanged);
            // 
            // labelKeyNumber
            // 
            this.labelKeyNumber.AutoSize = true;
            this.labelKeyNumber.Location = new System.Drawing.Point(22, 76);
            this.labelKeyNumber.Name = "labelKeyNumber";
            this.labelKeyNumber.Size = new System.Drawing.Size(74, 15);
            this.labelKeyNumber.TabIndex = 11;
            this.labelKeyNumber.Text = "Key number:";
            // 
            // comboBoxKeyNumbers
            // 
            this.comboBoxKeyNumbers.FormattingEnabled = true;
            this.comboBoxKeyNumbers.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4"});
            this.comboBoxKeyNumbers.Location = new System.Drawing.Point(102, 72);
            this.comboBoxKeyNumbers.Name = "comboBoxKeyNumbers";
            this.comboBoxKeyNumbers.Size = new System.Drawing.Size(50, 23);
            this.comboBoxKeyNumbers.TabIndex = 12;
            this.comboBoxKeyNumbers.SelectedIndexChanged += new System.EventHandler(this.comboBoxKeyNumbers_SelectedIndexChanged);
            // 
            // LocalAuthSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 262);
            this.Controls.Add(this.comboBoxKeyNumbers);
            this.Controls.Add(this.labelKeyNumber);
            this.Controls.Add(this.checkBoxSystemControl);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.pemFileTextBox);
            this.Controls.Add(this.btnOk);
            this.Icon = Calvoro.CB.SDT.GUI.Properties.Resources.icon_servicedatatool_32x32;
            this.Name = "LocalAuthSettingsForm";
            this.Text = "Local Authorization Settings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CustomControls.CustomButton btnOk;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private CustomControls.CustomButton buttonOpen;
        private System.Windows.Forms.TextBox pemFileTextBox;
        private CustomControls.CustomButton browseButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton radioButtonServiceDataRW;
        private Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton radioButtonCareRead;
        private Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton radioButtonPublic;
        private Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton radioButtonServiceDataRead;
        private Calvoro.CB.SDT.GUI.UserControls.CustomRadioButton radioButtonCalvoroData;
        private Calvoro.CB.SDT.GUI.UserControls.CustomCheckBox checkBoxSystemControl;
        private System.Windows.Forms.Label labelKeyNumber;
        private System.Windows.Forms.ComboBox comboBoxKeyNumbers;
    }
}
