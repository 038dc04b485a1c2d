using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// A round status lamp filled with LEDColor.
    /// </summary>
    public class LED : Control
    {
        public static Color OffColor = Color.DimGray;

        private Color ledColor_ = OffColor;
        public Color LEDColor
        {
            get => ledColor_;
            set
            {
                ledColor_ = value;
                Invalidate();
            }
        }

        public LED()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int d = Math.Min(Width, Height) - 1;
            if (d <= 0)
                return;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using var brush = new SolidBrush(ledColor_);
            e.Graphics.FillEllipse(brush, (Width - 1 - d) / 2, (Height - 1 - d) / 2, d, d);
        }
    }
}
