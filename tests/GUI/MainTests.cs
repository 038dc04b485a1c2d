using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using MenuItem = Calvoro.CB.SDT.GUI.UserControls.MenuItem;

namespace Calvoro.Tests
{
    /// <summary>
    /// The program's start and the jobs of its menu: Main on a copy of the shipped run-time
    /// data (005_CalvoroCBSDTGUI/AppData; the device folders as built in bin/app, with their view DLLs)
    /// in Application.StartupPath, where the program reads it, started on the LCI cable. The box is
    /// the simulated MELVALIN box (with the QLCI2 scale) on a pty linked as /dev/ttyUSB67.
    /// </summary>
    public sealed class MainTests : IDisposable
    {
        private const string Link = "/dev/ttyUSB67";
        private const string IbLink = "/dev/ttyUSB68";
        private static readonly string AppData = Path.Combine(SimulatedBox.Root, "005_CalvoroCBSDTGUI/AppData");
        private static readonly string Values = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/MELVALIN.values");
        private static readonly string Key = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
        private static readonly string App = Application.StartupPath;
        private readonly string _tmp = Path.Combine(Path.GetTempPath(), "cbgui-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly List<string> _copied = new List<string>();
        private readonly Context _context = Context.Instance;
        private SimulatedBox _box;
        private Main _main;

        public MainTests()
        {
            Directory.CreateDirectory(_tmp);
            File.Copy(Path.Combine(AppData, "Options.xml"), Path.Combine(App, "Options.xml"), true);
            _copied.Add(Path.Combine(App, "Options.xml"));
            HostApp.Copy(Path.Combine(AppData, "Configurations"), Path.Combine(App, "Configurations"));
            _copied.Add(Path.Combine(App, "Configurations"));
            foreach (string device in Directory.GetDirectories(Path.Combine(SimulatedBox.Root, "bin/app/Devices")))
            {
                HostApp.Copy(device, Path.Combine(App, "Devices", Path.GetFileName(device)));
                _copied.Add(Path.Combine(App, "Devices", Path.GetFileName(device)));
            }
            // The shipped options name the key relative to bin/app; here it is given in full.
            string options = Path.Combine(App, "Options.xml");
            File.WriteAllText(options, File.ReadAllText(options).Replace("../../stubs/ControlBoxSim/keys/key1.pem", Key));
        }

        public void Dispose()
        {
            if (_main != null && !_main.IsDisposed)
            {
                _main.Close();
                _main.Dispose();
            }
            _context.ActiveTabPage = null;
            _context.WorkOffline = false;
            _context.StopCommunication();
            // The IB box's Connected left by a test would meet the next test's first link state: leaving
            // Connected raises ConfigurationChanged, which the menus of closed windows still hear.
            if (_context.ConnectionInfo != null) _context.ConnectionInfo.Status = ConnectionStatus.Disconnected;
            _context.CommunicationType = CommunicationTypeEnum.OpenBus;
            _context.Options = new Options();
            _box?.Dispose();
            foreach (string path in _copied)
            {
                try
                {
                    if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
                }
                catch (IOException) { }
            }
            string devices = Path.Combine(App, "Devices");
            if (Directory.Exists(devices) && Directory.GetFileSystemEntries(devices).Length == 0) Directory.Delete(devices);
            try { Directory.Delete(_tmp, true); } catch (IOException) { }
        }

        [Fact]
        public void Start_OnTheCable_ShowsTheBox_ItsValues_AndAuthorizesLocally()
        {
            _box = new SimulatedBox(Path.Combine(App, "Devices/MELVALIN/MELVALIN.xml"), Values, Link);
            ConnectionInfo before = _context.ConnectionInfo;
            Start();

            // Options and configuration as shipped; the box has its menu item.
            Assert.Equal(CommunicationTypeEnum.Cable, _context.CommunicationType);
            Assert.Equal("MELVALIN", _context.Configuration.Name);
            Assert.NotNull(Item(_main, "MELVALIN"));

            // The link comes up and is authorized with the key of the options.
            Connected(before, Link, ConnectionStatus.CommutationRefreshAuthorization, ConnectionStatus.MultipleDevicesFound);
            Assert.Contains("CommutationRefreshAuthorization", Find<StatusStrip>(_main).Single().Items[0].Text);

            // Vitals: the item shows the box's info with a green LED.
            Assert.True(Pump(() => Info(Item(_main, "MELVALIN")).Contains("Firmware 2.1"), 30000), "no vitals");
            MenuItem item = Item(_main, "MELVALIN");
            // The name comes from CBNamesAndNumbers, by the high byte of the device number.
            Assert.Contains("MELVALIN CB20 0x1A2B", Info(item));
            Assert.Equal(Color.Green, Find<CustomControls.LED>(item).Single().LEDColor);

            // A click shows the box's views; they got the box's data from the vitals.
            Find<Button>(item).Single().PerformClick();
            Assert.True(Pump(() => _context.ActiveTabPage != null, 10000), "no view");
            Assert.Equal("2.1", _context.ActiveTabPage.FwVersion);
            Assert.Equal(0x1A2BUL, _context.ActiveTabPage.DeviceId);

            // The XML table view shows the box's values and writes one.
            Assert.IsType<TableTabPageAdv>(_context.ActiveTabPage);
            Assert.True(Pump(() => Cell("MELVALIN.FwVersionMajor")?.Text == "2" && Cell("MELVALIN.AppSoftwareNumber")?.Text == "123456", 30000), "no values in the view");
            var serviceCode = (TextBox)Cell("MELVALIN.ServiceCode1");
            serviceCode.Text = "42";
            var grid = (TableLayoutPanel)serviceCode.Parent;
            grid.Controls.OfType<Button>().Single(b => grid.GetRow(b) == grid.GetRow(serviceCode)).PerformClick();
            Assert.True(Pump(() => Read("ServiceCode1") == 42, 30000), "value not written");

            // Local authorization: a PEM file that does not exist is refused, the right key authorizes.
            _main.AuthorizeLocal(Path.Combine(_tmp, "missing.pem"), 1, 15);
            Assert.True(Pump(() => Status == ConnectionStatus.AuthorizationFailed, 30000), $"state {Status}");
            _main.AuthorizeLocal(Key, 1, 15);
            Assert.True(Pump(() => Status == ConnectionStatus.CommutationRefreshAuthorization, 30000), $"state {Status}");

            // Closing saves the changed options.
            _main.Close();
            Options saved = Options.LoadFromXmlDocument(Path.Combine(App, "Options.xml"));
            Assert.Equal(Key, saved.FullPEMFileName.Value);
            Assert.True(saved.IsLocalAuthorization.Value);
        }

        [Fact]
        public void Menu_ImportAtStart_OpenExport_WorkOfflineAutoDetect_CommunicationType()
        {
            // An archive handed over by the launcher (/unzip=) holding one more configuration.
            string source = Path.Combine(_tmp, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "Imported.xml"),
                File.ReadAllText(Path.Combine(AppData, "Configurations/MELVALIN.xml")).Replace("Name=\"MELVALIN\" Support", "Name=\"Imported\" Support"));
            string archive = Path.Combine(_tmp, "import.zip");
            ZipHelper.ExportCalvoroSDTZipArvhiveAdvanced(archive, source, Path.Combine(App, "Devices"), new List<string> { "Imported.xml" }, new Dictionary<string, List<string>>());
            Start($"/unzip=\"{archive}\"");
            string imported = Path.Combine(App, "Configurations/Imported.xml");
            Assert.True(File.Exists(imported));

            // Open configuration: loaded, menu rebuilt, kept in the options.
            _main.OpenConfiguration(imported);
            Assert.Equal("Imported", _context.Configuration.Name);
            Assert.Equal("Imported.xml", _context.Options.Configuration.Value);
            Assert.Equal(_context.Configuration.Devices.Length, Find<MenuItem>(_main).Count);

            // Export: the configuration and the device folder with its views.
            string export = Path.Combine(_tmp, "export.zip");
            _main.ExportZip(export);
            string unpacked = Path.Combine(_tmp, "unpacked");
            ZipHelper.ImportCalvoroSDTZipArchive(export, unpacked);
            Assert.True(File.Exists(Path.Combine(unpacked, "Configurations/Imported.xml")));
            Assert.True(File.Exists(Path.Combine(unpacked, "Devices/MELVALIN/MELVALIN.xml")));
            Assert.True(File.Exists(Path.Combine(unpacked, "Devices/MELVALIN/Views/Registers/Registers.xml")));

            // Work offline, on and off.
            Item("tsmiWorkOffline").PerformClick();
            Assert.True(_context.WorkOffline);
            Assert.True(_context.Options.WorkOffline.Value);
            Item("tsmiWorkOffline").PerformClick();
            Assert.False(_context.WorkOffline);

            // Auto-detect, on and off.
            Item("tsmiAutoDetect").PerformClick();
            Assert.True(_context.AutoDetect);
            Item("tsmiAutoDetect").PerformClick();
            Assert.False(_context.AutoDetect);

            // Communication type: remote access, then back to the cable. Remote access signs in to
            // OneConnect, which cannot be configured here and ends in its own error.
            bool signInRefused = false;
            CloseWhenShown("OneConnect sign-in", () => signInRefused = true);
            Item("tsmiRemoteAccess").PerformClick();
            Assert.True(Pump(() => signInRefused, 30000), "no sign-in");
            Assert.Equal(CommunicationTypeEnum.RemoteAccess, _context.CommunicationType);
            Assert.Equal(CommunicationTypeEnum.RemoteAccess, (CommunicationTypeEnum)Enum.Parse(typeof(CommunicationTypeEnum), _context.Options.CommunicationType.Value));
            Item("tsmiCable").PerformClick();
            Assert.Equal(CommunicationTypeEnum.Cable, _context.CommunicationType);

            // Closing saves the options: the next start opens the imported configuration on the cable.
            _main.Close();
            Options saved = Options.LoadFromXmlDocument(Path.Combine(App, "Options.xml"));
            Assert.Equal("Imported.xml", saved.Configuration.Value);
            Assert.Equal(CommunicationTypeEnum.Cable, (CommunicationTypeEnum)Enum.Parse(typeof(CommunicationTypeEnum), saved.CommunicationType.Value));
        }

