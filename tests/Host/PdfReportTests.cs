/*
 * Builds a table page from the Table view and gives it values as if the link had delivered them.
 * PdfHelper.GenerateReport then writes that page to a PDF, which PdfSharp reopens to check the
 * page count and document metadata. A plain BaseTabPage with a very long note checks that the
 * report runs onto further pages. Two last calls check that a null page and an unwritable path
 * make GenerateReport return false instead of throwing.
 */
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using PdfSharp.Pdf.IO;

namespace Calvoro.Tests
{
    /// <summary>PdfHelper.GenerateReport writes the active page's report through the iText stand-in.</summary>
    public sealed class PdfReportTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// Customer is set before the view initializes, and the page is marked as the active view
        /// before its data arrives.
        /// </summary>
        private static TableTabPageAdv TableWithValues()
        {
            BaseTabPage.Parameters["Customer"] = "Bench";
            var view = new ConfigurationDeviceView { Name = "Table" };
            view.Initialize(HostApp.Device, null, null, null, true);
            var page = (TableTabPageAdv)view.Tab;
            page.CommunicationType = CommunicationTypeEnum.External;
            page.ActiveView = true;
            // Keys are the full Device.Group.Name parameter names. 0x12345678 puts a value wider
            // than 16 bits into the report.
            page.DataReady(new Dictionary<string, ulong>
            {
                ["HOSTBOX.Actuator1.Position"] = 500, ["HOSTBOX.Actuator1.Activations"] = 0x12345678,
                ["HOSTBOX.Status.Flags"] = 0xA5, ["HOSTBOX.Setting.Speed"] = 7, ["HOSTBOX.Setting.Mode"] = 1
            });
            return page;
        }

        [Fact]
        public void GenerateReport_WritesThePagesReport()
        {
            var page = TableWithValues();
            string file = Path.Combine(_app.Dir, "report.pdf");
            Assert.True(PdfHelper.GenerateReport(file, page, "Checked after service.\nAll values as expected."));
            // Import mode is enough to read the page count and the Info fields.
            using (var pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, pdf.PageCount);
                Assert.Equal("OneConnect™ for Microsoft Windows", pdf.Info.Title);
                Assert.Equal("Service Report", pdf.Info.Subject);
            }
            // Kept for a look: tests/bin/report.pdf.
            File.Copy(file, Path.Combine(Path.GetDirectoryName(typeof(PdfReportTests).Assembly.Location), "report.pdf"), true);

            // Every page of a long report gets its table header and page number; the base page writes notes only.
            var field = new BaseTabPage { DeviceName = HostApp.Device, ViewName = "Plain" };
            // 20000 characters of notes are more than one page holds, so the page count must be
            // greater than 1.
            Assert.True(PdfHelper.GenerateReport(Path.Combine(_app.Dir, "plain.pdf"), field, new string('x', 20000)));
            using (var pdf = PdfReader.Open(Path.Combine(_app.Dir, "plain.pdf"), PdfDocumentOpenMode.Import))
                Assert.True(pdf.PageCount > 1);

            // A null page and a path under a folder that does not exist both give false.
            Assert.False(PdfHelper.GenerateReport(file, null, ""));
            Assert.False(PdfHelper.GenerateReport(Path.Combine(_app.Dir, "no", "such", "dir.pdf"), page, ""));
            // The page is set back to inactive before the test ends.
            page.ActiveView = false;
        }
    }
}
