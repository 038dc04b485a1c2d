namespace CustomControls
{
    /// <summary>
    /// Builds the float calculator of a MeterSurface with its value bounds and degree bounds set.
    /// </summary>
    public static class MeterCalculatorFactory
    {
        public static MeterCalculator<float> GetCalculator(float lowerValue, float upperValue, int lowerGrade, int upperGrade)
        {
            return new MeterCalculator<float>(new Float.ValueTypeCalculator(), new Float.Converter())
            {
                BoundValues = new MeterCalculator<float>.Bounds<float>(lowerValue, upperValue),
                BoundRadians = new MeterCalculator<float>.Bounds<MeterCalculator<float>.Radian>(
                    new MeterCalculator<float>.Radian { Value = lowerGrade },
                    new MeterCalculator<float>.Radian { Value = upperGrade })
            };
        }
    }
}
