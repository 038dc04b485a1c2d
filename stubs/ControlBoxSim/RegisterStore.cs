// Stand-in: the register store of the simulated control box. Built from the device's shipped
// register map (Devices/<Device>/<Device>.xml) plus starting values from a small data file.
using System.Globalization;
using GlobalCommunication;

namespace ControlBoxSim
{
    /// <summary>One register (or PJ2/NID parameter) of the simulated box.</summary>
    public class Register
    {
        public string Name;        // parameter name in the map (or "NID#n.NAD#d.ParamId#p" for extra entries)
        public string Namespace;   // dataMap namespace
        public string Protocol;    // dataMap protocol: "Openbus", "ExtendedOpenbus", "NID:34", ...
        public uint Nid;           // 0x20 for Extended OpenBus, n for "NID:n", 31 for OpenBus, else 0
        public uint Device;        // device / NAD
        public uint Address;       // register / parameter id
        public uint Size;          // bytes (2 = 16 bit, 4 = 32 bit ...)
        public ulong Value;
    }

    /// <summary>
    /// Values of the simulated box. Thread-safe; every front-end (LCI, IB, BLE, relay) reads and
    /// writes through it.
    /// </summary>
    public class RegisterStore
    {
        public const uint OB_NID = 0x1F;
        public const uint EOB_NID = 0x20;
        private readonly List<Register> _registers = new List<Register>();
        private readonly object _lock = new object();

        public event Action<Register> Changed;

        public IEnumerable<Register> All { get { lock (_lock) return _registers.ToList(); } }

        /// <summary>
        /// Loads a register map and, when given, a values file with lines "Name = value" (value
        /// decimal or 0x-hex); a line "NID#n.NAD#d.ParamId#p = value [size]" adds a parameter that
        /// the map does not hold (PJ2 parameters). '#' at the line start is a comment.
        /// </summary>
        public void Load(string mapFile, string valuesFile = null)
        {
            foreach (var map in dataMappings.LoadFromXmlDocument(mapFile).dataMap)
            {
                uint nid = 0;
                if (map.protocol.Contains("Extended")) nid = EOB_NID;
                else if (map.protocol.ToLower().Contains("nid:")) nid = uint.Parse(map.protocol.Replace(" ", "").Split(':')[1]);
                else if (map.protocol == "Openbus") nid = OB_NID;
                foreach (var p in map.param)
                {
                    _registers.Add(new Register
                    {
                        Name = p.name, Namespace = map.@namespace, Protocol = map.protocol, Nid = nid,
                        Device = map.device == null ? 0 : map.deviceAsUint,
                        Address = p.index != null && p.index.registerSpecified ? p.index.registerAsUint : 0,
                        Size = p.index != null && p.index.sizeSpecified ? p.index.sizeAsUint : (p.index != null && p.index.is32Bit ? 4u : 2u)
                    });
                }
            }
            if (valuesFile == null || !File.Exists(valuesFile)) return;
            foreach (string raw in File.ReadAllLines(valuesFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] parts = line.Split('=');
                string name = parts[0].Trim();
                string[] valueParts = parts[1].Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                ulong value = ParseNumber(valueParts[0]);
                Register reg = Find(name);
                if (reg == null && name.StartsWith("NID#"))
                {
                    string[] ids = name.Split('.');
                    reg = new Register
                    {
                        Name = name, Protocol = "NID", Nid = uint.Parse(ids[0].Substring(4)), Device = uint.Parse(ids[1].Substring(4)),
                        Address = uint.Parse(ids[2].Substring(8)), Size = valueParts.Length > 1 ? (uint)ParseNumber(valueParts[1]) : 4
                    };
                    _registers.Add(reg);
                }
                if (reg != null) reg.Value = value;
            }
        }

        public static ulong ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber) : ulong.Parse(text);
        }

        public Register Find(string name)
        {
            lock (_lock) return _registers.FirstOrDefault(r => r.Name == name);
        }

        /// <summary>The register at a UDS/Extended address (nid 0x20 = Extended OpenBus).</summary>
        public Register Find(uint nid, uint device, uint address)
        {
            lock (_lock) return _registers.FirstOrDefault(r => r.Nid == nid && r.Device == device && r.Address == address);
        }

        /// <summary>Adds a register unless one is already at its address; returns the one kept.</summary>
        public Register Add(Register reg)
        {
            lock (_lock)
            {
                Register existing = _registers.FirstOrDefault(r => r.Nid == reg.Nid && r.Device == reg.Device && r.Address == reg.Address);
                if (existing != null) return existing;
                _registers.Add(reg);
                return reg;
            }
        }

        public ulong Get(Register reg)
        {
            lock (_lock) return reg.Value;
        }

        public void Set(Register reg, ulong value)
        {
            lock (_lock) reg.Value = value;
            Changed?.Invoke(reg);
        }
    }
}
