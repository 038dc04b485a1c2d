using System.Reflection;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.Utils;
using Calvoro.CBIB.Public;
using GlobalCommunication;

namespace Calvoro.Tests
{
    /// <summary>
    /// XML views against the simulated box over the LCI cable, as the menu runs them (ActiveView
    /// starts the subscription, Context forwards the data), and Set buttons writing to the box.
    /// </summary>
    public sealed class XmlViewLinkTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();
        private readonly HostLink _link;
        private readonly Form _form = new Form { Size = new Size(1100, 700) };

        public XmlViewLinkTests()
        {
            try
            {
                _link = new HostLink(_app);
            }
            catch
            {
                _app.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            _form.Dispose();
            _link.Dispose();
            _app.Dispose();
        }

        private BaseTabPage Show(string viewName)
        {
            var view = new ConfigurationDeviceView { Name = viewName };
            view.Initialize(HostApp.Device, null, null, null, true);
            var page = view.Tab;
            _form.Controls.Add(page);
            _form.Show();
            page.CommunicationType = _link.Context.CommunicationType;
            _link.Context.ActiveTabPage = page;
            page.ActiveView = true;
            return page;
        }

        internal static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private static Control Bound(BaseTabPage page, string key) =>
            All(page).First(c => c.Tag is DisplayEntry d && d.ParameterKey == key && d.Control == c);

        [Fact]
        public void TableView_ShowsBoxValues_AndSetWritesThem()
        {
            BaseTabPage.Parameters["Customer"] = "Bench";
            var page = Show("Table");
            var grid = All(page).OfType<TableLayoutPanel>().Single();
            Func<int, string> cell = row => grid.GetControlFromPosition(1, row).Text;

            // Scaled (500 x 0.1), hex, masked ((0xA5 & 0xF0) >> 4), plain and enumerated values.
            Assert.True(HostApp.Pump(() => cell(1) == "50" && cell(4) == "7"), "values shown: " + string.Join(", ", Enumerable.Range(1, 5).Select(cell)));
            Assert.Equal("12345678", cell(2));
            Assert.Equal("10", cell(3));
            Assert.Equal("Slow", cell(5));

            var speed = grid.GetControlFromPosition(1, 4);
            var mode = grid.GetControlFromPosition(1, 5);
            speed.Text = "9";
            mode.Text = "Fast";
            ((Button)grid.GetControlFromPosition(1, 6)).PerformClick();
            // The page writes, then reads the written registers back into the cells.
            speed.Text = "";
            mode.Text = "";
            Assert.True(HostApp.Pump(() => speed.Text == "9" && mode.Text == "Fast"), $"read back: {speed.Text}, {mode.Text}");
            page.ActiveView = false;
        }

        [Fact]
        public void FieldView_ShowsBoxValues_AndSetWritesThem()
        {
            var page = Show("Fields");
            var uptime = Bound(page, "HOSTBOX.System.Uptime");
            var limit = Bound(page, "HOSTBOX.Setting.Limit");
            Assert.IsType<Label>(uptime);
            Assert.IsType<TextBox>(limit);
            Assert.True(HostApp.Pump(() => limit.Text == "250" && ulong.TryParse(uptime.Text, out ulong u) && u >= 100));
            // The box counts its uptime; the continuous subscription follows it.
            ulong first = ulong.Parse(uptime.Text);
            Assert.True(HostApp.Pump(() => ulong.Parse(uptime.Text) > first));

            limit.Text = "300";
            var set = All(page).OfType<Button>().Single(b => b.Tag is DisplayEntry d && d.ParameterKey == "HOSTBOX.Setting.Limit");
            Assert.Equal("Set", set.Text);
            set.PerformClick();
            limit.Text = "";
            Assert.True(HostApp.Pump(() => limit.Text == "300"), "read back: " + limit.Text);
            page.ActiveView = false;
        }
    }

    /// <summary>
    /// ExtendedTableTabPage: its SetValueActions join every Set, and what it reads is kept for the
    /// "ProductionConfig" .cfg file. Its protocol is Extended OpenBus (the IB box), so the data is handed to the page
    /// as Context hands it on.
    /// </summary>
    public sealed class ExtendedTableViewTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void Production_PresetJoinsSets_AndReadValuesGoToCfg()
        {
            CalvoroAsyncDataInterface.LoadConfiguration(_app.MapFile);
            var view = new ConfigurationDeviceView { Name = "Production" };
            view.Initialize(HostApp.Device, null, null, null, true);
            var page = Assert.IsType<ExtendedTableTabPage>(view.Tab);
            page.CommunicationType = CommunicationTypeEnum.External;
            page.ActiveView = true;
            page.DataReady(new Dictionary<string, ulong> { ["HOSTBOX.Setting.Speed"] = 7 });

            var grid = XmlViewLinkTests.All(page).OfType<TableLayoutPanel>().Single();
            Assert.Equal("7", grid.GetControlFromPosition(1, 1).Text);

            // The Set list: the typed value plus the preset of the SetValueAction.
            grid.GetControlFromPosition(1, 1).Text = "12";
            var setList = (List<DisplayEntry>)typeof(DataLinkedTabPageAdv).GetField("setList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            var entry = (DisplayEntry)grid.GetControlFromPosition(1, 1).Tag;
            setList.Add(entry);
            var tabControls = (Dictionary<string, DataEntry>)typeof(DataLinkedTabPageAdv).GetField("TabControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            Assert.True(entry.PrepareSet(tabControls[entry.ParameterKey]));
            var sets = (Dictionary<string, object>)typeof(ExtendedTableTabPage).GetMethod("getSetList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);
            Assert.Equal(12u, sets["HOSTBOX.Setting.Speed"]);
            Assert.Equal(2u, sets["HOSTBOX.Setting.Mode"]);

            // What the Save button writes: the values read, then the preset, at their Extended OpenBus addresses.
            var collected = (Queue<ExtOBConfigParser.DataMap>)typeof(ExtendedTableTabPage).GetField("collectedData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            Assert.Equal(new ulong[] { 7, 2 }, collected.Select(d => d.value));
            string cfg = Path.Combine(_app.Dir, "Production.cfg");
            var writer = new StreamWriter(cfg, false);
            ExtOBConfigParser.SaveFile(collected, ref writer);
            writer.Dispose();
            var parsed = ExtOBConfigParser.parseFile(cfg);
            Assert.Equal(2, parsed.Count);
            Assert.Contains(7u, parsed.Values);
            Assert.Contains(2u, parsed.Values);
            page.ActiveView = false;
        }
    }
}
