/*
 * Shows the mains plug image above an "On Mains" label and sizes itself from those children: the
 * label's width, and a height made of the image, the label and two 10 px gaps.
 */
using Calvoro.CB.SDT.SDK.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OnMainsControl : System.Windows.Forms.UserControl
	{
        PictureBox img;
        Label lblText;
        private IContainer components = null;
        public OnMainsControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();
            lblText.Font = GlobalUI.FontsManager.Lato12;
            img.Image = Resources.Mains_plug;

            this.Width = lblText.Width;
            // With the designer's 24 px image box, the height is 44 plus the label's height after
            // the font change.
            this.Height = 10 + img.Height + 10 + lblText.Height;
        }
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
            this.img = new System.Windows.Forms.PictureBox();
            this.lblText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.img)).BeginInit();
            this.SuspendLayout();
            // 
            // img
            // 
            this.img.Location = new System.Drawing.Point(0, 10);
            this.img.Name = "img";
            this.img.Size = new System.Drawing.Size(47, 24);
            this.img.TabIndex = 0;
            this.img.TabStop = false;
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.Location = new System.Drawing.Point(3, 37);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(52, 13);
            this.lblText.TabIndex = 1;
            this.lblText.Text = "On Mains";
            // 
            // OnMainsControl
            // 
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.img);
            this.Name = "OnMainsControl";
            this.Size = new System.Drawing.Size(65, 54);
            ((System.ComponentModel.ISupportInitialize)(this.img)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
