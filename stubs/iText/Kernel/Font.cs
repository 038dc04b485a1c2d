// Stand-in for iText 9 iText.Kernel.Font (see stubs/iText/iText.csproj). The standard PDF fonts are drawn with
// Lato (fonts-lato), which the font resolver below serves to PDFsharp: "Helvetica-Bold" and the other bold
// names give Lato Bold, every other name Lato Regular.
using System.IO;
using System.Reflection;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly bool Bold;

        internal PdfFont(bool bold)
        {
            Bold = bold;
        }
    }

    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(string fontProgram)
        {
            return new PdfFont(fontProgram != null && fontProgram.IndexOf("Bold", System.StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}

namespace iText
{
    /// <summary>
    /// Serves the two Lato faces embedded in this assembly for every family PDFsharp asks for. It is set once as
    /// PDFsharp's font resolver before the first font is made.
    /// </summary>
    internal sealed class LatoFontResolver : IFontResolver
    {
        private const string Regular = "Lato-Regular", Bold = "Lato-Bold";

        static LatoFontResolver()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new LatoFontResolver();
        }

        internal static XFont Font(double size, bool bold)
        {
            return new XFont("Lato", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? Bold : Regular);
        }

        public byte[] GetFont(string faceName)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("iText.Fonts." + faceName + ".ttf"))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
