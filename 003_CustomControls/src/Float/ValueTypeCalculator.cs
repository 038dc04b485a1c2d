/*
 * Supplies float arithmetic to the generic ValueTypeCalculator base.
 */
namespace CustomControls.Float;

public class ValueTypeCalculator : ValueTypeCalculator<float>
{
    public override float Add(float a, float b)
    {
        return a + b;
    }

    public override float Multiply(float a, float b)
    {
        return a * b;
    }

    public override float Subtract(float a, float b)
    {
        return a - b;
    }
    
    public override float Divide(float a, float b)
    {
        // Division by zero yields infinity or NaN rather than throwing.
        return a / b;
    }
}
