/*
 * Stacks three bit grids under an optional power request lamp: an H input grid of 32 bits, an A
 * LED grid of 12 and an A input grid of 20. Nothing is built in the constructor; the Load handler
 * creates the controls and sizes the panel, so UpdateData calls made before Load find null fields
 * and do nothing. UpdateData sends each incoming frame value to the grids that show its bits.
 */
using System.Drawing;
using System.Windows.Forms;

using GlobalUI;


namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelHA : UserControl
    {
        FramesControl hFrame;
        FramesControl aFrameLeds;
        FramesControl aFrameInput;

        bool showPowerRequest;
        LedControl powerRequestLed;

        /// <summary>
        /// Fixed x of the lamp; its label starts 20 pixels to the right of it.
        /// </summary>
        private const int PowerRequestXLocation = 630;

        private System.ComponentModel.IContainer components = null;

        public OpenBusPanelHA(bool powerRequest)
        {
            // Kept for the Load handler, which decides from it whether to build the lamp.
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

                // The lamp line takes one gap of height, so the first grid starts one gap lower.
                Y += ControlConstants.GapBetweenControls;
            }

            hFrame = new FramesControl(FrameControlType.HFrameInput);
            hFrame.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(hFrame);
            Y += hFrame.Height + ControlConstants.GapBetweenControls;

            aFrameLeds = new FramesControl(FrameControlType.AFrameLeds);
            aFrameLeds.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(aFrameLeds);
            Y += aFrameLeds.Height + ControlConstants.GapBetweenControls;

            aFrameInput = new FramesControl(FrameControlType.AFrameInput);
            aFrameInput.Location = new Point(ControlConstants.LeftControlsGap, Y);
            Controls.Add(aFrameInput);


            // The width follows the H grid, which is the widest with 16 columns against 12 and 10;
            // the height ends one gap below the last grid.
            this.Size = new Size(ControlConstants.LeftControlsGap + hFrame.Width + ControlConstants.GapBetweenControls,
                aFrameInput.Location.Y + aFrameInput.Height + ControlConstants.GapBetweenControls);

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
                    if (hFrame != null)
                        hFrame.UpdateIndicators(value);
                    break;

                // One word feeds both A grids: bits 0 to 11 go to the LED grid and bits 12 to 31
                // to the input grid, so 0x1001 lights A0 and A12.
                case Frames.FrameACP:
                    if (aFrameLeds != null)
                        aFrameLeds.UpdateIndicators(value);
                    if (aFrameInput != null)
                        aFrameInput.UpdateIndicators(value);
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
            this.Name = "OpenBusPanelHA";
            this.Load += ControlsView_Load;
            this.ResumeLayout(false);
        }

    }
}
