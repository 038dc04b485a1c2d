using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GlobalCommunication;
using Calvoro.CB.SDT.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The UDS services of the box over an LCI link (frames: LCIProtocol). One request is on the
    /// line at a time, also across the services a link gets one after another. The work is done on
    /// the calling thread and the tasks come back completed, so callers that wait with .Result
    /// cannot deadlock.
    /// </summary>
    public class LCIService
    {
        public enum UDSDataType
        {
            UINT_8,
            UINT_16,
            UINT_32,
            BYTE_ARRAY_8
        }

        private const int DefaultTimeout = 1000;

        private readonly LCICabelService _cabelService;
        private readonly byte _nid;
        private readonly byte _nad;
        private readonly int _timeout;
        private readonly int _retries;
        private readonly object _lineLock;
        private readonly object _sysControlLock = new object();
        private Timer _sysControlTimer;
        private IBControlParameter _sysControlParams;
        private int _sysControlSent;

        /// <summary>
        /// nid and nad address the box's LCI gateway (0, 0); timeout 0 means 1 s; retries is how
        /// often a request that got no answer is sent again.
        /// </summary>
        public LCIService(LCICabelService cabelService, int nid, int nad, int timeout, int retries)
        {
            _cabelService = cabelService;
            // The link's lock, not one of this service: a link gets a new service for each connection,
            // and a request of the service before may still wait for its answer on the link.
            _lineLock = cabelService;
            _nid = (byte)nid;
            _nad = (byte)nad;
            _timeout = timeout > 0 ? timeout : DefaultTimeout;
            _retries = retries;
        }

        /// <summary>
        /// Returns the version text, or "-1" when the box does not answer.
        /// </summary>
        public Task<string> ReadVersion()
        {
            var response = Request(_nid, _nad, LCIProtocol.SID_READ, Id(LCIProtocol.DID_VERSION), _timeout);
            if (!IsPositive(response, LCIProtocol.SID_READ) || response.UdsData.Length < 3)
            {
                return Task.FromResult("-1");
            }
            return Task.FromResult(Encoding.ASCII.GetString(response.UdsData, 2, response.UdsData.Length - 2));
        }

        /// <summary>
        /// Hands the id token of a OneConnect sign-in to the box in chunks; the box checks it.
        /// </summary>
        public Task<CommunicationResultEnum> OneConnectAuthorize(string token, string ver)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(token ?? string.Empty);
            UdsResponse response = null;
            for (int i = 0; i < bytes.Length; i += LCIProtocol.TOKEN_CHUNK_LENGTH)
            {
                var chunk = new List<byte> { LCIProtocol.SA_TOKEN_CHUNK };
                chunk.AddRange(bytes.Skip(i).Take(LCIProtocol.TOKEN_CHUNK_LENGTH));
                response = Request(_nid, _nad, LCIProtocol.SID_SECURITY_ACCESS, chunk, _timeout);
                if (!IsPositive(response, LCIProtocol.SID_SECURITY_ACCESS))
                {
                    return Task.FromResult(AuthorizationResult(response));
                }
            }
            response = Request(_nid, _nad, LCIProtocol.SID_SECURITY_ACCESS, new[] { LCIProtocol.SA_TOKEN_END }, _timeout);
            return Task.FromResult(AuthorizationResult(response));
        }

        /// <summary>
        /// Asks the box for a challenge for the key number and access level, signs it with the
        /// private key of the PEM file and sends the signature back.
        /// </summary>
        public Task<CommunicationResultEnum> LocalAuthorize(string pemFilePath, uint keyNum, byte accessLevel, string ver)
        {
            byte[] key = BitConverter.GetBytes(keyNum).Reverse().ToArray();
            var seedRequest = new List<byte> { (byte)(2 * accessLevel - 1) };
            seedRequest.AddRange(key);
            var seed = Request(_nid, _nad, LCIProtocol.SID_SECURITY_ACCESS, seedRequest, _timeout);
            if (!IsPositive(seed, LCIProtocol.SID_SECURITY_ACCESS))
            {
                return Task.FromResult(AuthorizationResult(seed));
            }
            byte[] signature;
            try
            {
                signature = Sign(pemFilePath, seed.UdsData.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                SDTLoggerBase.Error($"LCIService: cannot sign with {pemFilePath}", e);
                return Task.FromResult(CommunicationResultEnum.AuthenticationFail);
            }
            var keyRequest = new List<byte> { (byte)(2 * accessLevel) };
            keyRequest.AddRange(key);
            keyRequest.AddRange(signature);
            return Task.FromResult(AuthorizationResult(Request(_nid, _nad, LCIProtocol.SID_SECURITY_ACCESS, keyRequest, _timeout)));
        }

        public Task<bool> KeepAuthorization()
        {
            var response = Request(_nid, _nad, LCIProtocol.SID_TESTER_PRESENT, new[] { LCIProtocol.TP_REFRESH_AUTHORIZATION }, _timeout);
            return Task.FromResult(IsPositive(response, LCIProtocol.SID_TESTER_PRESENT));
        }

        public Task KeepConnection()
        {
            Request(_nid, _nad, LCIProtocol.SID_TESTER_PRESENT, new[] { LCIProtocol.TP_KEEP_CONNECTION }, _timeout);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the big-endian value to the parameter; true once the box acknowledged it.
        /// </summary>
        public Task<(bool, string)> WriteUdsImmediately(UdsParam param, List<byte> value)
        {
            var data = Id(param.ParamId).Concat(value);
            var response = Request(param.NID, param.NAD, LCIProtocol.SID_WRITE, data, _timeout);
            if (response == null)
            {
                return Task.FromResult((false, "No response"));
            }
            if (response.Ok && response.IsWriteResponse())
            {
                return Task.FromResult((true, string.Empty));
            }
            return Task.FromResult((false, response.ErrorText ?? "Write failed"));
        }

        /// <summary>
        /// Reads one parameter: its values (one, or the 8-byte parts of a long value), an error
        /// text and the response (null when the box did not answer).
        /// </summary>
        public Task<(ulong[] vals, string, UdsResponse)> ReadUdsImmediatelyAsync(UdsParam param, int ms)
        {
            var response = Request(param.NID, param.NAD, LCIProtocol.SID_READ, Id(param.ParamId), ms);
            if (response == null)
            {
                return Task.FromResult((new ulong[0], "No response", (UdsResponse)null));
            }
            if (!response.Ok)
            {
                return Task.FromResult((new ulong[0], response.ErrorText ?? "Invalid response", response));
            }
            return Task.FromResult((response.ValueArray ?? new[] { response.Value }, string.Empty, response));
        }

        /// <summary>
        /// Sends the I/B codes every SYSTEM_CONTROL_PERIOD_MS until stopped, or Repeats times when
        /// Repeats is above 0.
        /// </summary>
        public void SendSystemControl(IBControlParameter parameter)
        {
            lock (_sysControlLock)
            {
                _sysControlParams = parameter;
                _sysControlSent = 0;
                if (_sysControlTimer == null)
                {
                    _sysControlTimer = new Timer(OnSystemControlTimer, null, 0, LCIProtocol.SYSTEM_CONTROL_PERIOD_MS);
                }
            }
        }

        public void UpdateSysControlParams(IBControlParameter parameter)
        {
            lock (_sysControlLock)
            {
                _sysControlParams = parameter;
            }
        }

        public void StopSendSystemControl()
        {
            StopSystemControlTimer();
            Request(_nid, _nad, LCIProtocol.SID_ROUTINE_CONTROL, new[] { LCIProtocol.RC_STOP }.Concat(Id(LCIProtocol.RID_SYSTEM_CONTROL)), _timeout);
        }

        public void SetPowerRequest(bool powerRequest)
        {
            var data = new[] { LCIProtocol.RC_START }.Concat(Id(LCIProtocol.RID_POWER_REQUEST)).Concat(new[] { (byte)(powerRequest ? 1 : 0) });
            Request(_nid, _nad, LCIProtocol.SID_ROUTINE_CONTROL, data, _timeout);
        }

        /// <summary>
        /// Stops the system-control repeats. The link itself stays usable.
        /// </summary>
        public void Dispose()
        {
            StopSystemControlTimer();
        }

        private void StopSystemControlTimer()
        {
            lock (_sysControlLock)
            {
                _sysControlTimer?.Dispose();
                _sysControlTimer = null;
            }
        }

        private void OnSystemControlTimer(object state)
        {
            IBControlParameter p;
            lock (_sysControlLock)
            {
                if (_sysControlTimer == null)
                {
                    return;
                }
                p = _sysControlParams;
                _sysControlSent++;
                if (p.Repeats > 0 && _sysControlSent >= p.Repeats)
                {
                    _sysControlTimer.Dispose();
                    _sysControlTimer = null;
                }
            }
            byte flags = (byte)((p.HwPowerRequest ? 1 : 0) | (p.PowerRequest ? 2 : 0));
            var data = new[] { LCIProtocol.RC_START }.Concat(Id(LCIProtocol.RID_SYSTEM_CONTROL))
                .Concat(Id((uint)p.ICode)).Concat(Id((uint)p.BCode)).Concat(new[] { flags });
            Request(_nid, _nad, LCIProtocol.SID_ROUTINE_CONTROL, data, _timeout);
        }

        /// <summary>
        /// Sends one request frame and waits for the answer. The response list starts with the
        /// status byte 01 (a whole frame with a good checksum arrived), as UdsResponse reads it.
        /// Returns null when nothing usable arrives in time.
        /// </summary>
        private UdsResponse Request(byte nid, byte nad, byte sid, IEnumerable<byte> data, int timeout)
        {
            byte[] frame = LCIProtocol.Frame(nid, nad, sid, data);
            lock (_lineLock)
            {
                for (int attempt = 0; attempt <= _retries; attempt++)
                {
                    if (!_cabelService.IsOpen)
                    {
                        return null;
                    }
                    try
                    {
                        _cabelService.Write(frame);
                        var reader = new LCIFrameReader();
                        var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                        int left;
                        while ((left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds) > 0)
                        {
                            int b = _cabelService.ReadByte(left);
                            if (b < 0)
                            {
                                break;
                            }
                            var received = reader.Add((byte)b);
                            if (received != null)
                            {
                                received.Insert(0, 0x01);
                                return new UdsResponse(received);
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is InvalidOperationException || e is TimeoutException)
                    {
                        SDTLoggerBase.Error("LCIService: link error", e);
                        return null;
                    }
                }
            }
            return null;
        }

        private static bool IsPositive(UdsResponse response, byte sid)
        {
            return response != null && response.Sid == sid + LCIProtocol.POSITIVE_RESPONSE;
        }

        private static CommunicationResultEnum AuthorizationResult(UdsResponse response)
        {
            if (response == null)
            {
                return CommunicationResultEnum.Noresponse;
            }
            if (IsPositive(response, LCIProtocol.SID_SECURITY_ACCESS))
            {
                return CommunicationResultEnum.Ok;
            }
            switch (response.ErrorCode)
            {
                case 0x21:
                    return CommunicationResultEnum.Busy;
                case 0x35:
                    return CommunicationResultEnum.AccessDenied;
                default:
                    return CommunicationResultEnum.AuthenticationFail;
            }
        }

        /// <summary>
        /// A parameter or routine id as two big-endian bytes.
        /// </summary>
        private static byte[] Id(uint id)
        {
            return new[] { (byte)(id >> 8), (byte)id };
        }

        /// <summary>
        /// Signs with the private key of a PEM file: SHA-256 with ECDSA for EC keys, with RSA
        /// (PKCS#1 v1.5) for RSA keys.
        /// </summary>
        private static byte[] Sign(string pemFilePath, byte[] challenge)
        {
            object pem;
            using (var reader = File.OpenText(pemFilePath))
            {
                pem = new PemReader(reader).ReadObject();
            }
            var key = pem is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)pem;
            var signer = SignerUtilities.GetSigner(key is ECPrivateKeyParameters ? "SHA-256withECDSA" : "SHA-256withRSA");
            signer.Init(true, key);
            signer.BlockUpdate(challenge, 0, challenge.Length);
            return signer.GenerateSignature();
        }
    }
}
