/*
 * Full-circle dial whose arrow sweeps 360 degrees around the control's centre, drawn as a single
 * line from the centre to the end point computed in OnValueChanged.
 */
using System.Drawing;
using System.Runtime.ConstrainedExecution;

namespace CustomControls
{
    public class FullMeterSurface : MeterSurface
    {
        public FullMeterSurface(int width, int height, float lowerValue, float upperValue)
            : base(width, height, lowerValue, upperValue, 0, 360)
        {
            arrowLength_ = width / 2 - 20;
            textOutputPoint_ = new PointF(width / 2, height / 2 - height / 8);
            center_ = new PointF(width / 2.0f, height / 2.0f);
        }

        public override void Draw(Graphics g)
        {
            Pen pen = new Pen(Color.Black); // Creating pen to draw
            g.DrawLine(pen, center_, arrowEndPoint_);
        }
    }
}
