extern alias renvinix;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Calvoro.CB.SDT.Business;
using GlobalCommunication;
using renvinix::Calvoro.CB.SDT.SDK;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Types;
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

        public static Assembly Load() => ViewPageHost.LoadView(Folder, "RenviNix");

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
    /// The RenviNix page as the program hosts it (ViewPageHost), on the simulated MELVALIN box: the simulator on the shipped
    /// register map and values (stubs/ControlBoxSim/MELVALIN.values) behind /dev/ttyUSB62, on the LCI cable or the IB box.
    /// Its validation runs device number, external channel and device scans and the tab conditions.
    /// </summary>
    internal sealed class RenviNixPage : ViewPageHost
    {
        public const string Link = "/dev/ttyUSB62";
        public static readonly string MapFile = Path.Combine(AppData, "Devices/MELVALIN/MELVALIN.xml");
        public static readonly string ValuesFile = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/MELVALIN.values");

        /// <param name="link">Cable or BLE (authorized locally), or OpenBus (the IB box).</param>
        public RenviNixPage(CommunicationTypeEnum link = CommunicationTypeEnum.Cable)
        {
            Assembly view = RenviNixView.Load();
            bool ib = link == CommunicationTypeEnum.OpenBus, ble = link == CommunicationTypeEnum.BLE;
            try
            {
                Connect(new SimulatedBox(MapFile, ValuesFile, ib || ble ? null : Link, ib ? Link : null, ble), MapFile, link, Link);
                // The page registers the configuration's bindings itself.
                RenviNixView.ClearRegistries();
                SDTGlobal.InitViewFinished += OnInitViewFinished;
                Host(view, "MELVALIN", "RenviNix", "0x1A", 0, "2.1", new Size(1300, 850));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Waits for the page's validation (with its scans) to end; true when the device was found valid.</summary>
        public bool WaitForValidation() => WaitForValidation(90000);

        /// <summary>The presenter the MVP manager created for a view.</summary>
        public object Presenter(Control view)
        {
            object manager = Page.GetType().GetField("_mvpManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page);
            var presenters = (IDictionary)manager.GetType().GetField("_presenterInstances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            return presenters.Values.Cast<object>().Single(p => p.GetType().GetProperty("View").GetValue(p) == view);
        }

        /// <summary>
        /// Until disposed, answers the tabs' dialogs as a user confirming: SDK dialogs get Yes (a question) or OK, message
        /// boxes are closed. Progress dialogs close themselves. Each dialog is answered on the thread that shows it: the
        /// battery report's message box runs on the reader's thread while the window's thread waits for that reader.
        /// </summary>
        public static IDisposable AnswerDialogs()
        {
            return new System.Threading.Timer(_ =>
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    return;   // the list changed meanwhile: next tick
                }
                foreach (Form form in forms)
                {
                    string type = form.GetType().Name;
                    Action answer = type == "BaseDialog" ? () => form.DialogResult = DialogResult.Yes
                        : type == "SaveDataDialog" ? () => form.DialogResult = DialogResult.OK
                        : type == "MessageBoxForm" ? form.Close
                        : (Action)null;
                    try
                    {
                        // Ticks repeat while a dialog's thread is busy: an answer that arrives after its dialog closed does nothing.
                        if (answer != null && form.IsHandleCreated) form.BeginInvoke((Action)(() => { if (form.Visible) answer(); }));
                    }
                    catch (InvalidOperationException)
                    {
                        // closed meanwhile
                    }
                }
            }, null, 200, 200);
        }

        /// <summary>Texts of all labels and text boxes of a control, for finding what a tab shows.</summary>
        public static string[] Texts(Control control) => All(control).Where(c => c is Label || c is TextBox).Select(c => c.Text).ToArray();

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

        public override void Dispose()
        {
            SDTGlobal.InitViewFinished -= OnInitViewFinished;
            // A validation still running ends after the page is gone: its events must find no presenter of this page.
            foreach (string name in new[] { "InitViewFinished", "ChannelsDetected" })
                typeof(SDTGlobal).GetField(name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
            base.Dispose();
            RenviNixView.ClearRegistries();
        }
    }
}
