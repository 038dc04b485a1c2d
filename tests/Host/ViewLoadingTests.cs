/*
 * Checks each way ConfigurationDeviceView.Initialize turns a view folder into a page. An XML table
 * view and an XML extended view each become their own page type, a legacy file becomes a
 * DiagnosisWrapper, and a compiled DLL becomes its own page type. A missing or empty folder
 * becomes a DataLinkedTabPageAdv that shows an error text. Load builds a view by name for
 * HostApp.Device, and All flattens a page's control tree so that a test can search every nested
 * control for a text or a type.
 */
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.Business.OldDiagnosis;
using Calvoro.CB.SDT.GUI.BaseTabPage;

namespace Calvoro.Tests
{
    /// <summary>
    /// ConfigurationDeviceView.Initialize builds a view from Devices/&lt;Device&gt;/Views/&lt;View&gt;/
    /// (under Application.StartupPath): a view DLL, else &lt;View&gt;.xml, else a legacy file, else the missing
    /// definition is reported.
    /// </summary>
    public sealed class ViewLoadingTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();

        public void Dispose() => _app.Dispose();

        /// <summary>
        /// The last argument to Initialize is false here. PdfReportTests passes true for the same
        /// call.
        /// </summary>
        private static ConfigurationDeviceView Load(string name)
        {
            var view = new ConfigurationDeviceView { Name = name };
            view.Initialize(HostApp.Device, null, null, null, false);
            return view;
        }

        /// <summary>
        /// Each child comes before its own descendants, so the whole tree is searched depth first
        /// and no level is skipped.
        /// </summary>
        private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void XmlTableView_BecomesTableTabPageAdv()
        {
            // Set before loading because cell (1, 0) of the grid shows the Customer parameter.
            BaseTabPage.Parameters["Customer"] = "Bench";
            var tab = Assert.IsType<TableTabPageAdv>(Load("Table").Tab);
            Assert.Equal(HostApp.Device, tab.DeviceName);
            Assert.Equal("Table", tab.ViewName);
            Assert.Equal(Path.Combine(Application.StartupPath, "Devices"), tab.DevicePath);
            // GetControlFromPosition takes the column and then the row. Row 0 is the Customer
            // header, rows 1 to 5 are the parameters and row 6 holds the button.
            var grid = Assert.Single(All(tab).OfType<TableLayoutPanel>());
            Assert.Equal(2, grid.ColumnCount);
            Assert.Equal("Bench", grid.GetControlFromPosition(1, 0).Text);
            Assert.Equal("Position (mm)", grid.GetControlFromPosition(0, 1).Text);
            // Read-only cells are labels, writable ones a text box and an enumeration combo box, with one Set button.
            Assert.IsType<Label>(grid.GetControlFromPosition(1, 1));
            // Row 4 is the writable Speed setting, and row 5 the Mode setting with its three
            // choices.
            Assert.IsType<TextBox>(grid.GetControlFromPosition(1, 4));
            Assert.Equal(new[] { "Off", "Slow", "Fast" }, ((ComboBox)grid.GetControlFromPosition(1, 5)).Items.Cast<string>());
            Assert.Equal("Write", grid.GetControlFromPosition(1, 6).Text);
            // Subscriptions use the full names, with the device name in front of each parameter.
            Assert.Equal(new[] { "HOSTBOX.Actuator1.Position", "HOSTBOX.Actuator1.Activations", "HOSTBOX.Status.Flags", "HOSTBOX.Setting.Speed", "HOSTBOX.Setting.Mode" },
                tab.SubscriptionParameters);
            // Loading the view recorded Customer among the parameters that views need.
            Assert.True(BaseTabPage.RequiredParameters.ContainsKey("Customer"));
        }

        [Fact]
        public void XmlExtendedView_BecomesExtendedTableTabPage()
        {
            var tab = Assert.IsType<ExtendedTableTabPage>(Load("Production").Tab);
            Assert.Contains(All(tab), c => c.Text == "Click to save file for later download");
            Assert.Contains(All(tab), c => c.Text == "Save");
        }

        [Fact]
        public void LegacyFile_BecomesDiagnosisWrapper()
        {
            // The legacy view gets the same device and view names as any other page, and it
            // subscribes to the device-qualified uptime name.
            var tab = Assert.IsType<DiagnosisWrapper>(Load("Legacy").Tab);
            Assert.Equal(HostApp.Device, tab.DeviceName);
            Assert.Equal("Legacy", tab.ViewName);
            Assert.Contains(All(tab), c => c.Text == "Uptime (s)");
            Assert.Equal(new[] { "HOSTBOX.System.Uptime" }, tab.SubscriptionParameters);
            // A file that is no view is not a legacy view.
            Assert.ThrowsAny<Exception>(() => OldDiagnosisHelper.ValidateAndLoadFromXml(Path.Combine(HostApp.StartupDevice, "VitalSigns.xml")));
        }

        [Fact]
        public void ViewDll_ItsPageTypeIsCreated()
        {
            // A view DLL whose page type derives directly from a 009 page type, compiled here.
            string folder = Path.Combine(HostApp.StartupDevice, "Views", "Plugin");
            Directory.CreateDirectory(folder);
            // The DLL is compiled against the assembly that holds BaseTabPage, into the Plugin
            // view folder where Initialize looks for it.
            var parameters = new System.CodeDom.Compiler.CompilerParameters(
                new[] { typeof(BaseTabPage).Assembly.Location, "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll" },
                Path.Combine(folder, "PluginView.dll"));
            // Helper comes first in the source and is not a page, so the loader must choose
            // PluginView from the two public types.
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "namespace Plugin { public class Helper { } public class PluginView : Calvoro.CB.SDT.GUI.BaseTabPage.DataTabPage { } }");
            Assert.False(result.Errors.HasErrors);

            var tab = Load("Plugin").Tab;
            // The page is the compiled type itself, not a wrapper around it.
            Assert.Equal("Plugin.PluginView", tab.GetType().FullName);
            Assert.IsAssignableFrom<DataTabPage>(tab);
            Assert.Equal(HostApp.Device, tab.DeviceName);
            Assert.Equal("Plugin", tab.ViewName);
        }

        [Fact]
        public void MissingDefinition_IsReported()
        {
            // No folder: the page says which path is missing.
            var none = Load("Nowhere");
            // The type must match exactly, so a subclass of DataLinkedTabPageAdv would fail here.
            Assert.Equal(typeof(DataLinkedTabPageAdv), none.Tab.GetType());
            // The message names the missing folder, including its Views/Nowhere part.
            Assert.Contains(All(none.Tab), c => c.Text.StartsWith("Failed to find the path") && c.Text.Contains(Path.Combine("Views", "Nowhere")));

            // A folder with no definition: the page keeps its error text.
            Directory.CreateDirectory(Path.Combine(HostApp.StartupDevice, "Views", "Empty"));
            var empty = Load("Empty");
            Assert.Equal(typeof(DataLinkedTabPageAdv), empty.Tab.GetType());
            Assert.Contains(All(empty.Tab), c => c.Text == "An error occurred during initialization of this view.");
        }
    }
}
