/*
 * Addresses a run of service data values by file, offset and range, with a text form
 * "file#F.offset#O.range#R" that the string constructor reads back. MyComparer sorts by file, then
 * offset, and treats indexes that differ only in Range as equal.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PribeVel
{
    class ServiceDataIndex : IDataIndex
    {
        public UInt32 File;
        public UInt32 Offset;
        public UInt32 Range;


        public ServiceDataIndex()
        {
        }
        public ServiceDataIndex(UInt32 iFile, UInt32 iOffset, UInt32 iRange)
        {
            File = iFile;
            Offset = iOffset;
            Range = iRange;
        }
        /// <summary>
        /// Addresses a single value, so Range is set to 1.
        /// </summary>
        public ServiceDataIndex(UInt32 iFile, UInt32 iOffset)
        {
            File = iFile;
            Offset = iOffset;
            Range = 1;
        }
        public string RepresentAsString()
        {
            return string.Format("file#{0}.offset#{1}.range#{2}",File, Offset, Range);
        }
        public ServiceDataIndex(string data)
        {
            Regex indexRegex = new Regex("file#(\\d+)\\.offset#(\\d+).range#(\\d+)", RegexOptions.IgnoreCase);
            if (indexRegex.IsMatch(data))
            {
                // Splitting "file#5.offset#10.range#3" on non-digits gives "", "5", "10" and "3",
                // so the numbers sit at positions 1 to 3.
                string[] valueStrings = Regex.Split(data, @"\D+");
                File = UInt32.Parse(valueStrings[1]);
                Offset = UInt32.Parse(valueStrings[2]);
                Range = UInt32.Parse(valueStrings[3]);
                return;
            }
            throw new Exception("Failed to parse string as service index");
        }
    }

    class MyComparer : IComparer<ServiceDataIndex>
    {
        public int Compare(ServiceDataIndex x, ServiceDataIndex y)
        {
            if (x.File > y.File) return 1;
            if (x.File == y.File)
            {
                if (x.Offset > y.Offset) return 1;
                if (x.Offset == y.Offset) return 0;
                return -1;
            }
            return -1;
        }
    }

}
