// Stand-in: what the simulated box does on its own (counters, positions while an actuator runs,
// commands). Owned by the LCI front-end's author; both front-ends call it.
using GlobalCommunication;

namespace ControlBoxSim
{
    /// <summary>
    /// Ticks every 200 ms. Registers named "...Uptime" count seconds. System control runs actuator
    /// I code (1, 2, ...) out (B code 1) or in (B code 2): its "Position..." registers move 1 per
    /// tick, "AccTimeOut/In" count ticks and "ActivationsOut/In" count runs; without a fresh system
    /// control frame for 1 s the actuator stops. The I/B codes are readable at the LCI gateway (NID 0,
    /// NAD 0, id 0x200: I code << 16 | B code), the power request is the map's "PowerRequest".
    /// A write of "[Old]Commands.RequestCRC" runs the command protocol (README "Command protocol").
    /// </summary>
    public class Simulation
    {
        private const uint Done = 1, Refused = 2, Unsupported = 3;
        private const uint ClearStatistics = 0xFF02;
        private static readonly string[] Counters = { "Activations", "AccTime", "Work", "Overloads", "Endstops", "Errors" };
        // Statistic k of command 0x02nk.
        private static readonly string[] Statistics = { "WorkIn", "WorkOut", "OverloadsIn", "OverloadsOut", "ActivationsIn", "ActivationsOut", "AccTimeIn", "AccTimeOut", "EndstopsIn", "EndstopsOut" };
        private const uint PJ2_NID = 34;
        private readonly RegisterStore _store;
        private readonly Register _systemControl;
        private readonly Register _powerRequest;
        private readonly object _lock = new object();
        private Timer _timer;
        private int _ticks;
        private int _actuator;
        private int _direction;
        private DateTime _lastSystemControl;

        public Simulation(RegisterStore store)
        {
            _store = store;
            _systemControl = store.Add(new Register { Name = "LCI.SystemControl", Protocol = "NID:0", Nid = 0, Device = 0, Address = 0x200, Size = 4 });
            _powerRequest = store.Add(new Register { Name = "PowerRequest", Protocol = "Openbus", Nid = RegisterStore.OB_NID, Device = 1, Address = 3, Size = 1 });
        }

        public void Start()
        {
            _timer = new Timer(Tick, null, 200, 200);
        }

        /// <summary>I code 0 stops the actuator.</summary>
        public void SystemControl(int iCode, int bCode)
        {
            lock (_lock)
            {
                if (iCode != _actuator || bCode != _direction)
                {
                    _actuator = iCode;
                    _direction = bCode;
                    Count(iCode, bCode == 1 ? "ActivationsOut" : "ActivationsIn", 1);
                }
                _lastSystemControl = DateTime.UtcNow;
            }
            _store.Set(_systemControl, (ulong)((iCode & 0xFFFF) << 16 | (bCode & 0xFFFF)));
        }

        public void PowerRequest(bool on)
        {
            _store.Set(_powerRequest, on ? 1UL : 0UL);
        }

        /// <summary>Applies a write, and the command it completes.</summary>
        public void Write(Register reg, ulong value)
        {
            _store.Set(reg, value);
            if (reg.Name.EndsWith("Commands.RequestCRC"))
            {
                string prefix = reg.Name.Substring(0, reg.Name.Length - "RequestCRC".Length);
                ushort command = (ushort)Value(prefix + "RequestCommand");
                uint arg1 = (uint)Value(prefix + "RequestArgument1");
                uint arg2 = (uint)Value(prefix + "RequestArgument2");
                uint state = value == CrcCalculator.CalculateExtendedCrc2(command, arg1, arg2) ? Run(prefix, command, arg1, arg2) : Refused;
                Set(prefix + "ResponseCommand", state << 14 | command);
            }
        }

