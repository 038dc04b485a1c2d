extern alias qlci2;
using System.Reflection;
using System.Text.RegularExpressions;
using GlobalCommunication;
using qlci2::Calvoro.CB.SDT.SDK;
using qlci2::Calvoro.CB.SDT.SDK.Communication.Types;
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

        public static Assembly Load() => ViewPageHost.LoadView(Folder, "QLCI2SDKView");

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
    /// The QLCI2SDKView page as the program hosts it (ViewPageHost), on the simulated QLCI2 scale: the simulator on the
    /// shipped register map with a test values file behind /dev/ttyUSB61, on the LCI cable.
    /// </summary>
    internal sealed class QLCI2Page : ViewPageHost
    {
        public const string Link = "/dev/ttyUSB61";
        public static readonly string MapFile = Path.Combine(AppData, "Devices/QLCI2/QLCI2.xml");
        public static readonly string Data = Path.Combine(SimulatedBox.Root, "tests/QLCI2/Data");

        public QLCI2Page(string valuesFile)
        {
            Assembly view = QLCI2View.Load();
            try
            {
                Connect(new SimulatedBox(MapFile, Path.Combine(Data, valuesFile), Link), MapFile, CommunicationTypeEnum.Cable, Link);
                SDTGlobal.InitViewFinished += OnInitViewFinished;
                // QLCI2 is no CO box: no name lookup, no firmware version.
                Host(view, "QLCI2", "QLCI2SDKView", "0x2C", 0x2C3D, string.Empty, new Size(1100, 800));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Waits for the page's validation to end; true when the device was found valid.</summary>
        public bool WaitForValidation() => WaitForValidation(30000);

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

        public override void Dispose()
        {
            SDTGlobal.InitViewFinished -= OnInitViewFinished;
            base.Dispose();
            QLCI2View.ClearRegistries();
        }
    }
}
