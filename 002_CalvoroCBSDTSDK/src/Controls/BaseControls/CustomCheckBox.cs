/*
 * A check box that paints itself: a 13-pixel square with a black border, a two-stroke gray tick
 * when checked, and the text beside it in the label text color set in the constructor.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Calvoro.CB.SDT.SDK.Controls.BaseControls
{
    public class CustomCheckBox : CheckBox
    {
        public CustomCheckBox()
        {
            this.FlatStyle = FlatStyle.Flat;
            this.Appearance = Appearance.Normal;
            this.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            pevent.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            // Clearing to BackColor wipes what base.OnPaint drew, so only the custom square, tick
            // and text drawn below remain visible.
            pevent.Graphics.Clear(this.BackColor);

            // The square is centered vertically; a control 23 pixels high gives a top of (23 - 13)
            // / 2 = 5.
            Rectangle checkBoxRect = new Rectangle(0, (this.Height - 13) / 2, 13, 13);
            using (Pen borderPen = new Pen(Color.Black, 1))
            {
                pevent.Graphics.DrawRectangle(borderPen, checkBoxRect);
            }

            if (this.Checked)
            {
                using (Pen checkmarkPen = new Pen(Color.DimGray, 2))
                {
                    pevent.Graphics.DrawLine(checkmarkPen, checkBoxRect.Left + 3, checkBoxRect.Top + 7, checkBoxRect.Left + 5, checkBoxRect.Top + 11);
                    pevent.Graphics.DrawLine(checkmarkPen, checkBoxRect.Left + 5, checkBoxRect.Top + 11, checkBoxRect.Left + 11, checkBoxRect.Top + 3);
                }
            }

            using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
            {
                // Text starts at x = 20, which leaves 7 pixels between the 13-pixel square and the
                // text.
                Rectangle textRect = new Rectangle(20, 0, this.Width - 20, this.Height);
                TextRenderer.DrawText(pevent.Graphics, this.Text, this.Font, textRect, this.ForeColor,  TextFormatFlags.VerticalCenter);
            }
        }
    }
}
