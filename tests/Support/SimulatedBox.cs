// Test support: starts the simulated control box (stubs/ControlBoxSim, a stand-in) behind socat
// pseudo-terminal pairs, as stubs/sim.sh does: the program's end of each pair is linked at the given
// path (e.g. /dev/ttyUSB7), the simulator opens the other end. With ble, its BLE front-end listens on a
// free port of 127.0.0.1 and the radio stand-in (stubs/BleRadio) is pointed at it.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Tests that open serial devices must not run side by side: a port scan would talk to another
// test's box.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calvoro.Tests
{
    public sealed class SimulatedBox : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly List<Process> _socats = new List<Process>();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cbsim-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private Process _sim;
        private readonly ManualResetEventSlim _holding = new ManualResetEventSlim();

        public SimulatedBox(string mapFile, string valuesFile, string lciLink = null, string ibLink = null, bool ble = false)
        {
            Directory.CreateDirectory(_dir);
            string args = $"\"{Path.Combine(Root, "bin/sim/ControlBoxSim.exe")}\" --map \"{mapFile}\"";
            if (valuesFile != null) args += $" --values \"{valuesFile}\"";
            if (lciLink != null) args += " --lci " + StartPair(lciLink, "lci");
            if (ibLink != null) args += " --ib " + StartPair(ibLink, "ib");
            if (ble)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Environment.SetEnvironmentVariable("BLE_RADIO_ENDPOINT", "127.0.0.1:" + port);
                args += " --ble " + port;
            }
            var info = new ProcessStartInfo("mono", args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            string shim = Path.Combine(Root, "bin/ttyshim.so");
            if (File.Exists(shim)) info.EnvironmentVariables["LD_PRELOAD"] = shim;
            var ready = new ManualResetEventSlim();
            _sim = new Process { StartInfo = info };
            _sim.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Contains("running")) ready.Set();
                if (e.Data != null && e.Data.StartsWith("holding")) _holding.Set();
            };
            _sim.Start();
            _sim.BeginOutputReadLine();
            if (!ready.Wait(30000))
            {
                Dispose();
                throw new InvalidOperationException("ControlBoxSim did not start");
            }
        }

        /// <summary>Over the LCI cable, keeps back the answers to reads of a register (and the answers after them) until
        /// Release; the handle is set once such a read came.</summary>
        public ManualResetEventSlim Hold(string register)
        {
            _holding.Reset();
            _sim.StandardInput.WriteLine("hold " + register);
            return _holding;
        }

        public void Release() => _sim.StandardInput.WriteLine("release");

        /// <summary>Kills the simulator; the serial links stay, so the program sees a box that no longer answers.</summary>
        public void Stop()
        {
            if (_sim == null) return;
            try { _sim.Kill(); _sim.WaitForExit(5000); } catch (InvalidOperationException) { }
            _sim = null;
        }

        public void Dispose()
        {
            Stop();
            foreach (var socat in _socats)
            {
                // SIGTERM, so socat removes its links.
                try { Process.Start("kill", socat.Id.ToString()).WaitForExit(); socat.WaitForExit(5000); } catch (Exception) { }
            }
            _socats.Clear();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string StartPair(string programLink, string name)
        {
            string simLink = Path.Combine(_dir, name);
            if (File.Exists(programLink)) File.Delete(programLink);
            _socats.Add(Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={programLink} pty,raw,echo=0,link={simLink}") { UseShellExecute = false }));
            for (int i = 0; i < 100 && !(File.Exists(programLink) && File.Exists(simLink)); i++) Thread.Sleep(50);
            return simLink;
        }

        private static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(SimulatedBox).Assembly.Location);
            while (dir != null && !File.Exists(Path.Combine(dir, "Calvoro.CB.SDT.sln"))) dir = Path.GetDirectoryName(dir);
            return dir ?? Directory.GetCurrentDirectory();
        }
    }
}
