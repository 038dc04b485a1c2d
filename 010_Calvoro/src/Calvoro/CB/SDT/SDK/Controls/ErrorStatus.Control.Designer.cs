using System.Drawing;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public partial class ErrorStatusControl
    {
        private System.Windows.Forms.Label title;
        private LedControl ledPowerRequest;
        private LedControl ledTempFets;
        private LedControl ledHBridge;
        private LedControl ledTempError;
        private System.Windows.Forms.TextBox textBoxErrorAmbient;
        private System.Windows.Forms.TextBox textBoxFets;
        private System.Windows.Forms.PictureBox troubleShootIcon;

        private System.ComponentModel.IContainer components = null;
        
        private void InitializeComponent()
        {
            this.title = new System.Windows.Forms.Label();
            this.troubleShootIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.troubleShootIcon)).BeginInit();
            this.SuspendLayout();

            this.title.AutoSize = true;
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(128, 13);
            this.title.TabIndex = 0;
            this.title.Text = "FATAL ERROR STATUS";

            this.troubleShootIcon.Image = Resources.TroubleshootIcon_ON;
            this.troubleShootIcon.Location = new System.Drawing.Point(3, 4);
            this.troubleShootIcon.Name = "troubleShootIcon";
            this.troubleShootIcon.Size = new System.Drawing.Size(29, 22);
            this.troubleShootIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.troubleShootIcon.TabIndex = 6;
            this.troubleShootIcon.TabStop = false;
            
            this.Controls.Add(this.troubleShootIcon);
            this.Controls.Add(this.title);
            this.Name = "ErrorStatusControl";
            this.Size = new System.Drawing.Size(248, 122);

            ((System.ComponentModel.ISupportInitialize)(this.troubleShootIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
