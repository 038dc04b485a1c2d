// Stand-in: the IB interface box front-end of the simulated box. It answers the IB line protocol as
// 008_PribeVel defines it (README "IB line protocol"; line end, codes and CRC are taken from 008) on the
// serial device it is given, from the shared register store: version, system state, Openbus frames,
// Extended Openbus registers, service data and programming a file.
using System.Text;
using System.Xml;
using Calvoro.CBIB.Public.Data;
using Calvoro.CBIB.Public.Enums;
using PribeVel.Connection;
using PribeVel.Programming;

namespace ControlBoxSim
{
    /// <summary>
    /// The simulated IB box. Monitored Openbus frames (maps of protocol Openbus: register = frame) go
    /// out every 200 ms, the system state every 500 ms while enabled. The supplies are the registers
    /// "Supply8V" and "Supply40V" in mV (8000 and 40000 when the map has none); 8 V below 7000 mV is
    /// Supply8VMissing. An Extended Openbus write above what the register holds (size 1: 255) is stored
    /// clamped and answered "override", an unknown register "error"; a register named "Alarm" reports a
    /// value other than 0 as "alarm" (code = value) and 0 as "alarmClr". Service data: the device of a
    /// Service map is the file, a register the offset. Programming takes an image of up to 64 KiB for
    /// processor 1 (ControlBox) in chunks of 256 bytes, checking the chunk sequence, each chunk's CRC,
    /// the length and, on test, the image's checksum word (the first 8 words sum to 0, see ProgUtils).
    /// </summary>
    public class IbFrontEnd
    {
        private const int FlashSize = 0x10000;
        private const int ChunkSize = 256;
        private const uint Supply8VMinimum = 7000;
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly RegisterStore _store;
        private readonly Simulation _simulation;
        private readonly string _device;
        private readonly object _writeLock = new object();
        private readonly HashSet<uint> _monitored = new HashSet<uint>();
        private FileStream _out;
        private volatile bool _statusEnabled;
        private List<byte> _image;
        private uint _imageLength;
        private uint _processor;
        private uint _nextCount;
        private readonly List<byte> _chunk = new List<byte>();
        private int _chunkLeft;
        private uint _chunkCrc;
        private uint _chunkCount;

        public IbFrontEnd(RegisterStore store, Simulation simulation, string device)
        {
            _store = store;
            _simulation = simulation;
            _device = device;
        }

