using Calvoro.CB.SDT.SDK.Communication.Business;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    /// <summary>
    /// Defined the Subscribtion mode
    /// </summary>
    public enum SDTSubscriptionMode
    {
        /// <summary>
        /// The mode is ont shot.
        /// The subscribtion only last one request.
        /// </summary>
        OneShot,
        /// <summary>
        /// The mosde is continoues
        /// The subscribtion is continues till it is stopped.
        /// </summary>
        Continuous
    }
}
