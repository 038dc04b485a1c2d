/*
 * Builds the analog variant of the HA panel: a single H frame indicator control, optionally under
 * a power request LED and label. Children are created in the Load handler, so UpdateData ignores
 * values until Load has run. It handles only PowerRequest and FrameHB. Unlike the HA panel, the
 * final width covers whichever is wider: the label row or the frame row.
 */
using Calvoro.CB.SDT.SDK;
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelHAnalog : UserControl
    {
        private FramesControl hFrame;
        private FramesControl aFrameInput;
        private bool showPowerRequest;
        private LedControl powerRequestLed;
        /// <summary>
        /// X position of the LED. Its label is placed 20 pixels further right, at 450.
        /// </summary>
        private const int PowerRequestXLocation = 430;
        private System.ComponentModel.IContainer components;

        public OpenBusPanelHAnalog(bool powerRequest)
        {
            showPowerRequest = powerRequest;
            InitializeComponent();
        }

        private void ControlsView_Load(object sender, EventArgs e)
        {
            // Starts at the left gap and grows to cover the widest row.
            int currentWidth = ControlConstants.LeftControlsGap;
            int currentYLocation = ControlConstants.GapBetweenControls;
            
            if (showPowerRequest)
            {
                powerRequestLed = new LedControl();
                powerRequestLed.Status = LedStatus.Normal;
                powerRequestLed.Location = new System.Drawing.Point(PowerRequestXLocation, currentYLocation);
                Controls.Add(powerRequestLed);
                
                var powerLabel = new Label();
                powerLabel.AutoSize = true;
                powerLabel.Text = "Power request";
                powerLabel.Font = FontsManager.Lato10;
                powerLabel.Location = new System.Drawing.Point(450, currentYLocation + 2);
                Controls.Add(powerLabel);
                
                // The width must reach at least the label's right edge plus a gap; the wider of
                // this and the frame decides the final width.
                currentWidth = powerLabel.Location.X + powerLabel.Width + ControlConstants.GapBetweenControls;
                // Y moves down by one gap only, so the frame starts at twice the gap.
                currentYLocation += ControlConstants.GapBetweenControls;
            }
            
            hFrame = new FramesControl(FrameControlType.HAnalogFrameInput);
            hFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, currentYLocation);
            Controls.Add(hFrame);
            // For example, take a label at 450 that is 95 wide, a left gap and gap of 10, and a
            // frame 500 wide. The label row needs 555 and the frame row needs 520, so the panel
            // becomes 555 wide.
            currentWidth = Math.Max(currentWidth,
                ControlConstants.LeftControlsGap + hFrame.Width + ControlConstants.GapBetweenControls);
            
            // The height ends one gap below the frame, which is the only stacked control.
            Size = new System.Drawing.Size(currentWidth, 
                hFrame.Location.Y + hFrame.Height + ControlConstants.GapBetweenControls);
        }

        /// <summary>
        /// As in OpenBusPanelHA, a PowerRequest frame arriving when the lamp is off, or any frame
        /// before Load, is ignored.
        /// </summary>
        public void UpdateData(Frames frame, uint value)
        {
            switch (frame)
            {
                case Frames.PowerRequest:
                    if (powerRequestLed != null)
                        powerRequestLed.Status = value == 0 ? LedStatus.Normal : LedStatus.On;
                    break;
                case Frames.FrameHB:
                    // FrameHB drives this panel's analog H frame. The HA panel uses the same frame
                    // ID for its H frame.
                    if (hFrame != null)
                        hFrame.UpdateIndicators(value);
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the Load handler before the base class disposes the panel.
            Load -= ControlsView_Load;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only names the control and subscribes to Load. The frame and LED are built in
        /// ControlsView_Load.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "OpenBusPanelHAnalog";
            Load += ControlsView_Load;
            ResumeLayout(false);
        }
    }
}
