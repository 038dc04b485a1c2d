/*
 * ReadJson deserializes the request file into ReportRequestItems. GetReportRequestItemInfo then
 * turns each read result into ReportDataExtended rows: a single raw row when the request item has
 * no output rows, otherwise one row per output row. The value goes through GetParts (to ulong[]),
 * FormatRow, FormatValue and GetBits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Calvoro.CB.SDT.Utils;

namespace RenviNix.Tabs.WeAssist
{
    /// <summary>
    /// Reads a report request (ReportInput.json: which parameters to read and how to show them) and
    /// turns each parameter read into report rows. A row's value is built from its "values": each
    /// takes bits "from".."to" of the parameter (all of it without "bitsRange"; bit n of a
    /// multi-part value is in part n / 64), reads them as "unsigned" (default), "signed", "hex",
    /// "binary" or "ascii" (bytes as characters, most significant first), multiplies numbers by
    /// "scaling" (default 1) and formats them with "numberFormat"; the row's "valueFormat"
    /// ({0}, {1}, ...) joins them, or a space without one. A failed read gives "N/A".
    /// </summary>
    public static class JsonReportReader
    {
        public static ReportRequestItems ReadJson(string path)
        {
            // File and serialization errors are not caught and reach the caller; the stream is
            // always disposed.
            using (FileStream stream = File.OpenRead(path))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ReportRequestItems));
                return (ReportRequestItems)serializer.ReadObject(stream);
            }
        }

        public static IEnumerable<ReportDataExtended> GetReportRequestItemInfo(RegisterReadData data)
        {
            RequestItem item = data.RequestItem;
            // nid falls back to 0, and nad to the value from the read itself, when the request
            // item or its request is missing.
            uint nid = item?.request?.nid ?? 0;
            uint nad = item?.request?.nad ?? data.Nad;
            List<Row> rows = item?.output?.rows;
            // Fallback row: the title is data.Description and the unit is empty.
            if (rows == null || rows.Count == 0)
            {
                yield return new ReportDataExtended(nid, nad, data.RegNumber, data.Description, ValueToText(data), "");
                yield break;
            }

            foreach (Row row in rows)
            {
                // The failure test is the same for every row. A value whose text is "N/A" counts
                // as failed too.
                string value = !string.IsNullOrEmpty(data.Error) || data.Value == null || data.Value.ToString() == "N/A"
                    ? "N/A"
                    : FormatRow(row, GetParts(data.Value));
                yield return new ReportDataExtended(nid, nad, data.RegNumber, row.title, value, row.unit ?? "");
            }
        }

        private static string ValueToText(RegisterReadData data)
        {
            if (!string.IsNullOrEmpty(data.Error) || data.Value == null)
            {
                return "N/A";
            }
            // Multi-part values are joined by spaces, e.g. {1, 2} gives "1 2".
            return data.Value is ulong[] parts ? string.Join(" ", parts) : data.Value.ToString();
        }

        private static string FormatRow(Row row, ulong[] parts)
        {
            List<ValueItem> values = row.values ?? new List<ValueItem>();
            object[] texts = values.Select(v => (object)FormatValue(v, parts)).ToArray();
            // With no values the row shows the first part in decimal, unscaled, or "" if there are
            // no parts.
            if (texts.Length == 0)
            {
                texts = new object[] { parts.Length > 0 ? parts[0].ToString(CultureInfo.InvariantCulture) : "" };
            }
            // Placeholders index the values in order. An index beyond their count makes
            // string.Format throw FormatException, which is not caught here.
            return string.IsNullOrEmpty(row.valueFormat)
                ? string.Join(" ", texts)
                : string.Format(CultureInfo.InvariantCulture, row.valueFormat, texts);
        }

        private static string FormatValue(ValueItem item, ulong[] parts)
        {
            int from = item.bitsRange?.from ?? 0;
            // Without bitsRange the range covers every part: one part gives 0..63, two give
            // 0..127.
            int to = item.bitsRange?.to ?? Math.Max(63, parts.Length * 64 - 1);
            int width = to - from + 1;
            // A scaling of 0, which is also what an absent field deserializes to, is taken as 1.
            double scaling = item.scaling == 0 ? 1 : item.scaling;
            string type = (item.type ?? "unsigned").ToLowerInvariant();

            if (type == "ascii")
            {
                // width / 8 characters; leftover bits are ignored. Byte i goes to position length
                // - 1 - i, so bits 0..15 of 0x4142 give chars {0x41, 0x42}. Trailing NULs are
                // trimmed.
                char[] chars = new char[width / 8];
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[chars.Length - 1 - i] = (char)GetBits(parts, from + i * 8, 8);
                }
                return new string(chars).TrimEnd('\0');
            }

            // Numbers use at most 64 bits; a wider range keeps only the 64 starting at from.
            ulong raw = GetBits(parts, from, Math.Min(width, 64));
            switch (type)
            {
                case "hex":
                    return raw.ToString("X", CultureInfo.InvariantCulture);
                case "binary":
                    // Padded to the field width: width 4 and raw 5 give "0101".
                    return Convert.ToString((long)raw, 2).PadLeft(Math.Min(width, 64), '0');
                case "signed":
                    // Sign extension: width 8 and raw 0xF0 (240) give 240 - 256 = -16. At width 64
                    // the cast alone reinterprets the sign.
                    long signedValue = width < 64 && (raw >> (width - 1) & 1) != 0 ? (long)raw - (1L << width) : (long)raw;
                    return (signedValue * scaling).ToString(item.numberFormat ?? "G", CultureInfo.InvariantCulture);
                default:
                    // The product is a double: raw 250 with scaling 0.1 gives 25 under the default
                    // "G" format.
                    return (raw * scaling).ToString(item.numberFormat ?? "G", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Bit i of the result is bit from + i counted across the parts, e.g. from 60 and count 8
        /// takes bits 60..63 of part 0 and 0..3 of part 1. Bits past the last part read as 0.
        /// </summary>
        private static ulong GetBits(ulong[] parts, int from, int count)
        {
            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                int bit = from + i;
                int part = bit / 64;
                if (part < parts.Length && (parts[part] >> (bit % 64) & 1) != 0)
                {
                    result |= 1UL << i;
                }
            }
            return result;
        }

        /// <summary>
        /// A long is reinterpreted bit for bit. Anything else is parsed from its text, and text
        /// that is not an unsigned integer (e.g. a negative int) becomes 0.
        /// </summary>
        private static ulong[] GetParts(object value)
        {
            switch (value)
            {
                case ulong[] parts:
                    return parts;
                case long signedValue:
                    return new[] { (ulong)signedValue };
                default:
                    return new[] { ulong.TryParse(value.ToString(), out ulong result) ? result : 0 };
            }
        }
    }
}
