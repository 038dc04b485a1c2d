namespace RenviNix.Tabs.PJ2
{
    partial class Pj2View
    {
        private System.Windows.Forms.Label _titleLabel;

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
            this._titleLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _titleLabel
            // 
            this._titleLabel.AutoSize = true;
            this._titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            this._titleLabel.Location = new System.Drawing.Point(22, 17);
            this._titleLabel.Name = "_titleLabel";
            this._titleLabel.Size = new System.Drawing.Size(296, 34);
            this._titleLabel.TabIndex = 2;
            this._titleLabel.Text = "CALVORO Port Junction Box ";
            this._titleLabel.UseCompatibleTextRendering = true;
            // 
            // Pj2View
            // 
            this.Controls.Add(this._titleLabel);
            this.Name = "Pj2View";
            this.Size = new System.Drawing.Size(647, 366);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
