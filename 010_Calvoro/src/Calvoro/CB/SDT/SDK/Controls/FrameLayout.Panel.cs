/*
 * Provides a TableLayoutPanel whose table outline is drawn once into a background bitmap through
 * DrawHelper, rather than painted on each repaint. The constructor turns on user painting and
 * double buffering. DrawBackgraundFrame picks the drawing routine from the requested TableStyle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class FrameLayoutPanel : TableLayoutPanel
    {
        public FrameLayoutPanel()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.FixedWidth | ControlStyles.FixedHeight | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public virtual void DrawBackgraundFrame(TableStyle tableStyle, int headerSize, int width, int height)
        {
            // The bitmap is 20 px larger than the drawn area in each direction. For example, width
            // 300 gives a 320 px wide bitmap with the frame drawn from (0,0).
            var bmp = new Bitmap(width + 20, height + 20);
            // Each call creates and assigns a new bitmap, replacing any earlier frame image.
            this.BackgroundImage = bmp;
            using (Graphics g = Graphics.FromImage(bmp))
            {
                using (Pen p = new Pen(Color.Black, 1))
                {
                    switch (tableStyle)
                    {
                        case TableStyle.NoHead:
                            DrawHelper.DrawTableNoHead(g, p, 0, 0, width, height, 15);
                            break;
                        case TableStyle.HorizontalTopHead:
                            DrawHelper.DrawTableWithTopHead(g, p, 0, 0, width, height, headerSize, 15);
                            break;
                        case TableStyle.HorizontalDoubleHead:
                            DrawHelper.DrawTableWithDoubleHead(g, p, 0, 0, width, height, headerSize, 15);
                            break;
                        case TableStyle.VerticalHead:
                            DrawHelper.DrawTableWithVerticalHead(g, p, 0, 0, width, height, headerSize, 15);
                            break;
                        default:
                            // An unknown style throws, and the new bitmap, already assigned, is
                            // left blank.
                            throw new Exception("Not supported table style count");
                    }
                }
            }
        }
    }
}
