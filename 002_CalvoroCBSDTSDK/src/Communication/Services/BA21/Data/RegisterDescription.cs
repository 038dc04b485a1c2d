/*
 * Describes one register to read: its number and either a size and signedness for NUD-based reads,
 * or an explicit NID and NAD for targeted reads flagged by NidNadRequest.
 */
using Calvoro.CB.SDT.Utils;

namespace Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data
{
    public class RegisterDescription
    {
        public readonly uint RegNumber;
        public readonly string Description;
        public readonly byte Size;
        public readonly bool isSigned;

        public uint Nid { get; }
        /// <summary>
        /// Settable because the reader writes its device address here for non-NID/NAD reads.
        /// </summary>
        public uint Nad { get; set; }
        /// <summary>
        /// True only for the NID/NAD constructors; the reader branches on it for transport and
        /// result keys.
        /// </summary>
        public bool NidNadRequest { get; }

        public RequestItem RequestItem { get; }

        public RegisterDescription(uint regNumber, string description, byte size, bool isSigned)
        {
            RegNumber = regNumber;
            Description = description;
            Size = size;
            this.isSigned = isSigned;

            NidNadRequest = false;
        }

        public RegisterDescription(uint nid, uint nad, uint regNumber, string description, RequestItem requestItem)
        {
            RegNumber = regNumber;
            Description = description;

            Nid = nid;
            Nad = nad;
            NidNadRequest = true;

            RequestItem = requestItem;
        }

        /// <summary>
        /// Description, Size, isSigned and RequestItem keep their default values.
        /// </summary>
        public RegisterDescription(uint nid, uint nad, uint regNumber)
        {
            RegNumber = regNumber;
            Nid = nid;
            Nad = nad;
            NidNadRequest = true;
        }



        public override string ToString()
        {
            return $"Reg:{RegNumber}; Description:{Description}; size:{Size}; isSigned:{isSigned}";
        }
    }
}
