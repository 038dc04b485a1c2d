/*
 * Defines immutable value holders for the LCI layer. IBControlParameter bundles the codes, repeat
 * count and power flags given to the system-control calls. LCIDataParameter addresses one device
 * parameter by NID, NAD and register, and derives the ParameterId sent for it.
 */
using System.Diagnostics.Tracing;

namespace LCICommunicationInterface
{
    public struct IBControlParameter
    {
        public IBControlParameter(int iCode, int bCode, int repeats, bool hwPowerRequest, bool powerRequest)
        {
            ICode = iCode;
            BCode = bCode;
            Repeats = repeats;
            HwPowerRequest = hwPowerRequest;
            PowerRequest = powerRequest;
        }

        public int ICode { get; }
        public int BCode { get; }
        public int Repeats { get; }
        public bool HwPowerRequest { get; }
        public bool PowerRequest { get; }
    }

    public class LCIDataParameter
    {
        /// <summary>
        /// Bit 7 (0x80) is set in ParameterId to mark a 32-bit extended Openbus parameter.
        /// </summary>
        public const uint Is32BitMask = (1 << 7);
        public bool IsExtendedOpenbus { get; }
        public uint NID { get; }
        public uint NAD { get; }
        public uint ParameterId { get; }
        public uint Register { get; }
        public bool Is32Bit { get; }
        public uint Size { get; }

        public LCIDataParameter(uint nid, uint device, uint register, bool is32Bit, bool isExtendedOpenbus)
        {
            NID = nid;
            NAD = device;
            Register = register;
            Is32Bit = is32Bit;
            // Both flags must be true for the mask to apply; for example, register 0x12 becomes
            // 0x92, otherwise it stays 0x12.
            ParameterId = is32Bit & isExtendedOpenbus ? (register | Is32BitMask) : register;
            IsExtendedOpenbus = isExtendedOpenbus;
        }

        /// <summary>
        /// Here Is32Bit and IsExtendedOpenbus stay false, and ParameterId is the plain register.
        /// </summary>
        public LCIDataParameter(uint nid, uint device, uint register, uint size)
        {
            NID = nid;
            NAD = device;
            Register = register;
            Size = size;
            ParameterId = register;
        }
    }
}
