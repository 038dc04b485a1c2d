/*
 * Runs the application's Context over the cable link to a simulated host box set up through
 * HostApp and HostLink, and checks what reaches the page and the link. RecordingPage stands in for
 * a tab page, queuing each data map and counting vitals so a test can wait on them. Context hands
 * data and vitals to its active page, so each test sets its own page as active before subscribing
 * or signalling vitals.
 */
using System.Collections.Concurrent;
using System.Threading;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;

namespace Calvoro.Tests
{
    /// <summary>A page that records what Context hands it.</summary>
    public class RecordingPage : BaseTabPage
    {
        public readonly BlockingCollection<Dictionary<string, ulong>> Data = new BlockingCollection<Dictionary<string, ulong>>();
        public int Vitals;

        protected override void handleDataReady(Dictionary<string, ulong> datamap) => Data.Add(datamap);

        /// <summary>
        /// Interlocked, since the count is read by SpinUntil in the test while it may be raised
        /// from elsewhere.
        /// </summary>
        public override void VitalsReceived() => Interlocked.Increment(ref Vitals);

        public void Stop() => StopSubscribtion();
    }

    /// <summary>
    /// Context on the LCI cable to the simulated box: start, restart, stop and change of the
    /// communication type with the events the window listens to; the active page's subscriptions and writes reach the
    /// link; vitals received and not received.
    /// </summary>
    public sealed class ContextTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();
        private readonly HostLink _link;

        public ContextTests()
        {
            try
            {
                _link = new HostLink(_app);
            }
            catch
            {
                // xUnit never calls Dispose when the constructor throws, so the app is disposed
                // here before rethrowing.
                _app.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // The link is disposed before the app it was built on.
            _link.Dispose();
            _app.Dispose();
        }

        [Fact]
        public void ChangeCommunicationType_StoresTypeInOptions_AndRestarts()
        {
            var context = _link.Context;
            Assert.Equal(CommunicationTypeEnum.Cable, context.CommunicationType);
            // Stored by name (Cable shares its value with LCI), read back with Enum.Parse.
            Assert.Equal(CommunicationTypeEnum.Cable, (CommunicationTypeEnum)Enum.Parse(typeof(CommunicationTypeEnum), context.Options.CommunicationType.Value));
            Assert.True(context.Options.IsDirty);
            int edited = 0;
            context.Options.Edited += () => edited++;

            // Changing to the type already in use still counts as one edit of Options.
            context.ChangeCommunicationType(CommunicationTypeEnum.Cable);
            Assert.Equal(1, edited);
            _link.Connected();

            context.RestartCommunication();
            _link.Connected();
            context.AuthorizeLocal();
            // Local authorization is expected to end in CommutationRefreshAuthorization, both as
            // an event and as Context's current status.
            Assert.True(_link.WaitFor(ConnectionStatus.CommutationRefreshAuthorization));
            Assert.Equal(ConnectionStatus.CommutationRefreshAuthorization, context.ConnectionInfo.Status);
        }

        [Fact]
        public void ActivePage_SubscriptionsAndWritesReachTheLink()
        {
            var context = _link.Context;
            var page = new RecordingPage();
            context.ActiveTabPage = page;
            page.ActiveView = true;

            Assert.Equal(ParameterResult.Ok, context.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "HOSTBOX.System.Uptime" }));
            Assert.True(page.Data.TryTake(out var data, 20000));
            Assert.True(data["HOSTBOX.System.Uptime"] >= 100);

            // A page write goes through Context to the box.
            page.SetParameterDifferentType(DataType.Register, "HOSTBOX.Setting.Speed", 11);
            // The box names the setting without the HOSTBOX prefix that the page uses.
            Assert.True(SpinWait.SpinUntil(() => _link.Read("Setting.Speed") == 11, 10000));

            // The page stops its subscription: Context drops the link's subscriptions.
            context.StartSubscribtion(SubscribtionMode.Continous, DataType.Register, new[] { "HOSTBOX.System.Uptime" });
            // The subscription is confirmed live again before Stop, so the silence afterwards can
            // only come from Stop.
            Assert.True(page.Data.TryTake(out _, 10000));
            page.Stop();
            // Deliveries already on the way may still come in after Stop; waiting and then
            // draining leaves only later ones, and 2 s without any shows the subscription ended.
            Thread.Sleep(1500);
            while (page.Data.TryTake(out _)) { }
            Assert.False(page.Data.TryTake(out _, 2000));
            page.ActiveView = false;
        }

        [Fact]
        public void Vitals_ReceivedReachThePage_NotReceivedStopsTheLink()
        {
            var context = _link.Context;
            var page = new RecordingPage();
            context.ActiveTabPage = page;
            Context.VitalsReceived();
            Assert.True(SpinWait.SpinUntil(() => page.Vitals == 1, 5000));

            // Old statuses are drained so WaitFor can only match a status raised after vitals go
            // missing.
            while (_link.States.TryTake(out _)) { }
            Context.VitalsNotReceived();
            Assert.True(_link.WaitFor(ConnectionStatus.NotSupported, 5000));
            Assert.Equal(ConnectionStatus.NotSupported, context.ConnectionInfo.Status);
            // Once vitals are missing the link is stopped, so subscriptions are no longer
            // accepted.
            Assert.NotEqual(ParameterResult.Ok, context.StartSubscribtion(SubscribtionMode.OneShot, DataType.Register, new[] { "HOSTBOX.System.Uptime" }));
        }
    }
}
