/*
 * Maps double values to and from int, float and double for the generic Converter base; narrowing
 * to float may lose precision.
 */
namespace CustomControls.Double;

public class Converter : Converter<double>
{
    public override int ToInt(double value)
    {
        // Casting truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
        return (int) value;
    }

    public override float ToFloat(double value)
    {
        return (float) value;
    }

    public override double ToDouble(double value)
    {
        return value;
    }

    public override double FromInt(int value)
    {
        return (double) value;
    }

    public override double FromFloat(float value)
    {
        return (double) value;
    }

    public override double FromDouble(double value)
    {
        return value;
    }
}
