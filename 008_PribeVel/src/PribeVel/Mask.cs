/*
 * Tests a 32-bit input word against a bit pattern given as a string of 0, 1 and X, or as two
 * masks. The pattern becomes onMask (bits that must be set) and offMask (bits that must be clear),
 * and Check compares an input against both.
 */
using System;
using Calvoro.CB.Exceptions;
using System.Text.RegularExpressions;

namespace PribeVel
{
    class Mask
    {
        private readonly string mask;
        private readonly uint onMask = 0;
        private readonly uint offMask = 0;
        public Mask(string watch)
        {
            if (watch.Length > 33) throw new CommunicationException("String can not be longer than 32 representing 32 bits", ExceptionSeverity.Error);
            Regex r = new Regex(@"[^0-1X]");
            if (r.Match(watch).Length > 0) throw new CommunicationException("String can only hold 0,1 and X", ExceptionSeverity.Error);
            mask = watch;
            for (int i = 0; i < mask.Length; i++)
            {
                // The last character is bit 0, so "1X0" gives onMask 4 and offMask 1; an X leaves
                // both masks clear for that bit.
                if (mask[mask.Length - i - 1] == '0') offMask = offMask | (uint)1 << i;
                else if (mask[mask.Length - i - 1] == '1') onMask = onMask | (uint)1 << i;
            }
        }
        public Mask(uint onMask, uint offMask)
        {
            this.offMask = offMask;
            this.onMask = onMask;
        }
        /// <summary>
        /// With onMask 4 and offMask 1, an input of 0 or 2 gives NoMatch, 5 gives WrongMatch and 4
        /// gives AllMatch.
        /// </summary>
        public OpenbusState Check(uint input)
        {
            //All bits is zero on purpose
            if ((input & (onMask | offMask)) == 0 && onMask != 0) return OpenbusState.NoMatch;
            if ((input & offMask) > 0) return OpenbusState.WrongMatch;
            if ((input & onMask) != onMask) return OpenbusState.WrongMatch;
            return OpenbusState.AllMatch;
        }
    }
}
