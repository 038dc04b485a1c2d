/*
 * Writes ReportData lists to landscape PDF tables, semicolon-separated text files and XML, turns a
 * chart image and a list of name:value points into a PDF, opens PDFs in a viewer form, and reads
 * back the point and value XML written here. The PDF writers catch every exception and show it in
 * a warning message box. The text writers do this only for IOException. The XML methods let all
 * exceptions reach the caller. Each XML reader mirrors one writer: the single-list reader matches
 * the Point-list writer, and the reader with out parameters matches the combined writer.
 */
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.Utils;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using Trace = System.Diagnostics.Trace;
using Image = iText.Layout.Element.Image;
using PageSize = iText.Kernel.Geom.PageSize;
using Point = System.Drawing.Point;

namespace Calvoro.CB.SDT.SDK
{
    public static class FileHelper
    {
        /// <summary>
        /// Goes at the start of every line written by CreateCSVReportFile, formatted in decimal
        /// inside square brackets, so 0x22 appears as [34].
        /// </summary>
        public const byte PCP2_NID = 0x22;

        /// <summary>
        /// Builds a landscape A4 document with a bold title, the report date, a blank paragraph,
        /// and then a two-column table with one row per item in list order; an empty list yields a
        /// table with only the header row.
        /// </summary>
        public static void CreatePDFReportFile(string filename, string title, List<ReportData> values)
        {
            try
            {
                // Initialize PDF writer
                using (PdfWriter writer = new PdfWriter(filename))
                {
                    // Initialize PDF document
                    PdfDocument pdf = new PdfDocument(writer);

                    // Set page size to A4 rotated (landscape)
                    pdf.SetDefaultPageSize(PageSize.A4.Rotate());

                    // Initialize document
                    Document document = new Document(pdf);

                    // Add title paragraph
                    document.Add(new Paragraph(title)
                        .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                        .SetFontSize(16));

                    // Add report date paragraph
                    document.Add(new Paragraph("Report Date: " + DateTime.Now.ToString("D", CultureInfo.CreateSpecificCulture("en-US")))
                        .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                        .SetFontSize(14));

                    // Add an empty paragraph for spacing
                    document.Add(new Paragraph(""));

                    // Create table
                    Table table = new Table(2)
                        .UseAllAvailableWidth();
                    // The table takes the full usable width, so the centre alignment only matters
                    // if that width changes.
                    table.SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);

                    // Add header cells
                    Cell headerCell1 = new Cell().Add(new Paragraph("Variable name")
                        .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                        .SetFontSize(14));
                    headerCell1.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                    // Cells added as header cells are repeated by iText at the top of each page
                    // the table runs onto.
                    table.AddHeaderCell(headerCell1);

                    Cell headerCell2 = new Cell().Add(new Paragraph("Value")
                        .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                        .SetFontSize(14));
                    headerCell2.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                    table.AddHeaderCell(headerCell2);

                    // Add data cells
                    foreach (ReportData item in values)
                    {
                        // Each item adds exactly two cells, which fill one row of the two-column
                        // table, so names and values stay paired.
                        table.AddCell(new Cell().Add(new Paragraph(item.Name)));
                        table.AddCell(new Cell().Add(new Paragraph(item.Value)));
                    }

                    // Add table to document
                    document.Add(table);

                    // Close document
                    document.Close();
                }
            }
            catch (Exception ex)
            {
                // The exception is shown and swallowed, so a caller cannot tell whether the file
                // was written.
                MessageBox.Show(ex.Message, "Warning");
            }
        }

        public static void CreatePDFReportFile_Old(string name, string title, List<ReportData> values)
        {
        }

