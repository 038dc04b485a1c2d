/*
 * Builds a batch read request from a subscription mode and a request list. Single mode gives
 * executionType "once" and any other mode gives "continuously". responseBatchSize is the list
 * count, so three requests in Single mode give "once" and 3.
 */
namespace RemoteAcceessCommunication
{
    using System.Collections.Generic;
    using System.Linq;
    using GlobalCommunication;

    public class BatchDataRequest
    {
        public BatchDataRequest(SubscribtionMode currentMode, List<Request> currentParamList)
        {
            this.executionType = "continuously";
            if (currentMode == SubscribtionMode.Single)
            {
                this.executionType = "once";
            }

            this.requests = currentParamList.ToArray();
            this.responseBatchSize = (uint)currentParamList.Count();
        }

        public string executionType { get; set; }

        public uint responseBatchSize { get; set; }

        public Request[] requests { get; set; }
    }
}
