/*
 * Holds what the subscription scheduler service is given: a snapshot array of requests and the
 * controller's context, with ServiceType reporting the matching scheduler type.
 */
using System;
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    internal class PJ2SubscriptionSchedulerContext<U, D>(  ) : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType => typeof(PJ2SubscriptionScheduler<U, D>);
        public PJ2Request<U>[] _requestsListSnapshot { get; set; }
        public IServiceContext _controllerContext { get; set; }
    }
}
