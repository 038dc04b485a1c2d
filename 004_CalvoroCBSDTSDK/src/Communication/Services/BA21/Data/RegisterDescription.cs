/*
 * Describes one BA21 register, either as a plain register with a size and signedness or as a
 * NID/NAD request that carries a RequestItem. NidNadRequest records which constructor built the
 * instance.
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
        /// The only mutable member, so the NAD can be changed after construction while every other
        /// value stays fixed.
        /// </summary>
        public uint Nad { get; set; }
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

        /// <summary>
        /// Leaves Size at 0 and isSigned at false.
        /// </summary>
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
        /// Leaves Description and RequestItem null, and Size at 0.
        /// </summary>
        public RegisterDescription(uint nid, uint nad, uint regNumber)
        {
            RegNumber = regNumber;
            Nid = nid;
            Nad = nad;
            NidNadRequest = true;
        }

        /// <summary>
        /// For NID/NAD instances this prints size 0 and isSigned False, and it never includes Nid
        /// or Nad.
        /// </summary>
        public override string ToString()
            => $"Reg:{RegNumber}; Description:{Description}; size:{Size}; isSigned:{isSigned}";
    }
}
