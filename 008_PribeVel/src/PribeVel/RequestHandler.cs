using GlobalCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVel
{
    /// <summary>
    /// A parameter name paired with a 32-bit value to write.
    /// </summary>
    internal struct DataPair
    {
        public string Parameter;
        public uint Value;

        public DataPair(string iParameter, uint iValue)
        {
            Parameter = iParameter;
            Value = iValue;
        }
    }

    /// <summary>
    /// The request handling class.
    /// </summary>
    internal class RequestHandler
    {
        /// <summary>
        /// Collects parsed values across HandleData calls until the provider reports a full set.
        /// </summary>
        protected Dictionary<string, ulong> ResultData = new Dictionary<string, ulong>();
        /// <summary>
        /// The current request handler state.
        /// </summary>
        protected RequestState State;
        /// <summary>
        /// Possible states
        /// </summary>
        protected enum RequestState
        {
            Idle = 0,
            Set,
            Get
        }

        /// <summary>
        /// Possible subscribtion modes.
        /// </summary>
        public enum SubscribtionState
        {
            None,
            Continous,
            OneShot
        }

        /// <summary>
        /// The current data subscribtion mode.
        /// </summary>
        protected SubscribtionState SubscribtionMode;

        /// <summary>
        /// The Data provider to use.
        /// </summary>
        public IDataProtocol DataProvider;
        /// <summary>
        /// Signature of connection.
        /// </summary>
        public string Signature = "Unknown";
        /// <summary>
        /// Constructor.
        /// </summary>
        public RequestHandler()
        {
        }

        public virtual event HandleDataFromIB DataEvent;
        public virtual event HandleResponseFromIB ResponseEvent;
        public virtual event HandleResumeSubscribtionPhysical ResumeSubscribtionPhysicalEvent;

        /// <summary>
        /// Simulate subscribtion.
        /// </summary>
        public virtual void SimulateData()
        {
        }
        /// <summary>
        /// Subscribes to one or more parameters.
        /// </summary>
        /// <param name="subscribeState">Subscribtion mode.</param>
        /// <param name="parameters">Parameters to subscribe upon.</param>
        /// <returns>True when successfull.</returns>
        public virtual bool Subscribe(SubscribtionState subscribeState, string[] parameters)
        {
            return false;
        }

        public virtual bool HasSubscription()
        {
            return true;
        }

        /// <summary>
        /// Sets State to Idle and drops every provider subscription, whichever subscriber it
        /// belongs to.
        /// </summary>
        public void PauseSubscribtion()
        {
            State = RequestState.Idle;
            DataProvider.UnsubscribeAll();
        }

        public virtual void ResumeSubscribtion()
        {
        }

        /// <summary>
        /// Handle responses from CIM.
        /// </summary>
        /// <param name="data">String representing received data.</param>
        /// <returns>True when some meaningfull XML was parsed.</returns>
        public virtual bool HandleResponse(string data)
        {
            ResponseType type = DataProvider.HandleResponse(data);
            if (type != null)
            {
                if (ResponseEvent != null)
                {
                    ResponseEvent(type);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Handle data from CIM.
        /// </summary>
        /// <param name="data">String representing received data.</param>
        /// <returns>True when some meaningfull XML was parsed.</returns>
        public virtual bool HandleData(string data)
        {
            HandleDataResult result = DataProvider.HandleData(data, ref ResultData);
            if (result == HandleDataResult.ParsedDataReady)
            {
                if (DataEvent != null)
                {
                    DataEvent(new Dictionary<string, ulong>(ResultData));
                    ResultData.Clear();
                }

                // A one-shot subscription ends after its first complete data set; a continuous one
                // is restored.
                if (SubscribtionMode == SubscribtionState.OneShot)
                    Unsubscribe();
                else
                {
                    // Fixed 100 ms wait before the subscription is restored.
                    System.Threading.Thread.Sleep(100);
                    DataProvider.RestoreSubscribtion();
                }
            }
            return (result != HandleDataResult.NotParsed);
        }
        /// <summary>
        /// Remove a subscription.
        /// </summary>
        public virtual void Unsubscribe()
        {
            // Provider subscriptions are left in place while a write is in progress.
            if (State != RequestState.Set)
                DataProvider.UnsubscribeAll();
            // Discards partial data so a later subscription starts from an empty set.
            ResultData.Clear();
        }

        public virtual string GetAddressAsString(string parameter)
        {
            return "NotImplemented";
        }

        /// <summary>
        /// Use ths set function to set one or more ExtendedOpenbus parameters.
        /// </summary>
        /// <param name="indexes">A dictionary containing parameter names and values.</param>
        /// <returns>Result of set.</returns>
        public virtual bool Set(Dictionary<string, uint> indexes)
        {
            return false;
        }

        /// <summary>
        /// Use ths set function to set single ExtendedOpenbus parameter.
        /// </summary>
        /// <param name="indexes">parameters name and value.</param>
        /// <returns>Result of set.</returns>
        public virtual bool Set(string parameter, uint value)
        {
            return false;
        }
    }
}
