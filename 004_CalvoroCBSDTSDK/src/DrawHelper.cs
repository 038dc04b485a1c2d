/*
 * GDI+ helpers for rounded rectangles, an indicator and table frames with filled header bands.
 * Each builds a GraphicsPath from corner arcs joined by straight edges, going clockwise from the
 * top-left corner, and then fills it, outlines it, or both, on the caller's Graphics. The table
 * variants fill the header part of the path with ControlConstants.PanelsColor before the rest of
 * the outline is appended, so only the header is filled while the final DrawPath outlines every
 * figure. The drawing methods dispose the paths and brushes they create; the Graphics and Pen stay
 * with the caller.
 */
using GlobalUI;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Calvoro.CB.SDT.SDK
{

    public static class DrawHelper
    {
        /// <summary>
        /// Returns a closed path the caller must dispose. Corner boxes are one diameter wide: with
        /// x=0, y=0, width=100, height=50 and radius 5, the top-right arc sits in the box at (90,
        /// 0) and the bottom-right one at (90, 40).
        /// </summary>
        public static GraphicsPath CreateRoundedRectPath(float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = new GraphicsPath();

            // The radius is truncated before doubling, so a radius of 4.7 gives a diameter of 8,
            // not 9.4.
            int diameter = (int)radius * 2;
            // Arc angles are in degrees clockwise from the positive x axis; starting at 180 and
            // sweeping 90 traces the top-left corner from its left side to its top.
            path.AddArc(x, y, diameter, diameter, 180, 90);
            path.AddLine(x + radius, y, x + width - diameter, y);
            path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
            path.AddLine(x + width, y + radius, x + width, y + height - diameter);
            path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            path.AddLine(x + width - diameter, y + height, x + radius, y + height);
            path.AddArc(x, y + height - diameter, radius * 2, radius * 2, 90, 90);
            path.AddLine(x, y + height - diameter, x, y + radius + 10);

            path.CloseFigure();

            return path;
        }

        public static void DrawFillRoundedRect(Graphics g, Pen p, Brush br, float x, float y, float width, float height, float radius)
        {
            GraphicsPath gp = CreateRoundedRectPath(x, y, width, height, radius);

            // Filling before drawing keeps the full pen width visible on top of the fill.
            g.FillPath(br, gp);
            g.DrawPath(p, gp);
            gp.Dispose();
        }

        public static void DrawRoundedRect(Graphics g, Pen p, float x, float y, float width, float height, float radius)
        {
            GraphicsPath gp = CreateRoundedRectPath(x, y, width, height, radius);
            g.DrawPath(p, gp);
            gp.Dispose();
        }

        public static void DrawIndicator(Graphics g, Pen p, float x, float y, float width, float height, float radius, Color color)
        {
            Brush br = new SolidBrush(color);

            GraphicsPath gp = new GraphicsPath();

            int diameter = (int)radius * 2;
            // Top left arc  
            gp.AddArc(x, y, diameter, diameter, 180, 90);

            // Top right arc  
            gp.AddLine(x + radius, y, x + width - diameter, y);
            gp.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);

            // Bottom right arc  
            gp.AddLine(x + width, y + radius, x + width, y + height - diameter);
            gp.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);

            // Bottom left arc
            gp.AddLine(x + width - diameter, y + height, x + radius, y + height);
            gp.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);

            gp.AddLine(x, y + height - diameter, x, y + radius);

            gp.CloseFigure();
            // Here the outline is drawn first and the fill second, so the fill covers the inner
            // half of the pen stroke.
            g.DrawPath(p, gp);
            g.FillPath(br, gp);
            gp.Dispose();
            br.Dispose();
        }

        public static void DrawTableNoHead(Graphics g, Pen p, float x, float y, float width, float height, float radius)
        {
            GraphicsPath gp = new GraphicsPath();

            int diameter = (int)radius * 2;
            // Top left arc  
            gp.AddArc(x, y, diameter, diameter, 180, 90);

            // Top right arc  
            gp.AddLine(x + radius, y, x + width - diameter, y);
            gp.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);

            // Bottom right arc  
            gp.AddLine(x + width, y + radius, x + width, y + height - diameter);
            gp.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);

            // Bottom left arc
            gp.AddLine(x + width - diameter, y + height, x + radius, y + height);
            gp.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);

            gp.AddLine(x, y + height - diameter, x, y + radius);

            gp.CloseFigure();
            g.DrawPath(p, gp);
            gp.Dispose();
        }

        public static void DrawTableWithTopHead(Graphics g, Pen p, float x, float y, float width, float height, float headerSize, float radius)
        {
            // Used only for the header fill below.
            Brush br = new SolidBrush(ControlConstants.PanelsColor);

            GraphicsPath gp = new GraphicsPath();
            gp.StartFigure();

            int diameter = (int)radius * 2;
            // Top left arc  
            gp.AddArc(x, y, diameter, diameter, 180, 90);

            // Top right arc  
            gp.AddLine(x + radius, y, x + width - diameter, y);
            gp.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);

            gp.AddLine(x + width, y + radius, x + width, y + headerSize);

            gp.AddLine(x + width, y + headerSize, x, y + headerSize);

            gp.CloseFigure();
            // Filled now, while the path holds only the header figure, so the body appended
            // afterward stays unfilled.
            g.FillPath(br, gp);
            // The body figure starts at the header's lower edge; the final DrawPath outlines both
            // figures, so the header border and the dividing line are drawn as well.
            gp.StartFigure();

            // Bottom right arc  
            gp.AddLine(x + width, y + headerSize, x + width, y + height - diameter);
            gp.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);

            // Bottom left arc
            gp.AddLine(x + width - diameter, y + height, x + radius, y + height);
            gp.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);

            gp.AddLine(x, y + height - diameter, x, y + headerSize);

            gp.CloseFigure();
            g.DrawPath(p, gp);
            gp.Dispose();
            br.Dispose();
        }

        /// <summary>
        /// The second header band is placed at half the height measured from y. With height 200 it
        /// starts 102 pixels below y and is headerSize minus 2 tall.
        /// </summary>
        public static void DrawTableWithDoubleHead(Graphics g, Pen p, float x, float y, float width, float height, int headerSize, float radius)
        {
            // The frame and top header are drawn first, so the second band is painted over the
            // already outlined body.
            DrawTableWithTopHead(g, p, x, y, width, height, headerSize, radius);

            Brush br = new SolidBrush(ControlConstants.PanelsColor);
            g.FillRectangle(br, new Rectangle((int)x + 1, (int)(y + height / 2.0f) + 2, (int)width - 1, headerSize - 2));
            br.Dispose();
        }

        /// <summary>
        /// Draws a frame whose left column, headerSize wide and starting radius pixels in from x,
        /// is filled with the panel color; with x=0, radius 5 and headerSize 40, the column's right
        /// edge, also outlined as the divider, lies at x=45.
        /// </summary>
        public static void DrawTableWithVerticalHead(Graphics g, Pen p, float x, float y, float width, float height, int headerSize, float radius)
        {
            Brush br = new SolidBrush(ControlConstants.PanelsColor);
            GraphicsPath gp = new GraphicsPath();

            int diameter = (int)radius * 2;
            // Top left arc  
            gp.AddArc(x, y, diameter, diameter, 180, 90);
            gp.AddLine(x + radius, y, x + radius + headerSize, y);
            gp.AddLine(x + radius + headerSize, y, x + radius + headerSize, y + height);
            gp.AddLine(x + radius + headerSize, y + height, x + radius, y + height);
            gp.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
            gp.CloseFigure();
            // Filled before the right part is appended, so only the left column is filled; the
            // final DrawPath outlines both figures.
            g.FillPath(br, gp);

            gp.AddLine(x + radius + headerSize, y, x + width - diameter, y);
            gp.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);

            gp.AddLine(x + width, y + radius, x + width, y + height - diameter);
            gp.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);

            gp.AddLine(x + width - diameter, y + height, x + radius + headerSize, y + height);

            gp.AddLine(x + radius + headerSize, y + height, x + radius + headerSize, y);

            gp.CloseFigure();
            g.DrawPath(p, gp);
            gp.Dispose();
            br.Dispose();
        }
    }
}
