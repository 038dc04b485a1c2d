/*
 * Tests the IB link library end to end. A base class hooks a handler onto each static connection,
 * data and programming event, queues every event in one list, and lets a test block on the first
 * event of a given type that meets a condition. One class runs against a simulated IB box that all
 * its tests share through an xUnit class fixture, with the box's map loaded before each test. The
 * other runs with no box on the link, and also feeds hand-written replies straight into the
 * service-data and line parsers. Each test connects through Start and waits for the events its
 * calls should raise. Dispose then stops the handler and detaches every handler again.
 */
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using GlobalCommunication;
using PribeVel;
using PribeVel.Connection;
using ProgramStatus = Calvoro.CBIB.Public.CalvoroProgInterface.ProgramStatus;

namespace Calvoro.Tests
{
    /// <summary>
    /// Listens to the IB link's public events; each test starts the link and stops it again.
    /// </summary>
    public abstract class IbLinkTest : IDisposable
    {
        /// <summary>
        /// Serial port the simulated box is bound to, and the only port Start selects by default.
        /// </summary>
        public const string Link = "/dev/ttyUSB8";
        public static readonly string Map = Path.Combine(SimulatedBox.Root, "tests/PribeVel/Data/IbBox.xml");
        /// <summary>
        /// Every event raised since the test began, oldest first, of any type. It also serves as
        /// the monitor that Add pulses and Wait waits on.
        /// </summary>
        private readonly List<object> _events = new List<object>();
        /// <summary>
        /// Kept in a field because detaching in Dispose needs this same delegate instance; a second
        /// lambda would be a different delegate and would not remove this one.
        /// </summary>
        private readonly CalvoroProgInterface.ProgrammingStatusChanged _programStatus;

        protected IbLinkTest()
        {
            // A lambda because the status goes to Add(object) by boxing, which a method-group
            // conversion cannot do.
            _programStatus = status => Add(status);
            // The events are static, so a handler left attached would keep feeding this instance's
            // list during later tests; Dispose detaches each one.
            CalvoroAsyncConnectionInterface.ConnectionStateChanged += Add;
            CalvoroAsyncConnectionInterface.OpenbusStateChanged += Add;
            CalvoroAsyncConnectionInterface.StatusMsgChanged += Add;
            CalvoroAsyncConnectionInterface.ResponseReady += Add;
            CalvoroAsyncDataInterface.DataReady += Add;
            CalvoroAsyncDataInterface.DataLoadProgress += Add;
            CalvoroProgInterface.ProgrammingProgressEvent += Add;
            CalvoroProgInterface.ProgrammingStatusEvent += _programStatus;
        }

        public void Dispose()
        {
            // Subscriptions are dropped and the handler stopped first, so the next test starts on
            // an idle link.
            CalvoroAsyncDataInterface.RemoveAllSubscribtions();
            CalvoroAsyncConnectionInterface.StopHandler();
            CalvoroAsyncConnectionInterface.ConnectionStateChanged -= Add;
            CalvoroAsyncConnectionInterface.OpenbusStateChanged -= Add;
            CalvoroAsyncConnectionInterface.StatusMsgChanged -= Add;
            CalvoroAsyncConnectionInterface.ResponseReady -= Add;
            CalvoroAsyncDataInterface.DataReady -= Add;
            CalvoroAsyncDataInterface.DataLoadProgress -= Add;
            CalvoroProgInterface.ProgrammingProgressEvent -= Add;
            CalvoroProgInterface.ProgrammingStatusEvent -= _programStatus;
        }

