// Stand-in: the QLCI2 scale of the simulated box (a load cell bed read by the QLCI2SDKView tabs). It sits on the same
// bus and in the same register store as the control box, so every front-end serves it.
namespace ControlBoxSim
{
    /// <summary>
    /// The simulated QLCI2 scale. Its registers come from the scale's register map: either that map is the box's map, or,
    /// beside a control box, Devices/QLCI2/QLCI2.xml next to the box's device folder is added with QLCI2.values next to
    /// the box's values file (Extended OpenBus device 2, so its addresses never meet the box's). With
    /// "ScaleSimulation.LoadMoves = 1" in the scale's values file a load moves on the bed: every 500 ms its centre of mass
    /// steps 15° along a circle of radius 60 around the middle (CenterOfMassPosition: X high byte, Y low byte, each
    /// signed) and the weight readings swing by up to 150 g around their starting values (CurrentWeightGrams, and
    /// DestinationWeight in its 14 + 9 bit form with an offset of 100000). Otherwise they change only by writes.
    /// </summary>
    public class ScaleSimulation
    {
        private const string Device = "QLCI2";
        private const string LoadMoves = "ScaleSimulation.LoadMoves";
        private const int Radius = 60;
        private const int Swing = 150;
        private static Timer _timer;
        private readonly RegisterStore _store;
        private readonly Register _position;
        private readonly Register _current;
        private readonly Register _destination;
        private readonly int _currentStart;
        private readonly int _destinationStart;
        private int _step;

        private ScaleSimulation(RegisterStore store)
        {
            _store = store;
            _position = store.Find("CenterOfMassPosition");
            _current = store.Find("CurrentWeightGrams");
            _destination = store.Find("DestinationWeight");
            _currentStart = _current == null ? 0 : (int)store.Get(_current);
            _destinationStart = _destination == null ? 0 : DecodeWeight(store.Get(_destination));
        }

        /// <summary>Adds the scale beside a control box when its map is there, and starts the moving load.</summary>
        public static void Start(RegisterStore store, string map, string values)
        {
            string scaleValues = values;
            if (store.Find("CenterOfMassPosition") == null)
            {
                string scaleMap = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(map))), Device, Device + ".xml");
                if (!File.Exists(scaleMap)) return;
                scaleValues = values == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(values)), Device + ".values");
                var scale = new RegisterStore();
                scale.Load(scaleMap, scaleValues);
                foreach (Register reg in scale.All) store.Add(reg);
            }
            if (Setting(scaleValues, LoadMoves) == 1)
            {
                var simulation = new ScaleSimulation(store);
                _timer = new Timer(simulation.Tick, null, 500, 500);
            }
        }

        private void Tick(object state)
        {
            double angle = ++_step * Math.PI / 12;
            int x = (int)Math.Round(Radius * Math.Cos(angle));
            int y = (int)Math.Round(Radius * Math.Sin(angle));
            int swing = (int)Math.Round(Swing * Math.Sin(2 * angle));
            if (_position != null) _store.Set(_position, (ulong)((x & 0xFF) << 8 | (y & 0xFF)));
            if (_current != null) _store.Set(_current, (uint)(_currentStart + swing));
            if (_destination != null) _store.Set(_destination, EncodeWeight(_destinationStart + swing));
        }

        /// <summary>grams + 100000: low 14 bits at bits 2-15, high 9 bits at bits 18-26.</summary>
        private static ulong EncodeWeight(int grams)
        {
            uint value = (uint)(grams + 100000);
            return (ulong)(((value >> 14) & 0x1FF) << 18 | (value & 0x3FFF) << 2);
        }

        private static int DecodeWeight(ulong raw)
        {
            return (int)(((raw >> 18) & 0x1FF) << 14 | ((raw >> 2) & 0x3FFF)) - 100000;
        }

        /// <summary>A "Name = value" line of a values file that names no register; 0 when absent.</summary>
        private static ulong Setting(string valuesFile, string name)
        {
            if (valuesFile == null || !File.Exists(valuesFile)) return 0;
            foreach (string line in File.ReadAllLines(valuesFile))
            {
                string[] parts = line.Split('=');
                if (parts.Length == 2 && parts[0].Trim() == name) return RegisterStore.ParseNumber(parts[1].Trim());
            }
            return 0;
        }
    }
}
