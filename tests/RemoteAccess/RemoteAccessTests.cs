/*
 * Runs the remote-access client end to end against a relay supplied by RemoteRelayFixture. The
 * client authorizes with an ID token, obtains a six-digit access code, opens a session and reads
 * registers. Connection states and data reach the test only through static events. The constructor
 * subscribes to them and records each one in a locked list, and the tests poll those lists with
 * WaitFor. ConnectAsync keeps the required order: start the handler, authorize, generate a code,
 * connect, then wait for Logged_In. Dispose removes subscriptions and configuration, waits for the
 * handler to stop and unsubscribes, so the next test starts from a stopped handler.
 */
using System.Diagnostics;
using System.Threading;
using GlobalCommunication;
using RemoteAcceessCommunication;

namespace Calvoro.Tests
{
    /// <summary>
    /// Remote access (001) through RemoteAccessInterface against the relay stand-in.
    /// </summary>
    public sealed class RemoteAccessTests : IClassFixture<RemoteRelayFixture>, IDisposable
    {
        private readonly RemoteRelayFixture _relay;
        /// <summary>
        /// Filled on the events' threads and read on the test thread, so every access goes through
        /// a lock on the list itself.
        /// </summary>
        private readonly List<ConnectionStatus> _states = new List<ConnectionStatus>();
        private readonly List<Dictionary<string, ulong>> _data = new List<Dictionary<string, ulong>>();

        public RemoteAccessTests(RemoteRelayFixture relay)
        {
            _relay = relay;
            RemoteAccessInterface.ConnectionStateChanged += OnConnectionStateChanged;
            DataCommunication.DataReady += OnDataReady;
        }

        public void Dispose()
        {
            RemoteAccessInterface.RemoveAllSubscribtions();
            RemoteAccessInterface.ClearConfiguration();
            // Blocks until the handler has stopped, so the next test's StartHandlerAsync does not
            // overlap with it.
            RemoteAccessInterface.StopHandlerAsync().Wait();
            RemoteAccessInterface.ConnectionStateChanged -= OnConnectionStateChanged;
            DataCommunication.DataReady -= OnDataReady;
        }

        [Fact]
        public async Task AccessCode_IsIssuedForAValidIdToken_AndARefusedTokenIsReported()
        {
            await RemoteAccessInterface.StartHandlerAsync();
            await RemoteAccessInterface.OneConnectAuthorize(_relay.ValidToken);
            RemoteAccessInfo info = await RemoteAccessInterface.GenerateRemoteAccessCode();

            Assert.NotNull(info);
            Assert.Matches("^[0-9]{6}$", info.AccessCode);
            // States() holds every state since this instance subscribed, so the whole sequence and
            // its order are checked.
            Assert.Equal(new[] { ConnectionStatus.ConnectingToCoCloud, ConnectionStatus.Authorized, ConnectionStatus.RemoteAccessInfoReceived }, States());

            // Three refused inputs: a malformed string, another token issued by the relay, and the
            // valid token with its last two characters replaced. For each,
            // GenerateRemoteAccessCode returns null and the latest state is
            // CoCloudAuthenticationFail.
            foreach (string refused in new[] { "not-a-token", _relay.IssueToken("tester@calvoro.com", -1), _relay.ValidToken.Substring(0, _relay.ValidToken.Length - 2) + "xx" })
            {
                await RemoteAccessInterface.OneConnectAuthorize(refused);
                Assert.Null(await RemoteAccessInterface.GenerateRemoteAccessCode());
                Assert.Equal(ConnectionStatus.CoCloudAuthenticationFail, States().Last());
            }
        }

        [Fact]
        public async Task Session_IsOpenedAndAuthorized_AndThePartnerClosingItIsReported()
        {
            RemoteAccessInfo info = await ConnectAsync();
            Assert.Equal(new[]
            {
                ConnectionStatus.ConnectingToCoCloud, ConnectionStatus.Authorized, ConnectionStatus.RemoteAccessInfoReceived,
                ConnectionStatus.RLICommunicationRunning, ConnectionStatus.CoCloudAuthentication, ConnectionStatus.Logged_In
            }, States());

            // The relay closes the session from the partner's side. Within 10 s the client must
            // report ConnectionClosedByPartner, and a new subscription is refused as NotConnected.
            _relay.CloseByPartner(info.AccessCode);
            Assert.True(WaitFor(() => States().Last() == ConnectionStatus.ConnectionClosedByPartner, 10000), string.Join(", ", States()));
            Assert.Equal(ParameterResult.NotConnected, RemoteAccessInterface.StartSubscribtion(SubscribtionMode.Replay, DataType.Register, new[] { "RaLevel" }));
        }

