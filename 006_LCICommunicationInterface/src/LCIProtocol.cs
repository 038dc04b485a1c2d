using System;
using System.Collections.Generic;
using System.Linq;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The LCI wire protocol, defined here once (README "LCI protocol"); the simulated box uses it too.
    /// A frame is STX LEN NID NAD SID data… CHK ETX in both directions. LEN counts the bytes from NID to
    /// the last data byte, CHK is the XOR of LEN and those bytes. NID 0 / NAD 0 is the box's own LCI
    /// gateway (version, authorization, keep-alive, system control, power request).
    /// </summary>
    public static class LCIProtocol
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte GATEWAY_NID = 0x00;
        public const byte GATEWAY_NAD = 0x00;

        // Service ids (UDS); a positive answer carries SID + 0x40, a negative one 7F SID NRC.
        public const byte SID_READ = 0x22;
        public const byte SID_WRITE = 0x2E;
        public const byte SID_SECURITY_ACCESS = 0x27;
        public const byte SID_ROUTINE_CONTROL = 0x31;
        public const byte SID_TESTER_PRESENT = 0x3E;
        public const byte POSITIVE_RESPONSE = 0x40;
        public const byte NEGATIVE_RESPONSE = 0x7F;

        /// <summary>Read of this id at the gateway answers the LCI version in ASCII, e.g. "2.2".</summary>
        public const ushort DID_VERSION = 0xF195;

        // Security access: request seed = 2*level-1 with the key number (u32), answered with the
        // challenge; send key = 2*level with the key number and the signature of the challenge.
        public const int CHALLENGE_LENGTH = 16;
        public const byte SA_TOKEN_CHUNK = 0x41;
        public const byte SA_TOKEN_END = 0x42;
        public const int TOKEN_CHUNK_LENGTH = 200;

        // Tester present: 00 keeps the connection, 01 refreshes the authorization.
        public const byte TP_KEEP_CONNECTION = 0x00;
        public const byte TP_REFRESH_AUTHORIZATION = 0x01;

        // Routine control: 01 start, 02 stop. System control data: I code u16, B code u16, flags
        // (bit 0 HW power request, bit 1 power request). Power request data: 1 on, 0 off.
        public const byte RC_START = 0x01;
        public const byte RC_STOP = 0x02;
        public const ushort RID_SYSTEM_CONTROL = 0x0200;
        public const ushort RID_POWER_REQUEST = 0x0201;
        public const int SYSTEM_CONTROL_PERIOD_MS = 200;

        public static byte Checksum(IEnumerable<byte> bytes)
        {
            return bytes.Aggregate((byte)0, (sum, b) => (byte)(sum ^ b));
        }

        public static byte[] Frame(byte nid, byte nad, byte sid, IEnumerable<byte> data)
        {
            var body = new List<byte> { nid, nad, sid };
            body.AddRange(data);
            if (body.Count > byte.MaxValue)
            {
                throw new ArgumentException("LCI frame too long");
            }
            body.Insert(0, (byte)body.Count);
            byte checksum = Checksum(body);
            body.Insert(0, STX);
            body.Add(checksum);
            body.Add(ETX);
            return body.ToArray();
        }
    }

    /// <summary>
    /// Receives frames byte by byte through the States machine. Add returns LEN NID NAD SID data…
    /// once a whole frame with a good checksum has arrived, otherwise null.
    /// </summary>
    public class LCIFrameReader
    {
        private States _state = States.STATE_IDLE;
        private readonly List<byte> _frame = new List<byte>();

        public List<byte> Add(byte b)
        {
            switch (_state)
            {
                case States.STATE_IDLE:
                    if (b == LCIProtocol.STX)
                    {
                        _state = States.STATE_START_RECEIVED;
                    }
                    break;
                case States.STATE_START_RECEIVED:
                    _frame.Clear();
                    _frame.Add(b);
                    _state = b == 0 ? States.STATE_IDLE : States.STATE_LEN_RECEIVED;
                    break;
                case States.STATE_LEN_RECEIVED:
                    // LEN bytes, then the checksum.
                    _frame.Add(b);
                    if (_frame.Count == _frame[0] + 2)
                    {
                        _state = States.STATE_WAIT_ETX;
                    }
                    break;
                case States.STATE_WAIT_ETX:
                    _state = States.STATE_IDLE;
                    byte checksum = _frame[_frame.Count - 1];
                    _frame.RemoveAt(_frame.Count - 1);
                    if (b == LCIProtocol.ETX && LCIProtocol.Checksum(_frame) == checksum)
                    {
                        return _frame.ToList();
                    }
                    break;
            }
            return null;
        }
    }
}
