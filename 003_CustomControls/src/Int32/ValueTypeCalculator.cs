/*
 * Supplies int arithmetic to the generic ValueTypeCalculator base.
 */
namespace CustomControls.Int32;

public class ValueTypeCalculator : ValueTypeCalculator<int>
{
    public override int Add(int a, int b)
    {
        return a + b;
    }
    
    public override int Multiply(int a, int b)
    {
        return a * b;
    }
    
    public override int Subtract(int a, int b)
    {
        return a - b;
    }
    
    public override int Divide(int a, int b)
    {
        // Integer division truncates toward zero, so 7 / 2 is 3, and throws DivideByZeroException
        // when b is 0.
        return a / b;
    }
}
