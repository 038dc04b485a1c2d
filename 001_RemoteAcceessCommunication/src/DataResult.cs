/*
 * The JSON shape of a batch response. ReceiveMessages deserializes CommandsListResponseData into
 * BatchDataResponse, whose results pair each request name with its response data string.
 */
namespace RemoteAcceessCommunication
{
    public class RequestInResponse
    {
        public string name { get; set; }
    }

    public class ResponseData
    {
        public string data { get; set; }
    }

    public class DataResult
    {
        public RequestInResponse request { get; set; }

        public ResponseData response { get; set; }
    }

    public class BatchDataResponse
    {
        public DataResult[] results { get; set; }
    }
}
