using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using System.Drawing;
using System.Windows.Forms;

namespace QLCI2SDKView.Tabs.WeightsView
{
    public class WeightsView :  SDTView
    {
        private Label _titleLabel;
        private Label _labelNote;
        InfoFramedPanel productionWeightControl;
        InfoFramedPanel destinationWeightControl;

        public WeightsView()
        {
            InitializeComponent();
            InitControls();
            this.AutoScrollMinSize = new Size(20, _labelNote.Height);
            _titleLabel.Text = _titleLabel.Text + $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
        }

        internal void UpdateDestinationWeight(double value)
        {
            destinationWeightControl.AddLabel(string.Format("{0:0.000}", value), 1, GlobalUI.FontsManager.LatoBold14, ContentAlignment.MiddleRight);
        }

        internal void UpdateProductionWeight(double value)
        {
            productionWeightControl.AddLabel(string.Format("{0:0.000}", value), 1, GlobalUI.FontsManager.LatoBold14, ContentAlignment.MiddleRight);
        }
       
        void InitControls()
        {
            productionWeightControl = new InfoFramedPanel(205, 70, 2, "Weight at production site", 180);
            destinationWeightControl = new InfoFramedPanel(205, 70, 2, "Weight at destination site", 180);
            Controls.Add(productionWeightControl);
            Controls.Add(destinationWeightControl);

            productionWeightControl.Location = new Point(40, 100);
            destinationWeightControl.Location = new Point(350, 100);          
        }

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
            this._titleLabel.Location = new System.Drawing.Point(22, 17);
            this._titleLabel.Name = "_titleLabel";
            this._titleLabel.Size = new System.Drawing.Size(278, 34);
            this._titleLabel.TabIndex = 0;
            this._titleLabel.Text = "SCALE VERIFICATION";
            this._titleLabel.UseCompatibleTextRendering = true;
            // 
            // _labelNote
            // 
            this._labelNote.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this._labelNote.AutoSize = true;
            this._labelNote.Font = GlobalUI.FontsManager.Lato9;
            this._labelNote.Location = new System.Drawing.Point(25, 356);
            this._labelNote.Name = "_labelNote";
            this._labelNote.Size = new System.Drawing.Size(481, 19);
            this._labelNote.TabIndex = 1;
            this._labelNote.Text = "CALVORO is not liable for any damage or accidents caused by misuse of Service Data " +
    "Tool";
            this._labelNote.UseCompatibleTextRendering = true;
            // 
            // WeightsView
            // 
            this.AutoScroll = true;
            this.Controls.Add(this._labelNote);
            this.Controls.Add(this._titleLabel);
            this.Name = "WeightsView";
            this.Size = new System.Drawing.Size(517, 375);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


    }
}
