extern alias qlci2;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using LCICommunicationInterface;
using qlci2::Calvoro.CB.SDT.SDK;
using qlci2::Calvoro.CB.SDT.SDK.Communication.Types;
using qlci2::Calvoro.CB.SDT.SDK.Controls;
using qlci2::QLCI2SDKView;
using qlci2::QLCI2SDKView.Tabs.CenterOfMass;
using qlci2::QLCI2SDKView.Tabs.WeightsView;

namespace Calvoro.Tests
{
    /// <summary>
    /// The built QLCI2SDKView.dll, used from its view folder (bin/app/Devices/QLCI2/Views/QLCI2SDKView/), where the page
    /// finds its Tabs.xml: the test project references it without a copy, and Load hands that file to the runtime. Call
    /// Load before any member that names a type of the view DLL runs (public test classes name them only in method bodies).
    /// </summary>
    internal static class QLCI2View
    {
        public static readonly string Folder = Path.Combine(SimulatedBox.Root, "bin/app/Devices/QLCI2/Views/QLCI2SDKView");
        private static readonly object Lock = new object();
        private static Assembly _assembly;

        public static Assembly Load()
        {
            lock (Lock)
            {
                if (_assembly == null)
                {
                    _assembly = Assembly.LoadFrom(Path.Combine(Folder, "QLCI2SDKView.dll"));
                    AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == "QLCI2SDKView" ? _assembly : null;
                }
                return _assembly;
            }
        }

        /// <summary>Registers the configuration's bindings and conversions, as SDTBaseTabPage does at start.</summary>
        public static void RegisterConfiguration()
        {
            ClearRegistries();
            new QLCI2Configuration().Initialize(null, null);
        }

        public static void ClearRegistries()
        {
            BindingsRegistry<QLCI2UpdateType>.GetInstance().Clear();
            DataConvertionRegistry<QLCI2DataValueType>.GetInstance().Clear();
        }

        /// <summary>One raw register value through the configuration's conversion, as the scheduler converts a read.</summary>
        public static int Convert(QLCI2UpdateType type, string name, ulong raw, QLCI2DataValueType value)
        {
            var args = DataConverter.Convert<QLCI2UpdateType, QLCI2DataValueType>(type, new Dictionary<string, object> { [name] = raw });
            return args.IntValues[value];
        }
    }

    /// <summary>
    /// The QLCI2SDKView page as the program hosts it, on the simulated QLCI2 scale: the simulator on the shipped register
    /// map with a test values file behind /dev/ttyUSB61, Context on the LCI cable (authorized locally with the simulator's
    /// key 1, map loaded), the page created from the view DLL as ConfigurationDeviceView does, shown in a form, active in
    /// Context, then told that the vitals arrived, which starts its validation. Dispose closes it and stops link and box.
    /// </summary>
    internal sealed class QLCI2Page : IDisposable
    {
        public const string Link = "/dev/ttyUSB61";
        public static readonly string AppData = Path.Combine(SimulatedBox.Root, "005_CalvoroCBSDTGUI/AppData");
        public static readonly string MapFile = Path.Combine(AppData, "Devices/QLCI2/QLCI2.xml");
        public static readonly string Data = Path.Combine(SimulatedBox.Root, "tests/QLCI2/Data");
        public readonly Context Context = Context.Instance;
        public readonly BaseTabPage Page;
        private readonly BlockingCollection<ConnectionStatus> _states = new BlockingCollection<ConnectionStatus>();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cbqlci2-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly SimulatedBox _box;
        private readonly Form _form;
        private bool _validated;

