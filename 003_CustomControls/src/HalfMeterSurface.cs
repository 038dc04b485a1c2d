/*
 * Half-circle dial over 0 to 180 degrees, with the arrow turning from pointing left, through
 * straight up, to pointing right.
 */
using System.Drawing;

namespace CustomControls
{
    public class HalfMeterSurface : MeterSurface
    {
        public HalfMeterSurface(int width, int height, float lowerValue, float upperValue) :
            base(width, height, lowerValue, upperValue, 0, 180)
        {
            arrowLength_ = width / 2 - 20;
            textOutputPoint_ = new PointF(width / 2, height / 2 - height / 8);
            // The centre sits height / 8 below the middle, leaving room for the upper half-circle;
            // for example, height 200 gives y 125.
            center_ = new PointF(width / 2.0f, height / 2.0f + height / 8);
        }

        public override void Draw(Graphics g)
        {
            Pen pen = new Pen(Color.Black); // Creating pen to draw
            g.DrawLine(pen, center_, arrowEndPoint_);
        }
    }
}
