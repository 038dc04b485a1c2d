/*
 * Quarter dial over 0 to 90 degrees with the centre near the bottom-right corner, at about five
 * sixths of each size, so the arrow turns from pointing left to straight up.
 */
using System.Drawing;

namespace CustomControls
{
    public class QuaterMeterSurface : MeterSurface
    {
        public QuaterMeterSurface(int width, int height, float lowerValue, float upperValue) :
            base(width, height, lowerValue, upperValue, 0, 90)
        {
            arrowLength_ = width - 45;
            textOutputPoint_ = new PointF(10, 10);
            center_ = new PointF(width - width / 6, height - height / 6);
        }

        public override void Draw(Graphics g)
        {
            Pen pen = new Pen(Color.Black); // Creating pen to draw
            g.DrawLine(pen, center_, arrowEndPoint_);
        }
    }
}
