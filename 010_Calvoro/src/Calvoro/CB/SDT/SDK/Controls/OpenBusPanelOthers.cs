/*
 * A WinForms panel that builds its indicators when it loads, not when it is constructed. On the
 * Load event it stacks five FramesControl panels from top to bottom and sizes itself around them.
 * If the constructor flag is set, it also adds a power-request LED and label above them. Callers
 * then push raw frame values through UpdateData, which picks the target indicator by the Frames
 * value. Values that arrive before Load are silently dropped, because every indicator field is
 * still null until then.
 */
#region Using Directives
using GlobalUI;
using Calvoro.CB.SDT.DAL.Global;
using PribeVel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Panel showing the indicators of the data, service, EX bits, Res and Scale frames.
    /// </summary>
    public class OpenBusPanelOthers : UserControl
    {
        #region Fields

        /// <summary>
        /// These frame controls are created only in ControlsView_Load, so each one is null until
        /// the Load event has run; UpdateData checks for null for that reason.
        /// </summary>
        private FramesControl dataFrame;
        private FramesControl serviceFrame;
        private FramesControl exBitsFrame;
        private FramesControl resFrame;
        private FramesControl scaleFrame;

        /// <summary>
        /// Set once in the constructor and read only in the Load handler; when false,
        /// powerRequestLed stays null for the lifetime of the control.
        /// </summary>
        private readonly bool showPowerRequest;
        private LedControl powerRequestLed;
        /// <summary>
        /// Fixed pixel column for the LED; its label is placed 20 pixels to the right of this
        /// column and 2 pixels lower.
        /// </summary>
        private const int PowerRequestXLocation = 630;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instanse of <see cref="OpenBusPanelOthers"/> class.
        /// </summary>
        /// <param name="powerRequest">
        /// Show PowerRequest indicator or not.
        /// </param>
        public OpenBusPanelOthers(bool powerRequest)
        {
            // Assigned before the Load handler can run, so the layout in ControlsView_Load sees
            // the caller's choice.
            showPowerRequest = powerRequest;
            InitializeComponent();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Event of loading this control.
        /// </summary>
        /// 
        /// <param name="sender">Object this event belong.</param>
        /// <param name="e">Event argument.</param>
        private void ControlsView_Load(object sender, EventArgs e)
        {
            //=========================================
            // Define next control position
            //=========================================
            int nextControlPosition = ControlConstants.GapBetweenControls;
            //=========================================
            // Create power request indicator
            //=========================================
            if (showPowerRequest)
            {
                // The LED starts in the Normal state, which is the same state UpdateData gives a
                // zero PowerRequest value.
                powerRequestLed = new LedControl();
                powerRequestLed.Status = LedStatus.Normal;
                powerRequestLed.Location = new Point(PowerRequestXLocation, nextControlPosition);
                Controls.Add(powerRequestLed);
                
                Label powerRequestLabel = new Label();
                powerRequestLabel.AutoSize = true;
                powerRequestLabel.Text = "Power request";
                powerRequestLabel.Font = FontsManager.Lato10;
                powerRequestLabel.Location = new Point(PowerRequestXLocation+20, nextControlPosition+2);
                Controls.Add(powerRequestLabel);

                // Moves the first frame down one gap so it sits below the LED row. For example,
                // with a gap of g the data frame starts at Y = 2g instead of Y = g.
                nextControlPosition += ControlConstants.GapBetweenControls;

            }
            //=========================================
            // Create Dataframe control
            //=========================================
            dataFrame = new FramesControl(FrameControlType.Data);

            // The data frame anchors the vertical chain. Each later frame reads the previous
            // frame's Location and Height, so the frames must be created and placed in this order.
            dataFrame.Location = new Point
            (
                ControlConstants.LeftControlsGap, 
                nextControlPosition
            );

            Controls.Add(dataFrame);
            //=========================================
            // Create Service frame control
            //=========================================
            serviceFrame = new FramesControl(FrameControlType.Service);

            // Y is the bottom of the frame above plus one gap. For example, a data frame at Y = 10
            // with height 50 and a gap of 10 puts this frame at Y = 70.
            serviceFrame.Location = new Point
            (
                ControlConstants.LeftControlsGap, 
                dataFrame.Location.Y + dataFrame.Height + ControlConstants.GapBetweenControls
            );

            Controls.Add(serviceFrame);
            //=========================================
            // Create EX Bits frame control
            //=========================================
            exBitsFrame = new FramesControl(FrameControlType.ExBits);

            exBitsFrame.Location = new Point
            (
                ControlConstants.LeftControlsGap, 
                serviceFrame.Location.Y + serviceFrame.Height + ControlConstants.GapBetweenControls
            );

            Controls.Add(exBitsFrame);
            //=========================================
            // Create Res frame control
            //=========================================
            resFrame = new FramesControl(FrameControlType.Res);

            resFrame.Location = new Point
            (
                ControlConstants.LeftControlsGap, 
                exBitsFrame.Location.Y + exBitsFrame.Height + ControlConstants.GapBetweenControls
            );

            Controls.Add(resFrame);
            //=========================================
            // Create Scale frame control
            //=========================================
            scaleFrame = new FramesControl(FrameControlType.Scale);

            scaleFrame.Location = new Point
            (
                ControlConstants.LeftControlsGap, 
                resFrame.Location.Y + resFrame.Height + ControlConstants.GapBetweenControls
            );

            // After this add, the panel's size is taken from the scale frame alone. Width is the
            // left gap plus the scale frame's width plus one gap. Height is the scale frame's
            // bottom edge plus one gap.
            Controls.Add(scaleFrame);
            //=========================================
            // Set Parent control size
            //=========================================
            Size = new Size
            (
                ControlConstants.LeftControlsGap + scaleFrame.Width + ControlConstants.GapBetweenControls, 
                scaleFrame.Location.Y + scaleFrame.Height + ControlConstants.GapBetweenControls
            );
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Updata data on control.
        /// </summary>
        /// <param name="frame">
        /// Defines receiving frame.
        /// </param>
        /// <param name="value">
        /// Data in receiving frame.
        /// </param>
        public void UpdateData(Frames frame, uint value)
        {
            // Frames values that match no case fall through without effect.
            switch (frame)
            {
                case Frames.PowerRequest:
                    // Null when the constructor flag was false or Load has not run yet. Zero gives
                    // Normal and any nonzero value, such as 1 or 255, gives Red.
                    if(powerRequestLed != null)
                        powerRequestLed.Status=value==0? LedStatus.Normal : LedStatus.Red;
                    break;
                // The raw value is handed unchanged to the data frame; how its bits map to
                // indicators is decided inside FramesControl.UpdateIndicators.
                case Frames.FrameData:
                    if (dataFrame != null)
                        dataFrame.UpdateIndicators(value);
                    break;

                case Frames.FrameService:
                    if (serviceFrame != null)
                        serviceFrame.UpdateIndicators(value);
                    break;

                case Frames.FrameExBits:
                    if (exBitsFrame != null)
                        exBitsFrame.UpdateIndicators(value);
                    break;
                
                case Frames.FrameRes:
                    if (resFrame != null)
                        resFrame.UpdateIndicators(value);
                    break;

                case Frames.FrameScale:
                    if (scaleFrame != null)
                        scaleFrame.UpdateIndicators(value);
                    break;

            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Detaches the Load handler that InitializeComponent attached. This happens whether or
            // not disposing is true.
            Load -= new EventHandler(ControlsView_Load);

            // components stays null unless the designer code creates a container, so this check
            // guards the Dispose call.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
   
            // Called last so the base Control disposes itself and its child controls, including
            // the frames added in the Load handler.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // OpenBusPanelOthers
            //             
            Name = "OpenBusPanelOthers";
            Load += new EventHandler(ControlsView_Load);
            ResumeLayout(false);
        }
        #endregion
    }
}
