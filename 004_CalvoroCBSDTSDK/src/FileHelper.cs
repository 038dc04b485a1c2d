/*
 * Writes reports and chart data to PDF, CSV and XML files and reads the XML back. Report data
 * arrives as name/value lists (ReportData or ReportDataExtended) and chart data as lists of
 * points; PDF output uses iText, while XML is written with XmlWriter and read with LINQ to XML.
 * The three-list XML writer and reader form a pair: values are stored as elements named after each
 * entry, and points as point1 and point2 elements under one root. The PDF and CSV writers catch
 * exceptions (the CSV ones only IOException) and show them in a message box, while the XML methods
 * let them propagate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using Calvoro.CB.SDT.SDK.Controls;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Kernel.Geom;
using iText.Layout;
using iText.Kernel.Font;
using iText.Kernel.Colors;
using iText.IO.Image;
using System.Xml;
using System.Xml.Linq;
using Calvoro.CB.SDT.Utils;
using System.Text;
using Calvoro.CB.SDT.SDK.Logging;
using Point = System.Drawing.Point;
using Path = System.IO.Path;
using Image = iText.Layout.Element.Image;
using Rectangle = iText.Kernel.Geom.Rectangle;
using HorizontalAlignment = iText.Layout.Properties.HorizontalAlignment;

namespace Calvoro.CB.SDT.SDK
{
    public static class FileHelper
    {
        /// <summary>
        /// Written in brackets as the first field of every row by CreateCSVReportFile.
        /// </summary>
        public const byte PCP2_NID = 34;

        /// <summary>
        /// Creates a landscape A4 PDF with the title, the report date and a two-column table of
        /// names and values, one row per entry; an empty list gives a table with only its header
        /// row.
        /// </summary>
        public static void CreatePDFReportFile(string filename, string title, List<ReportData> values)
        {
            try
            {
                using (PdfWriter writer = new PdfWriter(filename))
                {
                    PdfDocument pdfDoc = new PdfDocument(writer);
                    // Rotate swaps width and height, so the pages are landscape.
                    pdfDoc.SetDefaultPageSize(iText.Kernel.Geom.PageSize.A4.Rotate());
                    Document document = new Document(pdfDoc);

                    document.Add(new Paragraph(title)
                                       .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                                       .SetFontSize(16));

                    // Uses the en-US long date pattern, so the text does not depend on the
                    // machine's regional settings.
                    document.Add(new Paragraph("Report Date: " + DateTime.Now.ToString("D",
                                        CultureInfo.CreateSpecificCulture("en-US")))
                                       .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold"))
                                       .SetFontSize(14));

                    document.Add(new Paragraph(""));

                    // Two columns spanning the page width; cells fill row by row, so each name is
                    // followed by its value.
                    Table table = new Table(2).UseAllAvailableWidth().SetHorizontalAlignment(HorizontalAlignment.CENTER);


                    Cell cell = new Cell().Add(new Paragraph("Variable name")
                                                            .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold")).SetFontSize(14));
                    cell.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                    table.AddHeaderCell(cell);

                    cell = new Cell().Add(new Paragraph("Value")
                                                    .SetFont(PdfFontFactory.CreateFont("Helvetica-Bold")).SetFontSize(14));
                    cell.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                    table.AddHeaderCell(cell);

                    foreach (var val in values)
                    {
                        table.AddCell(new Cell().Add(new Paragraph(val.Name)));
                        table.AddCell(new Cell().Add(new Paragraph(val.Value)));
                    }
                    document.Add(table);
                    // Closing the document finishes the PDF; the using block then disposes the
                    // writer.
                    document.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"Warning", MessageBoxButtons.OK);
            }
        }

        public static void CreatePDFReportFile_Old(string name, string title, List<ReportData> values)
        {
        }

        /// <summary>
        /// save report as csv file
        /// </summary>
        public static void CreateCSVReportFile(string name, string title, List<ReportData> values)
        {
            try
            {
                // Rows are semicolon-separated: an entry named Speed with value 12 becomes
                // "[34];Speed; 12", with a space before the value. Only IOException is caught
                // here; other errors reach the caller.
                StreamWriter wrt = new StreamWriter(name, false);
                wrt.WriteLine(title);
                wrt.WriteLine("Report Date;" + DateTime.Now.ToString("D", CultureInfo.CreateSpecificCulture("en-US")));
                foreach (var val in values)
                {
                    wrt.WriteLine($"[{FileHelper.PCP2_NID}];{val.Name}; {val.Value}");
                }
                wrt.Close();
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, @"Warning", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Writes UTF-8 rows of the form [nid];[nad];[register];name;value;units after the same
        /// title and date lines as CreateCSVReportFile; the using block closes the file even when a
        /// write fails.
        /// </summary>
        public static void CreateCSVReportFileExtended(string name, string title, List<ReportDataExtended> values)
        {
            try
            {
                using (StreamWriter wrt = new StreamWriter(name, false, Encoding.UTF8))
                {
                    wrt.WriteLine(title);
                    wrt.WriteLine("Report Date;" + DateTime.Now.ToString("D", CultureInfo.CreateSpecificCulture("en-US")));
                    foreach (var val in values)
                    {
                        wrt.WriteLine($"[{val.Nid}];[{val.Nad}];[{val.RegNumber}];{val.Name};{val.Value};{val.Units}");
                    }
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, @"Warning", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Open an embedded viewer and display helpfile pdf
        /// </summary>
        public static void OpenPDF(string fullPath, string name)
        {
            string fileName = Path.Combine(fullPath, name);
            OpenPDF(fileName);
        }

        /// <summary>
        /// Opens the file in a non-modal PdfViewer_Form and brings it to the front; a missing file
        /// is only written to the trace output.
        /// </summary>
        public static void OpenPDF(string fileName)
        {
            if (File.Exists(fileName))
            {
                PdfViewer_Form frm = new PdfViewer_Form(fileName);
                Console.WriteLine("!!! Pdf viewer Show !!!!");
                frm.Show();
                frm.Activate();
            }
            else
            {
                Trace.WriteLine(String.Format("Help file is not exist {0}", fileName));
            }
        }

        /// <summary>
        /// Writes a landscape PDF whose first page holds the chart image, scaled to fit the page at
        /// its origin, followed by a page that lists the points. Each point string is
        /// "label:value"; the label is written in bold and the value in regular type, and text
        /// after a second colon is dropped. A string without a colon throws, and that error is
        /// caught and shown like any other.
        /// </summary>
        public static void CreatePDFChartFile(string name, MemoryStream chartImg, List<string> points)
        {
            try
            {
                PdfWriter writer = new PdfWriter(name);
                PdfDocument pdf = new PdfDocument(writer);

                using (Document document = new Document(pdf, PageSize.A4.Rotate()))
                {
                    pdf.AddNewPage(PageSize.A4.Rotate());
                    Image img = new Image(ImageDataFactory.Create(chartImg.ToArray()));
                    Rectangle ps = pdf.GetFirstPage().GetPageSize();
                    img.ScaleToFit(ps.GetWidth(), ps.GetHeight());
                    img.SetFixedPosition(0, 0);
                    document.Add(img);

                    document.Add(new AreaBreak(iText.Layout.Properties.AreaBreakType.NEXT_PAGE));

                    PdfFont boldFont = PdfFontFactory.CreateFont("Helvetica-Bold");
                    PdfFont regularFont = PdfFontFactory.CreateFont("Helvetica");

                    document.Add(new Paragraph("Points:").SetFont(boldFont));

                    int cnt = 0;
                    Paragraph pp = new Paragraph();
                    foreach (string str in points)
                    {
                        // Three points go in each paragraph: for a, b, c, d the first paragraph
                        // gets a, ";   " b and ";   " c; at cnt 3 it is added, d starts a new
                        // paragraph, and the check after the loop adds that one.
                        if ((cnt % 3 == 0) && (cnt > 0))
                        {
                            document.Add(pp);
                            pp = new Paragraph();
                        }
                        else
                        {
                            if (cnt > 0)
                                pp.Add(new Text(";   ").SetFont(regularFont));
                        }
                        var strings = str.Split(':');
                        pp.Add(new Text(strings[0] + ":").SetFont(boldFont));
                        pp.Add(new Text(strings[1]).SetFont(regularFont));
                        cnt++;
                    }
                    // Skips adding an empty paragraph when there are no points.
                    if (cnt > 0)
                        document.Add(pp);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"Warning", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Each entry becomes an element named after its Name, so names must be valid XML names or
        /// XmlWriter throws; the value goes in a value attribute.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<ReportData> list)
        {
            var xmlSettings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };

            using (XmlWriter xmlW = XmlWriter.Create(fileName, xmlSettings))
            {
                xmlW.WriteStartDocument();
                xmlW.WriteStartElement(startElement);
                foreach (var data in list)
                {
                    xmlW.WriteStartElement(data.Name);
                    xmlW.WriteAttributeString("value", data.Value);
                    xmlW.WriteEndElement();
                }
                xmlW.WriteEndElement();
                xmlW.Close();
            }
        }

        /// <summary>
        /// Writes each point as a point element with x and y attributes under the given root, the
        /// layout that ReadXmlFile(string) reads back.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<Point> list)
        {
            var xmlSettings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };

            using (XmlWriter xmlW = XmlWriter.Create(fileName, xmlSettings))
            {
                xmlW.WriteStartDocument();
                xmlW.WriteStartElement(startElement);
                foreach (var point in list)
                {
                    xmlW.WriteStartElement("point");
                    xmlW.WriteAttributeString("x", point.X.ToString());
                    xmlW.WriteAttributeString("y", point.Y.ToString());
                    xmlW.WriteEndElement();
                }
                xmlW.WriteEndElement();
                xmlW.Close();
            }
        }

        /// <summary>
        /// Writes the values first, then points1 as point1 and points2 as point2 elements, all
        /// directly under the root; the four-argument ReadXmlFile reads this layout back.
        /// </summary>
        public static void CreateXmlFile(string fileName, string startElement, List<ReportData> data, List<Point> points1, List<Point> points2)
        {

            var xmlSettings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };
            using (XmlWriter xmlW = XmlWriter.Create(fileName, xmlSettings))
            {
                xmlW.WriteStartDocument();
                xmlW.WriteStartElement(startElement);
                foreach (var d in data)
                {
                    xmlW.WriteStartElement(d.Name);
                    xmlW.WriteAttributeString("value", d.Value);
                    xmlW.WriteEndElement();
                }

                foreach (var point in points1)
                {
                    xmlW.WriteStartElement("point1");
                    xmlW.WriteAttributeString("x", point.X.ToString());
                    xmlW.WriteAttributeString("y", point.Y.ToString());
                    xmlW.WriteEndElement();
                }

                foreach (var point in points2)
                {
                    xmlW.WriteStartElement("point2");
                    xmlW.WriteAttributeString("x", point.X.ToString());
                    xmlW.WriteAttributeString("y", point.Y.ToString());
                    xmlW.WriteEndElement();
                }
                xmlW.WriteEndElement();
                xmlW.Close();
            }
        }

        /// <summary>
        /// Reads only the point children of the root; a missing or non-integer x or y attribute
        /// throws.
        /// </summary>
        public static List<Point> ReadXmlFile(string fileName)
        {
            XDocument xmlDoc = XDocument.Load(fileName);

            var data = (from element in xmlDoc.Root.Elements("point")
                        select new Point()
                        {
                            X = int.Parse(element.Attribute("x").Value),
                            Y = int.Parse(element.Attribute("y").Value)
                        }).ToList();
            return data;
        }

        public static void ReadXmlFile(string fileName, out List<ReportData> data, out List<Point> points1, out List<Point> points2)
        {
            XDocument xmlDoc = XDocument.Load(fileName);
            // Values are taken from every element in the document that has a value attribute, not
            // only from the root's children; the point elements written by CreateXmlFile have
            // none, so they are not picked up here.
            data = (from element in xmlDoc.Descendants().Where(e => e.Attributes().Any(attr => attr.Name == "value"))
                    select new ReportData()
                    {
                        Name = element.Name.LocalName,
                        Value = element.Attribute("value").Value
                    }).ToList();

            // Points are read from the root's children only, in document order.
            points1 = (from element in xmlDoc.Root.Elements("point1")
                       select new Point()
                       {
                           X = int.Parse(element.Attribute("x").Value),
                           Y = int.Parse(element.Attribute("y").Value)
                       }).ToList();
            points2 = (from element in xmlDoc.Root.Elements("point2")
                       select new Point()
                       {
                           X = int.Parse(element.Attribute("x").Value),
                           Y = int.Parse(element.Attribute("y").Value)
                       }).ToList();
        }
    }
}
