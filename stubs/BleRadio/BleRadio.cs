// Stand-in for the platform's Bluetooth LE radio (on Windows: the advertisement watcher and the GATT
// device of the operating system), as 006 IBLERadio describes it. There is no radio here. It reaches
// the simulated control box (stubs/ControlBoxSim, option --ble) over TCP at the endpoint in the
// environment variable BLE_RADIO_ENDPOINT, 127.0.0.1:47010 when it is unset. The "air" between them
// is line text:
//   scan:    the radio sends "SCAN"; the box sends one line per advertisement,
//            "ADV <address hex> <rssi> <connectable 0|1> <company id hex> <manufacturer data hex> <local name>".
//   connect: the radio sends "CONNECT <address hex>"; the box answers "OK" or "ERR"; after "OK" the
//            connection carries the link's bytes both ways: what the host writes to the box's
//            receive characteristic, and the box's notifications.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LCICommunicationInterface;

namespace BleRadio
{
    public sealed class Radio : IBLERadio
    {
        private CancellationTokenSource _scanning;
        private TcpClient _scan;

        public event Action<BLEAdvertisement> AdvertisementReceived;

        /// <summary>Listens until StopScan; as a radio, it hears nothing while nothing is in range.</summary>
        public void StartScan()
        {
            if (_scanning != null) return;
            _scanning = new CancellationTokenSource();
            CancellationToken token = _scanning.Token;
            new Thread(() => Listen(token)) { IsBackground = true, Name = "BleRadio scan" }.Start();
        }

        public void StopScan()
        {
            _scanning?.Cancel();
            _scanning = null;
            _scan?.Close();
        }

        public Task<IBLEConnection> ConnectAsync(ulong address)
        {
            return Task.Run<IBLEConnection>(() =>
            {
                var client = Open();
                SendLine(client, "CONNECT " + address.ToString("X12"));
                var answer = new StringBuilder();
                int b;
                while ((b = client.GetStream().ReadByte()) >= 0 && b != '\n') answer.Append((char)b);
                if (answer.ToString() != "OK")
                {
                    client.Close();
                    throw new IOException($"BLE device {address:X12} did not connect");
                }
                return new Connection(client);
            });
        }

        private void Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (_scan = Open())
                    {
                        var reader = new StreamReader(_scan.GetStream(), Encoding.ASCII);
                        SendLine(_scan, "SCAN");
                        string line;
                        while (!token.IsCancellationRequested && (line = reader.ReadLine()) != null)
                        {
                            string[] f = line.Split(new[] { ' ' }, 7);
                            if (f.Length < 6 || f[0] != "ADV") continue;
                            AdvertisementReceived?.Invoke(new BLEAdvertisement
                            {
                                Address = ulong.Parse(f[1], NumberStyles.HexNumber),
                                Rssi = short.Parse(f[2], CultureInfo.InvariantCulture),
                                IsConnectable = f[3] == "1",
                                CompanyId = ushort.Parse(f[4], NumberStyles.HexNumber),
                                ManufacturerData = Enumerable.Range(0, f[5].Length / 2).Select(i => byte.Parse(f[5].Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray(),
                                LocalName = f.Length > 6 ? f[6] : string.Empty
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    // nothing in range
                }
                if (!token.IsCancellationRequested) Thread.Sleep(500);
            }
        }

        private static TcpClient Open()
        {
            string endpoint = Environment.GetEnvironmentVariable("BLE_RADIO_ENDPOINT");
            if (string.IsNullOrEmpty(endpoint)) endpoint = "127.0.0.1:47010";
            int colon = endpoint.LastIndexOf(':');
            var client = new TcpClient { NoDelay = true };
            client.Connect(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1)));
            return client;
        }

        private static void SendLine(TcpClient client, string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private sealed class Connection : IBLEConnection
        {
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;

            public event Action<byte[]> Notified;

            public Connection(TcpClient client)
            {
                _client = client;
                _stream = client.GetStream();
                new Thread(Receive) { IsBackground = true, Name = "BleRadio link" }.Start();
            }

            public void Write(byte[] data)
            {
                _stream.Write(data, 0, data.Length);
            }

            /// <summary>The simulated box keeps no pairing, so there is nothing to drop.</summary>
            public Task UnpairAsync()
            {
                return Task.CompletedTask;
            }

            public void Dispose()
            {
                _client.Close();
            }

            private void Receive()
            {
                var buffer = new byte[20];   // a notification carries at most 20 bytes (default ATT MTU)
                try
                {
                    int n;
                    while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Notified?.Invoke(buffer.Take(n).ToArray());
                    }
                }
                catch (Exception)
                {
                    // link closed
                }
            }
        }
    }
}
