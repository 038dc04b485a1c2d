/*
 * Loads a register map from an XML file through dataMappings.LoadFromXmlDocument and builds three
 * lookups: register name to its ids, id back to name, and name to protocol. Each mapping entry is
 * handled according to its protocol string. "Extended" entries get device and register ids, with a
 * second, consecutive register for 32-bit values, while "Openbus" and "NID:" entries get one
 * namespace-qualified id per parameter. Entries matching none of these are ignored.
 * RegisterNameConverter uses the first two lookups to translate between names and ids.
 */
using GlobalCommunication;
using System.Collections.Generic;
using System.Globalization;

namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
    public class XmlRegistersList
    {
        private Dictionary<string, RegisterProtocol> _registersList;
        private Dictionary<string, string[]> _nameToIdDict;
        private Dictionary<string, string> _idToNameDict;

        /// <summary>
        /// Loads the XML immediately, so parse errors and duplicate names surface as exceptions
        /// from the constructor.
        /// </summary>
        internal XmlRegistersList(string pathToXml)
        {
            _nameToIdDict = new Dictionary<string, string[]>();
            _idToNameDict = new Dictionary<string, string>();
            _registersList = new Dictionary<string, RegisterProtocol>();

            Initialize(pathToXml);
        }

        /*********************************************************************
         * All parameters*/
        //Dictionary which converts names of registers to ids
        public Dictionary<string, string[]> NameToIdDictionaty
        {
            get { return _nameToIdDict; }
        }

        //Dictionary which converts Ids of registers to names
        public Dictionary<string, string> IdToNameDictionary
        {
            get { return _idToNameDict; }
        }

        /// <summary>
        /// Like the two properties above, returns the internal dictionary itself, so changes made
        /// by a caller affect every later lookup.
        /// </summary>
        public Dictionary<string, RegisterProtocol> RegistersList
        {
            get { return _registersList; }
        }
        /* All parameters*********************************************************************/

        private void Initialize(string pathToXml)
        {
            var xmlList = dataMappings.LoadFromXmlDocument(pathToXml);

            foreach (var _xXml in xmlList.dataMap)
            {
                // Tested before "Openbus", so a protocol string containing both words is handled
                // here.
                if (_xXml.protocol.Contains("Extended"))
                {
                    int deviceId2 = 0;

                    // The device may be hex with a "0x" prefix or decimal: "0x1A" and "26" both
                    // give 26.
                    if (_xXml.device.Contains("0x"))
                    {
                        deviceId2 = int.Parse(_xXml.device.Replace("0x", ""), NumberStyles.HexNumber);
                    }
                    else
                    {
                        deviceId2 = int.Parse(_xXml.device);
                    }
                    foreach (var param in _xXml.param)
                    {
                        // Example: device 26 and register "5" give "device#26.register#5", and a
                        // 32-bit parameter adds "device#26.register#6".
                        var ids2 = new List<string> { string.Format("device#{0}.register#{1}", deviceId2, int.Parse(param.index.register)) };

                        if (param.index.is32Bit)
                        {
                            string regId2 = string.Format("device#{0}.register#{1}", deviceId2, int.Parse(param.index.register) + 1);
                            ids2.Add(regId2);
                        }

                        // Add throws on a parameter name already loaded by any entry, since all
                        // protocols share one name map.
                        _nameToIdDict.Add(param.name, ids2.ToArray());
                        _registersList.Add(param.name, RegisterProtocol.ExtendedOpenbus);

                        foreach (var id in ids2)
                        {
                            // For ids the later entry wins: an id seen again is remapped to the
                            // newest name.
                            if (_idToNameDict.ContainsKey(id))
                                _idToNameDict.Remove(id);
                            _idToNameDict.Add(id, param.name);
                        }
                    }
                }
                else if (_xXml.protocol.Contains("Openbus"))
                {
                    string nameSpace = _xXml.@namespace;

                    foreach (var param in _xXml.param)
                    {
                        // The id is the namespace and parameter name joined by a dot. Unlike in
                        // the Extended branch, a repeated id throws below.
                        string compositeId = nameSpace + "." + param.name;

                        _nameToIdDict.Add(param.name, new string[] { compositeId });
                        _registersList.Add(param.name, RegisterProtocol.Openbus);
                        _idToNameDict.Add(compositeId, param.name);
                    }
                }
                else
                if (_xXml.protocol.ToLower().Contains("nid:"))
                {
                    // Reached for protocols containing "nid:" in any letter case. Spaces are
                    // removed before splitting on ':', so "NID: 5" yields "5", which is parsed as
                    // a uint; a non-number throws.
                    string[] pcanProtocolVersion = _xXml.protocol.Replace(" ", "").Split(':');
                    if (!uint.TryParse(pcanProtocolVersion[1], out uint pcanNID))
                    {
                        throw new System.Exception("NID in Protocol attribute parse error, while loading configuration from xml");
                    }
                    uint port = _xXml.deviceAsUint;  //destination port (device) 

                    string nameSpace = _xXml.@namespace;

                    foreach (var param in _xXml.param)
                    {
                        string compositeId = nameSpace + "." + param.name;
                        int register = int.Parse(param.index.register);  //register as number (not as string in xml ,0x04 --> 4)

                        // These parameters are recorded with the ExtendedOpenbus protocol, but
                        // with a namespace-based id like the Openbus branch.
                        _nameToIdDict.Add(param.name, new string[] { compositeId });
                        _registersList.Add(param.name, RegisterProtocol.ExtendedOpenbus);
                        _idToNameDict.Add(compositeId, param.name);
                    }
                }
            }
        }
    }
}