        public QLCI2Page(string valuesFile)
        {
            Assembly view = QLCI2View.Load();
            HostApp.Copy(AppData, _dir);
            _box = new SimulatedBox(MapFile, Path.Combine(Data, valuesFile), Link);
            try
            {
                Context.ApplicationPath = _dir;
                Context.ConnectionStateChanged += OnState;
                Context.StatusMsgChanged += OnStatusMsg;
                Context.Options = Options.LoadFromXmlDocument(Path.Combine(_dir, "Options.xml"));
                Context.Options.FullPEMFileName.Value = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
                Context.GetOptions();
                Context.ChangeCommunicationType(CommunicationTypeEnum.Cable);
                if (!WaitFor(ConnectionStatus.CommunicationOk) && LCIConnectionInterface.GetPortnameList().Count > 1)
                {
                    // Another box on this machine: pick ours.
                    Context.SelectPort(Link);
                    Assert.True(WaitFor(ConnectionStatus.CommunicationOk));
                }
                Context.AuthorizeLocal();
                Assert.True(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
                Context.LoadConfiguration(MapFile);

                SDTGlobal.InitViewFinished += OnInitViewFinished;
                Page = (BaseTabPage)Activator.CreateInstance(view.GetTypes().First(t => t.BaseType == typeof(BaseTabPage)));
                Page.DeviceName = "QLCI2";
                Page.ViewName = "QLCI2SDKView";
                Page.DevicePath = Path.Combine(AppData, "Devices");
                // What the side-menu item hands the device's views once its vitals arrived (QLCI2 is no CO box: no name
                // lookup, no firmware version).
                Page.ExternalChannelDefined = new bool[8];
                Page.DeviceNumber = "0x2C";
                Page.DeviceId = 0x2C3D;
                Page.FwVersion = string.Empty;
                Page.CommunicationType = CommunicationTypeEnum.Cable;
                Page.IsLocalAuthorization = true;
                Page.UserEmail = Context.UserEmail;
                Page.Dock = DockStyle.Fill;
                _form = new Form { Width = 1100, Height = 800, Text = "QLCI2 test" };
                _form.Controls.Add(Page);
                _form.Show();
                HostApp.Pump(() => Page.IsHandleCreated);
                Context.ActiveTabPage = Page;
                Page.ActiveView = true;
                // What the side-menu item's vitals hand the active page through Context.
                Page.VitalsReceived();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Waits for the page's validation to end; true when the device was found valid.</summary>
        public bool WaitForValidation()
        {
            // A validation that fails leaves its progress dialog open, and that dialog's loop holds the pump.
            var watchdog = new System.Windows.Forms.Timer { Interval = 40000 };
            watchdog.Tick += (s, e) =>
            {
                watchdog.Dispose();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != _form).ToArray()) form.Close();
            };
            watchdog.Start();
            Assert.True(HostApp.Pump(() => _validated, 30000), "validation did not end");
            watchdog.Dispose();
            // The progress dialog closes through the window's queue.
            HostApp.Pump(() => false, 500);
            return (bool)Page.GetType().GetField("_isDeviceValid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);
        }

        /// <summary>The page's tab views by class name (the Tabs.xml className).</summary>
        public IDictionary Views => (IDictionary)Page.GetType().GetField("_tabControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);

        private ButtonBar Bar => All(Page).OfType<ButtonBar>().Single();

        /// <summary>Class names of the tab buttons shown in the button bar, in order.</summary>
        public string[] VisibleTabButtons => Bar.Controls.OfType<PictureBox>().Where(b => b.Visible).Select(b => b.Name).ToArray();

        /// <summary>Clicks the tab's button, as a user does.</summary>
        public Control ShowTab(string className)
        {
            Bar.SelectButton(className);
            HostApp.Pump(() => false, 200);
            return (Control)Views[className];
        }

        /// <summary>The weight a WeightsView panel shows ("productionWeightControl" or "destinationWeightControl"), or null.</summary>
        public string Weight(string panel)
        {
            var view = (WeightsView)Views[typeof(WeightsView).FullName];
            var control = (Control)typeof(WeightsView).GetField(panel, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            return All(control).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => Regex.IsMatch(t ?? "", @"^-?\d+[.,]\d{3}$"));
        }

        /// <summary>The coordinates of the point the Center of mass bed shows.</summary>
        public Point CenterOfMassPoint
        {
            get
            {
                var view = (CenterOfMassView)Views[typeof(CenterOfMassView).FullName];
                var bed = (CenterOfMassBed)typeof(CenterOfMassView).GetField("_centerOfMassBed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                return (Point)typeof(CenterOfMassBed).GetField("_fisicalPoint", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bed);
            }
        }

        /// <summary>Writes a scale register through the active page and Context, as a write from the program does.</summary>
        public void Write(string name, uint value) => Page.SetParameterDifferentType(DataType.Register, "QLCI2." + name, value);

        public static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public void Dispose()
        {
            SDTGlobal.InitViewFinished -= OnInitViewFinished;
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
            _box.Dispose();
            QLCI2View.ClearRegistries();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private bool WaitFor(ConnectionStatus status, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (_states.TryTake(out var s, Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)))
            {
                if (s == status) return true;
            }
            return false;
        }

        private void OnInitViewFinished() => _validated = true;

        private void OnState() => _states.Add(Context.ConnectionInfo.Status);

        private void OnStatusMsg() { }
    }
}
