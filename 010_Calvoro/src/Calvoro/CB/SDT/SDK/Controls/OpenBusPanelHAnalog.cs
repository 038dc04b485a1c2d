/*
 * Shows an 8-bit H analog input grid, with an optional power request lamp above it. The Load
 * handler creates the controls and sizes the panel, and UpdateData passes values to them. Before
 * Load the fields are null and updates are dropped; frames other than PowerRequest and FrameHB are
 * ignored.
 */
using System.Drawing;
using System.Windows.Forms;

using GlobalUI;


namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelHAnalog : UserControl
    {
        FramesControl hFrame;
        FramesControl aFrameInput;

        bool showPowerRequest;
        LedControl powerRequestLed;

        /// <summary>
        /// The label starts 20 pixels to the right of this x.
        /// </summary>
        private const int PowerRequestXLocation = 430;

        private System.ComponentModel.IContainer components = null;

        public OpenBusPanelHAnalog(bool powerRequest)
        {
            // Kept for the Load handler, which decides from it whether to build the lamp.
            showPowerRequest = powerRequest;
            InitializeComponent();
        }

        private void ControlsView_Load(object sender, System.EventArgs e)
        {
            // X tracks the width the panel needs; without the lamp it holds only the left gap
            // until the grid raises it.
            int X = ControlConstants.LeftControlsGap;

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

                // The width must reach at least the label's right edge plus a gap; the wider of
                // this and the frame decides the final width.
                X = label.Location.X + label.Width + ControlConstants.GapBetweenControls;
                Y += ControlConstants.GapBetweenControls;
            }


            hFrame = new FramesControl(FrameControlType.HAnalogFrameInput);
            hFrame.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(hFrame);
            // Example without the lamp: X becomes LeftControlsGap + grid width + gap, since the
            // grid's 43 * 8 + 20 = 364 pixels always exceed the left gap.
            X = Math.Max(X, ControlConstants.LeftControlsGap + hFrame.Width + ControlConstants.GapBetweenControls);

            // The height ends one gap below the grid.
            this.Size = new Size(X, hFrame.Location.Y + hFrame.Height + ControlConstants.GapBetweenControls);

        }

        /// <summary>
        /// A PowerRequest frame when the panel was built without the lamp, or any frame before
        /// Load, is ignored.
        /// </summary>
        public void UpdateData(Frames frame, uint value)
        {
            switch (frame)
            {
                case Frames.PowerRequest:
                    if (powerRequestLed != null)
                        powerRequestLed.Status = (value == 0 ? LedStatus.Normal : LedStatus.Active);
                    break;

                case Frames.FrameHB:
                    // Only bits 0 to 7 of the value are shown.
                    if (hFrame != null)
                        hFrame.UpdateIndicators(value);
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.Load -= ControlsView_Load;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "OpenBusPanelHAnalog";
            this.Load += ControlsView_Load;
            this.ResumeLayout(false);
        }
    }
}
