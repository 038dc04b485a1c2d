// Stand-in: the partner app at the control box's end of a remote access session. It runs the
// exchange that 001's RemoteAccessInterface expects (CheckConnectionEvent, ChallengeData,
// AuthCompletedEvent) and answers batch reads (CommandsListRequestData -> CommandsListResponseData)
// and custom commands from the simulated box's register store. Contract: README, "Remote access relay contract".
using ControlBoxSim;

namespace RemoteRelay
{
    public class PartnerSession
    {
        /// <summary>The simulated box as the partner reports it in each data message.</summary>
        private const uint DeviceTypeId = 1;
        private const string Sw = "ControlBoxSim 2.2";
        private const int MaxMessageLength = 4096;
        private const int StreamIntervalMs = 500;
        private const byte ReadSid = 0x22, WriteSid = 0x2E;

        private readonly WebSocketConnection _socket;
        private readonly RegisterStore _store;
        private readonly Dictionary<string, string[]> _chunks = new Dictionary<string, string[]>();
        private string _challenge;
        private bool _authorized;

        /// <summary>Counts batches; a continuous batch streams until a newer one starts or the session ends.</summary>
        private int _batch;

        public PartnerSession(WebSocketConnection socket, RegisterStore store)
        {
            _socket = socket;
            _store = store;
        }

