/*
 * Supplies double arithmetic to the generic ValueTypeCalculator base.
 */
namespace CustomControls.Double;

public class ValueTypeCalculator : ValueTypeCalculator<double>
{
    public override double Add(double a, double b)
    {
        return a + b;
    }

    public override double Multiply(double a, double b)
    {
        return a * b;
    }

    public override double Subtract(double a, double b)
    {
        return a - b;
    }
    
    public override double Divide(double a, double b)
    {
        // Dividing by zero does not throw: 1.0 / 0 gives positive infinity and 0.0 / 0 gives NaN.
        return a / b;
    }
}
