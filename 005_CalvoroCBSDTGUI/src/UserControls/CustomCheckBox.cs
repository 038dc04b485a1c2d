using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.GUI.UserControls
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
            // The base paint runs first so that the Clear below wipes its default glyph.
            base.OnPaint(pevent);

            // Enable Anti-aliasing for smoother edges
            pevent.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Clear the background
            pevent.Graphics.Clear(this.BackColor);

            // Draw the "tick square" in the center-left
            Rectangle tickRect = new Rectangle(0, (this.Height - 13) / 2, 13, 13);

            // Draw the square outline with black color
            using (Pen blackPen = new Pen(Color.Black, 1))
            {
                pevent.Graphics.DrawRectangle(blackPen, tickRect);
            }

            // Optionally add a tick mark (for "checked" state) inside the square
            if (this.Checked)
            {
                using (Pen tickPen = new Pen(Color.DimGray, 2))
                {
                    // Tick marks
                    pevent.Graphics.DrawLine(tickPen, tickRect.Left + 3, tickRect.Top + 7, tickRect.Left + 5, tickRect.Top + 11);
                    pevent.Graphics.DrawLine(tickPen, tickRect.Left + 5, tickRect.Top + 11, tickRect.Left + 11, tickRect.Top + 3);
                }
            }

            // Draw the text next to the tick
            using (SolidBrush brush = new SolidBrush(this.ForeColor))
            {
                // Text starts at x 20, leaving a gap after the square that ends at x 13.
                Rectangle textRect = new Rectangle(20, 0, this.Width - 20, this.Height);
                TextRenderer.DrawText(pevent.Graphics, this.Text, this.Font, textRect, this.ForeColor, TextFormatFlags.VerticalCenter);
            }
        }
    }
}
