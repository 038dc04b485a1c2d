// Stand-in for iText 9 iText.Layout.Element (see stubs/iText/iText.csproj): the elements the Document lays out.
using System.Collections.Generic;
using System.IO;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Layout.Properties;
using PdfSharp.Drawing;

namespace iText.Layout.Element
{
    public class Text
    {
        internal readonly string Content;
        internal PdfFont Font;

        public Text(string text)
        {
            Content = text ?? string.Empty;
        }

        public Text SetFont(PdfFont font) { Font = font; return this; }
    }

    /// <summary>Runs of text; the default font is the regular face at 12 pt.</summary>
    public class Paragraph
    {
        internal readonly List<Text> Texts = new List<Text>();
        internal PdfFont Font;
        internal float FontSize = 12;
        internal bool Bold;

        public Paragraph()
        {
        }

        public Paragraph(string text)
        {
            Texts.Add(new Text(text));
        }

        public Paragraph Add(Text text) { Texts.Add(text); return this; }
        public Paragraph SetFont(PdfFont font) { Font = font; return this; }
        public Paragraph SetFontSize(float fontSize) { FontSize = fontSize; return this; }
        public Paragraph SimulateBold() { Bold = true; return this; }
    }

    public class Cell
    {
        internal readonly List<Paragraph> Content = new List<Paragraph>();
        internal Color Background;
        internal TextAlignment? Alignment;

        public Cell Add(Paragraph paragraph) { Content.Add(paragraph); return this; }
        public Cell SetBackgroundColor(Color color) { Background = color; return this; }
        public Cell SetTextAlignment(TextAlignment alignment) { Alignment = alignment; return this; }
    }

    /// <summary>Equal columns; header rows repeat at the top of each page the table runs onto.</summary>
    public class Table
    {
        internal readonly int Columns;
        internal readonly List<Cell> HeaderCells = new List<Cell>();
        internal readonly List<Cell> Cells = new List<Cell>();
        internal float WidthPercent = 100;
        internal HorizontalAlignment Horizontal = HorizontalAlignment.LEFT;
        internal TextAlignment? Alignment;

        public Table(int numColumns)
        {
            Columns = numColumns;
        }

        public Table UseAllAvailableWidth() { WidthPercent = 100; return this; }
        public Table SetWidth(UnitValue width) { WidthPercent = width.Percent; return this; }
        public Table SetHorizontalAlignment(HorizontalAlignment alignment) { Horizontal = alignment; return this; }
        public Table SetTextAlignment(TextAlignment alignment) { Alignment = alignment; return this; }
        public Table AddHeaderCell(Cell cell) { HeaderCells.Add(cell); return this; }
        public Table AddCell(Cell cell) { Cells.Add(cell); return this; }
    }

    /// <summary>One pixel is one point, as iText does for images without a resolution.</summary>
    public class Image
    {
        internal readonly XImage XImage;
        internal double Width, Height;
        internal float? Left, Bottom;

        public Image(ImageData data)
        {
            XImage = XImage.FromStream(new MemoryStream(data.Bytes));
            Width = XImage.PixelWidth;
            Height = XImage.PixelHeight;
        }

        /// <summary>Keeps the aspect ratio.</summary>
        public Image ScaleToFit(float fitWidth, float fitHeight)
        {
            double scale = System.Math.Min(fitWidth / Width, fitHeight / Height);
            Width *= scale;
            Height *= scale;
            return this;
        }

        public Image SetFixedPosition(float left, float bottom) { Left = left; Bottom = bottom; return this; }
    }

    public class AreaBreak
    {
        /// <summary>
        /// The area break type is ignored and nothing is stored in this stub; iText's AreaBreak
        /// keeps the type as a property for layout.
        /// </summary>
        public AreaBreak(AreaBreakType areaBreakType)
        {
        }
    }
}