        /// <summary>Runs one command of the command protocol; returns the state answered.</summary>
        private uint Run(string prefix, ushort command, uint arg1, uint arg2)
        {
            Register reg;
            switch (command)
            {
                case 0x0100:
                    for (int channel = 1; channel <= 8; channel++)
                    {
                        if ((arg1 >> (channel - 1) & 1) != 0) ReplaceActuator(channel);
                    }
                    return Done;
                case 0x0101:
                    var statistics = _store.All.Where(r => r.Nid == PJ2_NID && r.Device == arg1 && r.Address >= 1020 && r.Address <= 1034).ToList();
                    if (arg2 != ClearStatistics || statistics.Count == 0) return Refused;
                    statistics.ForEach(r => _store.Set(r, r.Address == 1030 ? _store.Get(r) + 1 : 0));
                    return Done;
                case 0x0102:
                    reg = _store.Find("ServiceCode1");
                    if (reg == null) return Refused;
                    _store.Set(reg, _store.Get(reg) & ~(ulong)arg2 | arg1 & arg2);
                    return Done;
                case var _ when command >> 8 == 0x02:
                    reg = (command & 0xF) < Statistics.Length ? _store.Find($"Actuator{(command >> 4 & 0xF) + 1}.{Statistics[command & 0xF]}") : null;
                    if (reg == null) return Refused;
                    _store.Set(reg, arg1);
                    return Done;
                case var _ when command >> 8 == 0x03:
                    reg = _store.Find(PJ2_NID, (uint)(command & 0xFF), arg1);
                    if (reg == null) return Refused;
                    _store.Set(reg, arg2);
                    return Done;
                case var _ when command >> 8 == 0x05:
                    reg = _store.Find(PJ2_NID, (uint)(command & 0xFF), arg1);
                    if (reg == null) return Refused;
                    Answer(prefix, arg1, arg2, _store.Get(reg));
                    return Done;
                default:
                    return Unsupported;
            }
        }

        /// <summary>
        /// The answer of a read: the old protocol packs value (high 16 bits) and id (low 16 bits) into
        /// ResponseValue; the new one puts the id in ResponseInfo and the value in ResponseValue_1, as
        /// it is for sizes 2 and 4, else as its bytes (most significant first) laid out from the lowest
        /// byte of ResponseValue_1 on into ResponseValue_2.
        /// </summary>
        private void Answer(string prefix, uint id, uint size, ulong value)
        {
            if (prefix.StartsWith("Old"))
            {
                Set(prefix + "ResponseValue", (value & 0xFFFF) << 16 | (id & 0xFFFF));
                return;
            }
            Set(prefix + "ResponseInfo", id);
            if (size == 2 || size == 4)
            {
                Set(prefix + "ResponseValue_1", value & 0xFFFFFFFF);
                return;
            }
            ulong bytes = size == 0 || size >= 8 ? value : value << (int)(8 * (8 - size));
            Set(prefix + "ResponseValue_1", Swap((uint)(bytes >> 32)));
            Set(prefix + "ResponseValue_2", Swap((uint)bytes));
        }

        private static ulong Swap(uint value) => (ulong)(value >> 24 | (value >> 8 & 0xFF00) | (value << 8 & 0xFF0000) | value << 24) & 0xFFFFFFFF;

        private ulong Value(string name)
        {
            Register reg = _store.Find(name);
            return reg == null ? 0 : _store.Get(reg);
        }

        private void Set(string name, ulong value)
        {
            Register reg = _store.Find(name);
            if (reg != null) _store.Set(reg, value);
        }

        /// <summary>Clears the counters of actuator n and counts up its "Replacements".</summary>
        private void ReplaceActuator(int channel)
        {
            string prefix = $"Actuator{channel}.";
            foreach (var r in _store.All.Where(r => r.Name.StartsWith(prefix) && Counters.Any(c => r.Name.Contains(c))))
            {
                _store.Set(r, 0);
            }
            Count(channel, "Replacements", 1);
        }

        private void Tick(object state)
        {
            int actuator, direction;
            lock (_lock)
            {
                if (_actuator != 0 && (DateTime.UtcNow - _lastSystemControl).TotalMilliseconds > 1000)
                {
                    _actuator = 0;
                    _direction = 0;
                }
                actuator = _actuator;
                direction = _direction;
            }
            if (++_ticks % 5 == 0)
            {
                foreach (var r in _store.All.Where(r => r.Name.EndsWith("Uptime")))
                {
                    _store.Set(r, _store.Get(r) + 1);
                }
            }
            if (actuator > 0 && (direction == 1 || direction == 2))
            {
                foreach (var r in _store.All.Where(r => r.Name.StartsWith($"Actuator{actuator}.Position")))
                {
                    ulong position = _store.Get(r);
                    _store.Set(r, direction == 1 ? position + 1 : (position > 0 ? position - 1 : 0));
                }
                Count(actuator, direction == 1 ? "AccTimeOut" : "AccTimeIn", 1);
            }
        }

        private void Count(int actuator, string counter, ulong by)
        {
            Register reg = _store.Find($"Actuator{actuator}.{counter}");
            if (reg != null)
            {
                _store.Set(reg, _store.Get(reg) + by);
            }
        }
    }
}
