/*
 * Builds a panel that stacks five frame indicator controls (data, service, extra bits, res and
 * scale), optionally under a power request LED and label. It dispatches each frame value to the
 * matching control by frame ID. The constructor only stores the power request flag and hooks Load.
 * The Load handler builds the children top to bottom, placing each one a gap below the previous
 * control's bottom edge. UpdateData skips any frame whose control does not exist yet, which covers
 * every frame before Load. It also skips frame IDs it does not handle.
 */
using Calvoro.CB.SDT.SDK;
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class OpenBusPanelOthers : UserControl
    {
        /// <summary>
        /// These are created in Load in this order. Each one's position is taken from the one
        /// above, so the creation order must match the stacking order.
        /// </summary>
        private FramesControl dataFrame;
        private FramesControl serviceFrame;
        private FramesControl exBitsFrame;
        private FramesControl resFrame;
        private FramesControl scaleFrame;

        private bool showPowerRequest;
        private LedControl powerRequestLed;
        /// <summary>
        /// Same LED and label x positions as the HA panel: the LED at 630 and the label at 650.
        /// </summary>
        private const int PowerRequestXLocation = 630;
        private System.ComponentModel.IContainer components;

        public OpenBusPanelOthers(bool powerRequest)
        {
            showPowerRequest = powerRequest;
            InitializeComponent();
        }

        private void ControlsView_Load(object sender, EventArgs e)
        {
            // Y position of the first row. It moves down one gap when the LED row is shown.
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
                
                // Only one gap is added past the LED row, so the data frame starts at twice the
                // gap.
                currentYLocation += ControlConstants.GapBetweenControls;
            }

            dataFrame = new FramesControl(FrameControlType.Data);
            dataFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, currentYLocation);
            Controls.Add(dataFrame);

            serviceFrame = new FramesControl(FrameControlType.Service);
            // Each later frame's Y comes from the previous frame's Location and Height, not from a
            // running counter. For example, a data frame at Y 20 with height 60 and a gap of 10
            // puts the service frame at 90.
            serviceFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, dataFrame.Location.Y + dataFrame.Height + ControlConstants.GapBetweenControls);
            Controls.Add(serviceFrame);

            exBitsFrame = new FramesControl(FrameControlType.ExBits);
            exBitsFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, serviceFrame.Location.Y + serviceFrame.Height + ControlConstants.GapBetweenControls);
            Controls.Add(exBitsFrame);

            resFrame = new FramesControl(FrameControlType.Res);
            resFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, exBitsFrame.Location.Y + exBitsFrame.Height + ControlConstants.GapBetweenControls);
            Controls.Add(resFrame);

            scaleFrame = new FramesControl(FrameControlType.Scale);
            scaleFrame.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, resFrame.Location.Y + resFrame.Height + ControlConstants.GapBetweenControls);
            Controls.Add(scaleFrame);


            // The width comes from the scale frame alone. The height ends one gap below it,
            // because it is the last control stacked.
            Size = new System.Drawing.Size(ControlConstants.LeftControlsGap + scaleFrame.Width + ControlConstants.GapBetweenControls, 
                scaleFrame.Location.Y + scaleFrame.Height + ControlConstants.GapBetweenControls);
        }

        public void UpdateData(Frames frame, uint value)
        {
            switch (frame)
            {
                case Frames.PowerRequest:
                    // Without the LED, which is the case when the panel was built with
                    // powerRequest false, PowerRequest values are dropped.
                    if (powerRequestLed != null)
                    {
                        // Zero shows the normal state, and any nonzero value switches the LED on.
                        powerRequestLed.Status = value == 0 ? LedStatus.Normal : LedStatus.On;
                    }
                    break;
                // Each frame ID maps to exactly one indicator control, and each value is passed on
                // unchanged.
                case Frames.FrameData:
                    if (dataFrame != null)
                    {
                        dataFrame.UpdateIndicators(value);
                    }
                    break;
                case Frames.FrameService:
                    if (serviceFrame != null)
                    {
                        serviceFrame.UpdateIndicators(value);
                    }
                    break;
                case Frames.FrameExBits:
                    if (exBitsFrame != null)
                    {
                        exBitsFrame.UpdateIndicators(value);
                    }
                    break;
                case Frames.FrameRes:
                    if (resFrame != null)
                    {
                        resFrame.UpdateIndicators(value);
                    }
                    break;
                // Scale is the bottom control of the stack. Like the others, it updates only once
                // Load has created it.
                case Frames.FrameScale:
                    if (scaleFrame != null)
                    {
                        scaleFrame.UpdateIndicators(value);
                    }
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
        /// Only names the control and subscribes to Load. All five frames and the optional LED are
        /// built in ControlsView_Load.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "OpenBusPanelOthers";
            Load += ControlsView_Load;
            ResumeLayout(false);
        }
    }
}
