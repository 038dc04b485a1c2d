/*
 * A flat radio button that is drawn by hand. After the base paint, the whole surface is cleared
 * and repainted with a 16 px ring, an optional dot and the text, all in a color picked from
 * Enabled.
 */
using GlobalUI;

namespace Calvoro.CB.SDT.GUI.UserControls
{
    internal class CustomRadioButton : RadioButton
    {
        public CustomRadioButton()
        {
            FlatStyle = FlatStyle.Flat;
            Appearance = Appearance.Normal;
            ForeColor = ControlConstants.LabelTextColor;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            pevent.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            if (Enabled)
            {
                ForeColor = ControlConstants.LabelTextColor;
            }
            else
            {
                ForeColor = ControlConstants.LabelDisabledTextColor;
            }

            pevent.Graphics.Clear(BackColor);
            // The ring is centered vertically, so with Height 24 it sits at Y 4. The checked dot
            // is 8 px and inset by 4, which makes it concentric with the ring, and the text starts
            // at x 20, just past the ring.
            Rectangle circleSize = new(0, (Height - 16) / 2, 16, 16);

            using (Pen pen = new(ForeColor, 1))
            {
                pevent.Graphics.DrawEllipse(pen, circleSize);
            }

            if (Checked)
            {
                var inner = new Rectangle(circleSize.X + 4, circleSize.Y + 4, 8, 8);

                using SolidBrush brush = new(ForeColor);
                pevent.Graphics.FillEllipse(brush, inner);
            }

            using SolidBrush fontBrush = new(ForeColor);
            Rectangle textRect = new(20, 0, Width - 20, Height);
            TextRenderer.DrawText(pevent.Graphics, Text, Font, textRect, ForeColor, TextFormatFlags.VerticalCenter);
        }
    }
}
