using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    /// <summary>
    /// A horizontal bar of GaugeBarSize spanning MainRange, with the added ranges painted over it
    /// in their colours and a pointer line at Pointer (held inside the bar). Texts above the bar:
    /// the pointer value; below it: the main bounds and the added ranges' bounds.
    /// </summary>
    public class GaugeBarControl : Control
    {
        public class Range<T>(T lower, T upper, Color color)
        {
            public T Lower { get; } = lower;
            public T Upper { get; } = upper;
            public Color Color { get; } = color;
        }

        private readonly List<Range<float>> ranges_ = new List<Range<float>>();
        private Range<float> mainRange_;
        private float? pointer_;
        private Size gaugeBarSize_ = new Size(100, 10);

        public Range<float> MainRange
        {
            get => mainRange_;
            set
            {
                mainRange_ = value;
                Invalidate();
            }
        }

        public float? Pointer
        {
            get => pointer_;
            set
            {
                pointer_ = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Grows the control, never shrinks it, so the bar and its texts fit.
        /// </summary>
        public Size GaugeBarSize
        {
            get => gaugeBarSize_;
            set
            {
                gaugeBarSize_ = value;
                Size = new Size(Math.Max(Width, value.Width + 20), Math.Max(Height, value.Height + 2 * Font.Height + 8));
                Invalidate();
            }
        }

        public string MeasurmentUnits { get; set; }
        public bool EnablePointerText { get; set; }
        public bool EnableRangeText { get; set; }
        public bool EnableBoundariesText { get; set; }

        public GaugeBarControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        public void AddRange(Range<float> range)
        {
            ranges_.Add(range);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            var bar = new Rectangle((Width - gaugeBarSize_.Width) / 2, Font.Height + 4, gaugeBarSize_.Width, gaugeBarSize_.Height);

            if (mainRange_ != null && mainRange_.Upper > mainRange_.Lower)
            {
                float span = mainRange_.Upper - mainRange_.Lower;
                Func<float, int> toX = v => bar.X + (int)Math.Round(bar.Width * (Math.Min(Math.Max(v, mainRange_.Lower), mainRange_.Upper) - mainRange_.Lower) / span);
                using var textBrush = new SolidBrush(ForeColor);
                int textY = bar.Bottom + 4;

                using (var brush = new SolidBrush(mainRange_.Color))
                    g.FillRectangle(brush, bar);
                foreach (var range in ranges_)
                {
                    using (var brush = new SolidBrush(range.Color))
                        g.FillRectangle(brush, toX(range.Lower), bar.Y, toX(range.Upper) - toX(range.Lower), bar.Height);
                    if (EnableRangeText)
                        DrawCentered(g, range.Upper.ToString(), textBrush, toX(range.Upper), textY);
                }

                if (EnableBoundariesText)
                {
                    DrawCentered(g, mainRange_.Lower.ToString(), textBrush, bar.Left, textY);
                    DrawCentered(g, mainRange_.Upper.ToString(), textBrush, bar.Right, textY);
                }

                if (pointer_.HasValue)
                {
                    int x = toX(pointer_.Value);
                    g.FillRectangle(Brushes.Black, x - 1, bar.Y - 3, 3, bar.Height + 6);
                    if (EnablePointerText)
                        DrawCentered(g, $"{pointer_.Value:0.#} {MeasurmentUnits}".Trim(), textBrush, x, 0);
                }
            }

            g.DrawRectangle(Pens.Black, bar);
        }

        private void DrawCentered(Graphics g, string text, Brush brush, int x, int y)
        {
            SizeF size = g.MeasureString(text, Font);
            g.DrawString(text, Font, brush, Math.Max(0, Math.Min(x - size.Width / 2, Width - size.Width)), y);
        }
    }
}
