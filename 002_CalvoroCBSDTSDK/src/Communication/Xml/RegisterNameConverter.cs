/*
 * Translates between register names and the ids used on the bus, using the two maps of an
 * XmlRegistersList. ConvertToRegisterOrFrameIds expands names into ids for a request.
 * ConvertToRegisterOrFrameNames folds the values read back per id into one value per name, joining
 * the two 16-bit halves of a 32-bit register.
 */
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
    public static class RegisterNameConverter
    {
        public static Dictionary<string, object> ConvertToRegisterOrFrameNames(Dictionary<string, ulong> regIdData, XmlRegistersList xmlRegisters)
        {
            var result = new Dictionary<string, object>();

            foreach (var regId in regIdData)
            {
                var key = regId.Key;
                // Error-code entries are dropped, so the result holds values only.
                if (key.Contains("_errorCode"))
                {
                    key = regId.Key.Replace("_errorCode", "");
                    continue;
                }


                // Throws KeyNotFoundException if the id is not in the XML map.
                var regName = xmlRegisters.IdToNameDictionary[key];

                // Each name is built once, from whichever of its ids comes first; its other id is
                // then skipped.
                if (!result.ContainsKey(regName))
                {
                    var ids = xmlRegisters.NameToIdDictionaty[regName];

                    //simple combinations
                    if (ids.Length == 1) // just byte to copy
                    {
                        result.Add(regName, regId.Value);
                    }
                    else if (ids.Length == 2) //  2 * byte combinataion to place value
                    {
                        // Both ids must be present in regIdData. The combined value is a uint,
                        // while single-register values stay ulong.
                        result.Add(regName, ConvertDoubleWordValue((uint)regIdData[ids[0]], (uint)regIdData[ids[1]]));
                    }
                    else
                    {
                        SDTLogger.Debug("RequestDataConverter: Only 16bit and 32bit values are supported!");
                        throw new Exception("RequestDataConverter: Only 16bit and 32bit values are supported!");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the order of the names, and a 32-bit name adds two ids. An unknown name throws.
        /// </summary>
        public static string[] ConvertToRegisterOrFrameIds(string[] registerOrFrameNames, XmlRegistersList xmlRegisters)
        {
            var result = new List<string>();

            foreach (var regName in registerOrFrameNames)
            {
                result.AddRange(xmlRegisters.NameToIdDictionaty[regName]);
            }

            return result.ToArray();
        }

        private static uint ConvertDoubleWordValue(uint lsb, uint msb)
        {
            // Keeps the low 16 bits of each part: lsb 0x1234 and msb 0xABCD give 0xABCD1234.
            return (uint)(0x0 | lsb & 0x0000FFFF | (msb & 0x0000FFFF) << 16);
        }
    }
}
