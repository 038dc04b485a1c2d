using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Calvoro.CB.SDT.Business;
using GlobalCommunication;
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>
    /// The application folder of the host tests: tests/Host/Data/App copied to a temporary folder. The device
    /// folder is also copied to Application.StartupPath/Devices, because ConfigurationDeviceView looks there;
    /// Dispose removes both.
    /// </summary>
    internal sealed class HostApp : IDisposable
    {
        public const string Device = "HOSTBOX";
        public static readonly string Data = Path.Combine(SimulatedBox.Root, "tests/Host/Data");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cbhost-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public static readonly string StartupDevice = Path.Combine(Application.StartupPath, "Devices", Device);

        public HostApp()
        {
            Copy(Path.Combine(Data, "App"), Dir);
            Copy(Path.Combine(Data, "App", "Devices", Device), StartupDevice);
        }

        public string MapFile => Path.Combine(StartupDevice, Device + ".xml");

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
            try { Directory.Delete(StartupDevice, true); } catch (IOException) { }
            string devices = Path.GetDirectoryName(StartupDevice);
            if (Directory.Exists(devices) && Directory.GetFileSystemEntries(devices).Length == 0) Directory.Delete(devices);
        }

        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Runs the message loop of this thread until done() holds; false on timeout.</summary>
        public static bool Pump(Func<bool> done, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Pump while the program may show a modal dialog on this thread, whose loop then holds the pump: a dialog still
        /// open 10 s past the time (one that nothing closes) is closed then, with every form but keep and any that opens
        /// later on, and that counts as not done.
        /// </summary>
        public static bool PumpPastDialogs(Func<bool> done, int milliseconds, Form keep)
        {
            bool held = false;
            var watchdog = new System.Windows.Forms.Timer { Interval = milliseconds + 10000 };
            watchdog.Tick += (s, e) =>
            {
                watchdog.Interval = 1000;
                held = true;
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != keep).ToArray()) form.Close();
            };
            watchdog.Start();
            bool result = Pump(done, milliseconds);
            watchdog.Dispose();
            return result && !held;
        }

        /// <summary>Closes the first open form with this caption (a message box) once it shows up.</summary>
        public static void CloseWhenShown(string caption)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Text == caption)
                    {
                        timer.Dispose();
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
        }
    }

    /// <summary>
    /// Context on the LCI cable to the simulated test box (HOSTBOX) (linked as /dev/ttyUSB57): connected, locally
    /// authorized with the simulator's key 1, register map loaded. Dispose stops the link and the box.
    /// </summary>
    internal sealed class HostLink : IDisposable
    {
        public const string Link = "/dev/ttyUSB57";
        public readonly Context Context = Context.Instance;
        public readonly BlockingCollection<ConnectionStatus> States = new BlockingCollection<ConnectionStatus>();
        public readonly SimulatedBox Box;
        private readonly HostApp _app;

        public HostLink(HostApp app)
        {
            _app = app;
            Box = new SimulatedBox(app.MapFile, Path.Combine(HostApp.Data, "Box.values"), Link);
            Context.ApplicationPath = app.Dir;
            Context.ConnectionStateChanged += OnState;
            Context.StatusMsgChanged += OnStatusMsg;
            Context.Options = Options.LoadFromXmlDocument(Path.Combine(app.Dir, "Options.xml"));
            Context.Options.FullPEMFileName.Value = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
            Context.GetOptions();
            Context.ChangeCommunicationType(CommunicationTypeEnum.Cable);
            Connected();
            Context.AuthorizeLocal();
            Assert.True(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            Context.LoadConfiguration(app.MapFile);
        }

        /// <summary>Waits until the cable to the box is up; when the scan found other cables too, picks ours.</summary>
        public void Connected()
        {
            if (!WaitFor(ConnectionStatus.CommunicationOk) && LCIConnectionInterface.GetPortnameList().Count > 1)
            {
                Context.SelectPort(Link);
                Assert.True(WaitFor(ConnectionStatus.CommunicationOk));
            }
            Assert.Equal(Link, Context.ConnectionInfo.Port);
        }

        public bool WaitFor(ConnectionStatus status, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (States.TryTake(out var s, Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)))
            {
                if (s == status) return true;
            }
            return false;
        }

        /// <summary>One one-shot read of a register through Context.</summary>
        public ulong Read(string name)
        {
            var values = new BlockingCollection<Dictionary<string, ulong>>();
            Context.OnDataReady handler = values.Add;
            Context.DataReady += handler;
            try
            {
                Assert.Equal(ParameterResult.Ok, Context.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, new[] { name }));
                while (values.TryTake(out var data, 10000))
                {
                    if (data.TryGetValue(name, out ulong value)) return value;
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
            Context.ActiveTabPage = null;
            Context.StopCommunication();
            Context.ConnectionStateChanged -= OnState;
            Context.StatusMsgChanged -= OnStatusMsg;
            Context.CommunicationType = CommunicationTypeEnum.OpenBus;
            Box.Dispose();
        }

        private void OnState() => States.Add(Context.ConnectionInfo.Status);

        private void OnStatusMsg() { }
    }
}
