/*
 * Exercises the static BLE link directly against a simulated box advertising two devices:
 * scanning, connecting, local authorization, reads, subscriptions, writes, system control and loss
 * of the box. Every event the link raises is pushed into a blocking queue, and the helpers take
 * from these queues with timeouts, dropping entries they are not looking for. Because the events
 * are static, each test instance subscribes in its constructor and must unsubscribe in Dispose,
 * after stopping the handler. Connect and Authorized build on each other: start the handler,
 * connect to Near, authorize with the key, then load the box description.
 */
using System.Collections.Concurrent;
using System.Threading;
using GlobalCommunication;
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>
    /// The BLE jobs, through BLEConnectionInterface as Context calls it, against the
    /// simulated box's two advertised boxes: MELVALIN-2041 (strong signal, always in range) and
    /// MELVALIN-1187 (weaker, in range 4 s of every 11 s).
    /// </summary>
    public sealed class BleLinkTests : IDisposable
    {
        private const ulong Near = 0xC0FFEE002041;
        private const ulong Fading = 0xC0FFEE001187;
        private static readonly string Data = Path.Combine(SimulatedBox.Root, "tests/BLE/Data");
        private static readonly string Key = Path.Combine(SimulatedBox.Root, "stubs/ControlBoxSim/keys/key1.pem");
        private readonly BlockingCollection<ConnectionInfo> _states = new BlockingCollection<ConnectionInfo>();
        private readonly BlockingCollection<Dictionary<string, ulong>> _data = new BlockingCollection<Dictionary<string, ulong>>();
        private readonly BlockingCollection<BLEDeviceInfo> _found = new BlockingCollection<BLEDeviceInfo>();
        /// <summary>
        /// The signal is copied at event time because the link hands out the same device object on
        /// every update, so its SignalStrength may already have moved by the time the test looks.
        /// </summary>
        private readonly BlockingCollection<(BLEDeviceInfo info, short signal)> _updated = new BlockingCollection<(BLEDeviceInfo, short)>();
        private readonly BlockingCollection<BLEDeviceInfo> _removed = new BlockingCollection<BLEDeviceInfo>();
        private readonly SimulatedBox _box = new SimulatedBox(Path.Combine(Data, "Box.xml"), Path.Combine(Data, "Box.values"), ble: true);

        public BleLinkTests()
        {
            BLEConnectionInterface.ConnectionStateChanged += _states.Add;
            BLEConnectionInterface.CalvoroBLEDeviceFound += _found.Add;
            BLEConnectionInterface.CalvoroBLEDeviceUpdated += OnUpdated;
            BLEConnectionInterface.CalvoroBLEDeviceRemoved += _removed.Add;
            DataCommunication.DataReady += _data.Add;
        }

        public void Dispose()
        {
            // The handler is stopped before the event handlers are removed and the box is
            // disposed, so the link is not left running against a box that is gone.
            BLEConnectionInterface.StopHandler().Wait();
            BLEConnectionInterface.ConnectionStateChanged -= _states.Add;
            BLEConnectionInterface.CalvoroBLEDeviceFound -= _found.Add;
            BLEConnectionInterface.CalvoroBLEDeviceUpdated -= OnUpdated;
            BLEConnectionInterface.CalvoroBLEDeviceRemoved -= _removed.Add;
            DataCommunication.DataReady -= _data.Add;
            _box.Dispose();
        }

        private void OnUpdated(BLEDeviceInfo info)
        {
            _updated.Add((info, info.SignalStrength));
        }

        [Fact]
        public async Task Scan_FindsBoxesWithAdvertisedData_UpdatesSignal_RemovesBoxOutOfRange_Stops()
        {
            await BLEConnectionInterface.StartHandlerAsync();
            var near = Found(Near);
            Assert.Equal("MELVALIN-2041", near.Name);
            Assert.Equal("0123456-02", near.SWNumber);
            Assert.Equal("C0:FF:EE:00:20:41", near.MacAddress);
            Assert.Equal(1, near.OemId);
            Assert.True(near.IsConnectable);
            Assert.Equal(SystemStatusFlags.SystemStatusReady | SystemStatusFlags.ONMAINS, near.SystemStatus);
            // The signal varies between reports, so only a range is checked.
            Assert.InRange(near.SignalStrength, (short)-68, (short)-52);

            var fading = Found(Fading);
            Assert.Equal("MELVALIN-1187", fading.Name);
            Assert.Equal(SystemStatusFlags.SystemStatusReady | SystemStatusFlags.SERVICE_MODE, fading.SystemStatus);
            Assert.InRange(fading.SignalStrength, (short)-92, (short)-74);

            // The signal walks: an update carries the same box with a new strength.
            Assert.True(_updated.TryTake(out var update, 10000));
            Assert.Contains(update.info.DeviceId, new[] { Near, Fading });
            // The update reuses the object first reported through Found rather than a new one.
            Assert.Same(update.info.DeviceId == Near ? near : fading, update.info);

            // Out of range for 7 s: gone from the list after 5 s unheard, then found again.
            Assert.True(_removed.TryTake(out var removed, 20000));
            // The removal above waits up to 20 s, room for Fading to leave range and then stay
            // unheard for 5 s; the removed box must be Fading.
            Assert.Equal(Fading, removed.DeviceId);
            Assert.Equal(Fading, Found(Fading).DeviceId);

            BLEConnectionInterface.StopScan();
            // Events already under way when the scan stops may still arrive; the pause and the
            // drain clear them, so that 1.5 s of silence shows the scan really stopped.
            Thread.Sleep(300);
            while (_found.TryTake(out _) || _updated.TryTake(out _) || _removed.TryTake(out _)) { }
            Assert.False(_updated.TryTake(out _, 1500));
            Assert.Equal(0, _found.Count + _removed.Count);
        }

        [Fact]
        public async Task Connect_UnknownBox_GivesConnectionError()
        {
            await BLEConnectionInterface.StartHandlerAsync();
            // 0x123456 matches neither advertised box.
            await BLEConnectionInterface.ConnectDeviceAsync(0x123456);
            Assert.NotNull(WaitFor(ConnectionStatus.ConnectionError));
        }

        [Fact]
        public async Task Connect_AuthorizeLocal_Subscribe_DeliversBoxValues()
        {
            await Authorized();
            Assert.Equal(7UL, Read(DataType.Register, "Link.Speed"));
            Assert.Equal(0x12345678UL, Read(DataType.Register, "Link.Activations"));
            Assert.Equal(24000UL, Read(DataType.NidNadParam, "NID#34.NAD#3.ParamId#10"));

            // A continuous subscription keeps delivering; the second value must come from a later
            // delivery with a larger uptime.
            Assert.Equal(ParameterResult.Ok, BLEConnectionInterface.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "Link.Uptime" }));
            ulong first = Next("Link.Uptime");
            Assert.True(Next("Link.Uptime", v => v > first) > first);
            BLEConnectionInterface.RemoveAllSubscribtions();

            await BLEConnectionInterface.StopHandler();
            Assert.NotNull(WaitFor(ConnectionStatus.Stopped));
            // Once stopped, the link refuses subscriptions with NotWriteAccess.
            Assert.Equal(ParameterResult.NotWriteAccess, BLEConnectionInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, new[] { "Link.Speed" }));
        }

        [Fact]
        public async Task Authorize_WrongKeyRefused()
        {
            await Connect();
            await BLEConnectionInterface.LocalAuthorize(Path.Combine(SimulatedBox.Root, "tests/LCI/Data/wrong.pem"), 1, 2);
            Assert.NotNull(WaitFor(ConnectionStatus.CommunicationNotAunthorized));
            // After a refused authorization the link answers subscriptions with NotConnected.
            Assert.Equal(ParameterResult.NotConnected, BLEConnectionInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, new[] { "Link.Speed" }));
        }

        [Fact]
        public async Task Writes_AndSystemControl_ReachBox()
        {
            await Authorized();
            BLEConnectionInterface.SetParameter(DataType.Register, "Link.Speed", 9u);
            Assert.Equal(9UL, Read(DataType.Register, "Link.Speed"));
            // SetParameters returns the names it could not write; the hex string 0x64 is written
            // as 100.
            var errors = await BLEConnectionInterface.SetParameters(DataType.Register, new Dictionary<string, object> { ["Actuator1.Position_ble"] = "0x64", ["Nope.Param"] = "1" });
            Assert.Equal(new[] { "Nope.Param" }, errors.Keys);
            Assert.Equal(100UL, Read(DataType.Register, "Actuator1.Position_ble"));
            Assert.True(await BLEConnectionInterface.WriteData("Speed", new Dictionary<string, uint> { ["Link.Speed"] = 3 }));
            Assert.Equal(3UL, Read(DataType.Register, "Link.Speed"));

            // The I/B codes as the box read them (gateway id 0x200).
            const string codes = "nid#0.nad#0.param#512";
            BLEConnectionInterface.SendSystemControl(new IBControlParameter(1, 1, 0, false, false));
            Thread.Sleep(500);
            // The test expects 0x10001 in the code register for control (1, 1) and 0x10002 for (1,
            // 2), so only the low bits follow the second argument.
            Assert.Equal(0x10001UL, Read(DataType.Register, codes));
            // With system control running the actuator moves, so its position rises above the 100
            // written earlier.
            Assert.True(Read(DataType.Register, "Actuator1.Position_ble") > 100);
            BLEConnectionInterface.UpdateSystemControl(new IBControlParameter(1, 2, 0, false, false));
            Thread.Sleep(500);
            Assert.Equal(0x10002UL, Read(DataType.Register, codes));
            BLEConnectionInterface.StopSendSystemControl();
            // Stopping clears the codes at once; no pause comes before this read.
            Assert.Equal(0UL, Read(DataType.Register, codes));
        }

        [Fact]
        public async Task BoxGoesAway_LinkReportsLoss()
        {
            await Authorized();
            _box.Dispose();
            // The authorization refresh (every 7 s) gets no answer.
            Assert.NotNull(WaitFor(ConnectionStatus.NoComunnication));
        }

        private BLEDeviceInfo Found(ulong id)
        {
            // Each take waits up to 15 s; reports for other boxes are taken and discarded, so a
            // later Found for them must wait for their next report.
            while (_found.TryTake(out var info, 15000))
            {
                if (info.DeviceId == id) return info;
            }
            throw new TimeoutException($"BLE device {id:X12} not found");
        }

        private async Task Connect()
        {
            await BLEConnectionInterface.StartHandlerAsync();
            // Connects by the id the scan reported, so the box has to be found first.
            await BLEConnectionInterface.ConnectDeviceAsync(Found(Near).DeviceId);
            var info = WaitFor(ConnectionStatus.CommunicationOk);
            Assert.NotNull(info);
            Assert.Equal("2.2", info.Version);
            Assert.Equal("C0:FF:EE:00:20:41", info.Port);
        }

        private async Task Authorized()
        {
            await Connect();
            await BLEConnectionInterface.LocalAuthorize(Key, 1, 2);
            Assert.NotNull(WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            BLEConnectionInterface.LoadConfiguration(Path.Combine(Data, "Box.xml"));
        }

        /// <summary>
        /// Statuses taken before the match are dropped, so a status already passed cannot be waited
        /// for again; null means 15 s went by without any new status.
        /// </summary>
        private ConnectionInfo WaitFor(ConnectionStatus status)
        {
            while (_states.TryTake(out var info, 15000))
            {
                if (info.Status == status) return info;
            }
            return null;
        }

        /// <summary>
        /// Asks for the value with a one-shot subscription and takes the answer from the DataReady
        /// queue.
        /// </summary>
        private ulong Read(DataType type, string name)
        {
            Assert.Equal(ParameterResult.Ok, BLEConnectionInterface.StartSubscribtion(SubscribtionMode.OneShot, type, new[] { name }));
            return Next(name);
        }

        private ulong Next(string name, Func<ulong, bool> accept = null)
        {
            while (_data.TryTake(out var data, 10000))
            {
                // Maps without the name, or whose value accept rejects, are skipped; each wait is
                // at most 10 s.
                if (data.TryGetValue(name, out ulong value) && (accept == null || accept(value))) return value;
            }
            throw new TimeoutException("no value for " + name);
        }
    }
}