        /// <summary>Switched to remote access after the configuration was loaded on the cable.</summary>
        [Fact]
        public void RemoteAccess_LoggedIn_SetsTheConfigurationAgain_AndReadsThroughTheRelay()
        {
            using (var relay = new RemoteRelayFixture(Path.Combine(App, "Devices/MELVALIN/MELVALIN.xml"), Values))
            {
                Start();
                bool signInRefused = false;
                CloseWhenShown("OneConnect sign-in", () => signInRefused = true);
                Item("tsmiRemoteAccess").PerformClick();
                Assert.True(Pump(() => signInRefused, 30000), "no sign-in");

                // The id token a sign-in would hand over, then the access code and connect of "Remote access code...".
                Task authorized = _context.AuthorizeOneConnect(relay.ValidToken);
                Assert.True(Pump(() => authorized.IsCompleted, 30000), "not authorized");
                Task<RemoteAccessInfo> code = _context.GenerateRemoteAccessCode();
                Assert.True(Pump(() => code.IsCompleted, 30000) && code.Result != null, "no access code");
                _context.ConnectToRemoteDevice();
                Assert.True(Pump(() => Status == ConnectionStatus.Logged_In, 30000), $"state {Status}");

                // The menu is rebuilt on the remote link: the vitals and the view's registers come through the relay.
                Assert.True(Pump(() => Info(Item(_main, "MELVALIN")).Contains("Firmware 2.1"), 30000), "no vitals");
                Find<Button>(Item(_main, "MELVALIN")).Single().PerformClick();
                Assert.True(Pump(() => Cell("MELVALIN.AppSoftwareNumber")?.Text == "123456", 30000), "no values in the view");
            }
        }

