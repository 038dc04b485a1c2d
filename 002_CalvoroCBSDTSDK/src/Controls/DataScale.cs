using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Horizontal scale from a minimum to a maximum, filled up to the current value; optionally
    /// with the value written in the middle.
    /// </summary>
    public class DataScale : Control
    {
        private readonly int _max;
        private readonly int _min;
        private readonly bool _showValue;
        private uint _currentValue;

        public DataScale(int max, int min, bool showValue)
        {
            _max = max;
            _min = min;
            _showValue = showValue;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = ControlConstants.WindowColor;
            Font = FontsManager.Lato8;
            Size = new Size(140, 20);
            Anchor = AnchorStyles.None;
        }

        /// <summary>
        /// Values outside min..max are drawn at the nearer end.
        /// </summary>
        public uint CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                _currentValue = value;
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(Invalidate));
                }
                else
                {
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle frame = new Rectangle(0, 0, Width - 1, Height - 1);
            double range = Math.Max(1, _max - _min);
            double part = Math.Max(0, Math.Min(1, (Math.Min((long)_currentValue, _max) - _min) / range));
            using (Brush fill = new SolidBrush(ControlConstants.FullBatteryColor))
            {
                e.Graphics.FillRectangle(fill, 1, 1, (int)((Width - 2) * part), Height - 2);
            }
            using (Pen pen = new Pen(ControlConstants.BorderColor))
            {
                e.Graphics.DrawRectangle(pen, frame);
            }
            if (_showValue)
            {
                TextRenderer.DrawText(e.Graphics, _currentValue.ToString(), Font, frame, ControlConstants.LabelTextColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
