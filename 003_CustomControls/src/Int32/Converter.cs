/*
 * Maps int values to and from int, float and double for the generic Converter base; conversion to
 * double is exact.
 */
namespace CustomControls.Int32;

public class Converter : Converter<int>
{
    public override int ToInt(int value)
    {
        return value;
    }

    public override float ToFloat(int value)
    {
        // Large ints may round in float: 16777217 becomes 16777216.
        return (float) value;
    }

    public override double ToDouble(int value)
    {
        return (double) value;
    }

    public override int FromInt(int value)
    {
        return (int) value;
    }
    
    public override int FromFloat(float value)
    {
        // Fractions are truncated toward zero, so 2.9f becomes 2 and -2.9f becomes -2.
        return (int) value;
    }
    
    public override int FromDouble(double value)
    {
        return (int) value;
    }
}