        /// <summary>
        /// The communication type changed from the cable to the IB box while the program runs, as the
        /// Communication menu does. Both devices of the shipped configuration read their vitals over the IB box,
        /// and the view shown before the change reads again.
        /// </summary>
        [Fact]
        public void ChangeCableToIB30_BothDevicesReadTheirVitals_AndTheViewReads()
        {
            StartOnTheCable(IbLink);
            ShowRegisters(new List<MenuItem>());

            List<MenuItem> cableItems = Find<MenuItem>(_main);
            ConnectionInfo before = _context.ConnectionInfo;
            Item("tsmiOpenBus").PerformClick();
            Assert.Equal(CommunicationTypeEnum.OpenBus, _context.CommunicationType);
            Connected(before, IbLink, ConnectionStatus.Connected, ConnectionStatus.MultipleDevices);

            Assert.True(Pump(() => Validated("MELVALIN", "Firmware 2.1", cableItems) && Validated("QLCI2", "Device no. 0x2C3D", cableItems), 60000),
                $"vitals: {Info(Item(_main, "MELVALIN"))} / {Info(Item(_main, "QLCI2"))}");
            ShowRegisters(cableItems);
        }

        /// <summary>
        /// Auto-detect on the cable with the shipped configuration and options, as the Communication menu
        /// turns it on. The range scan adds the unknown boxes that answer (device#1, device#2); the configured
        /// devices read their vitals again and the view shown before reads again.
        /// </summary>
        [Fact]
        public void AutoDetectOnTheCable_AddsTheFoundBoxes_TheConfiguredDevicesKeepReading()
        {
            StartOnTheCable();
            ShowRegisters(new List<MenuItem>());

            List<MenuItem> configuredItems = Find<MenuItem>(_main);
            Item("tsmiAutoDetect").PerformClick();
            Assert.True(_context.AutoDetect);
            Assert.True(Pump(() => Item(_main, "device#1") != null && Item(_main, "device#2") != null
                && Validated("MELVALIN", "Firmware 2.1", configuredItems) && Validated("QLCI2", "Device no. 0x2C3D", configuredItems), 60000),
                $"items: {string.Join(", ", Find<MenuItem>(_main).Select(i => Find<Button>(i).Single().Text))}; vitals: {Info(Item(_main, "MELVALIN"))} / {Info(Item(_main, "QLCI2"))}");
            ShowRegisters(configuredItems);
        }

