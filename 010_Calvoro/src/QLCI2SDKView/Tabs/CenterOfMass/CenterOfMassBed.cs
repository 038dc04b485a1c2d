/*
 * Draws a fixed-size panel showing a bed with a load cell in each corner and a dot marking the
 * center of mass. The static bed is drawn once into a background bitmap, so each repaint only
 * draws the dot and its coordinate text. Callers pass a physical point in the range -100 to 100 on
 * each axis; it is kept for the label and mapped to pixels inside the load-cell margins before the
 * panel is invalidated.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace QLCI2SDKView.Tabs.CenterOfMass
{
    public partial class CenterOfMassBed : Panel
    {
        Point _point;
        Point _fisicalPoint;
        int _width;
        int _height;
        const int loadCellWidth = 26;
        const int loadCellHeight = 60;
        readonly int halfLoadCellX = loadCellWidth / 2;
        readonly int halfLoadCellY = loadCellHeight / 2;
        Color pointColor = Color.FromArgb(21, 96, 130);

        /// <summary>
        /// The width and height set the drawing area and are also used for scaling points later.
        /// The panel is made one pixel larger in each direction.
        /// </summary>
        public CenterOfMassBed(int width, int height)
        {
            _width = width;
            _height = height;
            Label labelY = new Label
            {
                Font = GlobalUI.FontsManager.Lato12,
                ForeColor = GlobalUI.ControlConstants.LabelTextColor,
                Text = "X",
                Location = new Point(_width / 2 - 10, 0)
            };
            this.Controls.Add(labelY);

            // User painting with all painting done in the paint message and optimized double
            // buffering lets the dot be redrawn without flicker over the background.
            SetStyle(ControlStyles.UserPaint | ControlStyles.FixedWidth | ControlStyles.FixedHeight | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            DrawBackgraundImage(width, height);
            this.Size = new System.Drawing.Size(width + 1, height + 1);
            this.Paint += new PaintEventHandler(this.Bed_Paint);
        }

        void Bed_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(pointColor))
            {
                // The dot is 10 pixels wide and centered on the mapped point, with the physical
                // coordinates written just to its right. Until the first update, both points are
                // (0, 0), so the dot sits at the panel's top-left corner.
                e.Graphics.FillEllipse(brush, _point.X - 5, _point.Y - 5, 10, 10);
                Font font = GlobalUI.FontsManager.Lato10;             
                Brush whateverBrushYouWant = Brushes.Black;
                Rectangle textPosition = new Rectangle(_point.X + 5, _point.Y - 10, 70, 20);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                e.Graphics.DrawString($"{_fisicalPoint.X}, {_fisicalPoint.Y}", font, whateverBrushYouWant, textPosition, format);
            }
        }

        public void UpdateCenterOfMassPoint(Point point)
        {
            _fisicalPoint = point;
            var xScale = (_width - loadCellWidth) / 200f;
            var yScale = (_height - loadCellHeight) / 200f;
            // Each axis is shifted from -100..100 to 0..200, scaled across the space left between
            // load cells, and offset by half a load cell. Y is negated, so positive values go up.
            // For a 345 × 345 bed, xScale is 1.595 and yScale is 1.425, so (0, 0) maps to (172,
            // 157) and (100, 100) maps to (332, 15).
            _point = new Point((int)((point.X + 100) * xScale) + halfLoadCellX, (int)(((point.Y * -1) + 100) * yScale) + halfLoadCellY);
            this.Invalidate();
        }
        
        void DrawBackgraundImage(int width, int height)
        {
            // The bitmap becomes the panel's background and holds the bed outline, so it is not
            // redrawn on every paint.
            Bitmap back = new Bitmap(width, height);

            this.BackgroundImage = back;
            using (Graphics g = Graphics.FromImage(back))
            {
                using (Pen pen = new Pen(Color.Black, 1))
                {
                    DrawBed(g, pen, 0, 0, width, height);
                }
            }
        }

        

        private void DrawBed(Graphics g, Pen p, int x, int y, int width, int height)
        {            
            Brush b = new SolidBrush(GlobalUI.ControlConstants.PanelsColor);

            // The load cells are numbered 1 at top-left, 4 at top-right, 2 at bottom-left and 3 at
            // bottom-right. The four lines then join them along the middle of each cell's edge to
            // close the frame.
            DrawLoadCellWithText(g, "LOADCELL 1", x, y);
            DrawLoadCellWithText(g, "LOADCELL 4", x + width - loadCellWidth, y);
            DrawLoadCellWithText(g, "LOADCELL 2", x, y + height - loadCellHeight);
            DrawLoadCellWithText(g, "LOADCELL 3", x + width - loadCellWidth, y + height - loadCellHeight);

            Pen linePen = new Pen(Color.Black, 2);

            //up
            g.DrawLine(linePen, new Point(x + loadCellWidth, y + halfLoadCellY), new Point(x + width - loadCellWidth, y + halfLoadCellY));
            //right
            g.DrawLine(linePen, new Point(x + width - halfLoadCellX, y + loadCellHeight), new Point(x + width - halfLoadCellX, y + height - loadCellHeight));
            //down
            g.DrawLine(linePen, new Point(x + width - loadCellWidth, y + height - halfLoadCellY), new Point(x + loadCellWidth, y + height - halfLoadCellY));
            //left
            g.DrawLine(linePen, new Point(x + halfLoadCellX, y + height - loadCellHeight), new Point(x + halfLoadCellX, y + loadCellHeight));

            b.Dispose();
        }

        private void DrawLoadCellWithText(Graphics g, String text, int x, int y)
        {
            Font font = new System.Drawing.Font("Segoe UI", 7, FontStyle.Regular);
            Brush textBrush = Brushes.DarkGray;
            Rectangle textPosition = new Rectangle(x, y, loadCellWidth, loadCellHeight);
            StringFormat format = new StringFormat();
            // The label runs vertically and is centered in the 26 × 60 cell box, which is then
            // outlined in black.
            format.FormatFlags = StringFormatFlags.DirectionVertical;
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.DrawString(text, font, textBrush, textPosition, format);
            g.DrawRectangle(Pens.Black, textPosition);
            
        }

    }
}
