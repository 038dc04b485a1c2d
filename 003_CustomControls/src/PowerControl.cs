/*
 * Shows the power state. On mains it draws an image and an "On Mains" label. On any battery level
 * it shows a child gauge bar and an "On Battery" label. While the level is Unknown it paints
 * nothing. OnLevelChanged stores the new level, moves the gauge pointer for Low, Medium and Full,
 * and repaints at once. The visibility of the bar is set inside OnPaint, so the bar appears or
 * hides during the paint that follows a change. A change to Unknown skips that step and leaves the
 * bar as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace CustomControls
{
    public class PowerControl : ClickableChildControl
    {
        /// <summary>
        /// Mains is 0, and Unknown is the starting state that the constructor sets.
        /// </summary>
        public enum Level
        {
            Mains = 0,
            Low,
            Medium,
            Full,
            Unknown
        }

        protected Level batteryLevel_ { get; set; }
        private readonly Point imageLocation = new Point(0, 0);
        private readonly Point textLocation = new Point(150, 20);
        private Image onMainsImage_;
        private GaugeBarControl batteryBar_;

        public PowerControl()
        {
            batteryLevel_ = Level.Unknown;

            onMainsImage_ = new Bitmap(PowerControlResources.on_mains);
            batteryBar_ = new GaugeBarControl();
            batteryBar_.EnableRangeText = false;
            batteryBar_.GaugeBarSize = new Size(100, 10);
            // The bar spans 0 to 12 in the full colour, with bands 0–4 for low and 4–8 for almost
            // full; the pointer values 2, 6 and 10 used below fall in the middle of each band.
            batteryBar_.MainRange = new GaugeBarControl.Range<float>(0, 12, ControlConstants.FullBatteryColor);
            batteryBar_.AddRange(new GaugeBarControl.Range<float>(0, 4, ControlConstants.LowBatteryColor));
            batteryBar_.AddRange(new GaugeBarControl.Range<float>(4, 8, ControlConstants.AlmostFullBatteryColor));
            batteryBar_.Location = imageLocation;
            batteryBar_.Visible = false;
            Controls.Add(batteryBar_);

            // The style has to be enabled before a transparent BackColor is assigned.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public virtual void OnLevelChanged(Level level)
        {
            // Setting the same level again skips the repaint; since the level starts as Unknown,
            // an initial call with Unknown does nothing.
            if (batteryLevel_ == level)
            {
                return;
            }

            batteryLevel_ = level;
            // Mains and Unknown leave the pointer where it was.
            switch (batteryLevel_)
            {
                case Level.Low:
                    batteryBar_.Pointer = 2;
                    break;
                case Level.Medium:
                    batteryBar_.Pointer = 6;
                    break;
                case Level.Full:
                    batteryBar_.Pointer = 10;
                    break;

            }

            this.Invalidate();
            this.Update();
        }



        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (batteryLevel_ == Level.Unknown) return;

            if (batteryLevel_ == Level.Mains)
            {
                batteryBar_.Visible = false;
                g.DrawImage(onMainsImage_, new Point(imageLocation.X + 40, imageLocation.Y + 20));
                g.DrawString("On Mains", new Font("Arial", 8, FontStyle.Bold), new SolidBrush(ControlConstants.LabelTextColor), textLocation);
            }
            else
            {
                batteryBar_.Visible = true;
                g.DrawString("On Battery", new Font("Arial", 8, FontStyle.Bold), new SolidBrush(ControlConstants.LabelTextColor), textLocation);
            }
        }
    }
}
