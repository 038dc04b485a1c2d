namespace Calvoro.CB.SDT.SDK.Controls
{
    partial class ActuatorStatusControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.valueLabel = new System.Windows.Forms.Label();
            this.positionBox = new System.Windows.Forms.PictureBox();
            this.arrowBox = new System.Windows.Forms.PictureBox();
            this.actuatorBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.positionBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.arrowBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.actuatorBox)).BeginInit();
            this.SuspendLayout();
            // 
            // valueLabel
            // 
            this.valueLabel.AutoSize = true;
            this.valueLabel.Location = new System.Drawing.Point(34, 14);
            this.valueLabel.Name = "valueLabel";
            this.valueLabel.Size = new System.Drawing.Size(44, 13);
            this.valueLabel.TabIndex = 3;
            this.valueLabel.Text = "123 mm";
            // 
            // positionBox
            // 
            this.positionBox.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Position;
            this.positionBox.Location = new System.Drawing.Point(25, 4);
            this.positionBox.Name = "positionBox";
            this.positionBox.Size = new System.Drawing.Size(9, 31);
            this.positionBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.positionBox.TabIndex = 2;
            this.positionBox.TabStop = false;
            // 
            // arrowBox
            // 
            this.arrowBox.BackColor = System.Drawing.Color.Transparent;
            this.arrowBox.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Position_UP_ON;
            this.arrowBox.Location = new System.Drawing.Point(1, 11);
            this.arrowBox.Name = "arrowBox";
            this.arrowBox.Size = new System.Drawing.Size(11, 18);
            this.arrowBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.arrowBox.TabIndex = 1;
            this.arrowBox.TabStop = false;
            // 
            // actuatorBox
            // 
            this.actuatorBox.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.Actuator;
            this.actuatorBox.Location = new System.Drawing.Point(1, 7);
            this.actuatorBox.Name = "actuatorBox";
            this.actuatorBox.Size = new System.Drawing.Size(23, 38);
            this.actuatorBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.actuatorBox.TabIndex = 0;
            this.actuatorBox.TabStop = false;
            // 
            // ActuatorStatusControl
            // 
            this.Controls.Add(this.valueLabel);
            this.Controls.Add(this.positionBox);
            this.Controls.Add(this.arrowBox);
            this.Controls.Add(this.actuatorBox);
            this.Name = "ActuatorStatusControl";
            this.Size = new System.Drawing.Size(85, 50);
            ((System.ComponentModel.ISupportInitialize)(this.positionBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.arrowBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.actuatorBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox actuatorBox;
        private System.Windows.Forms.PictureBox arrowBox;
        private System.Windows.Forms.PictureBox positionBox;
        private System.Windows.Forms.Label valueLabel;
    }
}