        /// <summary>
        /// The file is overwritten, not appended. After the title line and a "Report Date;" line,
        /// each item is written as "[34];Name; Value", with a space after the second semicolon.
        /// </summary>
        public static void CreateCSVReportFile(string name, string title, List<ReportData> values)
        {
            try
            {
                StreamWriter file = new StreamWriter(name, false);

                file.WriteLine(title);
                // The en-US culture fixes the long date pattern to English weekday and month
                // names, whatever the machine's culture.
                file.WriteLine("Report Date;" + DateTime.Now.ToString("D", CultureInfo.CreateSpecificCulture("en-US")));

                foreach (ReportData item in values)
                {
                    file.WriteLine($"[{PCP2_NID}];{item.Name}; {item.Value}");
                }

                // Close flushes the buffered lines to disk. Exceptions other than IOException are
                // not caught here and reach the caller.
                file.Close();
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "Warning");
            }
        }

        /// <summary>
        /// The file is written as UTF-8 inside a using block. Each line holds Nid, Nad and
        /// RegNumber, each in square brackets, followed by Name, Value and Units, all separated by
        /// semicolons with no padding.
        /// </summary>
        public static void CreateCSVReportFileExtended(string name, string title, List<ReportDataExtended> values)
        {
            try
            {
                using (StreamWriter file = new StreamWriter(name, false, Encoding.UTF8))
                {
                    file.WriteLine(title);
                    file.WriteLine("Report Date;" + DateTime.Now.ToString("D", CultureInfo.CreateSpecificCulture("en-US")));

                    foreach (ReportDataExtended item in values)
                    {
                        file.WriteLine($"[{item.Nid}];[{item.Nad}];[{item.RegNumber}];{item.Name};{item.Value};{item.Units}");
                    }
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "Warning");
            }
        }

        public static void OpenPDF(string fullPath, string name)
        {
            string dest = Path.Combine(fullPath, name);
            // Delegates to the single-path overload, which does the existence check.
            OpenPDF(dest);
        }
        public static void OpenPDF(string fileName)
        {
            // A missing file only writes a trace line; the caller gets no exception and the user
            // sees no message.
            if (File.Exists(fileName))
            {
                PdfViewer_Form myForm = new PdfViewer_Form(fileName);
                Console.WriteLine("!!! Pdf viewer Show !!!!");
                // Show is non-modal, so this returns at once and the viewer stays open on its own.
                myForm.Show();
                myForm.Activate(); // Bring to top any way
            }
            else
            {
                Trace.WriteLine(string.Format("Help file is not exist {0}", fileName));
            }
        }

        /// <summary>
        /// Page one holds the chart image, and the following pages list the points. Each point must
        /// have the form "name:value" and is written as a bold name with a normal-weight value.
        /// </summary>
        public static void CreatePDFChartFile(string name, MemoryStream chartImg, List<string> points)
        {
            try
            {
                // Create PdfWriter and PdfDocument
                PdfWriter writer = new PdfWriter(name);
                PdfDocument pdf = new PdfDocument(writer);

                // Create Document with A4 page size, rotated to landscape
                using (Document document = new Document(pdf, PageSize.A4.Rotate()))
                {
                    // Add a new page
                    pdf.AddNewPage(PageSize.A4.Rotate());

                    // Load image and add to document
                    Image image = new Image(iText.IO.Image.ImageDataFactory.Create(chartImg.ToArray()));
                    // The size comes from the first page, which AddNewPage just created as rotated
                    // A4.
                    var pageSize = pdf.GetFirstPage().GetPageSize();

                    // Scale image
                    image.ScaleToFit(pageSize.GetWidth(), pageSize.GetHeight());

                    // Position the image on the page
                    image.SetFixedPosition(0, 0);

                    // Add image to document
                    document.Add(image);

                    // Add a page break
                    document.Add(new AreaBreak(iText.Layout.Properties.AreaBreakType.NEXT_PAGE));

                    // Create font
                    PdfFont boldFont = PdfFontFactory.CreateFont("Helvetica-Bold");
                    PdfFont normalFont = PdfFontFactory.CreateFont("Helvetica");

                    // Add title paragraph
                    document.Add(new Paragraph("Points:").SetFont(boldFont));

                    int pglong = 0;
                    Paragraph pg = new Paragraph();

                    // Add points
                    foreach (string point in points)
                    {
                        // Groups points three to a paragraph, joined by ";   ". For points a, b,
                        // c, d: a, b and c go into the first paragraph; at d the counter is 3, so
                        // that paragraph is added and d starts a new one. The last paragraph is
                        // added after the loop.
                        if (pglong % 3 == 0 && pglong > 0)
                        {
                            document.Add(pg);
                            pg = new Paragraph();
                        }
                        else if (pglong > 0)
                            pg.Add(new Text(";   ").SetFont(normalFont));

                        // A point without a colon makes values[1] throw, and the catch below
                        // reports it. Any text after a second colon is dropped.
                        string[] values = point.Split(':');
                        pg.Add(new Text(values[0] + ":").SetFont(boldFont));
                        pg.Add(new Text(values[1]).SetFont(normalFont));
                        pglong++;
                    }

                    // Adds the last, possibly partial, group. With no points, the second page
                    // shows only the "Points:" heading.
                    if (pglong > 0)
                        document.Add(pg);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Warning");
            }
        }

        /// <summary>
        /// Each item becomes an empty element named after item.Name, holding its text in a "value"
        /// attribute, under a root named startElement. A Name that is not a valid XML name makes
        /// the writer throw, and nothing here catches it.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<ReportData> list)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(startElement);

                foreach (var item in list)
                {
                    writer.WriteStartElement(item.Name);
                    writer.WriteAttributeString("value", item.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Close();
            }
        }

        /// <summary>
        /// Writes one "point" element per Point, with x and y attributes. ReadXmlFile(string) reads
        /// this layout back.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<Point> list)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(startElement);

                foreach (var item in list)
                {
                    writer.WriteStartElement("point");
                    writer.WriteAttributeString("x", item.X.ToString());
                    writer.WriteAttributeString("y", item.Y.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Close();
            }
        }

        /// <summary>
        /// Writes value elements, then point1, then point2, all under one root. The ReadXmlFile
        /// overload with out parameters reads this layout back.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<ReportData> data, List<Point> points1, List<Point> points2)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(startElement);

                foreach (var item in data)
                {
                    writer.WriteStartElement(item.Name);
                    writer.WriteAttributeString("value", item.Value);
                    writer.WriteEndElement();
                }

                foreach (var item in points1)
                {
                    writer.WriteStartElement("point1");
                    writer.WriteAttributeString("x", item.X.ToString());
                    writer.WriteAttributeString("y", item.Y.ToString());
                    writer.WriteEndElement();
                }

                foreach (var item in points2)
                {
                    writer.WriteStartElement("point2");
                    writer.WriteAttributeString("x", item.X.ToString());
                    writer.WriteAttributeString("y", item.Y.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Close();
            }
        }

        public static List<Point> ReadXmlFile(string fileName)
        {

            XDocument doc = XDocument.Load(fileName);

            // Only direct children of the root named "point" are read. A missing x or y attribute
            // causes a NullReferenceException, and a non-integer value causes a FormatException.
            List<Point> points = doc.Root.Elements("point").Select(element => new Point
            {
                X = int.Parse(element.Attribute("x").Value),
                Y = int.Parse(element.Attribute("y").Value)
            }).ToList();

            return points;
        }

        public static void ReadXmlFile(string fileName, out List<ReportData> data, out List<Point> points1, out List<Point> points2)
        {
            XDocument doc = XDocument.Load(fileName);

            // Searches every element in the document, not just the root's children, for a "value"
            // attribute. Point1 and point2 elements carry only x and y, so they are left out.
            // Document order is kept.
            data = doc.Descendants()
                .Where(e => e.Attributes().Any(attr => attr.Name == "value"))
                .Select(element => new ReportData
                {
                    Name = element.Name.LocalName,  // Get the name of the element
                    Value = element.Attribute("value").Value  // Get the value attribute
                }).ToList();

            // Uses the same parsing rules as the single-list reader; an empty result means the
            // file has no point1 elements.
            points1 = doc.Root.Elements("point1").Select(element => new Point
            {
                X = int.Parse(element.Attribute("x").Value),
                Y = int.Parse(element.Attribute("y").Value)
            }).ToList();

            points2 = doc.Root.Elements("point2").Select(element => new Point
            {
                X = int.Parse(element.Attribute("x").Value),
                Y = int.Parse(element.Attribute("y").Value)
            }).ToList();
        }

    }
}
