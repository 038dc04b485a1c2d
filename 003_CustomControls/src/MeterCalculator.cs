/*
 * Maps meter readings to angles and screen points. A reading's fraction of the value bounds is
 * scaled to the degree span held in BoundRadians, and that angle becomes a point measured from a
 * centre, with angle 0 pointing left and larger angles turning up through straight up. Arithmetic
 * and conversion go through the injected calculator and converter, so the generic value type is
 * only handled as double.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CustomControls
{
    public class MeterCalculator<ValueType> where ValueType : struct, System.IComparable<ValueType>
    {
        /// <summary>
        /// Holds a lower and upper bound with lower &lt;= upper, and equal bounds are accepted.
        /// Each setter checks against the other bound, so moving 0..10 to 20..30 must set Upper
        /// first; setting Lower to 20 while Upper is still 10 throws.
        /// </summary>
        public struct Bounds<T> where T : System.IComparable<T>
        {
            T lower;
            T upper;
            public Bounds(T lower, T upper)
            {
                if (upper.CompareTo(lower) < 0)
                {
                    throw new Exception("MeterCalculator.Bounds.c_tor(): wrong bounds");
                }
                this.lower = lower;
                this.upper = upper;
            }
            public T Lower
            {
                get
                {
                    return lower;
                }
                set
                {
                    if (value.CompareTo(upper) > 0)
                    {
                        throw new Exception("MeterCalculator.Lower: wrong value");
                    }
                    else
                    {
                        lower = value;
                    }
                }
            }
            public T Upper
            {
                get
                {
                    return upper;
                }
                set
                {
                    if (value.CompareTo(this.lower) < 0)
                    {
                        throw new Exception("MeterCalculator.Lower: wrong value");
                    }
                    else
                    {
                        upper = value;
                    }
                }
            }
        }
        public class Radian : System.IComparable<Radian>
        {
            /// <summary>
            /// The calculations below treat this as degrees, multiplying by PI / 180.
            /// </summary>
            public int Value { get; set; }
            public int CompareTo(Radian other)
            {
                if (this.Value == other.Value)
                {
                    return 0;
                }
                else if (this.Value < other.Value)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        public Bounds<ValueType> BoundValues { get; set; }
        public Bounds<Radian> BoundRadians { get; set; }

        private ValueTypeCalculator<ValueType> arithmCalculator_;
        private Converter<ValueType> typeconverter_;

        public MeterCalculator(ValueTypeCalculator<ValueType> calculator, Converter<ValueType> converter)
        {
            arithmCalculator_ = calculator;
            typeconverter_ = converter;
        }

        public List<ValueType> GetValuesRange(ValueType devisionValue)
        {
            var res = new List<ValueType>();
            return res;
        }
        
        public PointF GetPointPosition(ValueType value, PointF center, float lengthFromCenter)
        {
            // Fraction of the span: with bounds 0..100, a reading of 25 gives 0.25; the lower
            // bound is subtracted from the value first.
            var dAngle = (typeconverter_.ToDouble(value) - typeconverter_.ToDouble(BoundValues.Lower)) / (typeconverter_.ToDouble(BoundValues.Upper) - typeconverter_.ToDouble(BoundValues.Lower));
            // Degree span converted to radians. Only the span is used, so angle 0 is the leftward
            // direction whatever the lower bound is.
            var radInGrad_ = (BoundRadians.Upper.Value - BoundRadians.Lower.Value) * Math.PI / 180;
            var angle = radInGrad_ * dAngle;

            // Subtracting cos and sin puts angle 0 left of the centre and PI / 2 straight above
            // it, since screen y grows downward. On a 0..180 span, a reading at fraction 0.5 lands
            // at (center.X, center.Y - length).
            var x = center.X - (float)(Math.Cos(angle) * lengthFromCenter);
            var y = center.Y - (float)(Math.Sin(angle) * lengthFromCenter);
            return new PointF(x, y);
        }

        public PointF GetGradeValuePostition(int grades, PointF center, float lengthFromCenter)
        {
            // Takes the angle directly in degrees rather than from a reading; for example, 90
            // gives the point straight above the centre.
            var angle = grades * Math.PI / 180;
            var x = center.X - (float)(Math.Cos(angle) * lengthFromCenter);
            var y = center.Y - (float)(Math.Sin(angle) * lengthFromCenter);
            return new PointF(x, y);
        }
        public ValueType GetValueFromGrade(int grade)
        {
            // Inverse of the scaling in GetPointPosition. With values 0..100 and a 0..180 degree
            // span, grade 45 gives fraction 0.25 and the method returns 25.
            var argumentPart = (double)grade / (BoundRadians.Upper.Value - BoundRadians.Lower.Value);
            var res = typeconverter_.FromDouble(typeconverter_.ToDouble(BoundValues.Lower) + typeconverter_.ToDouble(arithmCalculator_.Subtract(BoundValues.Upper, BoundValues.Lower)) * argumentPart);
            return res;
        }

    }

}
