namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    internal partial class SDTBaseTabPage
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._rightPanel = new System.Windows.Forms.Panel();
            this._mainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // rightPanel
            // 
            this._rightPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._rightPanel.Location = new System.Drawing.Point(976, 0);
            this._rightPanel.Name = "_rightPanel";
            this._rightPanel.Size = new System.Drawing.Size(165, 500);
            this._rightPanel.TabIndex = 0;
            // 
            // mainPanel
            // 
            this._mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._mainPanel.Location = new System.Drawing.Point(0, 0);
            this._mainPanel.Name = "_mainPanel";
            this._mainPanel.Size = new System.Drawing.Size(976, 500);
            this._mainPanel.TabIndex = 1;
            // 
            // SDTBaseTabPage
            // 
            this.Controls.Add(this._mainPanel);
            this.Controls.Add(this._rightPanel);
            this.Name = "SDTBaseTabPage";
            this.Size = new System.Drawing.Size(1141, 500);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
