/*
 * Abstract arithmetic and conversions for a generic value type, so MeterCalculator can subtract
 * bounds and move values to and from double without knowing the concrete type.
 */
namespace CustomControls
{
    public abstract class ValueTypeCalculator<T>
    {
        public abstract T Add(T a, T b);
        public abstract T Divide(T a, T b);
        public abstract T Subtract(T a, T b);
        public abstract T Multiply(T a, T b);
    }

    public abstract class Converter<T>
    {
        public abstract int ToInt(T value);
        public abstract float ToFloat(T value);
        public abstract double ToDouble(T value);

        public abstract T FromInt(int value);
        public abstract T FromFloat(float value);
        public abstract T FromDouble(double value);
    }
}
