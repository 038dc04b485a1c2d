/*
 * Draws the wrapped surface first and then writes the unit string in bold at the point that
 * GetTextOutputPoint gives, so the text lies on top of the inner drawing.
 */
using System.Drawing;

namespace CustomControls
{
    public class MeasurmentUnitsMeterSurfaceDecorator : MeterSurfaceDecorator
    {
        private string measurmentUnits_;
        public MeasurmentUnitsMeterSurfaceDecorator(MeterSurface decoratedSurface, string measurmentUnits) : base(decoratedSurface)
        {
            measurmentUnits_ = measurmentUnits;
        }
        public override void Draw(Graphics g)
        {
            decoratedSurface_.Draw(g);
            var textOutputPoint = GetTextOutputPoint();
            g.DrawString(measurmentUnits_, new Font("Arial", 10, FontStyle.Bold), Brushes.Black, textOutputPoint);
        }

    }
}
