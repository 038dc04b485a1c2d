// Stand-in: the cloud relay of remote access (access codes, authorization, the session) together
// with the partner app at the control box's end, which answers from the simulated box's register
// store. Contract: README, "Remote access relay contract".
using ControlBoxSim;

namespace RemoteRelay
{
    public static class Program
    {
        /// <summary>
        /// RemoteRelay --map &lt;register map xml&gt; [--values &lt;file&gt;] [--port &lt;n&gt;, 0 = any free port]
        ///   listens on 127.0.0.1 and prints "RemoteRelay listening on http://127.0.0.1:&lt;port&gt;/"; runs until killed.
        /// RemoteRelay --issue-token &lt;email&gt; [--minutes &lt;n&gt;]
        ///   prints an id token that the relay accepts (the stand-in for a OneConnect sign-in).
        /// </summary>
        public static int Main(string[] args)
        {
            string map = null, values = null, email = null;
            int port = 0, minutes = 60;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--map": map = args[i + 1]; break;
                    case "--values": values = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--issue-token": email = args[i + 1]; break;
                    case "--minutes": minutes = int.Parse(args[i + 1]); break;
                }
            }
            if (email != null)
            {
                Console.WriteLine(IdTokens.Issue(email, TimeSpan.FromMinutes(minutes)));
                return 0;
            }
            if (map == null)
            {
                Console.Error.WriteLine("usage: RemoteRelay --map <xml> [--values <file>] [--port <n>] | --issue-token <email> [--minutes <n>]");
                return 2;
            }
            var store = new RegisterStore();
            store.Load(map, values);
            ScaleSimulation.Start(store, map, values);
            new Simulation(store).Start();
            var server = new RelayServer(store, port);
            server.Start();
            Console.WriteLine("RemoteRelay listening on " + server.BaseAddress);
            Console.Out.Flush();
            while (Console.In.ReadLine() != null) { }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// Stand-in for the OneConnect id tokens: JWTs signed with HS256 and the stand-in key below,
    /// with the claims iss (= Issuer), email and exp. The relay accepts a token whose signature,
    /// issuer and expiry are right.
    /// </summary>
    public static class IdTokens
    {
        public const string Issuer = "RemoteRelay stand-in";
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("RemoteRelay stand-in signing key");

        public static string Issue(string email, TimeSpan life)
        {
            string header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            long exp = DateTimeOffset.UtcNow.Add(life).ToUnixTimeSeconds();
            string payload = Base64Url(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { iss = Issuer, email, exp })));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        /// <summary>The token's email, or null when the token is refused.</summary>
        public static string Check(string token)
        {
            string[] parts = token?.Split('.');
            if (parts == null || parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2]) return null;
            try
            {
                string json = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/').PadRight((parts[1].Length + 3) / 4 * 4, '=')));
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    JsonElement claims = doc.RootElement;
                    if (claims.GetProperty("iss").GetString() != Issuer) return null;
                    if (claims.GetProperty("exp").GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
                    return claims.GetProperty("email").GetString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Sign(string text)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Key))
                return Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
