extern alias renvinix;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using LCICommunicationInterface;
using renvinix::Calvoro.CB.SDT.SDK;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Types;
using renvinix::Calvoro.CB.SDT.SDK.Controls;
using renvinix::RenviNix;

namespace Calvoro.Tests
{
    /// <summary>
    /// The built RenviNix.dll, used from its view folder (bin/app/Devices/MELVALIN/Views/RenviNix/), where the page finds
    /// its Tabs.xml and Commands.xml: the test project references it without a copy, and Load hands that file to the
    /// runtime. Call Load before any member that names a type of the view DLL runs.
    /// </summary>
    internal static class RenviNixView
    {
        public static readonly string Folder = Path.Combine(SimulatedBox.Root, "bin/app/Devices/MELVALIN/Views/RenviNix");
        private static readonly object Lock = new object();
        private static Assembly _assembly;

        public static Assembly Load()
        {
            lock (Lock)
            {
                if (_assembly == null)
                {
                    _assembly = Assembly.LoadFrom(Path.Combine(Folder, "RenviNix.dll"));
                    AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == "RenviNix" ? _assembly : null;
                }
                return _assembly;
            }
        }

        /// <summary>Registers the configuration's bindings and conversions, as SDTBaseTabPage does at start.</summary>
        public static void RegisterConfiguration()
        {
            ClearRegistries();
            new MELVALINConfiguration().Initialize(null, null);
        }

        /// <summary>One raw register value through the configuration's conversion, as the services convert a read.</summary>
        public static RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> Convert(MELVALINUpdateType type, string name, ulong value)
        {
            return DataConverter.Convert<MELVALINUpdateType, MELVALINDataValueType>(type, new Dictionary<string, ulong> { [name] = value });
        }

        public static void ClearRegistries()
        {
            BindingsRegistry<MELVALINUpdateType>.GetInstance().Clear();
            DataConvertionRegistry<MELVALINDataValueType>.GetInstance().Clear();
        }
    }

    /// <summary>
    /// The RenviNix page as the program hosts it, on the simulated MELVALIN box: the simulator on the shipped register map
    /// and values (stubs/ControlBoxSim/MELVALIN.values) behind /dev/ttyUSB62, Context on the LCI cable (authorized locally
    /// with the simulator's key 1) or on the IB box, map loaded, the page created from the view DLL as ConfigurationDeviceView does, shown
    /// in a form, active in Context, then told that the vitals arrived, which starts its validation (device number, external
    /// channel and device scans, tab conditions). Dispose closes it and stops link and box.
    /// </summary>
    internal sealed class RenviNixPage : IDisposable
    {
        public const string Link = "/dev/ttyUSB62";
        public static readonly string AppData = Path.Combine(SimulatedBox.Root, "005_CalvoroCBSDTGUI/AppData");
        public static readonly string MapFile = Path.Combine(AppData, "Devices/MELVALIN/MELVALIN.xml");
        public static readonly string ValuesFile = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/MELVALIN.values");
        public readonly Context Context = Context.Instance;
        public readonly BaseTabPage Page;
        private readonly BlockingCollection<ConnectionStatus> _states = new BlockingCollection<ConnectionStatus>();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cbrenvinix-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly SimulatedBox _box;
        private readonly Form _form;
        private bool _validated;