        /// <summary>
        /// The first event of type T that matches, waiting up to 15 s; it and the earlier events of
        /// type T are used up, events of other types stay.
        /// </summary>
        protected T Wait<T>(Func<T, bool> match)
        {
            // The deadline is fixed once, so repeated wake-ups by unrelated events never stretch
            // the total wait past 15 s.
            DateTime end = DateTime.Now.AddSeconds(15);
            lock (_events)
            {
                while (true)
                {
                    // Searches from the oldest event, so the earliest match of type T wins.
                    int i = _events.FindIndex(e => e is T t && match(t));
                    if (i >= 0)
                    {
                        T found = (T)_events[i];
                        // Walks down from the match so RemoveAt does not shift the indexes still
                        // to visit. For example, with Refreshing, Connected and Refreshing queued,
                        // Wait for Connected removes the first two and leaves the later Refreshing
                        // in place.
                        for (int j = i; j >= 0; j--) if (_events[j] is T) _events.RemoveAt(j);
                        return found;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("No matching " + typeof(T).Name);
                    // Releases the lock while waiting, so Add can append; it returns on PulseAll
                    // or at the deadline, and the loop then searches again.
                    System.Threading.Monitor.Wait(_events, left);
                }
            }
        }

        /// <summary>Connects on the given port only, or with null on whichever port has a box.</summary>
        protected ConnectionInfo Start(string port = Link)
        {
            CalvoroAsyncConnectionInterface.SelectPort(port);
            // The handler reports through ConnectionStateChanged; Start skips the Refreshing
            // reports and returns the first settled state, which may be a failure such as
            // NoDevices.
            CalvoroAsyncConnectionInterface.StartHandlerAsync(CalvoroAsyncConnectionInterface.ApplicationType.Safedesk, 100, 1, 0);
            return Wait<ConnectionInfo>(i => i.Status != ConnectionStatus.Refreshing);
        }

        private void Add(object e)
        {
            lock (_events)
            {
                _events.Add(e);
                // Wakes every waiting Wait so each one re-checks its own condition.
                System.Threading.Monitor.PulseAll(_events);
            }
        }

        /// <summary>
        /// One overload per event signature lets each typed event bind to a method group; each
        /// overload only boxes its argument into the shared list.
        /// </summary>
        private void Add(ConnectionInfo e) => Add((object)e);
        private void Add(OpenbusConnectionInfo e) => Add((object)e);
        private void Add(string e) => Add((object)e);
        private void Add(ResponseType e) => Add((object)e);
        private void Add(Dictionary<string, ulong> e) => Add((object)e);
        private void Add(uint e) => Add((object)e);
        private void Add(int e) => Add((object)e);
    }

    public sealed class IbBoxFixture : IDisposable
    {
        /// <summary>
        /// Created once for all tests of a class that takes it as a fixture, and disposed after the
        /// last of them.
        /// </summary>
        public readonly SimulatedBox Box = new SimulatedBox(IbLinkTest.Map,
            Path.Combine(SimulatedBox.Root, "tests/PribeVel/Data/IbBox.values"), ibLink: IbLinkTest.Link);

        public void Dispose() => Box.Dispose();
    }

    public class PribeVelTests : IbLinkTest, IClassFixture<IbBoxFixture>
    {
        /// <summary>
        /// The fixture parameter is unused here; asking for it makes xUnit start the box before the
        /// first test.
        /// </summary>
        public PribeVelTests(IbBoxFixture box)
        {
            // xUnit builds a new instance per test, so every test starts with the box's map
            // loaded.
            CalvoroAsyncDataInterface.LoadConfiguration(Map);
        }

        [Fact]
        public void Start_FindsTheBoxAndFollowsItsSystemState()
        {
            ConnectionInfo info = Start(null);
            // With a null port every port is probed, so a second simulated box gives
            // MultipleDevices until a port is chosen.
            if (info.Status == ConnectionStatus.MultipleDevices)
            {
                // Another simulated box runs beside this one (stubs/sim.sh): choose ours.
                CalvoroAsyncConnectionInterface.SelectPort(Link);
                info = Wait<ConnectionInfo>(i => i.Status == ConnectionStatus.Connected);
            }
            Assert.Equal((ConnectionStatus.Connected, Link, "2.4", "IB30"), (info.Status, info.Port, info.Version, info.Type));
            Assert.Equal("IB30", CalvoroAsyncConnectionInterface.GetPortnameList()[Link]);
            Wait<OpenbusConnectionInfo>(i => i.State == OpenbusConnectionStatus.OpenbusOK && i.Supply8VLevel == 8000);
            // Removing the 8 V supply value makes the link report Supply8VMissing; restoring 8000
            // brings back OpenbusOK.
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "Drive.Supply8V", 0);
            Wait<OpenbusConnectionInfo>(i => i.State == OpenbusConnectionStatus.Supply8VMissing);
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "Drive.Supply8V", 8000);
            Wait<OpenbusConnectionInfo>(i => i.State == OpenbusConnectionStatus.OpenbusOK);
        }

        [Fact]
        public void Subscribe_DeliversValuesAndFollowsChanges()
        {
            Start();
            // The missing file is rejected, and the subscriptions below show the map loaded before
            // still in use.
            Assert.Equal(LoadFileresult.FileNotFound, CalvoroAsyncDataInterface.LoadConfiguration("missing.xml"));
            CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.ExtendedOpenbus, new[] { "Drive.Speed", "Drive.Hours" });
            // The uint event reports 2, one for each parameter asked for.
            Wait<uint>(count => count == 2);
            var data = Wait<Dictionary<string, ulong>>(d => d.ContainsKey("Drive.Hours"));
            Assert.Equal((100UL, 0x12345UL), (data["Drive.Speed"], data["Drive.Hours"]));

