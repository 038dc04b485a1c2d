/*
 * Base for a meter dial. It holds the size, value and degree ranges plus the geometry that
 * subclasses fill in, and turns each new reading into an arrow end point for Draw. The checked
 * constructor builds the calculator from the ranges, and the subclass constructor then sets
 * center_, arrowLength_ and textOutputPoint_, so OnValueChanged depends on both having run.
 */
using System;
using System.Drawing;
using System.Runtime.ConstrainedExecution;

namespace CustomControls
{
    public abstract class MeterSurface
    {
        protected int width_;
        protected int height_;

        /// <summary>
        /// Set by subclass constructors, not by the base constructor.
        /// </summary>
        protected int arrowLength_;

        protected float lowerValue_;
        protected float upperValue_;

        protected int lowerGrade_;
        protected int upperGrade_;

        protected MeterCalculator<float> meterCalculator_;

        protected PointF center_;
        protected PointF arrowEndPoint_;
        protected PointF textOutputPoint_;
        float oldValue_ = 0.0f;

        public abstract void Draw(Graphics g);

        /// <summary>
        /// Leaves every field at its default, including a null calculator. The decorators use this
        /// constructor and forward all calls instead of relying on these fields.
        /// </summary>
        public MeterSurface()
        {
            
        }

        protected MeterSurface(int width, int height, float lowerValue, float upperValue, int lowerGrade, int upperGrade)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Width or height cannot be negative or zero");
            }
            // Ranges must be strictly increasing here, while the calculator's Bounds also accepts
            // equal ends.
            if (lowerValue >= upperValue)
            {
                throw new ArgumentException("upperValue should be greater then lowerValue in strict order");
            }
            if (lowerGrade >= upperGrade)
            {
                throw new ArgumentException("upperGrade should be greater then lowerGrade in strict order");
            }
            
            width_ = width;
            height_ = height;
            lowerValue_ = lowerValue;
            upperValue_ = upperValue;
            lowerGrade_ = lowerGrade;
            upperGrade_ = upperGrade;
            meterCalculator_ = MeterCalculatorFactory.GetCalculator(lowerValue_, upperValue_, lowerGrade_, upperGrade_);
        }

        public virtual void OnValueChanged(float value)
        {
            // Until this runs, arrowEndPoint_ stays at (0, 0), so the subclasses' Draw would draw
            // the arrow to the top-left corner.
            arrowEndPoint_ = meterCalculator_.GetPointPosition(value, center_, arrowLength_);
            oldValue_ = value;
        }
        public virtual int GetWidth()
        {
            return width_;
        }
        public virtual int GetHeight()
        {
            return height_;
        }
        public virtual int GetArrowLength()
        {
            return arrowLength_;
        }
        public virtual PointF GetTextOutputPoint()
        {
            return textOutputPoint_;
        }
        public virtual float GetLowerValue()
        {
            return lowerValue_;
        }
        public virtual float GetUpperValue()
        {
            return upperValue_;
        }
        public virtual int GetLowerGrade()
        {
            return lowerGrade_;
        }
        public virtual int GetUpperGrade()
        {
            return upperGrade_;
        }
        public virtual MeterCalculator<float> GetMeterCalc()
        {
            return meterCalculator_;
        }
        public virtual PointF GetCenter()
        {
            return center_;
        }
        public virtual PointF GetArrowEndPoint()
        {
            return arrowEndPoint_;
        }
    }
}
