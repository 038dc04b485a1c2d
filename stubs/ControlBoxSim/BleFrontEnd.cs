// Stand-in: the BLE side of the simulated box, the far end of the radio stand-in (stubs/BleRadio).
// On 127.0.0.1:<port> it advertises two simulated boxes, with signal strengths that change and one
// box that comes into range and goes out of it again, and it carries the bytes of each connection
// to the box: LCI frames as on the cable (006 LCIProtocol), answered by an LciFrontEnd of its own.
// The "air" text is described in stubs/BleRadio/BleRadio.cs.
using System.Net;
using System.Net.Sockets;
using System.Text;
using LCICommunicationInterface;

namespace ControlBoxSim
{
    public class BleFrontEnd
    {
        /// <summary>
        /// The manufacturer data that 006 BLEConnectionInterface reads: company id 0xFFFF (the
        /// Bluetooth SIG's id for tests), then OEM id (u16), system status (u16, SystemStatusFlags)
        /// and the software number (ASCII), little-endian.
        /// </summary>
        private const ushort CompanyId = 0xFFFF;
        private const int AdvertisingIntervalMs = 200;
        // The second box is in range for 4 s of every 11 s.
        private const int FadeCycleMs = 11000;
        private const int FadeInRangeMs = 4000;

        private sealed class Box
        {
            public ulong Address;
            public string Name;
            public string SWNumber;
            public ushort OemId;
            public SystemStatusFlags Status;
            public short Rssi;
            public short Low;
            public short High;
            public bool Fades;
        }

        private readonly RegisterStore _store;
        private readonly Simulation _simulation;
        private readonly int _port;
        private readonly Random _random = new Random();
        private readonly DateTime _start = DateTime.UtcNow;
        private readonly Box[] _boxes =
        {
            new Box { Address = 0xC0FFEE002041, Name = "MELVALIN-2041", SWNumber = "0123456-02", OemId = 1, Rssi = -60, Low = -68, High = -52,
                Status = SystemStatusFlags.SystemStatusReady | SystemStatusFlags.OnMains },
            new Box { Address = 0xC0FFEE001187, Name = "MELVALIN-1187", SWNumber = "0123456-01", OemId = 2, Rssi = -82, Low = -92, High = -74, Fades = true,
                Status = SystemStatusFlags.SystemStatusReady | SystemStatusFlags.ServiceNeeded }
        };

        public BleFrontEnd(RegisterStore store, Simulation simulation, int port)
        {
            _store = store;
            _simulation = simulation;
            _port = port;
        }

        /// <summary>Starts the front-end when the arguments hold "--ble &lt;port&gt;".</summary>
        public static void Start(string[] args, RegisterStore store, Simulation simulation)
        {
            int i = Array.IndexOf(args, "--ble");
            if (i >= 0 && i + 1 < args.Length)
            {
                new BleFrontEnd(store, simulation, int.Parse(args[i + 1])).Start();
            }
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "BLE air" }.Start();
                }
            }) { IsBackground = true, Name = "BLE" }.Start();
        }

        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    string request = ReadLine(stream);
                    if (request == "SCAN")
                    {
                        Advertise(stream);
                    }
                    else if (request != null && request.StartsWith("CONNECT "))
                    {
                        ulong address = Convert.ToUInt64(request.Substring(8), 16);
                        bool known = _boxes.Any(b => b.Address == address && InRange(b));
                        Send(stream, known ? "OK\n" : "ERR\n");
                        if (known)
                        {
                            Link(stream);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // the radio went away
            }
        }

        private void Advertise(NetworkStream stream)
        {
            while (true)
            {
                foreach (Box box in _boxes.Where(InRange))
                {
                    short rssi;
                    lock (box)
                    {
                        // The box moves a little: the signal walks within its band.
                        box.Rssi = (short)Math.Max(box.Low, Math.Min(box.High, box.Rssi + _random.Next(-3, 4)));
                        rssi = box.Rssi;
                    }
                    var data = new List<byte> { (byte)box.OemId, (byte)(box.OemId >> 8), (byte)box.Status, (byte)((int)box.Status >> 8) };
                    data.AddRange(Encoding.ASCII.GetBytes(box.SWNumber));
                    Send(stream, $"ADV {box.Address:X12} {rssi} 1 {CompanyId:X4} {string.Concat(data.Select(b => b.ToString("X2")))} {box.Name}\n");
                }
                Thread.Sleep(AdvertisingIntervalMs);
            }
        }

        private bool InRange(Box box)
        {
            return !box.Fades || (DateTime.UtcNow - _start).TotalMilliseconds % FadeCycleMs < FadeInRangeMs;
        }

        /// <summary>The bytes of one connection go to a fresh LCI gateway, so each connection authorizes on its own.</summary>
        private void Link(NetworkStream stream)
        {
            var lci = new LciFrontEnd(_store, _simulation, "ble");
            var reader = new LCIFrameReader();
            var buffer = new byte[256];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var frame = reader.Add(buffer[i]);
                    if (frame != null)
                    {
                        var answer = lci.Answer(frame[1], frame[2], frame[3], frame.Skip(4).ToArray());
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
        }

        private static string ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                line.Append((char)b);
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
