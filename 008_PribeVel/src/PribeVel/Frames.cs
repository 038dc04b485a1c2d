/*
 * Converts between frame names, their positions in FrameNames, and numeric ids. The two arrays are
 * parallel, so a position indexes both.
 */
using Calvoro.CB.Exceptions;
using System;

namespace PribeVel
{
    internal class Frames
    {
        private static readonly uint[] IdTable = { 1, 2, 3, 4, 5, 6, 7, 0, 8 };

        private static readonly String[] FrameNames = 
        { 
             "HB", 
             "ACP", 
             "DATA", 
             "SERVICE", 
             "RES1", 
             "RES2", 
             "RES3", 
             "RES4", 
             "VSTATUS" 
        };

        /// <summary>
        /// A case-sensitive linear search; the loop increments i once more after a match, hence i -
        /// 1. For example, "DATA" matches at i=2, the loop leaves with i=3, and the result is
        /// (Frame)2.
        /// </summary>
        public static Frame ToFrame(String f)
        {
            int i;
            bool found = false;

            for (i = 0; (i < FrameNames.Length) && (found == false); i++)
            {
                if (f == FrameNames[i])
                    found = true;
            }
            if (found == false)
            {
                throw new CommunicationException("Failed to parse frame - string not representing a valid frame", ExceptionSeverity.Error);
            }
            return (Frame)(i - 1);
        }

        /// <summary>
        /// Positions outside 0 to 8 throw IndexOutOfRangeException.
        /// </summary>
        public static string FrameToString(uint f)
        {
            return FrameNames[f];
        }

        public static uint FrameToId(uint f)
        {
            return IdTable[f];
        }

        /// <summary>
        /// Separators go only between names; an empty array gives "".
        /// </summary>
        public static string FramesToString(uint[] f, string separator)
        {
            string retVal = "";
            foreach (uint frame in f)
            {
                if (retVal != "")
                    retVal += separator;
                retVal += Frames.FrameToString(frame);
            }
            return retVal;
        }
    }
}
