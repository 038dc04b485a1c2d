/*
 * Contract for a parameter data source: callers set the data type, subscription mode and parameter
 * names, start a subscription, and receive name-to-value maps through DataReady; it also writes
 * single parameters, named value sets and power requests.
 */
using System;
using System.Collections.Generic;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IDataProvider
    {
        DataType ParameterDataType { get; set; }

        // ReSharper disable once InconsistentNaming
        SubscribtionMode? SubscriptionMode { get; set; }

        string[] SubscriptionParameters { get; set; }

        event Action<Dictionary<string, ulong>> DataReady;

        void StartSubscription(object sender, EventArgs e);

        void StopSubscribtion();

        void BreakReadData();

        bool SetParameter(string parameter, uint value);

        bool LCIWriteData(string name, Dictionary<string, uint> data);

        void SetPowerRequest(bool powerRequest);

    }
}
