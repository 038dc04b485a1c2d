using System;
using System.Collections.Generic;
using PribeVel.Connection;
using log4net;

namespace PribeVel
{
    /// <summary>
    /// Maps logical parameter names to service-data registers (file and offset) and reads or clears
    /// them through Service. Data and answers go through the base class.
    /// </summary>
    internal class ServiceRequestHandler : RequestHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceRequestHandler));

        /// <summary>
        /// Caches name-to-register mappings; names not yet present must parse as
        /// "file#F.offset#O.range#R".
        /// </summary>
        public Dictionary<string, ServiceDataIndex> DataMap = new Dictionary<string, ServiceDataIndex>();

        private readonly SortedDictionary<ServiceDataIndex, string> subscribtion = new SortedDictionary<ServiceDataIndex, string>(new MyComparer());

        public ServiceRequestHandler()
        {
            DataProvider = new Service();
            Signature = "Service";
        }

        public override bool HasSubscription()
        {
            return subscribtion.Count > 0;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            subscribtion.Clear();
        }

        public override bool Subscribe(SubscribtionState subscribeState, string[] parameters)
        {
            foreach (string param in parameters)
            {
                ServiceDataIndex index = Find(param, "Subscribtion");
                if (index == null) return false;
                // A copy: Service widens the first key of each file to the range it requests.
                subscribtion[new ServiceDataIndex(index.File, index.Offset, index.Range)] = param;
            }
            if (subscribtion.Count == 0) return false;
            State = RequestState.Get;
            SubscribtionMode = subscribeState;
            (DataProvider as Service).Subscribe(subscribtion);
            return true;
        }

        public override void ResumeSubscribtion()
        {
            if (subscribtion.Count > 0)
            {
                State = RequestState.Get;
                (DataProvider as Service).Subscribe(subscribtion);
            }
        }

        public override string GetAddressAsString(string parameter)
        {
            if (DataMap.ContainsKey(parameter)) return DataMap[parameter].RepresentAsString();
            return "Unknown parameter: " + parameter;
        }

        /// <summary>
        /// Clears each named register; the values are not used. False if a name is unknown.
        /// </summary>
        public override bool Set(Dictionary<string, uint> indexes)
        {
            bool res = true;
            foreach (KeyValuePair<string, uint> index in indexes) res &= Set(index.Key, index.Value);
            return res;
        }

        public override bool Set(string parameter, uint value)
        {
            ServiceDataIndex index = Find(parameter, "Set");
            return index != null && (DataProvider as Service).ClearData(index, value);
        }

        private ServiceDataIndex Find(string parameter, string action)
        {
            if (DataMap.ContainsKey(parameter)) return DataMap[parameter];
            try
            {
                DataMap.Add(parameter, new ServiceDataIndex(parameter));
                return DataMap[parameter];
            }
            catch (Exception)
            {
                string msg = string.Format("{0} failed to find logical parameter name for service data {1}", action, parameter);
                ConnectionFactory.Instance.UpdateStatus(msg);
                Log.Error(msg);
                return null;
            }
        }
    }
}