        /// <summary>
        /// The RenviNix page, shown after the scale's page as the side menu shows them (the
        /// box's Registers, the scale, the box again, its RenviNix tab), reads WeAssist and names the
        /// box beside its tabs. The scale's page, now hidden, keeps its services off the link.
        /// </summary>
        [Fact]
        public void SideMenu_BoxScaleBox_RenviNixReadsWeAssist_AndNamesTheBox()
        {
            StartOnTheCable();
            Assert.True(Pump(() => Info(Item(_main, "MELVALIN")).Contains("Firmware 2.1") && Info(Item(_main, "QLCI2")).Contains("0x2C3D"), 30000), "no vitals");

            Find<Button>(Item(_main, "MELVALIN")).Single().PerformClick();
            Find<Button>(Item(_main, "QLCI2")).Single().PerformClick();
            Assert.True(Pump(() => Weighs(_context.ActiveTabPage), 60000), "no weights");
            Find<Button>(Item(_main, "MELVALIN")).Single().PerformClick();
            TabControl tabs = Find<TabControl>(_main).Single();
            tabs.SelectedTab = tabs.TabPages["RenviNix"];
            BaseTabPage page = _context.ActiveTabPage;
            Assert.Equal("RenviNix", page.ViewName);

            const string weAssist = "RenviNix.Tabs.WeAssist.WeAssist";
            // Its button shows once the page has validated the box and found the castor.
            Assert.True(Pump(() => Find<PictureBox>(page).Any(b => b.Name == weAssist && b.Visible), 90000), "no WeAssist button");
            Control view = ViewPageHost.ShowTab(page, weAssist);
            // The castor's software number, its speed and the distance at 6+ km/h, none of them N/A.
            string[] values = { "3456", "1.500 km/h", "1400" }, texts = null;
            Pump(() => values.All(v => (texts = Find<Label>(view).Select(l => l.Text).ToArray()).Contains(v)), 40000);
            Assert.True(values.All(texts.Contains) && !texts.Contains("N/A"), string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t))));
            Assert.Equal("MELVALIN CB20", Find<Label>(page).Single(l => l.Name == "deviceLabel").Text);
        }

        /// <summary>
        /// A configuration of the QLCI2 scale alone, opened as File > Open configuration does
        /// after the scale and the box were shown: its one item is selected and its page's external-device
        /// step ends, closing its progress dialog (the vitals read again for the page shown start no second
        /// step), and the page reads the weights (the replaced configuration's scale page is disposed).
        /// </summary>
        [Fact]
        public void OpenConfiguration_ScaleAlone_ItsPageEndsTheDeviceStep()
        {
            StartOnTheCable();
            // The user has looked at the scale and the box of the loaded configuration first.
            Assert.True(Pump(() => Info(Item(_main, "QLCI2")).Contains("0x2C3D"), 30000), "no vitals");
            Find<Button>(Item(_main, "QLCI2")).Single().PerformClick();
            Assert.True(Pump(() => Weighs(_context.ActiveTabPage), 60000), "no weights");
            Find<Button>(Item(_main, "MELVALIN")).Single().PerformClick();
            string scale = Path.Combine(_tmp, "Scale.xml");
            File.WriteAllText(scale, "<Configuration Name=\"Scale\" SupportOpenbus=\"true\" SupportLCI=\"true\"><Devices>"
                + "<Device Name=\"QLCI2\"><Views><View Name=\"QLCI2SDKView\" /></Views></Device></Devices></Configuration>");

            _main.OpenConfiguration(scale);
            Assert.True(HostApp.PumpPastDialogs(() => _context.ActiveTabPage?.ViewName == "QLCI2SDKView"
                && (bool)_context.ActiveTabPage.GetType().GetField("_isDeviceValid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_context.ActiveTabPage)
                && !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "ProgressDialog"), 30000, _main), "the device step did not end");
            BaseTabPage page = _context.ActiveTabPage;
            Assert.True(Pump(() => Weighs(page), 30000), "no weights");
        }

        private ConnectionStatus? Status => _context.ConnectionInfo?.Status;

        /// <summary>Starts the program on the cable to the simulated box (with its IB box on ibLink) and waits until the link is authorized.</summary>
        private void StartOnTheCable(string ibLink = null)
        {
            _box = new SimulatedBox(Path.Combine(App, "Devices/MELVALIN/MELVALIN.xml"), Values, Link, ibLink);
            ConnectionInfo before = _context.ConnectionInfo;
            Start();
            Connected(before, Link, ConnectionStatus.CommutationRefreshAuthorization, ConnectionStatus.MultipleDevicesFound);
        }

        /// <summary>A scale page that shows a weight (kg with three decimals).</summary>
        private static bool Weighs(Control page) => Find<Label>(page).Any(l => Regex.IsMatch(l.Text ?? "", @"^\d+\.\d{3}$"));

        /// <summary>
        /// Waits until the link is up on our box's port. With other boxes on this machine (or a scan of a
        /// previous test still running), ours is picked as the Port menu does.
        /// </summary>
        private void Connected(ConnectionInfo before, string port, ConnectionStatus up, ConnectionStatus several)
        {
            var picked = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(Pump(() =>
            {
                if (_context.ConnectionInfo != before && _context.ConnectionInfo.Port != port && picked.ElapsedMilliseconds > 3000
                    && (Status == several || Status == up) && _context.GetPortnameList().ContainsKey(port))
                {
                    _context.SelectPort(port);
                    picked.Restart();
                }
                return Status == up && _context.ConnectionInfo.Port == port;
            }, 60000), $"state {Status} on {_context.ConnectionInfo?.Port}; ports {string.Join(", ", _context.GetPortnameList().Keys)}");
        }

        /// <summary>A side-menu item built since the old ones, with its vitals read: its info and a green LED.</summary>
        private bool Validated(string device, string info, List<MenuItem> old)
        {
            MenuItem item = Item(_main, device);
            return item != null && !old.Contains(item) && Info(item).Contains(info) && Find<CustomControls.LED>(item).Single().LEDColor == Color.Green;
        }

        /// <summary>Once MELVALIN (an item not among old) has its vitals, a click shows its Registers view, which reads the box.</summary>
        private void ShowRegisters(List<MenuItem> old)
        {
            Assert.True(Pump(() => Validated("MELVALIN", "Firmware 2.1", old), 30000), "no vitals");
            Find<Button>(Item(_main, "MELVALIN")).Single().PerformClick();
            Assert.True(Pump(() => _context.ActiveTabPage is TableTabPageAdv page && !page.IsDisposed && Cell("MELVALIN.FwVersionMajor")?.Text == "2", 30000),
                "no values in the view");
        }

        /// <summary>Shows the window, which starts the program (Load).</summary>
        private void Start(params string[] args)
        {
            _main = new Main(args);
            _main.Show();
            Application.DoEvents();
        }

        /// <summary>The side-menu item of a device (its button carries the name).</summary>
        private static MenuItem Item(Main main, string device) => Find<MenuItem>(main).SingleOrDefault(i => Find<Button>(i).Any(b => b.Text == device));

        private static string Info(MenuItem item) => item == null ? string.Empty : string.Join("\n", Find<Label>(item).Select(l => l.Text));

        private ToolStripMenuItem Item(string name) => Items(_main.MainMenuStrip.Items).Single(i => i.Name == name);

        private static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items) =>
            items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(Items(i.DropDownItems)));

        /// <summary>The control that shows this parameter in the active view.</summary>
        private Control Cell(string key) =>
            Find<Control>(_context.ActiveTabPage).FirstOrDefault(c => (c is Label || c is TextBox) && (c.Tag as DisplayEntry)?.ParameterKey == key);

        private static List<T> Find<T>(Control root) where T : Control
        {
            var found = new List<T>();
            foreach (Control child in root.Controls)
            {
                if (child is T t) found.Add(t);
                found.AddRange(Find<T>(child));
            }
            return found;
        }

        /// <summary>One one-shot read of a register through Context; null when no value came.</summary>
        private ulong? Read(string name)
        {
            var values = new BlockingCollection<Dictionary<string, ulong>>();
            Context.OnDataReady handler = values.Add;
            Context.DataReady += handler;
            try
            {
                _context.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, new[] { name });
                while (values.TryTake(out var data, 5000))
                {
                    if (data.TryGetValue(name, out ulong value)) return value;
                }
                return null;
            }
            finally
            {
                Context.DataReady -= handler;
            }
        }

        /// <summary>Closes the first message box with this caption once it shows up.</summary>
        private static void CloseWhenShown(string caption, Action closed)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption);
                if (box != null)
                {
                    timer.Dispose();
                    box.Close();
                    closed();
                }
            };
            timer.Start();
        }

        private static bool Pump(Func<bool> done, int milliseconds) => HostApp.Pump(done, milliseconds);
    }
}
