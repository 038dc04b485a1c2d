/*
 * Holds the saved state of a SubscriptionService: a snapshot of its queued accumulators and the
 * accumulator in progress, with ServiceType naming the generic service that state belongs to.
 */
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    class SubscriptionServiceContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType => typeof(SubscriptionService<U,D>);
        public SubscriptionAccumulator<U, D>[] _subscriptionQueueSnapshot { get; set; }
        public SubscriptionAccumulator<U, D> _currentSnapshot { get; set; }
    }
}
