using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Battery gauge: a battery outline filled to the charge, coloured by level, with the value as
    /// text underneath. Persent shows a continuous fill, Level four steps. At or below the orange
    /// level the fill is orange, at or below the yellow level yellow, above it green.
    /// </summary>
    public class BatteryControl : UserControl
    {
        private const int LevelSteps = 4;

        private readonly BatteryType _type;
        private readonly int _orangeLevel;
        private readonly int _yellowLevel;
        private uint _value;
        private bool _valueKnown;

        /// <summary>
        /// The text under the gauge; subclasses may remove it to show the gauge alone.
        /// </summary>
        protected Label TextLabel { get; private set; }

        public BatteryControl(BatteryType type, int orangeLevel, int yellowLevel)
        {
            _type = type;
            _orangeLevel = orangeLevel;
            _yellowLevel = yellowLevel;

            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = ControlConstants.WindowColor;
            Size = new Size(118, 60);

            TextLabel = new Label();
            TextLabel.Font = FontsManager.Lato9;
            TextLabel.AutoSize = false;
            TextLabel.TextAlign = ContentAlignment.MiddleCenter;
            TextLabel.Dock = DockStyle.Bottom;
            TextLabel.Height = 18;
            TextLabel.Text = string.Empty;
            Controls.Add(TextLabel);
        }

        /// <summary>
        /// Shows a charge in percent (0..100); larger values count as unknown and leave the
        /// gauge empty.
        /// </summary>
        public void UpdateBatteryState(uint value)
        {
            UpdateBatteryState(value, value <= 100 ? $"{value} %" : "--");
        }

        public void UpdateBatteryState(uint value, string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => UpdateBatteryState(value, text)));
                return;
            }
            _valueKnown = value <= 100;
            _value = _valueKnown ? value : 0;
            TextLabel.Text = text;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int labelHeight = Controls.Contains(TextLabel) ? TextLabel.Height : 0;
            int bodyHeight = Math.Max(10, Height - labelHeight - Padding.Vertical - 6);
            int capWidth = 6;
            int bodyWidth = Math.Max(20, Math.Min(Width - Padding.Horizontal - capWidth - 4, bodyHeight * 2));
            Rectangle body = new Rectangle((Width - bodyWidth - capWidth) / 2, Padding.Top + 3, bodyWidth, bodyHeight);
            Rectangle cap = new Rectangle(body.Right, body.Top + bodyHeight / 3, capWidth, bodyHeight / 3);

            using (Pen pen = new Pen(ControlConstants.BorderColor, 2))
            {
                g.DrawRectangle(pen, body);
                g.FillRectangle(pen.Brush, cap);
            }

            if (!_valueKnown || _value == 0)
            {
                return;
            }

            uint shown = _value;
            if (_type == BatteryType.Level)
            {
                // Rounds up to the next of the four steps, so any charge shows at least one step.
                uint step = 100 / LevelSteps;
                shown = Math.Min(100, (_value + step - 1) / step * step);
            }

            Rectangle inner = Rectangle.Inflate(body, -3, -3);
            int fillWidth = (int)(inner.Width * shown / 100);
            using (Brush brush = new SolidBrush(GetLevelColor(_value)))
            {
                g.FillRectangle(brush, inner.Left, inner.Top, fillWidth, inner.Height);
            }
        }

        private Color GetLevelColor(uint value)
        {
            if (value <= _orangeLevel)
            {
                return ControlConstants.MediumBatteryColor;
            }
            if (value <= _yellowLevel)
            {
                return ControlConstants.AlmostFullBatteryColor;
            }
            return ControlConstants.FullBatteryColor;
        }
    }
}
