/*
 * Describes a source of subscribed parameter data. Callers set the data type, an optional
 * subscription mode and the parameter names, then start or stop the subscription. Values arrive
 * through DataReady as a dictionary from name to value. The interface also exposes writes of a
 * single parameter, of a named data block and of a power request.
 */
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;

using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IDataProvider
    {
        event Action<Dictionary<string, ulong>> DataReady;

        GlobalCommunication.DataType ParameterDataType { get; set; }

        /// <summary>
        /// Nullable, so null is a legal value that every reader of this property has to handle.
        /// </summary>
        GlobalCommunication.SubscribtionMode? SubscriptionMode { get; set; }

        string[] SubscriptionParameters { get; set; }

        /// <summary>
        /// Has the standard EventHandler signature, so it can be attached directly as the handler
        /// of any ordinary event.
        /// </summary>
        void StartSubscription(object sender, EventArgs e);

        void StopSubscribtion();

        void BreakReadData();

        /// <summary>
        /// Reports success as a bool; the value written is a 32-bit unsigned integer, while
        /// DataReady delivers 64-bit values.
        /// </summary>
        bool SetParameter(string parameter, uint value);

        bool LCIWriteData(string name, Dictionary<string, uint> data);

        void SetPowerRequest(bool powerRequest);
    }
}
