using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GlobalCommunication;
using Calvoro.CBIB.Public.Data;
using PribeVel.Programming;
using log4net;

namespace PribeVel.Connection
{
    /// <summary>
    /// The link to the IB box: finds the box on a serial port (the port whose device answers the
    /// version request), keeps the port, reads its lines and hands each on: system state and box
    /// answers here, programming answers to the programming algorithm, all else to DataDecoder.
    /// One worker thread scans and reads; requests are written from any thread.
    /// </summary>
    public class ConnectionFactory
    {
        /// <summary>
        /// Ends every line of the IB line protocol, in both directions (see README, IB line
        /// protocol).
        /// </summary>
        internal const string LineEnd = "\r\n";
        internal const int BaudRate = 115200;
        /// <summary>
        /// A box answers the version request within this time, or the port holds no box.
        /// </summary>
        private const int ProbeTimeout = 1000;
        /// <summary>
        /// Without a box the port list is looked at this often; the ports are probed again when
        /// the list changes, a port is selected, or else every FullRescanInterval, so boxes and
        /// cables in use elsewhere are seldom disturbed.
        /// </summary>
        private const int RescanInterval = 2000;
        private const int FullRescanInterval = 30000;
        /// <summary>
        /// A connected box sends its system state twice a second; this long a silence means it
        /// is gone.
        /// </summary>
        private const int SilenceTimeout = 5000;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionFactory));
        private static readonly ConnectionFactory _instance = new ConnectionFactory();
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly object _portLock = new object();
        private readonly System.Threading.AutoResetEvent _wake = new System.Threading.AutoResetEvent(false);
        private SerialPort _port;
        private LineReader _reader = new LineReader();
        private System.Threading.Thread _worker;
        private volatile bool _running;
        private volatile bool _offline;
        private volatile string _selectedPort;
        private volatile bool _rescan;
        private DateTime _lastReceived;
        private SerialConnectionData _state = new SerialConnectionData(SerialConnectionState.Offline, null, null, null);
        private OpenbusConnectionData _openbusState;

        private ConnectionFactory()
        {
        }

        /// <summary>
        /// The one factory; it exists before StartConnection, so status messages can always be
        /// given to it.
        /// </summary>
        public static ConnectionFactory Instance
        {
            get { return _instance; }
        }

        public event Action<SerialConnectionData> SerialConnectionStateChanged;
        public event Action<OpenbusConnectionData> OpenbusConnectionStateChanged;
        public event Action<string, Exception> StatusChanged;

        public uint AppId { get; set; }
        public uint AppMajor { get; set; }
        public uint AppMinor { get; set; }
        public uint Compatability { get; set; }
        public FirmwareUpgradeOptions AllowFirmwareUpgrade { get; set; }

        internal bool IsConnected
        {
            get { return _state.State == SerialConnectionState.Connected; }
        }

        /// <summary>
        /// Lets AutoConnect look for a box.
        /// </summary>
        public static void StartConnection()
        {
            _instance._running = true;
        }

        /// <summary>
        /// Ends the link: the worker stops and the port is closed.
        /// </summary>
        public static void StopConnection()
        {
            _instance._running = false;
            _instance.StopWorker();
            if (_instance._state.State != SerialConnectionState.Offline)
                _instance.RaiseState(SerialConnectionState.Offline);
        }

        /// <summary>
        /// Starts looking for the box in the background: the selected port, or else every port
        /// that GetAvailablePorts lists. While a link runs, its state is reported again instead.
        /// </summary>
        public void AutoConnect()
        {
            if (!_running || _offline) return;
            if (_worker != null && _worker.IsAlive)
            {
                RaiseState(_state);
                return;
            }
            _worker = new System.Threading.Thread(Run) { IsBackground = true, Name = "IB link" };
            _worker.Start();
        }

        /// <summary>
        /// The serial ports an IB box may be on. On Linux that is the USB serial devices
        /// (/dev/ttyUSB*, /dev/ttyACM*): the box hangs on USB. Id names the box on the port it is
        /// connected on, else the port.
        /// </summary>
        public Dictionary<string, PortInfo> GetAvailablePorts()
        {
            Dictionary<string, PortInfo> ports = new Dictionary<string, PortInfo>();
            foreach (string name in SerialPort.GetPortNames().OrderBy(n => n))
            {
                if (Path.DirectorySeparatorChar == '/' && !name.Contains("ttyUSB") && !name.Contains("ttyACM")) continue;
                SerialConnectionData state = _state;
                bool connectedHere = state.State == SerialConnectionState.Connected && state.PortName == name;
                ports[name] = new PortInfo { Port = name, Id = connectedHere ? state.IBType : name };
            }
            return ports;
        }

        /// <summary>
        /// Connects on this port only (null or empty: any port again). A link on another port is
        /// closed.
        /// </summary>
        public void SelectPort(string port)
        {
            _selectedPort = string.IsNullOrEmpty(port) ? null : port;
            _rescan = true;
            lock (_portLock)
            {
                if (_port != null && _selectedPort != null && _port.PortName != _selectedPort) ClosePort();
            }
            _wake.Set();
        }

        /// <summary>
        /// Works without a box: the link stops and DataDecoder simulates the subscribed values.
        /// </summary>
        public void StartOfflineMode()
        {
            _offline = true;
            StopWorker();
            RaiseState(SerialConnectionState.Offline);
            DataDecoder.Instance.StartSimulation();
        }

        public void StopOfflineMode()
        {
            _offline = false;
            DataDecoder.Instance.StopSimulation();
        }

        public void UpdateStatus(string status, Exception e = null)
        {
            Log.Info(status);
            if (StatusChanged != null) StatusChanged(status, e);
        }

        /// <summary>
        /// Sends one request line. Without a link the request is dropped.
        /// </summary>
        public void WriteSerialPortDataReq(string data)
        {
            Write(Latin1.GetBytes(data + LineEnd));
        }

        /// <summary>
        /// Sends raw bytes (the data after a &lt;Prog cmd="bin"/&gt; line).
        /// </summary>
        internal void WriteSerialPortData(byte[] data)
        {
            Write(data);
        }

        /// <summary>
        /// Marks the link busy with programming (no system state then) or back to Connected.
        /// </summary>
        internal void SetProgramming(bool programming)
        {
            _lastReceived = DateTime.Now;
            RaiseState(programming ? SerialConnectionState.ProgrammingAsyncronos : SerialConnectionState.Connected);
        }

        /// <summary>
        /// Hands one received line on; false when no part of the link understood it.
        /// </summary>
        internal bool HandleLine(string line)
        {
            if (line.Length == 0) return true;
            if (line.StartsWith("<systemState"))
            {
                SystemEventsProtocol1.ParseInput(line, out OpenbusConnectionState state, out uint supply8V, out uint supply40V);
                ReportOpenbus(state, supply8V, supply40V);
                return true;
            }
            if (line.StartsWith("<IB"))
            {
                if (IB30Commands.status_TryParse(line, out uint state, out uint supply40V, out uint supply8V) == IB30Commands.ParseResult.Found)
                {
                    ReportOpenbus((OpenbusConnectionState)state, supply8V, supply40V);
                    return true;
                }
                if (IB30Commands.nack_TryParse(line, out uint type) == IB30Commands.ParseResult.Found)
                {
                    UpdateStatus(string.Format("The IB box refused a request (nack type {0})", type));
                    return true;
                }
                return IB30Commands.ack_TryParse(line) == IB30Commands.ParseResult.Found ||
                    IB30Commands.version_TryParse(line, out _, out _, out _, out _, out _, out _, out _, out _) == IB30Commands.ParseResult.Found;
            }
            if (line.StartsWith("<App"))
            {
                if (ApplicationCommands.error_TryParse(line, out uint type) != ApplicationCommands.ParseResult.Found) return false;
                UpdateStatus(string.Format("The IB box reported application error {0}", type));
                return true;
            }
            if (ProgrammingHandler.CurrentProrammingAlg.HandleLine(line)) return true;
            if (DataDecoder.Instance.HandleLine(line)) return true;
            Log.Warn("Unrecognised line from the IB box: " + line);
            return false;
        }

        private void Run()
        {
            bool scanReported = false;
            List<string> scanned = null;
            DateTime nextScan = DateTime.MinValue;
            while (_running && !_offline)
            {
                if (_port == null)
                {
                    List<string> ports = GetAvailablePorts().Keys.ToList();
                    if (_rescan || scanned == null || !ports.SequenceEqual(scanned) || DateTime.Now >= nextScan)
                    {
                        _rescan = false;
                        scanned = ports;
                        nextScan = DateTime.Now.AddMilliseconds(FullRescanInterval);
                        if (!scanReported) RaiseState(SerialConnectionState.Scanning);
                        scanReported = true;
                        string selected = _selectedPort;
                        if (Scan(selected != null ? new List<string> { selected } : ports)) continue;
                    }
                    _wake.WaitOne(RescanInterval);
                    continue;
                }
                ReadLines();
                if (_running && !_offline)
                {
                    lock (_portLock) ClosePort();
                    RaiseState(SerialConnectionState.Offline);
                    scanReported = false;
                    scanned = null;
                }
            }
        }

        /// <summary>
        /// Probes the ports at once and connects when exactly one box answered.
        /// </summary>
        private bool Scan(List<string> names)
        {
            Task<Box>[] probes = names.Select(name => Task.Run(() => Probe(name))).ToArray();
            Task.WaitAll(probes);
            List<Box> boxes = probes.Select(p => p.Result).Where(b => b != null).ToList();
            if (boxes.Count == 1 && _running && !_offline)
            {
                Connect(boxes[0]);
                return true;
            }
            foreach (Box box in boxes) box.Port.Close();
            if (boxes.Count > 1)
            {
                if (_state.State != SerialConnectionState.MultipleDevices)
                {
                    RaiseState(SerialConnectionState.MultipleDevices);
                    UpdateStatus("IB boxes found on " + string.Join(", ", boxes.Select(b => b.Name)) + ": select one port");
                }
            }
            else if (_state.State != SerialConnectionState.NoDevices)
            {
                RaiseState(SerialConnectionState.NoDevices);
                UpdateStatus("No IB box found");
            }
            return false;
        }

        /// <summary>
        /// Opens the port and asks for the version; the open port when an IB box answered.
        /// </summary>
        private Box Probe(string name)
        {
            SerialPort port = null;
            try
            {
                port = new SerialPort(name, BaudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 100, WriteTimeout = 1000 };
                port.Open();
                port.Write(IB30Commands.version() + LineEnd);
                LineReader reader = new LineReader();
                DateTime end = DateTime.Now.AddMilliseconds(ProbeTimeout);
                while (DateTime.Now < end)
                {
                    foreach (string line in reader.Add(Read(port)))
                    {
                        if (IB30Commands.version_TryParse(line, out uint major, out uint minor, out uint id, out uint compability,
                            out uint fwminor, out uint fwmajor, out uint protmajor, out uint protminor) == IB30Commands.ParseResult.Found)
                        {
                            return new Box { Name = name, Port = port, Version = fwmajor + "." + fwminor, Type = "IB" + id };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("No IB box on " + name + ": " + e.Message);
            }
            if (port != null) port.Close();
            return null;
        }

        private void Connect(Box box)
        {
            lock (_portLock)
            {
                _port = box.Port;
                _reader = new LineReader();
                _lastReceived = DateTime.Now;
            }
            RaiseState(new SerialConnectionData(SerialConnectionState.Connected, box.Name, box.Version, box.Type));
            UpdateStatus(string.Format("{0} {1} connected on {2}", box.Type, box.Version, box.Name));
        }

        /// <summary>
        /// Reads and hands on lines until the port fails, the box falls silent or the link stops.
        /// </summary>
        private void ReadLines()
        {
            while (_running && !_offline)
            {
                SerialPort port = _port;
                string text;
                try
                {
                    if (port == null) return;
                    text = Read(port);
                }
                catch (Exception e)
                {
                    if (_running && !_offline) UpdateStatus("The link to the IB box failed: " + e.Message, e);
                    return;
                }
                if (text.Length > 0)
                {
                    _lastReceived = DateTime.Now;
                }
                else if (_state.State == SerialConnectionState.Connected && (DateTime.Now - _lastReceived).TotalMilliseconds > SilenceTimeout)
                {
                    UpdateStatus("The IB box stopped answering");
                    return;
                }
                foreach (string line in _reader.Add(text))
                {
                    try
                    {
                        HandleLine(line);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Handling " + line + " failed: " + e);
                    }
                }
            }
        }

        /// <summary>
        /// What arrived within the read timeout; empty when nothing did.
        /// </summary>
        private static string Read(SerialPort port)
        {
            byte[] buffer = new byte[1024];
            try
            {
                return Latin1.GetString(buffer, 0, port.Read(buffer, 0, buffer.Length));
            }
            catch (TimeoutException)
            {
                return "";
            }
        }

        private void Write(byte[] data)
        {
            lock (_portLock)
            {
                if (_port == null)
                {
                    Log.Debug("No IB box connected, dropped: " + Latin1.GetString(data));
                    return;
                }
                try
                {
                    _port.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    UpdateStatus("Writing to the IB box failed: " + e.Message, e);
                }
            }
        }

        private void ReportOpenbus(OpenbusConnectionState state, uint supply8V, uint supply40V)
        {
            if (!Enum.IsDefined(typeof(OpenbusConnectionState), state)) state = OpenbusConnectionState.Unknown;
            OpenbusConnectionData last = _openbusState;
            if (last != null && last.State == state && last.Supply8V == supply8V && last.SupplyVPermanent == supply40V) return;
            _openbusState = new OpenbusConnectionData(state, supply8V, supply40V, true);
            if (OpenbusConnectionStateChanged != null) OpenbusConnectionStateChanged(_openbusState);
        }

        private void RaiseState(SerialConnectionState state)
        {
            SerialConnectionData last = _state;
            RaiseState(new SerialConnectionData(state, last.PortName, last.VersionStr, last.IBType));
        }

        private void RaiseState(SerialConnectionData state)
        {
            // Leaving Connected reports the bus Offline to listeners, so the box's next state is
            // news again.
            if (state.State == SerialConnectionState.Connected) _openbusState = null;
            _state = state;
            if (SerialConnectionStateChanged != null) SerialConnectionStateChanged(state);
        }

        private void StopWorker()
        {
            _wake.Set();
            lock (_portLock) ClosePort();
            System.Threading.Thread worker = _worker;
            if (worker != null && worker != System.Threading.Thread.CurrentThread) worker.Join(ProbeTimeout * 3);
            lock (_portLock) ClosePort();
        }

        private void ClosePort()
        {
            if (_port == null) return;
            try
            {
                _port.Close();
            }
            catch (Exception e)
            {
                Log.Debug("Closing " + _port.PortName + ": " + e.Message);
            }
            _port = null;
        }

        /// <summary>
        /// A port on which an IB box answered the version request.
        /// </summary>
        private class Box
        {
            public string Name;
            public SerialPort Port;
            public string Version;
            public string Type;
        }
    }

    /// <summary>
    /// Cuts the text received from the IB box into lines at the line end. A line starts at its
    /// first '&lt;': noise before it is dropped, and so is text that grows past MaxLine without a
    /// line end.
    /// </summary>
    internal class LineReader
    {
        internal const int MaxLine = 4096;
        private readonly StringBuilder _text = new StringBuilder();

        public List<string> Add(string received)
        {
            List<string> lines = new List<string>();
            _text.Append(received);
            string text = _text.ToString();
            int start = 0, end;
            while ((end = text.IndexOf(ConnectionFactory.LineEnd, start, StringComparison.Ordinal)) >= 0)
            {
                int open = text.IndexOf('<', start, end - start);
                if (open >= 0) lines.Add(text.Substring(open, end - open).Trim());
                start = end + ConnectionFactory.LineEnd.Length;
            }
            _text.Remove(0, start);
            if (_text.Length > MaxLine) _text.Clear();
            return lines;
        }
    }
}
