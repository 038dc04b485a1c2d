using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using System.Windows.Forms;

namespace QLCI2SDKView.Tabs.CenterOfMass
{
    partial class CenterOfMassView : SDTView
    {
        public CenterOfMassView()
        {
            InitializeComponent();
            InitControls();
            this.AutoScrollMinSize = new System.Drawing.Size(20, _labelNote.Height);
            _titleLabel.Text = _titleLabel.Text + $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
        }

        void InitControls()
        {
            centerOfMassBed = new CenterOfMassBed(345, 345);
            centerOfMassBed.Location = new System.Drawing.Point(3, 30);
            this.Controls.Add(centerOfMassBed);
        }
    }

}
