// Stand-in for iText 9 iText.Layout.Properties (see stubs/iText/iText.csproj).
namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT,
        CENTER,
        RIGHT
    }

    public enum HorizontalAlignment
    {
        LEFT,
        CENTER,
        RIGHT
    }

    public enum AreaBreakType
    {
        NEXT_PAGE
    }

    /// <summary>
    /// Holds only percentages, unlike iText's UnitValue, which also holds points.
    /// </summary>
    public class UnitValue
    {
        internal readonly float Percent;

        private UnitValue(float percent)
        {
            Percent = percent;
        }

        public static UnitValue CreatePercentValue(float value) => new UnitValue(value);
    }
}
