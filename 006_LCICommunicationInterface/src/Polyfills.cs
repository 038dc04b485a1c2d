using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LCICommunicationInterface
{
    /// <summary>
    /// Members of newer .NET versions that this library calls, written for .NET Framework 4.8.
    /// </summary>
    internal static class Polyfills
    {
        extension(string)
        {
            public static string Join<T>(char separator, IEnumerable<T> values)
            {
                return string.Join(separator.ToString(), values);
            }
        }

        extension(Convert)
        {
            public static byte[] FromHexString(string s)
            {
                if (s.Length % 2 != 0)
                {
                    throw new FormatException("The input is not a valid hex string as its length is not a multiple of 2.");
                }
                var bytes = new byte[s.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                return bytes;
            }
        }

        /// <summary>
        /// Enumerable.Reverse for arrays; in this namespace it wins over the span Reverse (void).
        /// </summary>
        public static IEnumerable<T> Reverse<T>(this T[] array)
        {
            return Enumerable.Reverse(array);
        }

        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            int index;
            int start = 0;
            while (oldValue.Length > 0 && (index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                text = text.Substring(0, index) + newValue + text.Substring(index + oldValue.Length);
                start = index + newValue.Length;
            }
            return text;
        }
    }
}

// LCIConnectionInterface.cs names this .NET Core namespace; nothing in it is used.
namespace System.Runtime.Intrinsics.Arm
{
}
