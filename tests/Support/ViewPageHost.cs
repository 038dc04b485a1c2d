using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>
    /// A device's view page as the program hosts it, on the simulated box: Context on the LCI cable or BLE (authorized
    /// locally with the simulator's key 1) or on the IB box, the device's map loaded, the page created from the view DLL as
    /// ConfigurationDeviceView does, shown in a form, active in Context, then told that the vitals arrived, which starts
    /// its validation. Dispose closes it and stops link and box. Each view DLL carries its own SDK (an extern alias), so a
    /// subclass hands its SDTGlobal.InitViewFinished to OnInitViewFinished and clears its registries.
    /// </summary>
    internal abstract class ViewPageHost : IDisposable
    {
        public static readonly string AppData = Path.Combine(SimulatedBox.Root, "005_CalvoroCBSDTGUI/AppData");
        private static readonly Dictionary<string, Assembly> LoadedViews = new Dictionary<string, Assembly>();
        public readonly Context Context = Context.Instance;
        private readonly BlockingCollection<ConnectionStatus> _states = new BlockingCollection<ConnectionStatus>();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cbview-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private SimulatedBox _box;
        private Form _form;
        private bool _validated;
        private CommunicationTypeEnum _link;
        /// <summary>The simulated box's BLE radio address (MELVALIN-2041, the near one).</summary>
        private const ulong BleBox = 0xC0FFEE002041;

        public BaseTabPage Page { get; private set; }

        public SimulatedBox Box => _box;

        /// <summary>
        /// Loads a view DLL once from its view folder, where its page finds its Tabs.xml: the test project references it
        /// without a copy, so the runtime is handed this file when it resolves the name.
        /// </summary>
        public static Assembly LoadView(string folder, string name)
        {
            lock (LoadedViews)
            {
                if (!LoadedViews.TryGetValue(name, out Assembly assembly))
                {
                    assembly = LoadedViews[name] = Assembly.LoadFrom(Path.Combine(folder, name + ".dll"));
                    AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == name ? assembly : null;
                }
                return assembly;
            }
        }

        /// <summary>Connects Context to the started box over the link (port: its serial line) and loads the device's map.</summary>
        protected void Connect(SimulatedBox box, string mapFile, CommunicationTypeEnum link, string port)
        {
            _box = box;
            _link = link;
            HostApp.Copy(AppData, _dir);
            Context.ApplicationPath = _dir;
            Context.ConnectionStateChanged += OnState;
            Context.StatusMsgChanged += OnStatusMsg;
            Context.Options = Options.LoadFromXmlDocument(Path.Combine(_dir, "Options.xml"));
            Context.Options.FullPEMFileName.Value = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
            Context.GetOptions();
            var found = new BlockingCollection<ulong>();
            Context.OnBLEDeviceEvent onFound = d => found.Add(d.DeviceId);
            if (link == CommunicationTypeEnum.BLE) Context.BLEDeviceFound += onFound;
            Context.ChangeCommunicationType(link);
            if (link == CommunicationTypeEnum.OpenBus)
            {
                Assert.True(WaitFor(ConnectionStatus.Connected));
            }
            else
            {
                if (link == CommunicationTypeEnum.BLE)
                {
                    // As a user connects it in the BLE device list, once the scan found it.
                    while (found.TryTake(out ulong id, 15000) && id != BleBox) { }
                    Context.BLEDeviceFound -= onFound;
                    Context.ConnectBLEDevice(BleBox).Wait();
                    Assert.True(WaitFor(ConnectionStatus.CommunicationOk));
                }
                else if (!WaitFor(ConnectionStatus.CommunicationOk) && LCIConnectionInterface.GetPortnameList().Count > 1)
                {
                    // Another box on this machine: pick ours.
                    Context.SelectPort(port);
                    Assert.True(WaitFor(ConnectionStatus.CommunicationOk));
                }
                Context.AuthorizeLocal();
                Assert.True(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            }
            Context.LoadConfiguration(mapFile);
        }

        /// <summary>
        /// Creates the page from the view DLL with what the side-menu item hands the device's views once its vitals
        /// arrived (device number, id and firmware version), shows it and hands it the vitals.
        /// </summary>
        protected void Host(Assembly view, string deviceName, string viewName, string deviceNumber, ulong deviceId, string fwVersion, Size formSize)
        {
            Page = (BaseTabPage)Activator.CreateInstance(view.GetTypes().First(t => t.BaseType == typeof(BaseTabPage)));
            Page.DeviceName = deviceName;
            Page.ViewName = viewName;
            Page.DevicePath = Path.Combine(AppData, "Devices");
            Page.ExternalChannelDefined = new bool[8];
            Page.DeviceNumber = deviceNumber;
            Page.DeviceId = deviceId;
            Page.FwVersion = fwVersion;
            Page.CommunicationType = _link;
            Page.IsLocalAuthorization = _link != CommunicationTypeEnum.OpenBus;
            Page.UserEmail = Context.UserEmail;
            Page.Dock = DockStyle.Fill;
            _form = new Form { Size = formSize, Text = viewName + " test" };
            _form.Controls.Add(Page);
            _form.Show();
            HostApp.Pump(() => Page.IsHandleCreated);
            Context.ActiveTabPage = Page;
            Page.ActiveView = true;
            // What the side-menu item's vitals hand the active page through Context.
            Page.VitalsReceived();
        }

        /// <summary>Waits for the page's validation to end; true when the device was found valid.</summary>
        public bool WaitForValidation(int milliseconds)
        {
            // A validation that does not end leaves its progress dialog open, and that dialog's loop holds the pump.
            Assert.True(HostApp.PumpPastDialogs(() => _validated, milliseconds, _form), "validation did not end");
            // The progress dialog closes through the window's queue.
            HostApp.Pump(() => false, 500);
            return (bool)Page.GetType().GetField("_isDeviceValid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);
        }

        /// <summary>The page's tab views by class name (the Tabs.xml className).</summary>
        public IDictionary Views => TabViews(Page);

        private static IDictionary TabViews(Control page) => (IDictionary)page.GetType().GetField("_tabControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

        /// <summary>Class names of the tab buttons shown in the button bar, in order.</summary>
        public string[] VisibleTabButtons => Bar(Page).Controls.OfType<PictureBox>().Where(b => b.Visible).Select(b => b.Name).ToArray();

        /// <summary>Clicks the tab's button, as a user does, and returns its view.</summary>
        public Control ShowTab(string className) => ShowTab(Page, className);

        /// <summary>The SDK's button bar of a view DLL's page (a type of the view DLL's own SDK).</summary>
        private static Control Bar(Control page) => All(page).Single(c => c.GetType().Name == "ButtonBar");

        /// <summary>Clicks the tab's button of a view DLL's page, as a user does, and returns its view.</summary>
        public static Control ShowTab(Control page, string className)
        {
            Control bar = Bar(page);
            bar.GetType().GetMethod("SelectButton").Invoke(bar, new object[] { className });
            HostApp.Pump(() => false, 200);
            return (Control)TabViews(page)[className];
        }

        public static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public virtual void Dispose()
        {
            if (Page != null)
            {
                Page.ActiveView = false;
            }
            Context.ActiveTabPage = null;
            _form?.Close();
            _form?.Dispose();
            Context.StopCommunication();
            Context.ConnectionStateChanged -= OnState;
            Context.StatusMsgChanged -= OnStatusMsg;
            Context.CommunicationType = CommunicationTypeEnum.OpenBus;
            _box?.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        protected void OnInitViewFinished() => _validated = true;

        private bool WaitFor(ConnectionStatus status, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (_states.TryTake(out var s, Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)))
            {
                if (s == status) return true;
            }
            return false;
        }

        private void OnState() => _states.Add(Context.ConnectionInfo.Status);

        private void OnStatusMsg() { }
    }
}
