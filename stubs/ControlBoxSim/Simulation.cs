// Stand-in: what the simulated box does on its own (counters, positions while an actuator runs,
// commands). Owned by the LCI front-end's author; both front-ends call it.
namespace ControlBoxSim
{
    /// <summary>
    /// Ticks every 200 ms. Registers named "...Uptime" count seconds. System control runs actuator
    /// I code (1, 2, ...) out (B code 1) or in (B code 2): its "Position..." registers move 1 per
    /// tick, "AccTimeOut/In" count ticks and "ActivationsOut/In" count runs; without a fresh system
    /// control frame for 1 s the actuator stops. A write of n to a "...ReplaceActuator..." register
    /// clears the counters of actuator n and counts up its "Replacements". The I/B codes are readable
    /// at the LCI gateway (NID 0, NAD 0, id 0x200: I code << 16 | B code), the power request at
    /// OpenBus NID 31, device 1, id 3.
    /// </summary>
    public class Simulation
    {
        private static readonly string[] Counters = { "Activations", "AccTime", "Work", "Overloads", "Endstops", "Errors" };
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
            _powerRequest = store.Add(new Register { Name = "PowerRequest", Protocol = "Openbus", Nid = 31, Device = 1, Address = 3, Size = 1 });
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

        /// <summary>Applies a write, and the command it carries.</summary>
        public void Write(Register reg, ulong value)
        {
            _store.Set(reg, value);
            if (reg.Name.Contains("ReplaceActuator"))
            {
                string prefix = $"Actuator{value}.";
                foreach (var r in _store.All.Where(r => r.Name.StartsWith(prefix) && Counters.Any(c => r.Name.Contains(c))))
                {
                    _store.Set(r, 0);
                }
                Count((int)value, "Replacements", 1);
            }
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
