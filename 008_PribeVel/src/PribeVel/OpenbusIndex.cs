/*
 * Identifies an Openbus value by frame number, with a text form "frame#N" that the string
 * constructor reads back. OBComparer orders indexes by frame, so sorted maps keep one entry per
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PribeVel
{
    class OpenbusIndex : IDataIndex
    {
        public UInt32 Frame;


        public OpenbusIndex(UInt32 iid)
        {
            Frame = iid;
        }
        public string RepresentAsString()
        {
            return string.Format("frame#{0}", Frame);
        }
        public OpenbusIndex(string data)
        {
            Regex indexRegex = new Regex("frame#(\\d+)", RegexOptions.IgnoreCase);
            if (indexRegex.IsMatch(data))
            {
                // Splitting "frame#12" on non-digits gives "" and "12", so the second piece is the
                // number. A value above the uint range makes Parse throw.
                string[] valueStrings = Regex.Split(data, @"\D+");
                if (valueStrings.Length < 2) throw new Exception("Failed to parse string as openbus index");
                Frame = UInt32.Parse(valueStrings[1]);
                return;
            }
            throw new Exception("Failed to parse string as openbus index");
        }
    }
    class OBComparer : IComparer<OpenbusIndex>
    {
        public int Compare(OpenbusIndex x, OpenbusIndex y)
        {
            if (x.Frame > y.Frame) return 1;
            if (x.Frame == y.Frame) return 0;
            return -1;
        }
    }
}
