using System.Drawing;
using System.Windows.Forms;

using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelIB: UserControl
    {
        bool showPowerRequest;
        LedControl powerRequestLed;

        FramesControl bCode;
        FramesControl iCode;

        private const int PowerRequestXLocation = 630;

        private System.ComponentModel.IContainer components = null;

        public OpenBusPanelIB(bool powerRequest)
        {
            showPowerRequest = powerRequest;            
            InitializeComponent();
        }

        private void ControlsView_Load(object sender, System.EventArgs e)
        {
            // Y is the running top edge: each control placed adds its height plus a gap.
            int Y = ControlConstants.GapBetweenControls;

            if (showPowerRequest)
            {
                powerRequestLed = new LedControl();
                powerRequestLed.Status = LedStatus.Normal;
                powerRequestLed.Location = new Point(PowerRequestXLocation, Y);
                Controls.Add(powerRequestLed);

                Label label = new Label();

                label.AutoSize = true;
                label.Text = "Power request";
                label.Font = FontsManager.Lato10;
                label.Location = new Point(PowerRequestXLocation + 20, Y + 2);

                Controls.Add(label);

                Y += ControlConstants.GapBetweenControls;
            }

            bCode = new FramesControl(FrameControlType.BCode);
            bCode.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(bCode);
            Y += bCode.Height + ControlConstants.GapBetweenControls;

            iCode = new FramesControl(FrameControlType.ICode);
            iCode.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(iCode);


            this.Size = new Size(ControlConstants.LeftControlsGap + iCode.Width + ControlConstants.GapBetweenControls,
                iCode.Location.Y + iCode.Height + ControlConstants.GapBetweenControls);

        }

        public void UpdateData(Frames frame, uint value)
        {
            switch (frame)
            {
                case Frames.PowerRequest:
                    // A nonzero value lights the lamp; the call is skipped when the panel has no
                    // lamp or Load has not run yet.
                    if (powerRequestLed != null) powerRequestLed.Status = (value == 0 ? LedStatus.Normal : LedStatus.Active);
                    break;

                case Frames.ICodes:
                    // Null before Load, and the call then does nothing.
                    iCode?.UpdateIndicators(value);
                    break;

                case Frames.BCodes:
                    bCode?.UpdateIndicators(value);
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "OpenBusPanelIB";
            this.Load += ControlsView_Load;
            this.ResumeLayout(false);
        }

    }
}
