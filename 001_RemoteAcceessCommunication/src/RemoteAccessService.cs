/*
 * Links a program to a cloud relay: HTTP posts, each carrying the id token, fetch an access code
 * and the answer to a challenge, and a WebSocket built from the same base address carries the
 * session. Outgoing text goes through SendText, which holds one lock per message and splits long
 * text into chunks. ReceiveMessage reads frames and joins chunks back into whole JSON documents.
 * Batch read responses are handed in through DataListResponseRecieved into a bounded queue, which
 * ReceiveDataListPacket drains and decodes. SetCurrentDeviceInfo sets the device type and sw that
 * each later batch request carries.
 */
namespace RemoteAcceessCommunication
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.WebSockets;
    using System.Text;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using GlobalCommunication;
    using LCICommunicationInterface;
    using Calvoro.CB.SDT.Utils;

    /// <summary>
    /// The link to the cloud relay at Properties.Settings.RelayBaseAddress. Over HTTP, with the id
    /// token as bearer token: POST api/accesscode gives the access code, POST api/authorization the
    /// answer to the box's challenge. The session is a WebSocket at session?accessCode=…; each
    /// WebSocket message is one message as JSON text, or one WebSocketChunkMessage when the text is
    /// longer than MaxMessageLength. A batch read result carries the box's UDS response as hex, in
    /// the LCI cable's frame layout, so UdsResponse decodes it.
    /// </summary>
    internal class RemoteAccessService
    {
        /// <summary>
        /// Counts UTF-16 characters (text.Length), not bytes, and applies to the text before it is
        /// wrapped as a chunk, so a chunk frame is longer than this.
        /// </summary>
        private const int MaxMessageLength = 4096;
        /// <summary>
        /// One deadline for the whole wait in ReceiveDataListPacket, not a limit per poll.
        /// </summary>
        private const int ResponseTimeoutMs = 5000;

        /// <summary>
        /// Used only to read relay answers, so their field names match whatever their case.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Applies to every PostAsync; a timeout throws, and the callers' catch blocks turn that
        /// into NetworkError or null.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Keeps each message's frames together: the lock is held until the last chunk is sent, so
        /// two senders never interleave their frames.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Chunks received so far, by messageId.
        /// </summary>
        private readonly Dictionary<string, string[]> _chunks = new Dictionary<string, string[]>();

        /// <summary>
        /// Batch read responses not yet taken by ReceiveDataListPacket. A continuous batch keeps
        /// coming while nobody reads, so only the newest MaxQueuedResponses are kept.
        /// </summary>
        private readonly BlockingCollection<BatchDataResponse> _dataListResponses = new BlockingCollection<BatchDataResponse>();
        /// <summary>
        /// After each Add beyond this count the oldest entries are dropped, since the default queue
        /// of a BlockingCollection hands out items first-in, first-out.
        /// </summary>
        private const int MaxQueuedResponses = 100;

        /// <summary>
        /// Replaced by EstablishConnection and set to null by Dispose; readers copy it to a local
        /// first, so a swap between the check and the use cannot leave them on null.
        /// </summary>
        private ClientWebSocket _webSocket;
        /// <summary>
        /// Zero, with _sw null, until SetCurrentDeviceInfo is called; batch requests carry whatever
        /// values are set at the time they are sent.
        /// </summary>
        private uint _deviceTypeId;
        private string _sw;

        public bool IsConnected
        {
            get
            {
                // Reads the field once so the null check and the State read see the same socket;
                // only Open counts, so a socket that is closing already reads as not connected.
                ClientWebSocket socket = _webSocket;
                return socket != null && socket.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// Asks the relay for an access code. 401 means the relay refused the token, 403 that it
        /// denies remote access; any other failure answer is a cloud error, and no answer at all a
        /// network error.
        /// </summary>
        public async Task<(CommunicationResultEnum, RemoteAccessInfo)> GetAccessCode(string idToken)
        {
            try
            {
                // With no body the request still carries "{}" as JSON.
                using (HttpResponseMessage response = await PostAsync("api/accesscode", idToken, null))
                {
                    // The body is read before the status check so that a refusal can log the
                    // relay's text.
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        SDTLoggerBase.Debug($"RemoteAccess: access code refused, {(int)response.StatusCode} {text}");
                        // For example 401 gives AuthenticationFail, 403 ConnectionFail and 500
                        // ConnectionClosed.
                        return (ResultOf(response.StatusCode), null);
                    }

                    // A body that is not valid JSON throws here and ends in the catch, so it also
                    // reports NetworkError.
                    return (CommunicationResultEnum.Success, JsonSerializer.Deserialize<RemoteAccessInfo>(text, JsonOptions));
                }
            }
            catch (Exception ex)
            {
                SDTLoggerBase.Error("RemoteAccess: access code request failed", ex);
                // This also covers an unset RelayBaseAddress, since RelayAddress throws inside
                // PostAsync.
                return (CommunicationResultEnum.NetworkError, null);
            }
        }

        /// <summary>
        /// Returns the relay's Base64 answer to the challenge, or null when there is none.
        /// </summary>
        public async Task<string> GetAuthorizationResponse(string idToken, string sw, string challenge)
        {
            try
            {
                // The anonymous object is serialized with its property names as written:
                // {"challenge":…,"sw":…}.
                using (HttpResponseMessage response = await PostAsync("api/authorization", idToken, new { challenge, sw }))
                {
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        SDTLoggerBase.Debug($"RemoteAccess: authorization refused, {(int)response.StatusCode} {text}");
                        return null;
                    }

                    // A body without challengeResponse yields null, the same as a refusal.
                    return JsonSerializer.Deserialize<JSONChallengeResponse>(text, JsonOptions).challengeResponse;
                }
            }
            catch (Exception ex)
            {
                SDTLoggerBase.Error("RemoteAccess: authorization request failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the session for the access code from GetAccessCode; it returns true only when the
        /// connect finishes within 10 seconds.
        /// </summary>
        public async Task<bool> EstablishConnection(RemoteAccessInfo info)
        {
            if (string.IsNullOrEmpty(info?.AccessCode))
            {
                return false;
            }

            try
            {
                // EscapeDataString keeps characters such as '&' or '+' in the code from breaking
                // the query.
                var address = new UriBuilder(RelayAddress("session")) { Query = "accessCode=" + Uri.EscapeDataString(info.AccessCode) };
                // An https base gives wss; any other scheme gives ws.
                address.Scheme = address.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
                // Any previous session is disposed before the new socket replaces it; after a
                // failed connect the field holds the failed socket, and IsConnected reads false.
                _webSocket?.Dispose();
                _webSocket = new ClientWebSocket();
                using (var timeout = new CancellationTokenSource(10000))
                {
                    await _webSocket.ConnectAsync(address.Uri, timeout.Token);
                }

                return true;
            }
            catch (Exception ex)
            {
                SDTLoggerBase.Error("RemoteAccess: session could not be opened", ex);
                return false;
            }
        }

        /// <summary>
        /// Waits for the next whole message; chunks are joined first. Returns null once the session
        /// has ended.
        /// </summary>
        public async Task<JsonDocument> ReceiveMessage()
        {
            string text;
            // Frames that cannot be used are skipped by continuing the loop; only the end of the
            // session leaves it.
            while ((text = await ReceiveText()) != null)
            {
                JsonDocument document;
                try
                {
                    document = JsonDocument.Parse(text);
                }
                catch (JsonException ex)
                {
                    SDTLoggerBase.Error("RemoteAccess: message is no JSON", ex);
                    continue;
                }

                // Only an object root with a chunkData property counts as a chunk; anything else,
                // arrays included, is returned as it is, and the caller must dispose it.
                if (document.RootElement.ValueKind != JsonValueKind.Object || !document.RootElement.TryGetProperty("chunkData", out _))
                {
                    return document;
                }

                // Read without JsonOptions, so the chunk's field names are matched with their
                // case; the wrapper document is disposed once the chunk is copied out.
                WebSocketChunkMessage chunk = JsonSerializer.Deserialize<WebSocketChunkMessage>(document.RootElement);
                document.Dispose();
                // Null until every index of that messageId has arrived, so the loop reads on.
                string whole = AddChunk(chunk);
                if (whole != null)
                {
                    return JsonDocument.Parse(whole);
                }
            }

            return null;
        }

        public async Task SendEventMessage(RemoteAccessMessage message)
        {
            // Serializing with the runtime type writes the properties of a derived message too;
            // with only the declared type, just RemoteAccessMessage's three properties would go
            // out.
            await SendText(JsonSerializer.Serialize(message, message.GetType()));
        }

        public async Task SendDataMessage(RemoteAccessDataMessage message)
        {
            await SendText(JsonSerializer.Serialize(message));
        }

        /// <summary>
        /// Sends the batch as CommandsListRequestData, with the device info from the challenge.
        /// </summary>
        public async Task SendDataListRequest(BatchDataRequest request)
        {
            // Responses to an earlier batch are no longer wanted.
            while (_dataListResponses.TryTake(out _))
            {
            }

            // Carries the device type and sw as last set by SetCurrentDeviceInfo.
            await SendDataMessage(new RemoteAccessDataMessage("CommandsListRequestData", "Data", null, _deviceTypeId, _sw, request));
        }

        public void SetCurrentDeviceInfo(uint deviceTypeId, string sw)
        {
            _deviceTypeId = deviceTypeId;
            _sw = sw;
        }

        /// <summary>
        /// Only logs the answer; nothing is queued or returned.
        /// </summary>
        public void CustomCommandResponseRecieved(CustomCommandUdsData data)
        {
            SDTLoggerBase.Debug($"RemoteAccess: custom command {data.command} answered {data.commandResult}");
        }

        public void DataListResponseRecieved(BatchDataResponse response)
        {
            _dataListResponses.Add(response);
            // Example: the 101st response is added, Count 101 > 100, so one TryTake removes the
            // oldest. The TryTake in the condition ends the loop if a reader empties the queue at
            // the same time.
            while (_dataListResponses.Count > MaxQueuedResponses && _dataListResponses.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Waits for the response to the current batch: the first one that holds firstParamName.
        /// Its results from firstParamName on, at most paramCount of them, are decoded; a result the
        /// box refused is given as value 0 plus its error code (the UDS negative response code, or
        /// ERR_COMMUNICATING_WITH_DEVICE for an unreadable answer). Ends with RESULT_BREAK when the
        /// token is cancelled and with ERR_COMMUNICATING_WITH_DEVICE when the session ends or no
        /// response comes within ResponseTimeoutMs.
        /// </summary>
        public (Dictionary<string, ulong[]> dataResult, CommunicationResultEnum theResult, Dictionary<string, int> errorCodes) ReceiveDataListPacket(CancellationToken token, int paramCount, string firstParamName)
        {
            var dataResult = new Dictionary<string, ulong[]>();
            var errorCodes = new Dictionary<string, int>();
            // With no parameters asked for, the method answers at once with empty results instead
            // of waiting.
            if (paramCount == 0)
            {
                return (dataResult, CommunicationResultEnum.Success, errorCodes);
            }

            DateTime deadline = DateTime.UtcNow.AddMilliseconds(ResponseTimeoutMs);
            try
            {
                while (IsConnected && DateTime.UtcNow < deadline)
                {
                    // Polls in 200 ms steps so the deadline and IsConnected are checked again;
                    // cancelling the token makes TryTake throw, which gives RESULT_BREAK.
                    if (!_dataListResponses.TryTake(out BatchDataResponse response, 200, token))
                    {
                        continue;
                    }

                    DataResult[] results = response.results ?? new DataResult[0];
                    // A response without firstParamName has already been taken from the queue and
                    // is dropped here.
                    int first = Array.FindIndex(results, r => r?.request?.name == firstParamName);
                    if (first < 0)
                    {
                        continue;
                    }

                    // Example: results A, B, C, D with firstParamName B and paramCount 2 decode B
                    // and C; if fewer results remain, fewer are decoded.
                    foreach (DataResult result in results.Skip(first).Take(paramCount))
                    {
                        Decode(result, dataResult, errorCodes);
                    }

                    // Success even when some results ended in errorCodes.
                    return (dataResult, CommunicationResultEnum.Success, errorCodes);
                }
            }
            catch (OperationCanceledException)
            {
                return (dataResult, CommunicationResultEnum.RESULT_BREAK, errorCodes);
            }

            return (dataResult, CommunicationResultEnum.ERR_COMMUNICATING_WITH_DEVICE, errorCodes);
        }

        public void Dispose()
        {
            // The field is cleared before the abort, so IsConnected and ReceiveText already see no
            // socket while it shuts down.
            ClientWebSocket socket = _webSocket;
            _webSocket = null;
            socket?.Abort();
            socket?.Dispose();
            _httpClient.Dispose();
        }

        private static Uri RelayAddress(string path)
        {
            string address = Properties.Settings.Default.RelayBaseAddress;
            if (string.IsNullOrEmpty(address))
            {
                throw new InvalidOperationException("No remote access relay is set (setting RelayBaseAddress).");
            }

            // Without the trailing slash the last segment of the base would be replaced: a base
            // ending in "/relay" with "api/accesscode" would lose "relay".
            return new Uri(new Uri(address.EndsWith("/") ? address : address + "/"), path);
        }

        private async Task<HttpResponseMessage> PostAsync(string path, string idToken, object body)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, RelayAddress(path)))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
                request.Content = new StringContent(body == null ? "{}" : JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                // The request is disposed once the response has arrived; the response belongs to
                // the caller's using block.
                return await _httpClient.SendAsync(request);
            }
        }

        private static CommunicationResultEnum ResultOf(HttpStatusCode status)
        {
            switch (status)
            {
                case HttpStatusCode.Unauthorized:
                    return CommunicationResultEnum.AuthenticationFail;
                case HttpStatusCode.Forbidden:
                    return CommunicationResultEnum.ConnectionFail;
                default:
                    return CommunicationResultEnum.ConnectionClosed;
            }
        }

        /// <summary>
        /// Reads one whole WebSocket message as text; null when the session is closed or broken.
        /// A close from the relay is answered.
        /// </summary>
        private async Task<string> ReceiveText()
        {
            ClientWebSocket socket = _webSocket;
            if (socket == null)
            {
                return null;
            }

            // A message longer than the buffer takes several ReceiveAsync calls, each appended to
            // the stream until EndOfMessage.
            var buffer = new byte[8192];
            using (var text = new MemoryStream())
            {
                try
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            // The relay's close is answered with a normal closure; null then ends
                            // ReceiveMessage.
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                            return null;
                        }

                        // Bytes are collected and decoded only once the message is whole, so a
                        // UTF-8 character split across two reads is still decoded correctly.
                        text.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);
                }
                catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is IOException)
                {
                    // These exceptions mean the socket is gone and end the session quietly; any
                    // other exception is passed on to the caller.
                    SDTLoggerBase.Debug($"RemoteAccess: session ended, {ex.Message}");
                    return null;
                }

                return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        private async Task SendText(string text)
        {
            await _sendLock.WaitAsync();
            try
            {
                // Checked under the lock; without a session the message is dropped, and the caller
                // is not told.
                if (!IsConnected)
                {
                    SDTLoggerBase.Debug("RemoteAccess: no session, message not sent");
                    return;
                }

                if (text.Length <= MaxMessageLength)
                {
                    await SendFrame(text);
                    return;
                }

                string messageId = Guid.NewGuid().ToString("N");
                // Ceiling division: 8193 characters give (8193 + 4095) / 4096 = 3 chunks.
                int chunksTotal = (text.Length + MaxMessageLength - 1) / MaxMessageLength;
                for (int i = 0; i < chunksTotal; i++)
                {
                    // The last chunk takes what remains: for 8193 characters the chunks hold 4096,
                    // 4096 and 1 characters.
                    var chunk = new WebSocketChunkMessage
                    {
                        messageId = messageId,
                        chunkIndex = i,
                        chunksTotal = chunksTotal,
                        chunkData = text.Substring(i * MaxMessageLength, Math.Min(MaxMessageLength, text.Length - i * MaxMessageLength))
                    };
                    await SendFrame(JsonSerializer.Serialize(chunk));
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is IOException)
            {
                // Send failures are logged and not rethrown, so the caller cannot tell the message
                // was lost.
                SDTLoggerBase.Error("RemoteAccess: message not sent", ex);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task SendFrame(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // Each call sends one complete text frame (endOfMessage true).
            await _webSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private string AddChunk(WebSocketChunkMessage chunk)
        {
            // The first chunk to arrive for a messageId, whatever its index, sizes the array from
            // its chunksTotal.
            if (!_chunks.TryGetValue(chunk.messageId, out string[] parts))
            {
                parts = new string[chunk.chunksTotal];
                _chunks.Add(chunk.messageId, parts);
            }

            // A repeated index overwrites the earlier data for that slot.
            parts[chunk.chunkIndex] = chunk.chunkData;
            if (parts.Any(p => p == null))
            {
                return null;
            }

            // The entry is removed once the message is complete; Concat follows the index order,
            // so chunks that arrived out of order still join correctly.
            _chunks.Remove(chunk.messageId);
            return string.Concat(parts);
        }

        private static void Decode(DataResult result, Dictionary<string, ulong[]> dataResult, Dictionary<string, int> errorCodes)
        {
            string name = result?.request?.name;
            // The first result for a name wins; later results with the same name are ignored.
            if (name == null || dataResult.ContainsKey(name))
            {
                return;
            }

            var response = new UdsResponse(HexToBytes(result.response?.data));
            if (response.Ok)
            {
                // A multi-value answer is kept as it is; otherwise the single Value becomes a
                // one-element array.
                dataResult.Add(name, response.ValueArray ?? new[] { response.Value });
                return;
            }

            // The retriever reads the first value of every result before it looks at the error.
            dataResult.Add(name, new ulong[] { 0 });
            // A negative UDS answer gives its own code; any other answer that is not Ok gives
            // ERR_COMMUNICATING_WITH_DEVICE.
            errorCodes.Add(name, response.IsNegative() ? response.ErrorCode : (int)CommunicationResultEnum.ERR_COMMUNICATING_WITH_DEVICE);
        }

        private static List<byte> HexToBytes(string hex)
        {
            var bytes = new List<byte>();
            // Reads pairs of hex digits and ignores a trailing odd digit: "0A1" gives one byte,
            // 0x0A; null gives an empty list.
            for (int i = 0; hex != null && i + 1 < hex.Length; i += 2)
            {
                bytes.Add(Convert.ToByte(hex.Substring(i, 2), 16));
            }

            return bytes;
        }
    }
}