        public void Start()
        {
            _out = new FileStream(_device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            _store.Changed += OnChanged;
            new Thread(Run) { IsBackground = true, Name = "IB in" }.Start();
            new Thread(Tick) { IsBackground = true, Name = "IB out" }.Start();
        }

        private void Run()
        {
            using (var input = new FileStream(_device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            {
                var line = new StringBuilder();
                var buffer = new byte[1024];
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The raw bytes after a <Prog cmd="bin"/> line.
                        if (_chunkLeft > 0)
                        {
                            _chunk.Add(buffer[i]);
                            if (--_chunkLeft == 0) ChunkReceived();
                            continue;
                        }
                        line.Append((char)buffer[i]);
                        if (line.Length > 4096) line.Clear();
                        string text = line.ToString();
                        if (!text.EndsWith(ConnectionFactory.LineEnd)) continue;
                        line.Clear();
                        // A line starts at its first '<'; noise before it (e.g. another link's port probe) is dropped.
                        int open = text.IndexOf('<');
                        if (open >= 0) Answer(text.Substring(open, text.Length - ConnectionFactory.LineEnd.Length - open).Trim());
                    }
                }
            }
        }

        /// <summary>Answers one request line; nack type 1 = unknown request, 2 = malformed line.</summary>
        private void Answer(string text)
        {
            if (text.Length == 0) return;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(text);
                XmlElement e = doc.DocumentElement;
                switch (e.Name + " " + e.GetAttribute("cmd"))
                {
                    case "IB version":
                        Send("<IB resp=\"version\" major=\"3\" minor=\"0\" id=\"30\" compability=\"1\" fwmajor=\"2\" fwminor=\"4\" protmajor=\"1\" protminor=\"0\"/>");
                        break;
                    case "IB status":
                        _statusEnabled = Num(e, "enabled") != 0;
                        Send(SystemState("IB resp=\"status\""));
                        break;
                    case "OB mon":
                        lock (_monitored) _monitored.Add(Num(e, "frame"));
                        SendFrame(Num(e, "frame"));
                        break;
                    case "OB set":
                        Register frame = Frame(Num(e, "frame"));
                        if (frame != null) _simulation.Write(frame, Num(e, "value"));
                        break;
                    case "OB stop":
                        lock (_monitored) _monitored.Clear();
                        break;
                    case "Ext get":
                        ExtendedGet(Num(e, "device"), Num(e, "reg"));
                        break;
                    case "Ext set":
                        ExtendedSet(Num(e, "device"), Num(e, "reg"), Num(e, "value"));
                        break;
                    case "Ser get":
                        Service(Num(e, "file"), Num(e, "offset"), Num(e, "range"), false);
                        break;
                    case "Ser clear":
                        Service(Num(e, "file"), Num(e, "offset"), Num(e, "range"), true);
                        break;
                    case "Ext stop":
                    case "Ser stop":
                        break;
                    case "Prog start":
                        ProgramStart(Num(e, "processor"), Num(e, "offset"), Num(e, "length"));
                        break;
                    case "Prog bin":
                        _chunkCrc = Num(e, "crc");
                        _chunkCount = Num(e, "cnt");
                        _chunkLeft = (int)Num(e, "length");
                        if (_chunkLeft == 0) ChunkReceived();
                        break;
                    case "Prog test":
                        ProgramTest(Num(e, "length"));
                        break;
                    default:
                        Send("<IB resp=\"nack\" type=\"1\"/>");
                        break;
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is OverflowException)
            {
                Send("<IB resp=\"nack\" type=\"2\"/>");
            }
        }

        private void Tick()
        {
            for (int tick = 1; ; tick++)
            {
                Thread.Sleep(100);
                if (tick % 2 == 0)
                {
                    uint[] frames;
                    lock (_monitored) frames = _monitored.ToArray();
                    foreach (uint frame in frames) SendFrame(frame);
                }
                if (tick % 5 == 0 && _statusEnabled) Send(SystemState("systemState"));
            }
        }

        private string SystemState(string element)
        {
            uint supply8V = Supply("Supply8V", 8000), supply40V = Supply("Supply40V", 40000);
            var state = supply8V < Supply8VMinimum ? OpenbusConnectionState.Supply8VMissing : OpenbusConnectionState.OpenbusOK;
            return $"<{element} state=\"{(int)state}\" supp8V=\"{supply8V}\" supp40V=\"{supply40V}\"/>";
        }

        private uint Supply(string name, uint missing)
        {
            Register reg = _store.Find(name);
            return reg == null ? missing : (uint)_store.Get(reg);
        }

        private Register Frame(uint frame)
        {
            return _store.All.FirstOrDefault(r => r.Nid == RegisterStore.OB_NID && r.Address == frame);
        }

        private void SendFrame(uint frame)
        {
            Register reg = Frame(frame);
            uint id = frame < 9 ? PribeVel.Frames.FrameToId(frame) : frame;
            Send($"<OB resp=\"data\" frame=\"{frame}\" id=\"{id}\" value=\"{(reg == null ? 0 : _store.Get(reg) & 0xFFFFFFFF)}\" pwr=\"1\"/>");
        }

        /// <summary>A 32-bit register answers its low half at its address and its high half at the next.</summary>
        private void ExtendedGet(uint device, uint address)
        {
            Register reg = _store.Find(RegisterStore.EOB_NID, device, address);
            Register low = reg == null ? _store.Find(RegisterStore.EOB_NID, device, address - 1) : null;
            if (reg != null)
                Send($"<Ext resp=\"data\" device=\"{device}\" reg=\"{address}\" value=\"{_store.Get(reg) & 0xFFFF}\"/>");
            else if (low != null && low.Size == 4)
                Send($"<Ext resp=\"data\" device=\"{device}\" reg=\"{address}\" value=\"{(_store.Get(low) >> 16) & 0xFFFF}\"/>");
            else
                Send($"<Ext resp=\"error\" device=\"{device}\" reg=\"{address}\"/>");
        }

        private void ExtendedSet(uint device, uint address, uint value)
        {
            Register reg = _store.Find(RegisterStore.EOB_NID, device, address);
            Register low = reg == null ? _store.Find(RegisterStore.EOB_NID, device, address - 1) : null;
            if (reg != null && reg.Size == 4)
            {
                Send($"<Ext resp=\"written\" device=\"{device}\" reg=\"{address}\" value=\"{value}\"/>");
                _simulation.Write(reg, (_store.Get(reg) & 0xFFFF0000) | (value & 0xFFFF));
            }
            else if (reg != null)
            {
                uint limit = reg.Size == 1 ? 0xFFu : 0xFFFFu;
                string answer = value > limit ? "override" : "written";
                value = Math.Min(value, limit);
                Send($"<Ext resp=\"{answer}\" device=\"{device}\" reg=\"{address}\" value=\"{value}\"/>");
                _simulation.Write(reg, value);
            }
            else if (low != null && low.Size == 4)
            {
                Send($"<Ext resp=\"written\" device=\"{device}\" reg=\"{address}\" value=\"{value}\"/>");
                _simulation.Write(low, (_store.Get(low) & 0xFFFF) | ((ulong)(value & 0xFFFF) << 16));
            }
            else
            {
                Send($"<Ext resp=\"error\" device=\"{device}\" reg=\"{address}\"/>");
            }
        }

        private void OnChanged(Register reg)
        {
            if (reg.Nid != RegisterStore.EOB_NID || reg.Name != "Alarm") return;
            ulong code = _store.Get(reg);
            Send(code != 0
                ? $"<Ext resp=\"alarm\" device=\"{reg.Device}\" code=\"{code}\" control=\"0\"/>"
                : $"<Ext resp=\"alarmClr\" device=\"{reg.Device}\" code=\"0\" control=\"0\"/>");
        }

        /// <summary>Reads (values in the element text) or clears offset .. offset + range - 1 of a file.</summary>
        private void Service(uint file, uint offset, uint range, bool clear)
        {
            var regs = _store.All.Where(r => r.Nid == 0 && r.Protocol.Contains("Service") && r.Device == file).ToList();
            string where = $"file=\"{file}\" offset=\"{offset}\" range=\"{range}\"";
            ServiceDataStatusType? error = regs.Count == 0 ? ServiceDataStatusType.UnknownFile
                : range == 0 || offset + range - 1 > regs.Max(r => r.Address) ? ServiceDataStatusType.OutOfRange : (ServiceDataStatusType?)null;
            if (error != null)
            {
                Send($"<Ser resp=\"error\" code=\"{(int)error.Value}\" {where}/>");
                return;
            }
            var values = new List<ulong>();
            for (uint address = offset; address < offset + range; address++)
            {
                Register reg = regs.FirstOrDefault(r => r.Address == address);
                if (reg != null && clear) _simulation.Write(reg, 0);
                values.Add(reg == null ? 0 : _store.Get(reg));
            }
            Send(clear ? $"<Ser resp=\"cleared\" {where}/>" : $"<Ser resp=\"data\" {where}>{string.Join(",", values)}</Ser>");
        }

        private void ProgramStart(uint processor, uint offset, uint length)
        {
            _processor = processor;
            _image = null;
            if (processor != (uint)TargetTypes.ControlBox || length == 0 || offset + length > FlashSize)
            {
                ProgramStatus(ProgStatusCode.Refused);
                return;
            }
            _image = new List<byte>();
            _imageLength = length;
            _nextCount = 0;
            ProgramStatus(ProgStatusCode.Ok);
            Send($"<Prog resp=\"req\" length=\"{Math.Min(ChunkSize, length)}\"/>");
        }

        private void ChunkReceived()
        {
            byte[] data = _chunk.ToArray();
            _chunk.Clear();
            if (_image == null || _chunkCount != _nextCount || _image.Count + data.Length > _imageLength)
            {
                _image = null;
                ProgramStatus(ProgStatusCode.OutOfSequence);
                return;
            }
            uint crc = ProgrammingAlgorithm.Crc32(data);
            if (crc != _chunkCrc)
            {
                Send($"<Prog resp=\"crcFail\" act=\"{_chunkCrc}\" calc=\"{crc}\"/>");
                return;
            }
            _image.AddRange(data);
            _nextCount++;
            if (_image.Count < _imageLength)
                Send($"<Prog resp=\"req\" length=\"{Math.Min(ChunkSize, _imageLength - _image.Count)}\"/>");
            else
                ProgramStatus(ProgStatusCode.Ok);
        }

        private void ProgramTest(uint length)
        {
            byte[] image = _image == null ? new byte[0] : _image.ToArray();
            bool ok = image.Length == length && length >= 32 &&
                Enumerable.Range(0, 8).Aggregate(0u, (sum, i) => sum + BitConverter.ToUInt32(image, i * 4)) == 0;
            ProgramStatus(ok ? ProgStatusCode.Ok : ProgStatusCode.VerifyFailed);
        }

        private void ProgramStatus(ProgStatusCode code)
        {
            Send($"<Prog resp=\"status\" processor=\"{_processor}\" response=\"{(int)code}\"/>");
        }

        private static uint Num(XmlElement e, string name)
        {
            return uint.Parse(e.GetAttribute(name));
        }

        private void Send(string line)
        {
            byte[] bytes = Latin1.GetBytes(line + ConnectionFactory.LineEnd);
            lock (_writeLock)
            {
                try
                {
                    _out.Write(bytes, 0, bytes.Length);
                    _out.Flush();
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine("IB: " + e.Message);
                }
            }
        }
    }
}
