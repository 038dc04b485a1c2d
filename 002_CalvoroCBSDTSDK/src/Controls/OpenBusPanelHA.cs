/*
 * Builds a panel that stacks three frame indicator controls from top to bottom, optionally under a
 * power request LED and label, and routes incoming frame values to them. The constructor only
 * records whether the LED is wanted and hooks Load. Every child control is created in the Load
 * handler, so UpdateData does nothing for frames that arrive earlier. One FrameACP value feeds
 * both A frame controls, while FrameHB feeds the H frame.
 */
using Calvoro.CB.SDT.SDK;
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelHA : UserControl
    {
        private FramesControl hFrame;
        private FramesControl aFrameLeds;
        private FramesControl aFrameInput;
        /// <summary>
        /// Set only by the constructor and read once in the Load handler to decide whether the LED
        /// and label are created.
        /// </summary>
        private bool showPowerRequest;
        private LedControl powerRequestLed;
        /// <summary>
        /// X position of the LED. Its label is placed 20 pixels further right, at 650.
        /// </summary>
        private const int PowerRequestXLocation = 630;
        private System.ComponentModel.IContainer components;


        public OpenBusPanelHA(bool powerRequest)
        {
            showPowerRequest = powerRequest;
            InitializeComponent();
        }



        private void ControlsView_Load(object sender, EventArgs e)
        {
            // Running Y for the top-down layout. After each control is placed, Y advances by that
            // control's height plus the gap.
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
                powerLabel.Location = new System.Drawing.Point(650, currentYLocation + 2);
                Controls.Add(powerLabel);

                // The LED row advances Y by one gap only, not by the LED height, so the H frame
                // starts at twice the gap.
                currentYLocation += ControlConstants.GapBetweenControls;
            }

            hFrame = new FramesControl(FrameControlType.HFrameInput);
            hFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, currentYLocation);
            Controls.Add(hFrame);
            currentYLocation += hFrame.Height + ControlConstants.GapBetweenControls;

            aFrameLeds = new FramesControl(FrameControlType.AFrameLeds);
            aFrameLeds.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, currentYLocation);
            Controls.Add(aFrameLeds);
            currentYLocation += aFrameLeds.Height + ControlConstants.GapBetweenControls;

            aFrameInput = new FramesControl(FrameControlType.AFrameInput);
            aFrameInput.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, currentYLocation);
            Controls.Add(aFrameInput);


            // The width comes from the H frame alone, plus the left gap and one gap. The height
            // ends one gap below the A input frame, which is the last control stacked.
            Size = new System.Drawing.Size((ControlConstants.LeftControlsGap + hFrame.Width + ControlConstants.GapBetweenControls), 
                aFrameInput.Location.Y + aFrameInput.Height + ControlConstants.GapBetweenControls);
        }

        /// <summary>
        /// A PowerRequest frame arriving when the lamp is off, or any frame before Load, is
        /// ignored.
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
                    if (hFrame != null)
                        hFrame.UpdateIndicators(value);
                    break;
                case Frames.FrameACP:
                    // The same value goes to both A frame controls, so both refresh from one
                    // FrameACP update.
                    if (aFrameLeds != null)
                        aFrameLeds.UpdateIndicators(value);
                    if (aFrameInput != null)
                        aFrameInput.UpdateIndicators(value);
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the Load handler that InitializeComponent attached, before the base class
            // disposes the panel.
            Load -= ControlsView_Load;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only names the control and subscribes to Load. All children are built later, in
        /// ControlsView_Load.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "OpenBusPanelHA";
            Load += ControlsView_Load;
            ResumeLayout(false);
        }
    }
}
