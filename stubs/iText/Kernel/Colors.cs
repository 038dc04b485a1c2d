// Stand-in for iText 9 iText.Kernel.Colors (see stubs/iText/iText.csproj).
using PdfSharp.Drawing;

namespace iText.Kernel.Colors
{
    /// <summary>
    /// Keeps only an RGB value here, while iText's Color also carries a color space.
    /// </summary>
    public class Color
    {
        internal readonly XColor XColor;

        internal Color(int r, int g, int b)
        {
            XColor = XColor.FromArgb(r, g, b);
        }
    }

    public static class ColorConstants
    {
        public static readonly Color LIGHT_GRAY = new Color(192, 192, 192);
    }
}