            // A continuous non-invasive subscription is accepted; while it runs, the one-shot
            // non-invasive request after it is answered Blocked.
            Assert.Equal(ParameterResult.Ok, CalvoroAsyncDataInterface.StartSubscribtionNonInvasive(SubscribtionMode.Continous, DataType.Openbus, new[] { "OB.Data" }));
            Wait<Dictionary<string, ulong>>(d => d.TryGetValue("OB.Data", out ulong v) && v == 0x1234);
            Assert.Equal(ParameterResult.Blocked, CalvoroAsyncDataInterface.StartSubscribtionNonInvasive(SubscribtionMode.OneShot, DataType.ExtendedOpenbus, new[] { "Drive.Speed" }));
            Assert.Equal(ParameterResult.Ok, CalvoroAsyncDataInterface.SetParameter(DataType.Openbus, "OB.Data", 0x55));
            Wait<Dictionary<string, ulong>>(d => d.TryGetValue("OB.Data", out ulong v) && v == 0x55);
        }

        [Fact]
        public void SetParameter_AnswersReachResponseReady()
        {
            Start();
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "Drive.Speed", 100);
            // A SetOk answer carries the parameter and the value written.
            Wait<ExtendedOpenbusStatus>(s => s.Type == ExtendedOpenbusStatusType.SetOk && s.Parameter == "Drive.Speed" && s.Value == 100);
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "Drive.Mode", 300);
            // 300 is answered with an Override that reports 255 as the value.
            Wait<ExtendedOpenbusStatus>(s => s.Type == ExtendedOpenbusStatusType.Override && s.Value == 255);
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "device#16.register#99", 1);
            // A raw device#.register# address bypasses the map; the box answers register 99 with
            // an Error.
            Wait<ExtendedOpenbusStatus>(s => s.Type == ExtendedOpenbusStatusType.Error && s.Register == 99);
            CalvoroAsyncDataInterface.SetParameters(DataType.ExtendedOpenbus, new Dictionary<string, uint> { { "Drive.Alarm", 5 } });
            Wait<ExtendedOpenbusAlarm>(a => a.Type == ExtendedOpenbusAlarmType.Alarm && a.AlarmType == 5);
            CalvoroAsyncDataInterface.SetParameter(DataType.ExtendedOpenbus, "Drive.Alarm", 0);
            Wait<ExtendedOpenbusAlarm>(a => a.Type == ExtendedOpenbusAlarmType.AlarmClear);
        }

        [Fact]
        public void ServiceData_IsReadAndCleared()
        {
            Start();
            CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Service, new[] { "Service.Cycles", "Service.Overloads" });
            var data = Wait<Dictionary<string, ulong>>(d => d.ContainsKey("Service.Cycles"));
            Assert.Equal((500UL, 7UL), (data["Service.Cycles"], data["Service.Overloads"]));
            // Writing 0 to a service parameter clears it; the status reports offset 1, and a fresh
            // read returns 0.
            CalvoroAsyncDataInterface.SetParameter(DataType.Service, "Service.Errors", 0);
            Wait<ServiceDataStatus>(s => s.Type == ServiceDataStatusType.Cleared && s.Offset == 1);
            CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Service, new[] { "Service.Errors" });
            Assert.Equal(0UL, Wait<Dictionary<string, ulong>>(d => d.ContainsKey("Service.Errors"))["Service.Errors"]);
            CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Service, new[] { "file#9.offset#0.range#1" });
            // An unknown service file is answered with UnknownFile rather than data.
            Wait<ServiceDataStatus>(s => s.Type == ServiceDataStatusType.UnknownFile);
        }

        [Fact]
        public void Documentation_ListsTheLoadedMap()
        {
            Assert.Contains("Service.Overloads", CalvoroAsyncDataInterface.GetAvailableParameters(DataType.Service));
            Assert.Equal("device#16.register#1", CalvoroAsyncDataInterface.GetAddressStringFromParam(DataType.ExtendedOpenbus, "Drive.Speed"));
            // Needs no connection; the text file is written from the loaded map into the program's
            // base directory, one tab-separated name and address per line.
            CalvoroAsyncDataInterface.GenerateDocumentation();
            string doc = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PribeVelDocumentation.txt"));
            Assert.Contains("OB.Data\tframe#2", doc);
        }

        [Fact]
        public void ProgramFile_ProgramsTheBoxOrEndsInFailure()
        {
            Start();
            // Both temp files are deleted only after the last wait.
            string image = Path.GetTempFileName(), big = Path.GetTempFileName();
            // The 1000-byte image holds the byte values of 0 to 999 cut to their low byte, so it
            // wraps after 255.
            File.WriteAllBytes(image, Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());
            File.WriteAllBytes(big, new byte[70000]);
            Assert.True(CalvoroProgInterface.ProgramFile(TargetTypes.ControlBox, image, true));
            Wait<int>(progress => progress == 100);
            Wait<string>(m => m == "status: Programmming Succeded");
            // Waiting with an always-true condition takes the oldest queued status, so these two
            // asserts check that Started comes before OK.
            Assert.Equal(ProgramStatus.ProgrammingStarted, Wait<ProgramStatus>(s => true));
            Assert.Equal(ProgramStatus.ProgrammingOK, Wait<ProgramStatus>(s => true));
            CalvoroProgInterface.ProgramFile(TargetTypes.ControlBox, image + ".missing", true);
            Wait<string>(m => m == "status: An error occured during programming");
            // For a missing file the next status is Failed, with no Started before it.
            Assert.Equal(ProgramStatus.ProgrammingFailed, Wait<ProgramStatus>(s => true));
            CalvoroProgInterface.ProgramFile(TargetTypes.ControlBox, big, true);
            // The 70000-byte image is refused when the target is set into programming mode.
            Wait<string>(m => m == "status: Failed to set Target in programming mode");
            Assert.Equal(ProgramStatus.ProgrammingFailed, Wait<ProgramStatus>(s => true));
            File.Delete(image);
            File.Delete(big);
        }
    }

    public class PribeVelNoBoxTests : IbLinkTest
    {
        [Fact]
        public void Start_WithoutBox_FindsNoneAndWorksOffline()
        {
            // With no fixture, nothing answers on the link, so Start settles on NoDevices.
            Assert.Equal(ConnectionStatus.NoDevices, Start().Status);
            CalvoroAsyncConnectionInterface.WorkOffline(true);
            Wait<OpenbusConnectionInfo>(i => i.State == OpenbusConnectionStatus.Offline);
            Wait<ConnectionInfo>(i => i.Status == ConnectionStatus.Disconnected);
            // No map is loaded in this class, so the raw frame#2 address is used; offline, the
            // subscription still delivers data.
            CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.Continous, DataType.Openbus, new[] { "frame#2" });
            Wait<Dictionary<string, ulong>>(d => d.ContainsKey("frame#2"));
            CalvoroAsyncConnectionInterface.WorkOffline(false);
            Wait<ConnectionInfo>(i => i.Status == ConnectionStatus.NoDevices);
        }

        [Fact]
        public void ServiceData_ReplyAnsweredAgainAfterADamagedOne_ReplacesItsValue()
        {
            // File 1 is one single request, file 2 one collected request; with no box the requests are dropped.
            var service = new Service();
            // The keys are (file, offset) pairs: file 1 has one value, file 2 has two at offsets 0
            // and 1.
            service.Subscribe(new SortedDictionary<ServiceDataIndex, string>(new MyComparer())
                { { new ServiceDataIndex(1, 0), "A" }, { new ServiceDataIndex(2, 0), "B" }, { new ServiceDataIndex(2, 1), "C" } });
            var result = new Dictionary<string, ulong>();
            Assert.Equal(HandleDataResult.Parsed, service.HandleData("<Ser resp=\"data\" file=\"1\" offset=\"0\" range=\"1\">5</Ser>", ref result));
            // A damaged reply restarts the chain, so file 1 is answered again.
            service.HandleData("<Ser resp=\"data\" file=\"2\"", ref result);
            // The repeated reply for file 1 replaces 5 with 6 in the same result dictionary.
            Assert.Equal(HandleDataResult.Parsed, service.HandleData("<Ser resp=\"data\" file=\"1\" offset=\"0\" range=\"1\">6</Ser>", ref result));
            // ParsedDataReady comes once the last file is answered; range 2 fills offsets 0 and 1
            // with 7 and 8.
            Assert.Equal(HandleDataResult.ParsedDataReady, service.HandleData("<Ser resp=\"data\" file=\"2\" offset=\"0\" range=\"2\">7,8</Ser>", ref result));
            Assert.Equal((6UL, 7UL, 8UL), (result["A"], result["B"], result["C"]));
        }

        [Fact]
        public void LineParser_DropsNoiseAndDamagedLines()
        {
            var reader = new LineReader();
            Assert.Empty(reader.Add("noise<IB resp=\"ack\""));
            Assert.Equal(new[] { "<IB resp=\"ack\"/>" }, reader.Add("/>\r\n"));
            // A run longer than MaxLine is dropped. The next line comes out alone, so nothing of
            // the dropped run stays buffered.
            Assert.Empty(reader.Add(new string('x', LineReader.MaxLine + 1)));
            Assert.Equal(new[] { "<IB/>" }, reader.Add("<IB/>\r\n"));
            // A data reply whose device attribute is not a number is not handled.
            Assert.False(ConnectionFactory.Instance.HandleLine("<Ext resp=\"data\" device=\"x\"/>"));
            // A version reply with only a major number is reported as Corrupted.
            Assert.Equal(IB30Commands.ParseResult.Corrupted,
                IB30Commands.version_TryParse("<IB resp=\"version\" major=\"1\"/>", out _, out _, out _, out _, out _, out _, out _, out _));
        }
    }
}
