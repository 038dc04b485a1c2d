// Stand-in: the cloud relay's HTTP side (access codes, challenge answers, the session upgrade) on
// 127.0.0.1. Mono's HttpListener cannot upgrade to a WebSocket, so this is a small HTTP/1.1 server
// on a TcpListener, one connection per request ("Connection: close").
using System.Security.Cryptography;
using ControlBoxSim;

namespace RemoteRelay
{
    /// <summary>
    /// Serves the relay's HTTP endpoints on a loopback TcpListener, handling each accepted
    /// connection on its own background thread: one request is read, its bearer token is checked
    /// with IdTokens.Check, and the method and path pick the handler. A token holder gets a random
    /// six-digit access code that is unique among pending codes and open sessions, or the HMAC
    /// answer to a challenge taken from the request body. GET /session takes a pending code out, so
    /// each code opens at most one session; it answers the WebSocket upgrade and runs a
    /// PartnerSession, kept under that code until Run returns, and POST /partner/close ends that
    /// session from the partner side. The code and session tables are shared between threads and
    /// touched only under _lock. An exception ends the connection and writes one line to standard
    /// error.
    /// </summary>
    public class RelayServer
    {
        /// <summary>
        /// The box's authorization key, known to the cloud (which answers challenges for signed-in
        /// users) and to the partner (which checks the answer).
        /// </summary>
        private static readonly byte[] DeviceKey = Encoding.UTF8.GetBytes("RemoteRelay stand-in device key");

        private readonly RegisterStore _store;
        private readonly TcpListener _listener;
        private readonly Random _random = new Random();
        private readonly object _lock = new object();

        /// <summary>Issued access codes not used yet, with the email of the token they were issued to.</summary>
        private readonly Dictionary<string, string> _accessCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, PartnerSession> _sessions = new Dictionary<string, PartnerSession>();

