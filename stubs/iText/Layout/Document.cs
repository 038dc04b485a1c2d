// Stand-in for iText 9 iText.Layout.Document and iText.Layout.Canvas (see stubs/iText/iText.csproj): a small
// top-to-bottom layout on PDFsharp pages (wrapped paragraphs, tables with header rows and backgrounds, images,
// page breaks), and text placed at a point for page headers and footers.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        private const double Leading = 1.35, ParagraphSpacing = 4, CellPadding = 3;
        private readonly PdfDocument pdf;
        private float top = 36, right = 36, bottom = 36, left = 36;
        private int pageNumber;
        private double y;

        public Document(PdfDocument pdfDoc) : this(pdfDoc, pdfDoc.DefaultPageSize, true)
        {
        }

        public Document(PdfDocument pdfDoc, PageSize pageSize) : this(pdfDoc, pageSize, true)
        {
        }

        /// <summary>The layout draws as elements are added, so immediateFlush changes nothing here.</summary>
        public Document(PdfDocument pdfDoc, PageSize pageSize, bool immediateFlush)
        {
            pdf = pdfDoc;
            pdf.SetDefaultPageSize(pageSize);
        }

        public void SetMargins(float topMargin, float rightMargin, float bottomMargin, float leftMargin)
        {
            top = topMargin;
            right = rightMargin;
            bottom = bottomMargin;
            left = leftMargin;
        }

        public Document Add(Paragraph paragraph)
        {
            Room(0);
            var lines = Wrap(paragraph, Width);
            foreach (var line in lines)
            {
                Room(line.Height);
                // Passing a null alignment means a paragraph outside a table is always drawn
                // left-aligned here, while iText applies a paragraph's own text alignment.
                DrawLine(line, left, Width, paragraph, null);
                y += line.Height;
            }
            y += ParagraphSpacing;
            return this;
        }

        public Document Add(Table table)
        {
            Room(0);
            double width = Width * table.WidthPercent / 100;
            double x = left + (table.Horizontal == HorizontalAlignment.CENTER ? (Width - width) / 2
                : table.Horizontal == HorizontalAlignment.RIGHT ? Width - width : 0);
            // Every column gets the same share of the table width here, whereas iText can give
            // each column its own width.
            double columnWidth = width / table.Columns;
            var headerRows = Rows(table.HeaderCells, table.Columns);
            var rows = Rows(table.Cells, table.Columns);

            foreach (var header in headerRows)
                DrawRow(header, table, x, columnWidth);
            foreach (var row in rows)
            {
                // A row is never split: one taller than the space between the margins is drawn
                // whole on a fresh page and runs past the bottom margin. iText can split a row's
                // content across pages.
                if (y + RowHeight(row, columnWidth) > PageHeight - bottom && y > top)
                {
                    NextPage();
                    foreach (var header in headerRows)
                        DrawRow(header, table, x, columnWidth);
                }
                DrawRow(row, table, x, columnWidth);
            }
            y += ParagraphSpacing;
            return this;
        }

        /// <summary>A fixed image is placed on the current page and takes no room in the flow.</summary>
        public Document Add(Image image)
        {
            if (image.Left.HasValue)
            {
                Room(0);
                Graphics.DrawImage(image.XImage, image.Left.Value, PageHeight - image.Bottom.Value - image.Height, image.Width, image.Height);
                return this;
            }
            Room(image.Height);
            Graphics.DrawImage(image.XImage, left, y, image.Width, image.Height);
            y += image.Height;
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            Room(0);
            NextPage();
            return this;
        }

        public void Close() => pdf.Close();

        public void Dispose() => Close();

        private double Width => PageWidth - left - right;

        private double PageWidth => pdf.Page(pageNumber).GetPageSize().GetWidth();

        private double PageHeight => pdf.Page(pageNumber).GetPageSize().GetHeight();

        private XGraphics Graphics => pdf.Graphics(pdf.Page(pageNumber));

        /// <summary>Makes sure a page is there and the next height fits on it, else goes on to the next page.</summary>
        private void Room(double height)
        {
            if (pageNumber == 0)
            {
                if (pdf.PageCount == 0)
                    pdf.AddNewPage(pdf.DefaultPageSize);
                pageNumber = 1;
                y = top;
            }
            if (y + height > PageHeight - bottom && y > top)
                NextPage();
        }

        private void NextPage()
        {
            pageNumber++;
            if (pdf.PageCount < pageNumber)
                pdf.AddNewPage(pdf.DefaultPageSize);
            y = top;
        }

        private static List<Cell[]> Rows(List<Cell> cells, int columns)
        {
            var rows = new List<Cell[]>();
            for (int i = 0; i < cells.Count; i += columns)
            {
                var row = new Cell[columns];
                for (int c = 0; c < columns && i + c < cells.Count; c++)
                    row[c] = cells[i + c];
                rows.Add(row);
            }
            return rows;
        }

        private double RowHeight(Cell[] row, double columnWidth)
        {
            double height = 0;
            foreach (var cell in row)
            {
                double h = 2 * CellPadding;
                if (cell != null)
                    foreach (var p in cell.Content)
                        foreach (var line in Wrap(p, columnWidth - 2 * CellPadding))
                            h += line.Height;
                height = Math.Max(height, h);
            }
            return Math.Max(height, 2 * CellPadding + 12 * Leading);
        }

        private void DrawRow(Cell[] row, Table table, double x, double columnWidth)
        {
            double height = RowHeight(row, columnWidth);
            var pen = new XPen(XColors.Black, 0.5);
            for (int c = 0; c < row.Length; c++)
            {
                double cx = x + c * columnWidth;
                var cell = row[c];
                if (cell?.Background != null)
                    Graphics.DrawRectangle(new XSolidBrush(cell.Background.XColor), cx, y, columnWidth, height);
                Graphics.DrawRectangle(pen, cx, y, columnWidth, height);
                if (cell == null)
                    continue;
                double ly = y + CellPadding;
                foreach (var p in cell.Content)
                    foreach (var line in Wrap(p, columnWidth - 2 * CellPadding))
                    {
                        double saved = y;
                        y = ly;
                        DrawLine(line, cx + CellPadding, columnWidth - 2 * CellPadding, p, cell.Alignment ?? table.Alignment);
                        y = saved;
                        ly += line.Height;
                    }
            }
            y += height;
        }

        private sealed class Piece
        {
            internal string Text;
            internal XFont Font;
            internal double Width;
        }

        private sealed class Line
        {
            internal readonly List<Piece> Pieces = new List<Piece>();
            internal double Width, Height;
        }

        /// <summary>
        /// Only the paragraph's font size and the bold flag reach the font lookup, so a Text's own
        /// font family or size is not used. In iText, a font or size set on a Text applies to that
        /// Text.
        /// </summary>
        private XFont FontOf(Paragraph p, Text t)
        {
            var font = t.Font ?? p.Font;
            return iText.LatoFontResolver.Font(p.FontSize, p.Bold || (font != null && font.Bold));
        }

        /// <summary>Greedy word wrap; a newline in the text starts a new line, a word wider than the line is cut.</summary>
        private List<Line> Wrap(Paragraph p, double width)
        {
            var lines = new List<Line>();
            var line = new Line { Height = p.FontSize * Leading };
            lines.Add(line);
            foreach (var t in p.Texts)
            {
                var font = FontOf(p, t);
                var segments = t.Content.Replace("\r\n", "\n").Split('\n');
                for (int s = 0; s < segments.Length; s++)
                {
                    if (s > 0)
                    {
                        line = new Line { Height = p.FontSize * Leading };
                        lines.Add(line);
                    }
                    foreach (Match m in Regex.Matches(segments[s], @"\s*\S+\s*|\s+"))
                    {
                        string word = m.Value;
                        double w = Measure(word, font);
                        if (line.Width + Measure(word.TrimEnd(), font) > width && line.Pieces.Count > 0)
                        {
                            line = new Line { Height = p.FontSize * Leading };
                            lines.Add(line);
                            word = word.TrimStart();
                            w = Measure(word, font);
                        }
                        while (w > width && word.Length > 1)
                        {
                            // The longest head that fits, found by halving.
                            int n = 1, high = word.Length - 1;
                            while (n < high)
                            {
                                int middle = (n + high + 1) / 2;
                                if (Measure(word.Substring(0, middle), font) > width)
                                    high = middle - 1;
                                else
                                    n = middle;
                            }
                            line.Pieces.Add(new Piece { Text = word.Substring(0, n), Font = font, Width = Measure(word.Substring(0, n), font) });
                            line = new Line { Height = p.FontSize * Leading };
                            lines.Add(line);
                            word = word.Substring(n);
                            w = Measure(word, font);
                        }
                        line.Pieces.Add(new Piece { Text = word, Font = font, Width = w });
                        line.Width += w;
                    }
                }
            }
            return lines;
        }

        private double Measure(string text, XFont font) => text.Length == 0 ? 0 : Graphics.MeasureString(text, font).Width;

        private void DrawLine(Line line, double x, double width, Paragraph p, TextAlignment? alignment)
        {
            double used = line.Width;
            if (line.Pieces.Count > 0)
            {
                var last = line.Pieces[line.Pieces.Count - 1];
                used -= last.Width - Measure(last.Text.TrimEnd(), last.Font);
            }
            if (alignment == TextAlignment.CENTER)
                x += (width - used) / 2;
            else if (alignment == TextAlignment.RIGHT)
                x += width - used;
            double baseline = y + p.FontSize;
            foreach (var piece in line.Pieces)
            {
                // Text is always drawn in black here, whereas iText uses the font color set on the
                // element.
                Graphics.DrawString(piece.Text, piece.Font, XBrushes.Black, x, baseline, XStringFormats.BaseLineLeft);
                x += piece.Width;
            }
        }
    }

    /// <summary>Draws onto the page of its PdfCanvas, beneath the page's content; iText coordinates (origin bottom left).</summary>
    public class Canvas
    {
        private readonly Rectangle area;
        private readonly XGraphics graphics;
        private float fontSize = 12;

        public Canvas(PdfCanvas pdfCanvas, Rectangle rootArea)
        {
            area = rootArea;
            graphics = XGraphics.FromPdfPage(pdfCanvas.Page.Page, XGraphicsPdfPageOptions.Prepend);
        }

        public Canvas SetFontSize(float size) { fontSize = size; return this; }

        public Canvas ShowTextAligned(string text, float x, float y, TextAlignment textAlign)
        {
            var format = textAlign == TextAlignment.CENTER ? XStringFormats.BaseLineCenter
                : textAlign == TextAlignment.RIGHT ? XStringFormats.BaseLineRight : XStringFormats.BaseLineLeft;
            // The y value is measured up from the bottom of rootArea, converted by subtracting it
            // from the area's top, so it matches iText's absolute page coordinates only when
            // rootArea's top is the top of the page. The x value is used as given.
            graphics.DrawString(text, iText.LatoFontResolver.Font(fontSize, false), XBrushes.Black, x, area.GetTop() - y, format);
            return this;
        }

        public void Close() => graphics.Dispose();
    }
}
