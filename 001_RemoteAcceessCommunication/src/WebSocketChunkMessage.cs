/*
 * One chunk of a split message: id, index, total count and data.
 */
namespace RemoteAcceessCommunication
{
    public class WebSocketChunkMessage
    {
        public string messageId { get; set; }

        public int chunkIndex { get; set; }

        public int chunksTotal { get; set; }

        public string chunkData { get; set; }
    }
}
