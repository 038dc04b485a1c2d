/*
 * Maps float values to and from int, float and double for the generic Converter base; widening to
 * double is exact, while narrowing from double rounds to the nearest float.
 */
namespace CustomControls.Float;

public class Converter : Converter<float>
{
    public override int ToInt(float value)
    {
        // Truncates toward zero: 3.7f becomes 3.
        return (int) value;
    }

    public override float ToFloat(float value)
    {
        return value;
    }

    public override double ToDouble(float value)
    {
        return value;
    }

    public override float FromInt(int value)
    {
        return (float) value;
    }
    
    public override float FromFloat(float value)
    {
        return (float) value;
    }
    
    public override float FromDouble(double value)
    {
        return (float) value;
    }
}
