/*
 * Packs service-note codes into one uint, one byte per code, and splits such a uint back into its
 * bytes.
 */
using System.Collections.Generic;

namespace Lift.Helpers {
    public static class ServiceNoteHelper {
        /// <summary>
        /// Reads each entry as "code:text". Entries with no colon, or whose code is unparsable or
        /// zero, are skipped and take no byte slot. For example, ["3:a","x","5:b"] gives 3 |
        /// 5&lt;&lt;8 = 0x0503.
        /// </summary>
        public static uint GetServiceNoteCode(List<string> dataList) {
            uint res = 0;
            int shift = 0;

            foreach (string str in dataList) {
                uint code = 0;
                if (str.Contains(':')) {
                    string[] parts = str.Split(':');
                    uint.TryParse(parts[0], out code);
                }

                if (code != 0) {
                    res |= code << shift;
                    shift += 8;
                }
            }
            return res;
        }

        /// <summary>
        /// A nonzero code yields four bytes, least significant first, with unused slots as 0; a
        /// zero code yields an empty list.
        /// </summary>
        public static List<uint> GetCodeList(uint code) {
            List<uint> res = new List<uint>();
            if (code != 0) {
                for (int i = 0; i <= 24; i += 8) {
                    res.Add((code >> i) & 0xFF);
                }
            }

            return res;
        }
    }
}
