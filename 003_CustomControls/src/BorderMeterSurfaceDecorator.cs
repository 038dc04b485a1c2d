/*
 * Wraps a meter surface so extra drawing can be layered over it, while every size, geometry and
 * value query and each OnValueChanged call is passed through to the wrapped surface. A decorator
 * is itself a MeterSurface, so decorators can wrap each other. The border variant draws the
 * wrapped surface and then a frame on top.
 */
using System.Drawing;

namespace CustomControls
{
    public abstract class MeterSurfaceDecorator : MeterSurface
    {
        /// <summary>
        /// All calls are forwarded to this surface. The decorator's own inherited fields stay at
        /// their defaults because it is built through the parameterless base constructor.
        /// </summary>
        protected MeterSurface decoratedSurface_;
        protected MeterSurfaceDecorator(MeterSurface decoratedSurface)
        {
            decoratedSurface_ = decoratedSurface;
        }
        public override void OnValueChanged(float value)
        {
            decoratedSurface_.OnValueChanged(value);
        }
        public override int GetWidth()
        {
            return decoratedSurface_.GetWidth();
        }
        public override int GetHeight()
        {
            return decoratedSurface_.GetHeight();
        }
        public override int GetArrowLength()
        {
            return decoratedSurface_.GetArrowLength();
        }
        public override PointF GetTextOutputPoint()
        {
            return decoratedSurface_.GetTextOutputPoint();
        }
        public override int GetLowerGrade()
        {
            return decoratedSurface_.GetLowerGrade();
        }
        public override int GetUpperGrade()
        {
            return decoratedSurface_.GetUpperGrade();
        }
        public override float GetUpperValue()
        {
            return decoratedSurface_.GetUpperValue();
        }
        public override float GetLowerValue()
        {
            return decoratedSurface_.GetLowerValue();
        }
        public override MeterCalculator<float> GetMeterCalc()
        {
            return decoratedSurface_.GetMeterCalc();
        }
        public override PointF GetCenter()
        {
            return decoratedSurface_.GetCenter();
        }
        public override PointF GetArrowEndPoint()
        {
            return decoratedSurface_.GetArrowEndPoint();
        }
    }
    public class BorderMeterSurfaceDecorator : MeterSurfaceDecorator
    {
        public BorderMeterSurfaceDecorator(MeterSurface decoratedSurface) : base(decoratedSurface)
        {
        }
        public override void Draw(Graphics g)
        {
            // Drawn first so the border is painted over the wrapped content rather than hidden by
            // it.
            decoratedSurface_.Draw(g);
            Pen pen = new Pen(Color.DarkGray, 5);
            // Width and height are reduced by one because DrawRectangle covers width + 1 pixels.
            // The size comes from the wrapped surface through the forwarding getters.
            g.DrawRectangle(pen, new Rectangle(0, 0, GetWidth() - 1, GetHeight() - 1)); // Border
        }
    }
}
