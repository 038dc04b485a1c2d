// Test support: starts the simulated control box (stubs/ControlBoxSim, a stand-in) with its BLE
// front-end on a free port of 127.0.0.1, and points the radio stand-in (stubs/BleRadio) at it.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Calvoro.Tests
{
    public sealed class BleBox : IDisposable
    {
        private Process _sim;

        public BleBox(string mapFile, string valuesFile)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("BLE_RADIO_ENDPOINT", "127.0.0.1:" + port);
            var info = new ProcessStartInfo("mono",
                $"\"{Path.Combine(SimulatedBox.Root, "bin/sim/ControlBoxSim.exe")}\" --map \"{mapFile}\" --values \"{valuesFile}\" --ble {port}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            var ready = new ManualResetEventSlim();
            _sim = new Process { StartInfo = info };
            _sim.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("running")) ready.Set(); };
            _sim.Start();
            _sim.BeginOutputReadLine();
            if (!ready.Wait(30000))
            {
                Dispose();
                throw new InvalidOperationException("ControlBoxSim did not start");
            }
        }

        public void Dispose()
        {
            if (_sim == null) return;
            try { _sim.Kill(); _sim.WaitForExit(5000); } catch (InvalidOperationException) { }
            _sim = null;
        }
    }
}
