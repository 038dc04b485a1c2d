/*
 * Contract for a device data source: callers set the data type, subscription mode and parameter
 * names, start a subscription, and receive values through DataReady as a name-to-value map.
 */
using GlobalCommunication;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IDataProvider
    {
        DataType ParameterDataType { get; set; }
        SubscribtionMode? SubscriptionMode { get; set; }
        string[] SubscriptionParameters { get; set; }

        event Action<Dictionary<string, ulong>> DataReady;

        /// <summary>
        /// Has the event-handler signature, so it can be attached directly to an EventHandler
        /// event.
        /// </summary>
        void StartSubscription(object sender, EventArgs e);
        void StopSubscribtion();
        void BreakReadData();
        bool SetParameter(string parameter, uint value);
        bool LCIWriteData(string name, Dictionary<string, uint> data);
        void SetPowerRequest(bool powerRequest);
    }
}
