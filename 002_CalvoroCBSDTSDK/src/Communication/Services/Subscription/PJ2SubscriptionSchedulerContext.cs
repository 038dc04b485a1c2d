/*
 * Carries state for a PJ2SubscriptionScheduler<U, D>: a snapshot array of its requests and the
 * context of its controlling service.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    internal class PJ2SubscriptionSchedulerContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType => typeof(PJ2SubscriptionScheduler<U, D>);
        public PJ2Request<U>[] _requestsListSnapshot { get; set; }
        public IServiceContext _controllerContext { get; set; }
    }
}