        public void Run()
        {
            Send("CheckConnectionEvent", "Event", null);
            string text;
            while ((text = ReceiveMessage()) != null)
            {
                try
                {
                    using (JsonDocument message = JsonDocument.Parse(text))
                    {
                        JsonElement root = message.RootElement;
                        switch (root.GetProperty("messageName").GetString())
                        {
                            case "ConnectionEstablishedEvent":
                                _challenge = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                                Send("ChallengeData", "Data", new { challenge = _challenge, isAsymmetric = false, sw = Sw });
                                break;
                            case "AuthResponseData":
                                string expected = RelayServer.ChallengeAnswer(_challenge).Replace('/', '_').Replace('+', '-');
                                _authorized = _challenge != null && root.GetProperty("data").GetProperty("authResponse").GetString() == expected;
                                Send(_authorized ? "AuthCompletedEvent" : "AuthErrorEvent", "Event", null);
                                break;
                            case "CommandsListRequestData":
                                if (_authorized) StartBatch(root.GetProperty("data"));
                                break;
                            case "CustomCommandData":
                                if (_authorized) AnswerCustomCommand(root.GetProperty("data").GetProperty("command").GetString());
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("RemoteRelay: bad message: " + ex.Message);
                }
            }
            Interlocked.Increment(ref _batch);
        }

        /// <summary>The partner ends the session: ConnectionClosedEvent, then the WebSocket close.</summary>
        public void CloseByPartner()
        {
            Interlocked.Increment(ref _batch);
            Send("ConnectionClosedEvent", "Event", null);
            _socket.Close();
        }

        private void StartBatch(JsonElement data)
        {
            var requests = data.GetProperty("requests").EnumerateArray().Select(r => new
            {
                name = r.GetProperty("name").GetString(),
                nid = r.GetProperty("udsRead").GetProperty("nid").GetByte(),
                nad = r.GetProperty("udsRead").GetProperty("nad").GetByte(),
                sid = r.GetProperty("udsRead").GetProperty("sid").GetByte(),
                param = r.GetProperty("udsRead").GetProperty("param").GetUInt32()
            }).ToList();
            int batchSize = data.TryGetProperty("responseBatchSize", out JsonElement size) && size.GetInt32() > 0 ? size.GetInt32() : Math.Max(1, requests.Count);
            int batch = Interlocked.Increment(ref _batch);
            Action answer = () =>
            {
                for (int i = 0; i < requests.Count; i += batchSize)
                {
                    var results = requests.Skip(i).Take(batchSize).Select(r => new
                    {
                        request = new { r.name },
                        response = new { data = Hex(Answer(r.nid, r.nad, r.sid, r.param, null)) }
                    }).ToArray();
                    Send("CommandsListResponseData", "Data", new { results });
                }
            };
            if (data.GetProperty("executionType").GetString() == "once")
            {
                answer();
                return;
            }
            new Thread(() =>
            {
                while (batch == _batch && _socket.IsOpen)
                {
                    answer();
                    Thread.Sleep(StreamIntervalMs);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>command: hex of nid, nad, sid, parameter id (2 bytes) and, for a write (0x2E), the value.</summary>
        private void AnswerCustomCommand(string command)
        {
            byte[] bytes = Enumerable.Range(0, command.Length / 2).Select(i => Convert.ToByte(command.Substring(i * 2, 2), 16)).ToArray();
            byte[] answer = bytes.Length < 5
                ? new byte[] { 0x01, 0x05, bytes.ElementAtOrDefault(0), bytes.ElementAtOrDefault(1), 0x7F, bytes.ElementAtOrDefault(2), 0x13 }
                : Answer(bytes[0], bytes[1], bytes[2], (uint)(bytes[3] << 8 | bytes[4]), bytes.Skip(5).ToArray());
            Send("CustomCommandData", "Data", new { command, commandResult = Hex(answer) });
        }

        /// <summary>
        /// The box's UDS answer in the LCI cable's layout: [01, len, nid, nad, sid+0x40, pidHi, pidLo,
        /// value big-endian], len counting from nid; a refusal is [01, 05, nid, nad, 7F, sid, NRC].
        /// An Extended OpenBus parameter id with bit 7 set names the 32-bit register without it.
        /// </summary>
        private byte[] Answer(byte nid, byte nad, byte sid, uint param, byte[] value)
        {
            if (sid != ReadSid && sid != WriteSid) return new byte[] { 0x01, 0x05, nid, nad, 0x7F, sid, 0x11 };
            Register reg = _store.Find(nid, nad, param);
            if (reg == null && nid == RegisterStore.EOB_NID && (param & 0x80) != 0) reg = _store.Find(nid, nad, param & 0x7F);
            if (reg == null) return new byte[] { 0x01, 0x05, nid, nad, 0x7F, sid, 0x31 };
            var answer = new List<byte> { 0x01, 0, nid, nad, (byte)(sid + 0x40), (byte)(param >> 8), (byte)param };
            if (sid == WriteSid)
            {
                _store.Set(reg, value.Aggregate(0UL, (v, b) => v << 8 | b));
            }
            else
            {
                ulong current = _store.Get(reg);
                for (int shift = 8 * ((int)reg.Size - 1); shift >= 0; shift -= 8) answer.Add(shift < 64 ? (byte)(current >> shift) : (byte)0);
            }
            answer[1] = (byte)(answer.Count - 2);
            return answer.ToArray();
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>Every message is shaped like 001's RemoteAccessDataMessage; longer ones go as chunks.</summary>
        private void Send(string name, string type, object data)
        {
            string text = JsonSerializer.Serialize(new { messageName = name, messageType = type, payload = (object)null, deviceTypeId = DeviceTypeId, sw = Sw, data });
            if (text.Length <= MaxMessageLength)
            {
                _socket.Send(text);
                return;
            }
            string messageId = Guid.NewGuid().ToString("N");
            int chunksTotal = (text.Length + MaxMessageLength - 1) / MaxMessageLength;
            for (int i = 0; i < chunksTotal; i++)
            {
                _socket.Send(JsonSerializer.Serialize(new
                {
                    messageId, chunkIndex = i, chunksTotal,
                    chunkData = text.Substring(i * MaxMessageLength, Math.Min(MaxMessageLength, text.Length - i * MaxMessageLength))
                }));
            }
        }

        private string ReceiveMessage()
        {
            string text;
            while ((text = _socket.Receive()) != null)
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    JsonElement chunk = doc.RootElement;
                    if (chunk.ValueKind != JsonValueKind.Object || !chunk.TryGetProperty("chunkData", out _)) return text;
                    string id = chunk.GetProperty("messageId").GetString();
                    if (!_chunks.TryGetValue(id, out string[] parts)) _chunks[id] = parts = new string[chunk.GetProperty("chunksTotal").GetInt32()];
                    parts[chunk.GetProperty("chunkIndex").GetInt32()] = chunk.GetProperty("chunkData").GetString();
                    if (parts.Any(p => p == null)) continue;
                    _chunks.Remove(id);
                    return string.Concat(parts);
                }
            }
            return null;
        }
    }
}
