// Test support: starts the remote access relay stand-in (stubs/RemoteRelay, playing the cloud relay
// and the partner app) on a free 127.0.0.1 port with the test register map, and points 001's
// RelayBaseAddress setting at it.
using System.Diagnostics;
using System.Net.Http;
using System.Threading;

namespace Calvoro.Tests
{
    public sealed class RemoteRelayFixture : IDisposable
    {
        public static readonly string MapFile = Path.Combine(SimulatedBox.Root, "tests/RemoteAccess/RemoteAccessMap.xml");
        private static readonly string RelayExe = Path.Combine(SimulatedBox.Root, "bin/sim/RemoteRelay.exe");
        private Process _relay;

        public RemoteRelayFixture() : this(MapFile, Path.Combine(SimulatedBox.Root, "tests/RemoteAccess/RemoteAccessValues.txt"))
        {
        }

        /// <summary>A relay answering from another register map (internal: a class fixture has one public constructor).</summary>
        internal RemoteRelayFixture(string map, string values)
        {
            var info = new ProcessStartInfo("mono", $"\"{RelayExe}\" --port 0 --map \"{map}\" --values \"{values}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            var ready = new ManualResetEventSlim();
            _relay = new Process { StartInfo = info };
            _relay.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("RemoteRelay listening on "))
                {
                    BaseAddress = e.Data.Substring("RemoteRelay listening on ".Length);
                    ready.Set();
                }
            };
            _relay.ErrorDataReceived += (s, e) => { };
            _relay.Start();
            _relay.BeginOutputReadLine();
            _relay.BeginErrorReadLine();
            if (!ready.Wait(30000))
            {
                Dispose();
                throw new InvalidOperationException("RemoteRelay did not start");
            }
            RemoteAcceessCommunication.Properties.Settings.Default["RelayBaseAddress"] = BaseAddress;
            ValidToken = IssueToken("tester@calvoro.com", 60);
        }

        public string BaseAddress { get; private set; }

        /// <summary>An id token the relay accepts, as a OneConnect sign-in would return it.</summary>
        public string ValidToken { get; }

        public string IssueToken(string email, int minutes)
        {
            var info = new ProcessStartInfo("mono", $"\"{RelayExe}\" --issue-token {email} --minutes {minutes}")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            using (Process issuer = Process.Start(info))
            {
                string token = issuer.StandardOutput.ReadToEnd().Trim();
                issuer.WaitForExit();
                return token;
            }
        }

        /// <summary>The partner at the box ends the session of this access code.</summary>
        public void CloseByPartner(string accessCode)
        {
            using (var client = new HttpClient())
            {
                client.PostAsync(BaseAddress + "partner/close?accessCode=" + accessCode, new StringContent("")).Result.EnsureSuccessStatusCode();
            }
        }

        public void Dispose()
        {
            if (_relay == null) return;
            try { _relay.Kill(); _relay.WaitForExit(5000); } catch (InvalidOperationException) { }
            _relay.Dispose();
            _relay = null;
        }
    }
}
