/*
 * Translates between register ids and register or frame names using the maps in an
 * XmlRegistersList. Going from ids to names, a name backed by two ids gets one 32-bit value built
 * from two 16-bit words. Going from names to ids, all of a name's ids are listed.
 */
using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
    public static class RegisterNameConverter
    {
        /// <summary>
        /// Keys with "_errorCode" produce no entry, so error codes are not carried over. Unknown
        /// ids or names make the dictionary indexers throw. For a two-id name, both ids must be
        /// present in regIdData.
        /// </summary>
        public static Dictionary<string, object> ConvertToRegisterOrFrameNames(
            Dictionary<string, ulong> regIdData,
            XmlRegistersList xmlRegisters
        )
        {
            Dictionary<string, object> regNameData = new Dictionary<string, object>();
            foreach (KeyValuePair<string, ulong> kvp in regIdData)
            {
                string dataKey = kvp.Key;
                if (dataKey.Contains("_errorCode"))
                {
                    dataKey = kvp.Key.Replace("_errorCode", "");
                }
                else
                {
                    string name = xmlRegisters.IdToNameDictionary[dataKey];
                    //Check for double ids: doubleword & lsw.
                    //Doubleword name is mapped in place of lsw name so this value has to be ignored here:
                    if (regNameData.ContainsKey(name))
                        continue;
                    // The number of ids decides the width: one id is a 16-bit value and two ids
                    // form a 32-bit value.
                    string[] ids = xmlRegisters.NameToIdDictionaty[name];
                    if (ids.Length == 1)
                        regNameData.Add(name, kvp.Value);
                    else if (ids.Length == 2)
                    {
                        // The first id is taken as the low word and the second as the high word.
                        string lswRegisterId = ids[0];
                        string mswRegisterId = ids[1];
                        regNameData.Add(
                            name,
                            ConvertDoubleWordValue(
                                (uint)regIdData[lswRegisterId],
                                (uint)regIdData[mswRegisterId]
                            )
                        );
                    }
                    else
                    {
                        SDTLogger.Debug(
                            "RequestDataConverter: Only 16bit and 32bit values are supported!"
                        );
                        throw new Exception(
                            "RequestDataConverter: Only 16bit and 32bit values are supported!"
                        );
                    }
                }
            }
            return regNameData;
        }

        /// <summary>
        /// Flattens names to ids in input order. A two-id name adds both ids, so the result can be
        /// longer than the input.
        /// </summary>
        public static string[] ConvertToRegisterOrFrameIds(
            string[] registerOrFrameNames,
            XmlRegistersList xmlRegisters
        )
        {
            List<string> regIdsList = new List<string>();
            foreach (string registerOrFrameName in registerOrFrameNames)
                regIdsList.AddRange(xmlRegisters.NameToIdDictionaty[registerOrFrameName]);
            return regIdsList.ToArray();
        }

        /// <summary>
        /// Only the low 16 bits of each input are kept. For example, lsb 0x1234 and msb 0xABCD give
        /// 0xABCD1234.
        /// </summary>
        private static uint ConvertDoubleWordValue(uint lsb, uint msb)
        {
            uint value = 0;
            value |= lsb & 0xFFFF;
            value |= (msb & 0xFFFF) << 16;
            return value;
        }
    }
}