        /// <param name="link">Cable (the LCI cable, authorized locally) or OpenBus (the IB box).</param>
        public RenviNixPage(CommunicationTypeEnum link = CommunicationTypeEnum.Cable)
        {
            Assembly view = RenviNixView.Load();
            HostApp.Copy(AppData, _dir);
            bool ib = link == CommunicationTypeEnum.OpenBus;
            _box = new SimulatedBox(MapFile, ValuesFile, ib ? null : Link, ib ? Link : null);
            try
            {
                Context.ApplicationPath = _dir;
                Context.ConnectionStateChanged += OnState;
                Context.StatusMsgChanged += OnStatusMsg;
                Context.Options = Options.LoadFromXmlDocument(Path.Combine(_dir, "Options.xml"));
                Context.Options.FullPEMFileName.Value = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
                Context.GetOptions();
                Context.ChangeCommunicationType(link);
                if (ib)
                {
                    Assert.True(WaitFor(ConnectionStatus.Connected));
                }
                else
                {
                    if (!WaitFor(ConnectionStatus.CommunicationOk) && LCIConnectionInterface.GetPortnameList().Count > 1)
                    {
                        // Another box on this machine: pick ours.
                        Context.SelectPort(Link);
                        Assert.True(WaitFor(ConnectionStatus.CommunicationOk));
                    }
                    Context.AuthorizeLocal();
                    Assert.True(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
                }
                Context.LoadConfiguration(MapFile);

                // The page registers the configuration's bindings itself.
                RenviNixView.ClearRegistries();
                SDTGlobal.InitViewFinished += OnInitViewFinished;
                Page = (BaseTabPage)Activator.CreateInstance(view.GetTypes().First(t => t.BaseType == typeof(BaseTabPage)));
                Page.DeviceName = "MELVALIN";
                Page.ViewName = "RenviNix";
                Page.DevicePath = Path.Combine(AppData, "Devices");
                // What the side-menu item hands the device's views once its vitals arrived.
                Page.ExternalChannelDefined = new bool[8];
                Page.DeviceNumber = "0x1A";
                Page.DeviceId = 0;
                Page.FwVersion = "2.1";
                Page.CommunicationType = link;
                Page.IsLocalAuthorization = !ib;
                Page.UserEmail = Context.UserEmail;
                Page.Dock = DockStyle.Fill;
                _form = new Form { Width = 1300, Height = 850, Text = "RenviNix test" };
                _form.Controls.Add(Page);
                _form.Show();
                HostApp.Pump(() => Page.IsHandleCreated);
                Context.ActiveTabPage = Page;
                Page.ActiveView = true;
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
            // A validation that does not end leaves its progress dialog open, and that dialog's loop holds the pump.
            var watchdog = new System.Windows.Forms.Timer { Interval = 100000 };
            watchdog.Tick += (s, e) =>
            {
                watchdog.Dispose();
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != _form).ToArray()) form.Close();
            };
            watchdog.Start();
            Assert.True(HostApp.Pump(() => _validated, 90000), "validation did not end");
            watchdog.Dispose();
            HostApp.Pump(() => false, 500);
            return (bool)Page.GetType().GetField("_isDeviceValid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);
        }

        /// <summary>The page's tab views by class name (the Tabs.xml className).</summary>
        public IDictionary Views => (IDictionary)Page.GetType().GetField("_tabControls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);

        private ButtonBar Bar => All(Page).OfType<ButtonBar>().Single();

        /// <summary>Class names of the tab buttons shown in the button bar, in order.</summary>
        public string[] VisibleTabButtons => Bar.Controls.OfType<PictureBox>().Where(b => b.Visible).Select(b => b.Name).ToArray();

        /// <summary>Clicks the tab's button, as a user does, and returns its view.</summary>
        public Control ShowTab(string className)
        {
            Bar.SelectButton(className);
            HostApp.Pump(() => false, 200);
            return (Control)Views[className];
        }

        /// <summary>The presenter the MVP manager created for a view.</summary>
        public object Presenter(Control view)
        {
            object manager = Page.GetType().GetField("_mvpManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);
            var presenters = (IDictionary)manager.GetType().GetField("_presenterInstances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            return presenters.Values.Cast<object>().Single(p => p.GetType().GetProperty("View").GetValue(p) == view);
        }

        /// <summary>
        /// Until disposed, answers the tabs' dialogs as a user confirming: SDK dialogs get Yes (a question) or OK, message
        /// boxes are closed. Progress dialogs close themselves.
        /// </summary>
        public static IDisposable AnswerDialogs()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    string type = form.GetType().Name;
                    if (type == "BaseDialog")
                        form.DialogResult = DialogResult.Yes;
                    else if (type == "SaveDataDialog")
                        form.DialogResult = DialogResult.OK;
                    else if (type == "MessageBoxForm")
                        form.Close();
                }
            };
            timer.Start();
            return new Disposer(timer.Dispose);
        }

        private sealed class Disposer : IDisposable
        {
            private readonly Action _action;

            public Disposer(Action action) => _action = action;

            public void Dispose() => _action();
        }

        /// <summary>Texts of all labels and text boxes of a control, for finding what a tab shows.</summary>
        public static string[] Texts(Control control) => All(control).Where(c => c is Label || c is TextBox).Select(c => c.Text).ToArray();

        public static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>One register of the box (or, with DataType.Openbus, a frame: "Global." + name), read through Context as the program reads it.</summary>
        public ulong Read(string name, DataType type = DataType.Register)
        {
            var values = new BlockingCollection<Dictionary<string, ulong>>();
            Context.OnDataReady handler = values.Add;
            Context.DataReady += handler;
            try
            {
                string id = (type == DataType.Openbus ? "Global." : "MELVALIN.") + name;
                // The page's own services subscribe too, and a subscription replaces the one before: ask again until answered.
                for (int attempt = 0; attempt < 10; attempt++)
                {
                    Assert.Equal(ParameterResult.Ok, Context.StartSubscribtion(SubscribtionMode.OneShot, type, new[] { id }));
                    ulong value = 0;
                    bool found = false;
                    // Pumps this (the page's) thread while waiting: the page's own handlers run on it.
                    HostApp.Pump(() =>
                    {
                        while (!found && values.TryTake(out var data))
                        {
                            found = data.TryGetValue(id, out value);
                        }
                        return found;
                    }, 2000);
                    if (found) return value;
                }
                throw new TimeoutException("no value for " + name);
            }
            finally
            {
                Context.DataReady -= handler;
            }
        }

        public void Dispose()
        {
            SDTGlobal.InitViewFinished -= OnInitViewFinished;
            // A validation still running ends after the page is gone: its events must find no presenter of this page.
            foreach (string name in new[] { "InitViewFinished", "ChannelsDetected" })
                typeof(SDTGlobal).GetField(name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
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
            RenviNixView.ClearRegistries();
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