        [Fact]
        public async Task Subscriptions_DeliverTheBoxValues_OnceAndContinuously_UntilUnsubscribedOrBroken()
        {
            await ConnectAsync();
            RemoteAccessInterface.LoadConfiguration(RemoteRelayFixture.MapFile);

            // Once: the map's registers plus 60 addresses the box does not have; the batch and its
            // answer are then longer than one WebSocket message and travel in chunks.
            string[] unknown = Enumerable.Range(40, 60).Select(r => $"device#5.register#{r}").ToArray();
            string[] names = new[] { "RaPosition", "RaRunTime", "RaSerialNumber", "RaLevel" }.Concat(unknown).ToArray();
            Assert.Equal(ParameterResult.Success, RemoteAccessInterface.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, names));
            // A OneShot batch arrives as one DataReady carrying every requested name.
            Assert.True(WaitFor(() => DataCount() == 1, 10000), "no data");
            Dictionary<string, ulong> values = Data().Single();
            Assert.Equal(1234UL, values["RaPosition"]);
            Assert.Equal(0x12345678UL, values["RaRunTime"]);
            Assert.Equal(0x1122334455667788UL, values["RaSerialNumber"]);
            Assert.Equal(7UL, values["RaLevel"]);
            // Each unknown address comes back under its name plus "_errorCode" with 0x31 instead
            // of a value.
            Assert.All(unknown, name => Assert.Equal(0x31UL, values[name + "_errorCode"]));
            // After 1.5 s there is still only one delivery, which shows that OneShot does not
            // repeat.
            Thread.Sleep(1500);
            Assert.Equal(1, DataCount());

            // Continuously, until unsubscribed.
            string[] continuous = { "RaPosition", "RaLevel" };
            ClearData();
            Assert.Equal(ParameterResult.Success, RemoteAccessInterface.StartSubscribtion(SubscribtionMode.Replay, DataType.Register, continuous));
            // Three or more deliveries show that Replay keeps reading.
            Assert.True(WaitFor(() => DataCount() >= 3, 10000), "continuous data stopped at " + DataCount());
            Assert.All(Data(), d => Assert.Equal(7UL, d["RaLevel"]));
            RemoteAccessInterface.StopSubscribtion(continuous);
            AssertNoMoreData();

            // Continuously, until the read is broken.
            ClearData();
            Assert.Equal(ParameterResult.Success, RemoteAccessInterface.StartSubscribtion(SubscribtionMode.Replay, DataType.Register, continuous));
            Assert.True(WaitFor(() => DataCount() >= 2, 10000), "continuous data stopped at " + DataCount());
            // BreakReadData stops delivery but keeps the session: the last state is still
            // Logged_In.
            await RemoteAccessInterface.BreakReadData();
            AssertNoMoreData();
            Assert.Equal(ConnectionStatus.Logged_In, States().Last());
        }

        private async Task<RemoteAccessInfo> ConnectAsync()
        {
            await RemoteAccessInterface.StartHandlerAsync();
            await RemoteAccessInterface.OneConnectAuthorize(_relay.ValidToken);
            RemoteAccessInfo info = await RemoteAccessInterface.GenerateRemoteAccessCode();
            Assert.NotNull(info);
            await RemoteAccessInterface.ConnectToRemoteDevice(info);
            Assert.True(WaitFor(() => States().Contains(ConnectionStatus.Logged_In), 10000), string.Join(", ", States()));
            return info;
        }

        /// <summary>Waits for a read still under way, then expects no data for 1.5 s.</summary>
        private void AssertNoMoreData()
        {
            // The first second lets a read already under way arrive before the list is cleared, so
            // only data in the following 1.5 s counts.
            Thread.Sleep(1000);
            ClearData();
            Thread.Sleep(1500);
            Assert.Equal(0, DataCount());
        }

        private void OnConnectionStateChanged(ConnectionInfo info)
        {
            lock (_states) _states.Add(info.Status);
        }

        /// <summary>Other parts hand data to the same hub, so only this map's data counts.</summary>
        private void OnDataReady(Dictionary<string, ulong> data)
        {
            // A batch counts if any key starts with "Ra", so the mixed OneShot batch, with its
            // device# error keys, is kept whole.
            if (data.Keys.Any(k => k.StartsWith("Ra")))
                lock (_data) _data.Add(data);
        }

        private ConnectionStatus[] States()
        {
            lock (_states) return _states.ToArray();
        }

        private Dictionary<string, ulong>[] Data()
        {
            lock (_data) return _data.ToArray();
        }

        private int DataCount() => Data().Length;

        private void ClearData()
        {
            lock (_data) _data.Clear();
        }

        /// <summary>
        /// Polls every 50 ms. It returns false only once more than ms has passed with the condition
        /// still false, and the condition is checked before each timeout test.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int ms)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
