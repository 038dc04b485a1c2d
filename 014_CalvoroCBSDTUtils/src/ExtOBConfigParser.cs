/*
 * Reads and writes a line-based register configuration in which ":D,n" selects a device and
 * ":R,reg,value" sets a register on the current device. parseFile builds a dictionary keyed
 * "device#D.register#R". SaveFile writes DataMap entries back as the same lines and gets the
 * device and register from that key text, so both sides depend on that exact key format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Calvoro.CB.SDT.Utils;

public static class ExtOBConfigParser
{
    /// <summary>
    /// One entry for SaveFile: param holds a "device#D.register#R" key and value is the number
    /// written for that register.
    /// </summary>
    public struct DataMap(string iParam, ulong iValue)
    {
        public string param = iParam;
        public ulong value = iValue;
    }

    public static Dictionary<string, uint> parseFile(string fileName)
    {
        Dictionary<string, uint> regList = [];

        using StreamReader sr = new(fileName);
        string rowOfText;
        // Register lines that come before any device line are filed under device 0, and a device
        // line holds for all register lines after it.
        uint device = 0;

        while ((rowOfText = sr.ReadLine()) != null)
        {
            // Only lines containing an upper-case ":R," or ":D," followed by a non-space character
            // are parsed; all other lines are skipped.
            if (Regex.IsMatch(rowOfText, @"(\s*):(R|D),[\S+]"))
            {
                // Cuts the line at the first "//" and strips all whitespace, so ":R, 5, 0x10 // x"
                // becomes ":R,5,0x10".
                string cleanRowText = Regex.Replace(Regex.Split(rowOfText, @"(//)")[0], @"\s", "");
                if (cleanRowText != "")
                {
                    // The captured separators stay in the result, so ":R,5,0x10" splits into "",
                    // ":", "R", ",", "5", ",", "0x10", which puts the numbers at 4 and 6.
                    var items = Regex.Split(cleanRowText, @"(:)|(,)");

                    if (items[1] != ":" || items[3] != ",")
                        throw new Exception("Missing Command start or first separator");

                    if (items[2].ToLower() == "d")
                    {
                        device = uint.Parse(items[4]);
                    }
                    else if (items[2].ToLower() == "r")
                    {
                        uint reg;
                        if (items[4].ToLower().Contains(@"0x")) reg = uint.Parse(items[4].Substring(2), System.Globalization.NumberStyles.HexNumber);
                        else reg = uint.Parse(items[4]);

                        uint val;
                        if (items[6].ToLower().Contains(@"0x")) val = uint.Parse(items[6].Substring(2), System.Globalization.NumberStyles.HexNumber);
                        else val = uint.Parse(items[6]);

                        // Example: ":R,0x10,255" after ":D,2" adds key "device#2.register#16" with
                        // value 255. A repeated key throws from Add.
                        regList.Add(string.Format("device#{0}.register#{1}", device, reg), val);
                    }
                }
            }
        }
        return regList;
    }

    // Save file in OB config format
    public static void SaveFile(Queue<ExtOBConfigParser.DataMap> collected, ref StreamWriter writer)
    {
        writer.WriteLine($"----------------------------------------------------------------------------------------------");
        writer.WriteLine($"Date: {DateTime.Now}");
        writer.WriteLine($"Configuration number: N/A Exported from OneConnect™ for Microsoft Windows");
        writer.WriteLine($"Description: Auto generated Config file");
        writer.WriteLine($"----------------------------------------------------------------------------------------------");

        string lastDevice = null;

        // Empties the caller's queue in dequeue order. Entries for one device that are not next to
        // each other get a new device line each time the device changes back.
        while (collected.Count > 0)
        {
            ExtOBConfigParser.DataMap outStruct = collected.Dequeue();

            var items = Regex.Match(outStruct.param, @"device#([0-9]+)\.register#([0-9]+)");

            // A device line is written before the first entry and whenever the device changes, so
            // each register is read back under its own device.
            if (lastDevice != items.Groups[1].Value)
            {
                lastDevice = items.Groups[1].Value;
                writer.WriteLine($":D,{items.Groups[1]}   \t\t//Device number");
            }

            // The value is written in decimal.
            writer.WriteLine($":R,{items.Groups[2]},{outStruct.value}");

        }

        // The writer is flushed but left open for the caller to close.
        writer.Flush();
    }
}
