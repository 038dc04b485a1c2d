namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    partial class BaseTabPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Timer timerSubscribe;
        private System.Windows.Forms.HelpProvider helpProviderView;

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerSubscribe = new System.Windows.Forms.Timer(this.components);
            this.helpProviderView = new System.Windows.Forms.HelpProvider();
            this.SuspendLayout();
            // 
            // timerSubscribe
            // 
            this.timerSubscribe.Enabled = false;
            this.timerSubscribe.Interval = 1000;
            this.timerSubscribe.Tick += new System.EventHandler(this.timerSubscribe_Tick);
            // 
            // helpProviderView
            // 
            this.helpProviderView.HelpNamespace = "";
            this.helpProviderView.Tag = "Test";
            // 
            // BaseTabPage
            // 
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.DoubleBuffered = true;
            this.Name = "BaseTabPage";
            this.helpProviderView.SetShowHelp(this, false);
            this.Size = new System.Drawing.Size(816, 552);
            this.Load += new System.EventHandler(this.HandleLoad);
            this.ResumeLayout(false);
        }
    }
}
