/*
 * Draws the wrapped surface, then draws one coloured arc, 2 pixels wide, for each added segment,
 * in the order the segments were added. Segments can be added at any time, and each Draw uses the
 * list as it currently stands.
 */
using System.Drawing;
using System.Collections.Generic;


namespace CustomControls
{
    public class SegmentsMeterSurfaceDecorator : MeterSurfaceDecorator
    {
        public struct SegmentUnit
        {
            public float StartAngle { get; set; }
            public float SweepAngle { get; set; }
            public Color SegmentColor { get; set; }
        }

        private List<SegmentUnit> segments_ = new List<SegmentUnit>();
        public SegmentsMeterSurfaceDecorator(MeterSurface decoratedSurface) : base(decoratedSurface) { }
        public void AddSegment( SegmentUnit segment )
        {
            segments_.Add(segment);
        }
        public override void Draw(Graphics g)
        {
            decoratedSurface_.Draw(g);

            // A square with sides of twice the arrow length, centred 3 pixels right of and below
            // the meter centre.
            var rect = new RectangleF(
                   GetCenter().X - GetArrowLength() + 3,
                   GetCenter().Y - GetArrowLength() + 3,
                   2 * GetArrowLength(),
                   2 * GetArrowLength());

            foreach (var segment in segments_)
            {
                // GDI+ measures angles clockwise from the positive x axis with y pointing down, so
                // 180 is the left side; green then runs 180–250 and red runs 250–270, ending
                // straight up.
                var segff = 180 + segment.StartAngle;
                g.DrawArc(new Pen(segment.SegmentColor, 2), rect, segff, segment.SweepAngle);
            }
        }
    }
}
