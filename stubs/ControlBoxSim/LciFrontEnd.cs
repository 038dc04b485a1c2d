// Stand-in: the LCI cable front-end of the simulated box (UDS frames as defined in 006 LCIProtocol, see
// README "LCI protocol"). Answers reads from the register store, applies writes, and plays the box's
// LCI gateway: version, authorization (checked with the public keys in keys/), keep-alive, system
// control and power request.
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;
using LCICommunicationInterface;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace ControlBoxSim
{
    public class LciFrontEnd
    {
        public const string Version = "2.2";
        private readonly RegisterStore _store;
        private readonly Simulation _simulation;
        private readonly SerialPort _port;
        private readonly Dictionary<uint, AsymmetricKeyParameter> _keys = new Dictionary<uint, AsymmetricKeyParameter>();
        private readonly List<byte> _token = new List<byte>();
        private byte[] _challenge;
        private uint _challengeKey;
        private byte _challengeSub;
        private bool _authorized;
        private static volatile string _held;
        private static readonly ManualResetEventSlim Released = new ManualResetEventSlim(true);

        /// <summary>
        /// For tests, from standard input: "hold NAME" keeps back the answers to reads of that register (and so all
        /// answers after it), each announced as "holding NAME" on standard output, until "release": the box answers late.
        /// </summary>
        public static void Control(string command)
        {
            if (command.StartsWith("hold "))
            {
                Released.Reset();
                _held = command.Substring(5).Trim();
            }
            else if (command == "release")
            {
                _held = null;
                Released.Set();
            }
        }

        public LciFrontEnd(RegisterStore store, Simulation simulation, string device)
        {
            _store = store;
            _simulation = simulation;
            _port = new SerialPort(device, 115200, Parity.None, 8, StopBits.One);
            // Public keys the box ships: keys/key<N>.pub.pem is key number N.
            string keys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys");
            if (Directory.Exists(keys))
            {
                foreach (string file in Directory.GetFiles(keys, "key*.pub.pem"))
                {
                    string name = Path.GetFileName(file);
                    using (var reader = File.OpenText(file))
                    {
                        _keys[uint.Parse(name.Substring(3, name.IndexOf('.') - 3))] = (AsymmetricKeyParameter)new PemReader(reader).ReadObject();
                    }
                }
            }
        }

        public void Start()
        {
            _port.Open();
            new Thread(Run) { IsBackground = true, Name = "LCI" }.Start();
        }

        private void Run()
        {
            var reader = new LCIFrameReader();
            var buffer = new byte[256];
            while (true)
            {
                int count = _port.Read(buffer, 0, buffer.Length);
                for (int i = 0; i < count; i++)
                {
                    var frame = reader.Add(buffer[i]);
                    if (frame != null)
                    {
                        byte[] answer = Answer(frame[1], frame[2], frame[3], frame.Skip(4).ToArray());
                        _port.Write(answer, 0, answer.Length);
                    }
                }
            }
        }

        /// <summary>The answer frame to one request (LEN and checksum already checked).</summary>
        internal byte[] Answer(byte nid, byte nad, byte sid, byte[] data)
        {
            byte nrc = 0x13;
            byte[] positive = null;
            if (sid == LCIProtocol.SID_READ && data.Length == 2)
            {
                positive = Read(nid, nad, data, out nrc);
            }
            else if (sid == LCIProtocol.SID_WRITE && data.Length > 2)
            {
                positive = Write(nid, nad, data, out nrc);
            }
            else if (sid == LCIProtocol.SID_SECURITY_ACCESS && data.Length > 0)
            {
                positive = SecurityAccess(data, out nrc);
            }
            else if (sid == LCIProtocol.SID_TESTER_PRESENT && data.Length == 1)
            {
                // A refresh needs an authorized link.
                nrc = 0x33;
                positive = data[0] == LCIProtocol.TP_KEEP_CONNECTION || _authorized ? data : null;
            }
            else if (sid == LCIProtocol.SID_ROUTINE_CONTROL && data.Length >= 3)
            {
                positive = RoutineControl(data, out nrc);
            }
            else if (sid != LCIProtocol.SID_READ && sid != LCIProtocol.SID_WRITE && sid != LCIProtocol.SID_SECURITY_ACCESS
                && sid != LCIProtocol.SID_TESTER_PRESENT && sid != LCIProtocol.SID_ROUTINE_CONTROL)
            {
                nrc = 0x11;
            }
            return positive != null
                ? LCIProtocol.Frame(nid, nad, (byte)(sid + LCIProtocol.POSITIVE_RESPONSE), positive)
                : LCIProtocol.Frame(nid, nad, LCIProtocol.NEGATIVE_RESPONSE, new[] { sid, nrc });
        }

        private byte[] Read(byte nid, byte nad, byte[] data, out byte nrc)
        {
            nrc = 0x31;
            uint id = (uint)(data[0] << 8 | data[1]);
            if (nid == LCIProtocol.GATEWAY_NID && nad == LCIProtocol.GATEWAY_NAD && id == LCIProtocol.DID_VERSION)
            {
                return data.Concat(Encoding.ASCII.GetBytes(Version)).ToArray();
            }
            Register reg = Find(nid, nad, id);
            if (reg == null)
            {
                return null;
            }
            if (reg.Name == _held)
            {
                Console.WriteLine("holding " + reg.Name);
                Released.Wait();
            }
            ulong value = _store.Get(reg);
            return data.Concat(Enumerable.Range(0, (int)reg.Size).Select(i => (byte)(value >> (8 * ((int)reg.Size - 1 - i))))).ToArray();
        }

        /// <summary>A big-endian value of up to 8 bytes that fits the register.</summary>
        private byte[] Write(byte nid, byte nad, byte[] data, out byte nrc)
        {
            nrc = 0x31;
            Register reg = Find(nid, nad, (uint)(data[0] << 8 | data[1]));
            if (reg == null)
            {
                return null;
            }
            if (data.Length > 10)
            {
                nrc = 0x13;
                return null;
            }
            ulong value = data.Skip(2).Aggregate(0UL, (v, b) => v << 8 | b);
            if (reg.Size < 8 && value >> (int)(8 * reg.Size) != 0)
            {
                return null;
            }
            _simulation.Write(reg, value);
            return data.Take(2).ToArray();
        }

        /// <summary>
        /// A 32-bit Extended OpenBus register is also asked for with bit 7 of its id set.
        /// </summary>
        private Register Find(uint nid, uint nad, uint id)
        {
            Register reg = _store.Find(nid, nad, id);
            if (reg == null && nid == RegisterStore.EOB_NID && (id & LCIDataParameter.Is32BitMask) != 0)
            {
                reg = _store.Find(nid, nad, id & ~LCIDataParameter.Is32BitMask);
            }
            return reg;
        }

        private byte[] SecurityAccess(byte[] data, out byte nrc)
        {
            nrc = 0x35;
            byte sub = data[0];
            if (sub == LCIProtocol.SA_TOKEN_CHUNK)
            {
                _token.AddRange(data.Skip(1));
                return new[] { sub };
            }
            if (sub == LCIProtocol.SA_TOKEN_END)
            {
                // There is no sign-in service here: any id token of three parts is taken.
                _authorized = Encoding.UTF8.GetString(_token.ToArray()).Split('.').Length == 3;
                _token.Clear();
                return _authorized ? new[] { sub } : null;
            }
            if (data.Length < 5)
            {
                nrc = 0x13;
                return null;
            }
            uint key = (uint)(data[1] << 24 | data[2] << 16 | data[3] << 8 | data[4]);
            if (sub % 2 == 1)
            {
                // Request seed: a fresh challenge for a key the box knows.
                if (!_keys.ContainsKey(key))
                {
                    nrc = 0x31;
                    return null;
                }
                _challenge = new byte[LCIProtocol.CHALLENGE_LENGTH];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(_challenge);
                }
                _challengeKey = key;
                _challengeSub = sub;
                return new[] { sub }.Concat(_challenge).ToArray();
            }
            if (_challenge == null || key != _challengeKey || sub != _challengeSub + 1)
            {
                nrc = 0x24;
                return null;
            }
            byte[] challenge = _challenge;
            _challenge = null;
            _authorized = Verify(_keys[key], challenge, data.Skip(5).ToArray());
            return _authorized ? new[] { sub } : null;
        }

        private static bool Verify(AsymmetricKeyParameter key, byte[] challenge, byte[] signature)
        {
            try
            {
                var signer = SignerUtilities.GetSigner(key is ECPublicKeyParameters ? "SHA-256withECDSA" : "SHA-256withRSA");
                signer.Init(false, key);
                signer.BlockUpdate(challenge, 0, challenge.Length);
                return signer.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private byte[] RoutineControl(byte[] data, out byte nrc)
        {
            nrc = 0x31;
            uint routine = (uint)(data[1] << 8 | data[2]);
            if (routine == LCIProtocol.RID_SYSTEM_CONTROL && data[0] == LCIProtocol.RC_START && data.Length >= 7)
            {
                _simulation.SystemControl(data[3] << 8 | data[4], data[5] << 8 | data[6]);
            }
            else if (routine == LCIProtocol.RID_SYSTEM_CONTROL && data[0] == LCIProtocol.RC_STOP)
            {
                _simulation.SystemControl(0, 0);
            }
            else if (routine == LCIProtocol.RID_POWER_REQUEST && data[0] == LCIProtocol.RC_START && data.Length >= 4)
            {
                _simulation.PowerRequest(data[3] != 0);
            }
            else
            {
                return null;
            }
            return data.Take(3).ToArray();
        }
    }
}
