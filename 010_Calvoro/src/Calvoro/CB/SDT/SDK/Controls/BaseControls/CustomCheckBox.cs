/*
 * Paints a flat check box by hand. After the base control paints, the surface is cleared to the
 * back color, and then a black 13-pixel square, a dim gray tick when checked, and the text are
 * drawn.
 */
using GlobalUI;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Calvoro.CB.SDT.SDK.Controls.BaseControls
{
    public class CustomCheckBox : CheckBox
    {
        public CustomCheckBox()
        {
            FlatStyle = FlatStyle.Flat;
            Appearance = Appearance.Normal;
            this.ForeColor = ControlConstants.LabelTextColor;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            pevent.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            // Clearing here wipes out what base.OnPaint drew, so only the custom box, tick and
            // text stay visible.
            pevent.Graphics.Clear(this.BackColor);
 
            // The box sits at the left edge and is centered vertically. With Height 23, its top is
            // (23 - 13) / 2 = 5.
            Rectangle chBox = new Rectangle(0, (Height - 13) / 2, 13, 13); 
            using (Pen pen = new Pen(System.Drawing.Color.Black, 1))
            {
                pevent.Graphics.DrawRectangle(pen, chBox);
            }

            if (this.Checked)
            {
                using (Pen pen = new Pen(System.Drawing.Color.DimGray, 2))  // How thick the checkmark will be.
                {
                    pevent.Graphics.DrawLine(pen, chBox.Left + 3, chBox.Top + 7, chBox.Left + 5, chBox.Top + 11);
                    pevent.Graphics.DrawLine(pen, chBox.Left + 5, chBox.Top + 11, chBox.Left + 11, chBox.Top + 3);
                }
            }
            using (SolidBrush brush = new SolidBrush(this.ForeColor))
            {
                // The text starts at x = 20, which leaves a 7-pixel gap after the box.
                Rectangle txtBox = new Rectangle(20, 0, Width - 20, Height);
                TextRenderer.DrawText(pevent.Graphics, Text, Font, txtBox, ForeColor, TextFormatFlags.VerticalCenter);
            }
        }
    }
}
