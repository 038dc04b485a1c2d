using System.ComponentModel;

namespace QLCI2SDKView.Tabs.CenterOfMass
{
    partial class CenterOfMassView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._titleLabel = new System.Windows.Forms.Label();
            this._labelNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // _titleLabel
            //
            this._titleLabel.AutoSize = true;
            this._titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            this._titleLabel.Location = new System.Drawing.Point(23, 16);
            this._titleLabel.Name = "_titleLabel";
            this._titleLabel.Size = new System.Drawing.Size(244, 34);
            this._titleLabel.TabIndex = 1;
            this._titleLabel.Text = "Center of mass View";
            this._titleLabel.UseCompatibleTextRendering = true;
            //
            // _labelNote
            //
            this._labelNote.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this._labelNote.AutoSize = true;
            this._labelNote.Font = GlobalUI.FontsManager.Lato9;
            this._labelNote.Location = new System.Drawing.Point(19, 501);
            this._labelNote.Name = "_labelNote";
            this._labelNote.Size = new System.Drawing.Size(481, 19);
            this._labelNote.TabIndex = 2;
            this._labelNote.Text = "CALVORO is not liable for any damage or accidents caused by misuse of OneConnect™ f" +
                "or Microsoft Windows";
            this._labelNote.UseCompatibleTextRendering = true;
            this.Controls.Add(this._labelNote);
            //
            // _titleLabel
            //
            this.Controls.Add(this._titleLabel);
            this.Name = "CenterOfMassView";
            this.Size = new System.Drawing.Size(633, 523);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _titleLabel;
        private System.Windows.Forms.Label _labelNote;
    }
}