        public RelayServer(RegisterStore store, int port)
        {
            _store = store;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string BaseAddress => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The cloud's answer to a challenge: Base64 of HMAC-SHA256(device key, challenge).</summary>
        public static string ChallengeAnswer(string challenge)
        {
            using (var hmac = new HMACSHA256(DeviceKey))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(challenge ?? "")));
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    HttpRequest request = HttpRequest.Read(stream);
                    if (request == null) return;
                    string email = IdTokens.Check(request.BearerToken);
                    switch (request.Method + " " + request.Path)
                    {
                        case "POST /api/accesscode":
                            if (email == null) { Respond(stream, 401, new { error = "id token refused" }); break; }
                            string code;
                            lock (_lock)
                            {
                                do code = _random.Next(0, 1000000).ToString("D6"); while (_accessCodes.ContainsKey(code) || _sessions.ContainsKey(code));
                                _accessCodes.Add(code, email);
                            }
                            Console.Error.WriteLine($"RemoteRelay: access code {code} for {email}");
                            Respond(stream, 200, new { accessCode = code });
                            break;
                        case "POST /api/authorization":
                            if (email == null) { Respond(stream, 401, new { error = "id token refused" }); break; }
                            using (JsonDocument body = JsonDocument.Parse(request.Body))
                                Respond(stream, 200, new { challengeResponse = ChallengeAnswer(body.RootElement.GetProperty("challenge").GetString()) });
                            break;
                        case "GET /session":
                            OpenSession(stream, request);
                            break;
                        case "POST /partner/close":
                            PartnerSession session;
                            lock (_lock) _sessions.TryGetValue(request.Query("accessCode") ?? "", out session);
                            if (session == null) { Respond(stream, 404, new { error = "no such session" }); break; }
                            session.CloseByPartner();
                            Respond(stream, 200, new { });
                            break;
                        default:
                            Respond(stream, 404, new { error = "not found" });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("RemoteRelay: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// A session is opened once per access code; the partner at the box joins at once and the
        /// connection lives until one side closes it.
        /// </summary>
        private void OpenSession(NetworkStream stream, HttpRequest request)
        {
            string code = request.Query("accessCode") ?? "";
            string key = request.Header("Sec-WebSocket-Key");
            string email;
            lock (_lock)
            {
                if (_accessCodes.TryGetValue(code, out email)) _accessCodes.Remove(code);
            }
            if (email == null || key == null || !"websocket".Equals(request.Header("Upgrade"), StringComparison.OrdinalIgnoreCase))
            {
                Respond(stream, 404, new { error = "no such access code" });
                return;
            }
            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            var session = new PartnerSession(new WebSocketConnection(stream), _store);
            lock (_lock) _sessions[code] = session;
            Console.Error.WriteLine($"RemoteRelay: session {code} opened for {email}");
            try
            {
                session.Run();
            }
            finally
            {
                lock (_lock) _sessions.Remove(code);
                Console.Error.WriteLine($"RemoteRelay: session {code} ended");
            }
        }

        private static void Respond(Stream stream, int status, object body)
        {
            byte[] content = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
            string reason = status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Not Found";
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }
    }

    /// <summary>One HTTP/1.1 request: request line, headers, and a body of Content-Length bytes.</summary>
    public class HttpRequest
    {
        public string Method;
        public string Path;
        public string Body = "";
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _query = new Dictionary<string, string>();

        public string Header(string name) => _headers.TryGetValue(name, out string value) ? value : null;

        public string Query(string name) => _query.TryGetValue(name, out string value) ? value : null;

        public string BearerToken
        {
            get
            {
                string auth = Header("Authorization");
                return auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            }
        }

        public static HttpRequest Read(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                head.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            var request = new HttpRequest { Method = requestLine[0] };
            string[] target = requestLine[1].Split(new[] { '?' }, 2);
            request.Path = target[0];
            if (target.Length > 1)
            {
                foreach (string pair in target[1].Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    request._query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            }
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request._headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if ("100-continue".Equals(request.Header("Expect"), StringComparison.OrdinalIgnoreCase))
            {
                byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(goOn, 0, goOn.Length);
            }
            int length = int.TryParse(request.Header("Content-Length"), out int n) ? n : 0;
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int got = stream.Read(body, read, length - read);
                if (got <= 0) return null;
                read += got;
            }
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }
    }

    /// <summary>
    /// The server end of a WebSocket (RFC 6455): text messages, fragments, ping and close.
    /// Frames from the client are masked, frames to it are not.
    /// </summary>
    public class WebSocketConnection
    {
        private readonly Stream _stream;
        private readonly object _sendLock = new object();
        private bool _closeSent;

        public WebSocketConnection(Stream stream)
        {
            _stream = stream;
        }

        public bool IsOpen { get; private set; } = true;

        /// <summary>One whole text message, or null once the connection is closed.</summary>
        public string Receive()
        {
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    byte[] start = ReadExactly(2);
                    if (start == null) break;
                    int opcode = start[0] & 0x0F;
                    bool fin = (start[0] & 0x80) != 0;
                    long length = start[1] & 0x7F;
                    if (length == 126) length = BigEndian(ReadExactly(2));
                    else if (length == 127) length = BigEndian(ReadExactly(8));
                    byte[] mask = (start[1] & 0x80) != 0 ? ReadExactly(4) : null;
                    byte[] payload = ReadExactly((int)length);
                    if (payload == null) break;
                    for (int i = 0; mask != null && i < payload.Length; i++) payload[i] ^= mask[i % 4];
                    if (opcode == 0x8)
                    {
                        if (!_closeSent) SendFrame(0x8, payload.Take(2).ToArray());
                        break;
                    }
                    if (opcode == 0x9) { SendFrame(0xA, payload); continue; }
                    if (opcode == 0xA) continue;
                    message.Write(payload, 0, payload.Length);
                    if (fin) return Encoding.UTF8.GetString(message.ToArray());
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            IsOpen = false;
            return null;
        }

        public void Send(string text)
        {
            SendFrame(0x1, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Sends a close (1000); the connection ends when the client answers, or after 2 s.</summary>
        public void Close()
        {
            SendFrame(0x8, new byte[] { 0x03, 0xE8 });
            _closeSent = true;
            Task.Delay(2000).ContinueWith(_ => _stream.Dispose());
        }

        private void SendFrame(int opcode, byte[] payload)
        {
            var frame = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126) frame.Add((byte)payload.Length);
            else if (payload.Length <= 0xFFFF) frame.AddRange(new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length });
            else
            {
                frame.Add(127);
                for (int shift = 56; shift >= 0; shift -= 8) frame.Add((byte)((long)payload.Length >> shift));
            }
            frame.AddRange(payload);
            lock (_sendLock)
            {
                if (!IsOpen || _closeSent) return;
                try
                {
                    _stream.Write(frame.ToArray(), 0, frame.Count);
                    _stream.Flush();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    IsOpen = false;
                }
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int got = _stream.Read(buffer, read, count - read);
                if (got <= 0) return null;
                read += got;
            }
            return buffer;
        }

        private static long BigEndian(byte[] bytes)
        {
            if (bytes == null) throw new IOException("connection closed");
            long value = 0;
            foreach (byte b in bytes) value = value << 8 | b;
            return value;
        }
    }
}
