namespace RenviNix.Tabs.AdvancedSettings
{
    partial class AdvSettingsView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTableTitle = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelTitleNote = new System.Windows.Forms.Label();
            this.labelNote = new System.Windows.Forms.Label();
            this.labelSystemTableTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTableTitle
            // 
            this.labelTableTitle.AutoSize = true;
            this.labelTableTitle.Location = new System.Drawing.Point(25, 110);
            this.labelTableTitle.Name = "labelTableTitle";
            this.labelTableTitle.Size = new System.Drawing.Size(124, 15);
            this.labelTableTitle.TabIndex = 1;
            this.labelTableTitle.Text = "ACTUATOR STATISTICS";
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(25, 17);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(141, 15);
            this.labelTitle.TabIndex = 2;
            this.labelTitle.Text = "CALVORO Advanced Settings";
            // 
            // labelTitleNote
            // 
            this.labelTitleNote.AutoSize = true;
            this.labelTitleNote.Location = new System.Drawing.Point(25, 53);
            this.labelTitleNote.Name = "labelTitleNote";
            this.labelTitleNote.Size = new System.Drawing.Size(379, 15);
            this.labelTitleNote.TabIndex = 3;
            this.labelTitleNote.Text = "This page is only intended for trained or authorized Service Technicians";
            // 
            // labelNote
            // 
            this.labelNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelNote.AutoSize = true;
            this.labelNote.Location = new System.Drawing.Point(25, 483);
            this.labelNote.Name = "labelNote";
            this.labelNote.Size = new System.Drawing.Size(458, 15);
            this.labelNote.TabIndex = 4;
            this.labelNote.Text = "CALVORO is not liable for any damage or accidents caused by misuse of OneConnect™ f" +
    "or Microsoft Windows";
            // 
            // labelSystemTableTitle
            // 
            this.labelSystemTableTitle.AutoSize = true;
            this.labelSystemTableTitle.Location = new System.Drawing.Point(212, 110);
            this.labelSystemTableTitle.Name = "labelSystemTableTitle";
            this.labelSystemTableTitle.Size = new System.Drawing.Size(108, 15);
            this.labelSystemTableTitle.TabIndex = 5;
            this.labelSystemTableTitle.Text = "SYSTEM STATISTICS";
            // 
            // AdvSettingsView
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.labelSystemTableTitle);
            this.Controls.Add(this.labelNote);
            this.Controls.Add(this.labelTitleNote);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelTableTitle);
            this.Name = "AdvSettingsView";
            this.Size = new System.Drawing.Size(598, 502);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
