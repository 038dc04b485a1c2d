/*
 * Runs the LCI cable jobs through the static LCIConnectionInterface against a simulated box
 * reached on the serial link. The constructor routes the static ConnectionStateChanged and
 * DataReady events into two blocking queues, and the helpers wait on those queues. WaitFor waits
 * for a given connection status, Next for a value under a given name, and Quiet checks that data
 * has stopped. Connect starts the handler and waits for a working link. Authorized adds a local
 * key and loads Box.xml, which most tests need before they read or write parameters. Dispose stops
 * the handler and unhooks both events, because static handlers would otherwise feed the queues of
 * a finished test.
 */
using System.Collections.Concurrent;
using System.Threading;
using GlobalCommunication;
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>
    /// The LCI cable jobs, through LCIConnectionInterface as Context calls it, against
    /// the simulated box on a pty linked as /dev/ttyUSB47. Data/wrong.pem is a throwaway EC key the
    /// box does not know.
    /// </summary>
    public sealed class LciLinkTests : IDisposable
    {
        private const string Link = "/dev/ttyUSB47";
        private static readonly string Data = Path.Combine(SimulatedBox.Root, "tests/LCI/Data");
        private static readonly string Key = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
        private readonly BlockingCollection<ConnectionInfo> _states = new BlockingCollection<ConnectionInfo>();
        private readonly BlockingCollection<Dictionary<string, ulong>> _data = new BlockingCollection<Dictionary<string, ulong>>();
        /// <summary>
        /// The box starts with the test instance, serving the parameters in Box.xml with the
        /// starting values in Box.values on the Link path.
        /// </summary>
        private readonly SimulatedBox _box = new SimulatedBox(Path.Combine(Data, "Box.xml"), Path.Combine(Data, "Box.values"), Link);

        public LciLinkTests()
        {
            LCIConnectionInterface.ConnectionStateChanged += _states.Add;
            DataCommunication.DataReady += _data.Add;
        }

        public void Dispose()
        {
            // The handler is stopped before the events are unhooked, so no callback runs after the
            // queues stop being used.
            LCIConnectionInterface.StopHandler();
            LCIConnectionInterface.ConnectionStateChanged -= _states.Add;
            DataCommunication.DataReady -= _data.Add;
            _box.Dispose();
        }

        [Fact]
        public async Task Start_FindsCableWithVersion_AndReportsNoCable()
        {
            var info = await Connect();
            Assert.Equal(Link, info.Port);
            Assert.Equal("2.2", info.Version);

            LCIConnectionInterface.StopHandler();
            // With the box gone, a new start finds no cable and reports NotFound.
            _box.Dispose();
            await LCIConnectionInterface.StartHandlerAsync();
            Assert.NotNull(WaitFor(ConnectionStatus.NotFound));
        }

        [Fact]
        public async Task Authorize_LocalKeyAccepted_WrongKeyRefused_OneConnectToken()
        {
            await Connect();
            // A successful local authorization is reported as CommutationRefreshAuthorization. A
            // key the box does not know is reported as CommunicationNotAunthorized.
            LCIConnectionInterface.LocalAuthorize(Key, 1, 2);
            Assert.NotNull(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            LCIConnectionInterface.LocalAuthorize(Path.Combine(Data, "wrong.pem"), 1, 2);
            Assert.NotNull(WaitFor(ConnectionStatus.CommunicationNotAunthorized));
            // The id token a OneConnect sign-in would return.
            await LCIConnectionInterface.OneConnectAuthorize("eyJhbGciOiJub25lIn0.eyJlbWFpbHMiOlsiYUBiLmMiXX0.");
            Assert.NotNull(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
        }

        [Fact]
        public async Task Subscriptions_DeliverBoxValues_AndStop()
        {
            await Authorized();
            Assert.Equal(7UL, Read(DataType.Register, "Setting.Speed"));
            Assert.Equal(0x12345678UL, Read(DataType.Register, "Actuator1.ActivationsOut"));
            // The "_errorCode" suffix makes Read subscribe to device#5.register#99 but wait for
            // the value under the suffixed name, which here holds 0x31.
            Assert.Equal(0x31UL, Read(DataType.Register, "device#5.register#99_errorCode"));
            // Each data type has its own name form, such as NID#.NAD#.ParamId# or NAD#.ParamId#.
            Assert.Equal(24000UL, Read(DataType.NidNadParam, "NID#34.NAD#2.ParamId#10"));
            Assert.Equal(0x0102UL, Read(DataType.PCP, "NAD#2.ParamId#20"));
            Assert.Equal(0x1122334455667788UL, Read(DataType.Openbus, "Frame.HB"));

            // The box counts System.Uptime up every second; a continuous subscription follows it.
            Assert.Equal(ParameterResult.Ok, LCIConnectionInterface.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "System.Uptime" }));
            ulong first = Next("System.Uptime");
            // Waits for an uptime larger than the first value seen, within Next's ten-second
            // limit.
            Assert.True(Next("System.Uptime", v => v > first) > first);
            LCIConnectionInterface.StopSubscribtion(new[] { "System.Uptime" });
            // After StopSubscribtion no more uptime values arrive, which Quiet checks.
            Assert.True(Quiet());

            LCIConnectionInterface.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "System.Uptime" });
            Next("System.Uptime");
            // BreakReadData also ends the continuous subscription.
            LCIConnectionInterface.BreakReadData();
            Assert.True(Quiet());
        }

        [Fact]
        public async Task Writes_ChangeBoxRegisters_UnknownNameFails()
        {
            await Authorized();
            // The write is read back to confirm the box register changed.
            LCIConnectionInterface.SetParameter(DataType.Register, "Setting.Speed", 9u);
            Assert.Equal(9UL, Read(DataType.Register, "Setting.Speed"));

            // "0x64" is hex for 100. Only the unknown name comes back among the failures, and the
            // known one is still written.
            var errors = await LCIConnectionInterface.SetParameters(DataType.Register, new Dictionary<string, object> { ["Actuator1.Position_mm_x10"] = "0x64", ["Nope.Param"] = "1" });
            Assert.Equal(new[] { "Nope.Param" }, errors.Keys);
            Assert.Equal(100UL, Read(DataType.Register, "Actuator1.Position_mm_x10"));

            Assert.True(await LCIConnectionInterface.WriteData("Speed", new Dictionary<string, uint> { ["Setting.Speed"] = 3 }));
            Assert.Equal(3UL, Read(DataType.Register, "Setting.Speed"));
            // The single-value overload returns false for a name that the loaded definitions do
            // not hold.
            Assert.False(await LCIConnectionInterface.WriteData("Nope.Param", "1"));
        }

        [Fact]
        public async Task SystemControl_AndPowerRequest_ReachBox()
        {
            await Authorized();
            const string codes = "NID#0.NAD#0.ParamId#512";
            // Sending continues in the background, so each change is given 500 ms to reach the box
            // before it is read.
            LCIConnectionInterface.SendSystemControl(new IBControlParameter(1, 1, 0, false, false));
            Thread.Sleep(500);
            // Changing the second constructor argument from 1 to 2 changed the read value from
            // 0x10001 to 0x10002.
            Assert.Equal(0x10001UL, Read(DataType.NidNadParam, codes));
            // The actuator position started at 500 in HostApp's data and has grown under system
            // control.
            Assert.True(Read(DataType.Register, "Actuator1.Position_mm_x10") > 500);
            LCIConnectionInterface.UpdateSystemControl(new IBControlParameter(1, 2, 0, false, false));
            Thread.Sleep(500);
            Assert.Equal(0x10002UL, Read(DataType.NidNadParam, codes));
            LCIConnectionInterface.StopSendSystemControl();
            // After StopSendSystemControl the register reads 0, with no wait needed.
            Assert.Equal(0UL, Read(DataType.NidNadParam, codes));

            LCIConnectionInterface.SetHWPowerRequest(true);
            Assert.Equal(1UL, Read(DataType.Openbus, "PowerRequest"));
            LCIConnectionInterface.SetHWPowerRequest(false);
            Assert.Equal(0UL, Read(DataType.Openbus, "PowerRequest"));
        }

        [Fact]
        public async Task BoxGoesAway_LinkReportsLoss()
        {
            await Authorized();
            LCIConnectionInterface.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "System.Uptime" });
            Next("System.Uptime");
            // Stopping the box during a live subscription must lead to NoComunnication.
            _box.Stop();
            Assert.NotNull(WaitFor(ConnectionStatus.NoComunnication));
        }

        private async Task<ConnectionInfo> Connect()
        {
            await LCIConnectionInterface.StartHandlerAsync();
            // Another box on this machine makes the scan find several cables: pick ours.
            if (LCIConnectionInterface.GetPortnameList().Count > 1)
            {
                await LCIConnectionInterface.SelectPort(Link);
            }
            var info = WaitFor(ConnectionStatus.CommunicationOk);
            Assert.NotNull(info);
            return info;
        }

        private async Task Authorized()
        {
            await Connect();
            LCIConnectionInterface.LocalAuthorize(Key, 1, 2);
            Assert.NotNull(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            // The configuration is loaded after authorization so that parameter names resolve for
            // the reads and writes that follow.
            LCIConnectionInterface.LoadConfiguration(Path.Combine(Data, "Box.xml"));
        }

        private ConnectionInfo WaitFor(ConnectionStatus status)
        {
            // Other statuses are discarded. Null means 15 s passed with no new status at all, not
            // that the whole wait took 15 s.
            while (_states.TryTake(out var info, 15000))
            {
                if (info.Status == status) return info;
            }
            return null;
        }

        /// <summary>One one-shot read; name may end in "_errorCode".</summary>
        private ulong Read(DataType type, string name)
        {
            // The one-shot subscription takes the plain name, and Next waits for the name as
            // given.
            string param = name.Replace("_errorCode", "");
            Assert.Equal(ParameterResult.Ok, LCIConnectionInterface.StartSubscribtion(SubscribtionMode.OneShot, type, new[] { param }));
            return Next(name);
        }

        private ulong Next(string name, Func<ulong, bool> accept = null)
        {
            while (_data.TryTake(out var data, 10000))
            {
                // Data sets without the name, or with a value that accept refuses, are skipped and
                // their values are lost.
                if (data.TryGetValue(name, out ulong value) && (accept == null || accept(value))) return value;
            }
            throw new TimeoutException("no value for " + name);
        }

        /// <summary>True when no data arrives for 1.5 s (after what was already on its way).</summary>
        private bool Quiet()
        {
            // The pause lets data already on its way arrive, and the drain removes it, so only
            // later data can fail the 1.5 s check.
            Thread.Sleep(700);
            while (_data.TryTake(out _)) { }
            return !_data.TryTake(out _, 1500);
        }
    }
}
