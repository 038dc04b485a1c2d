/*
 * Parses one received LCI frame into a UDS response: a status byte, a length byte, Nid, Nad and a
 * service id, followed by the UDS payload. The constructor does all the work. It marks frames that
 * are too short as failed, decodes negative responses into an error code and text, and accepts
 * two-byte write confirmations. Otherwise it reads a 16-bit parameter id and a big-endian value
 * whose width is chosen from the length byte. Long byte-array values are also split into 64-bit
 * words and an ASCII string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calvoro.CB.SDT.Utils;

namespace LCICommunicationInterface
{
    public class UdsResponse
    {
        /// <summary>
        /// Sid is compared with these values: 0x7F marks a negative response and 0x6E a write
        /// confirmation.
        /// </summary>
        private const byte NEGATIVE_RESPONSE_SID = 0x7F;
        private const byte WRITE_RESPONSE_SID = 0x6E;
        private const byte FILE_TRANSF_REQUEST_RESPOSNE_SID = 0x78;
        private const byte FILE_TRANSF_DATA_RESPONSE_SID = 0x76;
        private const byte FILE_TRANSF_EXIT_RESPONSE_SID = 0x77;

        private string _errorText;
        private byte _errorCode;
        private uint _paramId;

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
        }
        public byte ErrorCode
        {
            get { return _errorCode; }
        }

        public uint ParamId
        {
            get { return _paramId; }
        }

        public UdsResponse(List<byte> data)
        {
            if (data.Count == 0)
            {
                Ok = false;
                return;
            }
            // A frame shorter than the five header bytes leaves every other property at its
            // default, such as Sid 0, Value 0 and UdsData null.
            if (data.Count < 5)
            {
                Ok = false;
                return;
            }

            // Only a status byte of 0x01 counts as success; the later checks can clear Ok but
            // never set it.
            Ok = data[0] == 0x01;
            DataLength = data[1];
            Nid = data[2];
            Nad = data[3];
            Sid = data[4];

            // UdsData holds everything after the Sid; a 9-byte frame gives 4 UdsData bytes.
            UdsData = data.Count > 5 ? data.Skip(5).ToArray() : new byte[0];
            _errorCode = 0;

            if (IsNegative())
            {
                // The code comes from frame byte 6, the second UdsData byte; with six or fewer
                // bytes, ErrorCode stays 0 and ErrorText stays null.
                if (data.Count > 6)
                {
                    _errorCode = data[6];
                    if (UDS_NEGATIVE_RESPONSE_CODES.ContainsKey(data[6]))
                    {
                        _errorText = $"UDS negative response 0x{data[6]:X}: - {UDS_NEGATIVE_RESPONSE_CODES[data[6]]}";
                    }
                    else
                    {
                        _errorText = $"UDS negative response 0x{data[6]:X}: - Unknown code";
                    }
                }
                Ok = false;
                // Logs the error text and the whole frame as comma-separated decimal bytes.
                string traceMessage = "Negative response: IsOk - false, Error - " + _errorText + ", " + string.Join(',', data);
                SDTLoggerBase.Debug(traceMessage);
                SDTLoggerBase.Debug(traceMessage);
                Trace.WriteLine(traceMessage);
                return;
            }

            // A write confirmation carries only the two parameter-id bytes, so it keeps Ok from
            // the status byte and parses no ParamId or Value.
            if (UdsData.Count() == 2
                && IsWriteResponse()
                )
            {
                SDTLoggerBase.Debug($"Write response IsOk - {Ok}");
                Trace.WriteLine($"Write response IsOk - {Ok}");
                return;
            }

            // A read response needs the two parameter-id bytes plus at least one value byte.
            if (UdsData.Count() < 3)
            {
                Ok = false;
                return;
            }
            // The parameter id is big-endian: UdsData 0x12, 0x34 gives 0x1234.
            _paramId = (UInt32)(UdsData[0]) << 8 | UdsData[1];
            // The width comes from the frame's length byte, not from how many bytes actually
            // arrived.
            Type = GetTypeByUDSLength(DataLength);

            switch (Type)
            {
                case LCIService.UDSDataType.UINT_8:
                    Value = UdsData[2];
                    break;
                case LCIService.UDSDataType.UINT_16:
                    byte[] data1 = { UdsData[2], UdsData[3] };
                    // The bytes are reversed before BitConverter so a big-endian value reads
                    // correctly on a little-endian machine; 0x01, 0x02 gives 258.
                    Value = BitConverter.ToUInt16(data1.Reverse().ToArray(), 0);
                    break;
                case LCIService.UDSDataType.UINT_32:
                    // Four value bytes after the parameter id means six UdsData bytes in total.
                    if (UdsData.Count() < 6)
                    {
                        Ok = false;
                        return;
                    }
                    byte[] data4 = { UdsData[2], UdsData[3], UdsData[4], UdsData[5] };
                    Value = BitConverter.ToUInt32(data4.Reverse().ToArray(), 0);
                    break;
                case LCIService.UDSDataType.BYTE_ARRAY_8:
                    byte[] value = UdsData.Skip(2).ToArray();
                    // Fewer than four value bytes are right-aligned into a 4-byte big-endian
                    // number: 0x01, 0x02 becomes 00 00 01 02, which is 258.
                    if (value.Length < 4)
                    {
                        byte[] shrValue = new byte[4];
                        int startIdx = 4 - value.Length;
                        Array.Copy(value, 0, shrValue, startIdx, value.Length);
                        Value = BitConverter.ToUInt32(shrValue.Reverse().ToArray(), 0);
                        ValueArray = null;
                    }
                    else if (value.Length > 4 && value.Length <= 8)
                    {
                        // Five to eight bytes are right-aligned the same way into a 64-bit value.
                        byte[] longValue = new byte[8];
                        Array.Copy(value, 0, longValue, 8 - value.Length, value.Length);
                        Value = BitConverter.ToUInt64(longValue.Reverse().ToArray(), 0);
                        ValueArray = null;
                    }
                    else if (value.Length > 8)
                    {
                        // After a single reversal, the first eight bytes read as little-endian
                        // equal the last eight original bytes read as big-endian, and that becomes
                        // Value.
                        byte[] value8 = value.Reverse().ToArray();
                        SDTLoggerBase.Debug($"Value length = {value.Length}: bytes[{String.Join(",", value8.Select(p => p.ToString("X")))}]");
                        Value = BitConverter.ToUInt64(value8, 0);
                        // The string is decoded from the reversed bytes, so its characters come
                        // out in reverse byte order.
                        StrValue = System.Text.Encoding.ASCII.GetString(value8);
                        ValueLength = (ulong)value.Length;
                        // The word count rounds up: 10 bytes gives 1 + 1 = 2.
                        int values = value.Length / 8 + ((value.Length % 8) > 0 ? 1 : 0);
                        ValueArray = new ulong[values];
                        ValueArray[0] = Value;
                        int left = value.Length - 8;
                        int idx = 1;

                        while (left > 0)
                        {
                            SDTLoggerBase.Debug($"left length = {value.Length - (idx * 8)}");
                            try
                            {
                                byte[] value_part_8 = new byte[8];
                                if (left >= 8)
                                {
                                    Array.Copy(value8, idx * 8, value_part_8, 0, 8);
                                }
                                else
                                {
                                    // The final chunk copies only the remaining bytes and leaves
                                    // the rest of the word zero; 10 bytes put 2 bytes into
                                    // ValueArray[1].
                                    Array.Copy(value8, idx * 8, value_part_8, 0, left);
                                }
                                ValueArray[idx] = BitConverter.ToUInt64(value_part_8, 0);
                            }
                            catch (Exception e)
                            {
                                SDTLoggerBase.Error("Error in UDSResponse while trying to convert long value: ", e);
                            }
                            left -= 8;
                            idx++;
                        }
                        SDTLoggerBase.Debug("Values are:" + string.Join(", ", ValueArray));
                    }
                    break;
                default:
                    break;
            }
            SDTLoggerBase.Debug($"Read response IsOk - {Ok}, Type = {Type}, Value = {Value}, {string.Join(',', data)} ");
        }
        public bool Ok {get; private set;}
        public byte DataLength {get; private set;}
        public byte Nid {get; private set;}
        public byte Nad {get; private set;}
        public byte Sid {get; private set;}
        public Byte[] UdsData { get; private set; }
        public LCIService.UDSDataType Type { get; private set; }
        public UInt64 Value { get; private set; }

        /// <summary>
        /// Maps UDS negative response codes to text; a code not listed here is reported as "Unknown
        /// code".
        /// </summary>
        private static Dictionary<UInt32, string> UDS_NEGATIVE_RESPONSE_CODES = new Dictionary<uint, string>
        {
            {(UInt32)0x10, "General rejectd"},
            {(UInt32)0x11, "Service not supported"},
            {(UInt32)0x12, "Subfunction not supported"},
            {(UInt32)0x13, "Incorrect message length or invalid format"},
            {(UInt32)0x14, "Response too long"},
            {0x21, "Busy repeat request"},
            {0x22, "Conditions not correct"},
            {0x25, "No response from sub net component"},
            {0x024, "Request sequence error"},
            {0x31, "Request out of range"},
            {0x33, "ALC level insufficient"},
            {0x35, "Invalid key" },
            {0x36, "Exceed number of attempts" },
            {0x37, "Required time delay not expired"},
            {0x70 , "Upload download not accepted"},
            {0x71 , "Transfer data suspended"},
            {0x72 , "General programming failure"},
            {0x73 , "Wrong block sequence counter"},
            {0x78 , "Request correctly received response pending"},
            {0x7E , "Sub function not supported in active session"},
            {0x7F , "Service not supported in active session"}
        };

        public bool IsWriteResponse()
        {
            return Sid == WRITE_RESPONSE_SID;
        }

        public bool IsNegative()
        {
            return Sid == NEGATIVE_RESPONSE_SID;
        }

        public UInt64[] ValueArray { get; }
        public UInt64 ValueLength { get; }

        /// <summary>
        /// Maps the frame length byte to a value width: 9 gives UINT_32, 7 gives UINT_16, 6 gives
        /// UINT_8, and any other value uses the variable byte-array decoding.
        /// </summary>
        LCIService.UDSDataType GetTypeByUDSLength(byte length)
        {
            if (length == 0x9)
            {
                return LCIService.UDSDataType.UINT_32;
            }
            else if (length == 0x7)
            {
                return LCIService.UDSDataType.UINT_16;
            }
            else if (length == 0x6)
            {
                return LCIService.UDSDataType.UINT_8;
            }
            else
            {
                return LCIService.UDSDataType.BYTE_ARRAY_8;
            }
        }

        public string StrValue { get; }
    }
}
