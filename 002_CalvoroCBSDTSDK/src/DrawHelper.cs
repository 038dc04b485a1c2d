using System.Drawing;
using System.Drawing.Drawing2D;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Static helper class, containts methods representing different types of graphics
    /// such as rounded rectangles, rectangle, filled with gradient etc.
    /// </summary>
    public static class DrawHelper
    {
        /// <summary>
        /// Builds a closed rounded rectangle clockwise from the top-left corner. The radius is
        /// truncated to an integer for the arc diameter, so radius 4.7 gives diameter 8, while the
        /// straight segments still use the float radius.
        /// </summary>
        public static GraphicsPath CreateRoundedRectPath(float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = ((int)radius) * 2;
            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddLine(x + radius, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius, y + height);
            // This arc uses the float radius, unlike the other three, so with a fractional radius
            // this corner differs slightly in size.
            path.AddArc(x, y + height - diameter, radius * 2.0f, radius * 2.0f, 90, 90);
            // The final edge stops 10 pixels below the top arc's end; CloseFigure joins the
            // remaining gap with a straight line.
            path.AddLine(x, y + height - diameter, x, y + radius + 10);
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Fills before stroking so the outline stays visible on top of the fill.
        /// </summary>
        public static void DrawFillRoundedRect(Graphics g, Pen p, Brush br, float x, float y, 
            float width, float height, float radius)
        {
            GraphicsPath path = CreateRoundedRectPath(x, y, width, height, radius);
            g.FillPath(br, path);
            g.DrawPath(p, path);

            // GraphicsPath holds a GDI+ handle, so it is disposed here rather than left to the
            // finalizer.
            path.Dispose();
        }

        public static void DrawRoundedRect(Graphics g, Pen p, float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = CreateRoundedRectPath(x, y, width, height, radius);
            g.DrawPath(p, path);

            path.Dispose();
        }

        /// <summary>
        /// Draws an indicator - empty roundrect with filled color interior
        /// </summary>
        /// <param name="g">System.Drawing.Graphics instance</param>
        /// <param name="p">Pen used to draw an indicator</param>
        /// <param name="x">Location of the upper left corner of the indicator relative to the top-left corner of the drawing space</param>
        /// <param name="y">Location of the upper left corner of the indicator relative to the top-left corner of the drawing space</param>
        /// <param name="width">Width of the indicator in pixels</param>
        /// <param name="height">Height of the indicator in pixels</param>
        /// <param name="radius">Radius of the indicatore roundrect corners</param>
        /// <param name="color">Color used to fill the indicator interior</param>
        public static void DrawIndicator(
            Graphics g, Pen p, float x, float y, float width, float height, float radius, Color color)
        {
            // Brush and path are created per call and disposed at the end, so nothing is cached
            // between redraws.
            Brush br = new SolidBrush(color);
            GraphicsPath path = new GraphicsPath();
            int diameter = ((int)radius) * 2;
            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddLine(x + radius, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius, y + height);
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            path.AddLine(x, y + height - diameter, x, y + radius);
            path.CloseFigure();

            // The outline is stroked before the fill, so the fill covers the inner half of the pen
            // width.
            g.DrawPath(p, path);
            g.FillPath(br, path);

            path.Dispose();
            br.Dispose();
        }

        /// <summary>
        /// Draws only the rounded outline, with no fill and no header band.
        /// </summary>
        public static void DrawTableNoHead(Graphics g, Pen p, float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = new GraphicsPath();

            int diameter = ((int)radius) * 2;

            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddLine(x + radius, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius, y + height);
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            path.AddLine(x, y + height - diameter, x, y + radius);
            path.CloseFigure();

            g.DrawPath(p, path);

            path.Dispose();
        }

        /// <summary>
        /// Draws a table with a header on the top, the rest of it doesn't have a header
        /// </summary>
        /// <param name="g">System.Drawing.Graphics instance</param>
        /// <param name="p">Pen used to draw a header</param>
        /// <param name="x">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="y">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="width">Width of the largest row in the table</param>
        /// <param name="height">Height of the table</param>
        /// <param name="radius">Radius of the table</param>
        /// <param name="headerSize">Height of the table header</param>
        public static void DrawTableWithTopHead(Graphics g, Pen p, float x, float y,
            float width, float height, float headerSize, float radius)
        {
            // The header band is filled with the shared panel color from ControlConstants.
            Brush br = new SolidBrush(ControlConstants.PanelsColor);
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            int diameter = ((int)radius) * 2;
            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddLine(x + radius, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + headerSize);
            // This line closes the header along its bottom edge, so only the top band, headerSize
            // tall, is filled.
            path.AddLine(x + width, y + headerSize, x, y + headerSize);
            path.CloseFigure();
            g.FillPath(br, path);

            // The body is drawn as a second figure in the same path. The header figure stays in
            // the path and is stroked along with it.
            path.StartFigure();
            path.AddLine(x + width, y + headerSize, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius, y + height);
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            path.AddLine(x, y + height - diameter, x, y + headerSize);
            path.CloseFigure();

            g.DrawPath(p, path);

            path.Dispose();
            br.Dispose();
        }

        /// <summary>
        /// Draws a table with two header, one on the top and one that divides the table half
        /// </summary>
        /// <param name="g">System.Drawing.Graphics instance</param>
        /// <param name="p">Pen used to draw a header</param>
        /// <param name="x">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="y">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="width">Width of the largest row in the table</param>
        /// <param name="height">Height of the table</param>
        /// <param name="radius">Radius of the table</param>
        /// <param name="headerSize">Height of the table header</param>
        public static void DrawTableWithDoubleHead(Graphics g, Pen p, float x, float y,
            float width, float height, int headerSize, float radius)
        {
            // The second band is placed at half of height, measured from y. It starts 2 pixels
            // lower and is 2 pixels shorter than headerSize, so the
            // table border lines stay visible. Example: height 200 and headerSize 20 give a band
            // 102 pixels below y that is 18 pixels tall.
            DrawTableWithTopHead(g, p, x, y, width, height, headerSize, radius);
            Brush br = new SolidBrush(ControlConstants.PanelsColor);
            // The band is inset 1 pixel from the left edge and keeps the 1-pixel inset on the
            // width, so it does not cover the side lines.
            g.FillRectangle(br, new Rectangle((int)x + 1, (int)(y + height / 2) + 2, (int)width - 1, headerSize - 2));
            br.Dispose();
        }

        /// <summary>
        /// Draws a table with a header on the left of the table
        /// </summary>
        /// <param name="g">System.Drawing.Graphics instance</param>
        /// <param name="p">Pen used to draw a header</param>
        /// <param name="x">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="y">Location of the upper left corner of the table relative to the top-left corner of the drawing space</param>
        /// <param name="width">Width of the largest row in the table</param>
        /// <param name="height">Height of the table</param>
        /// <param name="radius">Radius of the table</param>
        /// <param name="headerSize">Size of the table header</param>
        public static void DrawTableWithVerticalHead(Graphics g, Pen p, float x, float y,
            float width, float height, int headerSize, float radius)
        {
            Brush br = new SolidBrush(ControlConstants.PanelsColor);
            GraphicsPath path = new GraphicsPath();
            int diameter = ((int)radius) * 2;

            path.AddArc(x, y, diameter, diameter, 180, 90);
            // The left header spans from the corner arc to x + radius + headerSize, so its width
            // is radius plus headerSize. With radius 5 and headerSize 40 the divider sits 45
            // pixels from x.
            path.AddLine(x + radius, y, x + radius + headerSize, y);
            path.AddLine(x + radius + headerSize, y, x + radius + headerSize, y + height);
            path.AddLine(x + radius + headerSize, y + height, x + radius, y + height);
            path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            // Only the left header figure exists when this fill runs; the body is appended
            // afterwards and is not filled.
            g.FillPath(br, path);

            // The body continues in the same path without StartFigure. Both the header and the
            // body outlines are stroked, so the divider line is drawn twice.
            path.AddLine(x + radius + headerSize, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius + headerSize, y + height);
            path.AddLine(x + radius + headerSize, y + height, x + radius + headerSize, y);
            path.CloseFigure();

            g.DrawPath(p, path);

            path.Dispose();
            br.Dispose();
        }
    }
}
