/*
 * A WinForms control that shows a meter built by stacking decorators around a quarter-meter
 * surface. Initialize reads Width and Height once, so the control must be sized before it is
 * called. Until then, OnPaint draws a crossed box as a placeholder. OnValueChanged passes the
 * value to the outermost decorator and repaints at once.
 */
using System.Drawing;
using System.Windows.Forms;
using CustomControls;

namespace CustomControls
{
    public class MeterControl : Control
    {

        private MeterSurface meterSurface_;
        public void Initialize(float lowerValue, float upperValue, string measurementUnits)
        {
            // The wrapping order sets the painting order: the segment arcs are drawn last and lie
            // over the rest, and the marks are drawn before the units text and the base surface.
            meterSurface_ = new QuaterMeterSurface(Width, Height, lowerValue, upperValue);
            meterSurface_ = new MeasurmentUnitsMeterSurfaceDecorator(meterSurface_, measurementUnits);
            meterSurface_ = new MarksMeterSurfaceDecorator(meterSurface_, 5);
            meterSurface_ = new BorderMeterSurfaceDecorator(meterSurface_);
            var sd = new SegmentsMeterSurfaceDecorator(meterSurface_);

            // SegmentsMeterSurfaceDecorator adds 180 degrees to StartAngle, so green covers the
            // first 70 degrees of the quarter arc and red covers the last 20.
            sd.AddSegment(new SegmentsMeterSurfaceDecorator.SegmentUnit()
            {
                StartAngle = 0,
                SweepAngle = 70,
                SegmentColor = Color.Green
            });

            sd.AddSegment(new SegmentsMeterSurfaceDecorator.SegmentUnit()
            {
                StartAngle = 70,
                SweepAngle = 20,
                SegmentColor = Color.Red
            });

            meterSurface_ = sd;

          
            // Gives the surface an initial value of zero so the first paint has a reading to show.
            OnValueChanged(0);
        }

        public void OnValueChanged(float value)
        {
            meterSurface_.OnValueChanged(value);
            // Invalidate marks the control as needing a repaint, and Update paints it at once
            // instead of waiting for the message queue.
            this.Invalidate();
            this.Update();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (meterSurface_ == null) {
                g.DrawRectangle(new Pen(Brushes.Black), 0, 0, Width-1, Height-1);
                g.DrawLine(new Pen(Brushes.Black), new Point(0, 0), new Point(Width - 1, Height - 1));
                g.DrawLine(new Pen(Brushes.Black), new Point(Width - 1, 0), new Point(0, Height - 1));
            } else {
                meterSurface_.Draw(g);
            }
        }

    }

}
