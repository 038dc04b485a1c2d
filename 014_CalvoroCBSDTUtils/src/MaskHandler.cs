/*
 * Splits entry strings of the form "key@0xMASK,cmp1,cmp2" into key, mask and comparison parts, and
 * turns hex masks into ulong, ulong[] or BigInteger values. The getters cut the same text at "@0x"
 * (any case) and at the first comma. NumberOfRightShifts gives how far a masked value must move
 * down so that the mask's lowest set bit lands at bit 0.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Globalization;

namespace Calvoro.CB.SDT.Utils;

public static class MaskHandler
{
    public static string GetKey(string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            string newKey = "";

            if (key.ToLower().Contains("@0x"))
            {
                newKey = key[..key.IndexOf("@0x", StringComparison.OrdinalIgnoreCase)];
            }
            else
            {
                if (key.Contains(','))
                {
                    newKey = key[..key.IndexOf(",", StringComparison.OrdinalIgnoreCase)];
                }
                else
                {
                    newKey = key;
                }
            }
            return newKey;
        }
        return "NotActive";
    }

    public static string? GetMask(string str)
    {
        string? maskStr = null;

        if (!string.IsNullOrEmpty(str))
        {
            if (str.ToLower().Contains("@0x"))
            {

                // The +1 skips only the "@", so the mask keeps its "0x" prefix; "Temp@0xff 00,1"
                // yields "0XFF00". The result is null when there is no "@0x".
                int start = str.IndexOf("@0x", StringComparison.OrdinalIgnoreCase) + 1;
                if (str.Contains(","))
                {

                    int end = str.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                    maskStr = str[start..end];
                }
                else
                {
                    maskStr = str[start..];
                }
                maskStr = maskStr.Replace(" ", "").ToUpperInvariant();
            }
        }
        return maskStr;
    }

    public static ulong[] MaskStringToUlongArray(string hexMask)
    {
        hexMask = hexMask.Replace(" ", "").ToUpperInvariant();
        int chunkSize = 16; // Each ulong has 16 hex digits
        // Ceiling division: 20 digits need (20 + 15) / 16 = 2 values.
        int totalUlongs = (hexMask.Length + chunkSize - 1) / chunkSize; // Calculate the number of ulong's needed
        ulong[] ulongs = new ulong[totalUlongs];

        for (int i = 0; i < totalUlongs; i++)
        {
            // Chunks are cut from the right, so with 20 digits the last 16 come first and then the
            // leading 4. Reversing afterwards puts the most significant part at index 0.
            int startIndex = Math.Max(0, hexMask.Length - (i + 1) * chunkSize);
            int length = hexMask.Length - i * chunkSize - startIndex;
            string hexPart = hexMask.Substring(startIndex, length);
            ulongs[i] = ulong.Parse(hexPart, NumberStyles.HexNumber);
        }

        Array.Reverse(ulongs);
        return ulongs;
    }

    /// <summary>
    /// Returns each comma-separated field after the first, so "Temp,1,2" gives {"1","2"}; returns
    /// null when there is no comma.
    /// </summary>
    public static string[]? GetMultipleComparison(string str)
    {
        string[]? strArray = null;

        if (!string.IsNullOrEmpty(str))
        {
            if (str.Contains(','))
            {
                strArray = str.Split(',').Skip(1).ToArray();
            }
        }

        return strArray;
    }

    public static string GetComparison(string str)
    {
        string strValues = "";

        if (!string.IsNullOrEmpty(str))
        {
            if (str.Contains(','))
            {
                strValues = str[(str.IndexOf(",", StringComparison.OrdinalIgnoreCase) + 1)..];
            }
        }

        return strValues;
    }

    public static byte NumberOfRightShifts(ulong bitMask)
    {
        byte bitmaskRightShifts = 0;
        // Counts trailing zero bits, so 0xF0 gives 4. A zero mask runs to the cap and gives 64.
        for (; (bitMask & 1UL) == 0 && (bitmaskRightShifts < 64); bitMask >>= 1, ++bitmaskRightShifts) ;

        return bitmaskRightShifts;
    }

    public static byte NumberOfRightShifts(string maskHex)
    {
        if (string.IsNullOrEmpty(maskHex))
            return 0;

        if (maskHex.ToUpper().StartsWith("0X"))
        {
            maskHex = maskHex.ToUpper().Replace("0X", "");
        }

        // Odd-length hex gets a leading zero because FromUnsignedHex reads two digits per byte.
        if (maskHex.Length % 2 != 0)
        {
            maskHex = "0" + maskHex;
        }

        BigInteger mask = FromUnsignedHex(maskHex);

        byte bitmaskRightShifts = 0;
        // Unlike the ulong overload, a zero mask gives 0 here; "0x0F00" gives 8.
        while ((mask & 1) == 0 && mask != 0)
        {
            mask >>= 1;
            bitmaskRightShifts++;
        }

        return bitmaskRightShifts;
    }

    public static ulong ConvertToUlong(string strMask)
    {
        if (strMask == null)
        {
            return Convert.ToUInt64("0xFFFFFFFFFFFFFFFF", 16);
        }
        else if (strMask.Length > 18)
        {
            // Text over 18 characters gives a zero mask instead of being parsed; shorter text may
            // carry a "0x" prefix for Convert.ToUInt64.
            return Convert.ToUInt64("0x0000000000000000", 16);
        }
        else
        {
            return Convert.ToUInt64(strMask, 16);
        }
    }

    public static BigInteger ConvertToBigInteger(string strMask)
    {
        if (strMask.ToUpper().StartsWith("0X"))
        {
            strMask = strMask.ToUpper().Replace("0X", "");
        }

        if (strMask.Length % 2 != 0)
        {
            strMask = "0" + strMask;
        }

        return FromUnsignedHex(strMask);
    }

    /// <summary>
    /// Big-endian unsigned hex (even length) to BigInteger, for net48: the bytes are reversed to
    /// little-endian and a 0x00 is appended so the value never turns negative.
    /// </summary>
    private static BigInteger FromUnsignedHex(string hex)
    {
        byte[] bytes = new byte[hex.Length / 2 + 1];
        for (int i = 0; i < hex.Length / 2; i++)
        {
            // Example: "ABCD" sets bytes[1] = 0xAB and bytes[0] = 0xCD, and bytes[2] stays 0,
            // giving 43981.
            bytes[hex.Length / 2 - 1 - i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
        }
        return new BigInteger(bytes);
    }
}
