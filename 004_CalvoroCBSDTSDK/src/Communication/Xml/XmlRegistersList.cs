using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Xml
{
  /// <summary>
  /// Holds the name-to-ID, ID-to-name and name-to-protocol tables built once from the XML register
  /// map. Parameter names must be unique across all maps, because each Add throws on a duplicate.
  /// </summary>
  public class XmlRegistersList
  {
    private Dictionary<String, RegisterProtocol> _registersList;
    private Dictionary<string, string[]> _nameToIdDict;
    private Dictionary<string, string> _idToNameDict;

    /// <summary>
    /// The tables are filled only here; an XML load or parse failure escapes from the constructor.
    /// </summary>
    internal XmlRegistersList(string pathToXml)
    {
      _nameToIdDict = new Dictionary<string, string[]>();
      _idToNameDict = new Dictionary<string, string>();
      _registersList = new Dictionary<string, RegisterProtocol>();
      Initialize(pathToXml);
    }

    /// <summary>
    /// Gets a dictionary containing name-to-id mappings.
    /// </summary>
    public Dictionary<string, string[]> NameToIdDictionaty
    {
      // This returns the live dictionary and not a copy, so callers can change the shared mapping.
      get { return _nameToIdDict; }
    }

    /// <summary>
    /// Gets a dictionary containing id-to-name mappings.
    /// </summary>
    public Dictionary<string, string> IdToNameDictionary
    {
      get { return _idToNameDict; }
    }

    /// <summary>
    /// Gets a dictionary containing registers and their associated protocols.
    /// </summary>
    public Dictionary<String, RegisterProtocol> RegistersList
    {
      get { return _registersList; }
    }
    /// <summary>
    /// Initializes the data mappings and parameters.
    /// </summary>
    /// <param name="pathToXml">The path to the XML file containing data mappings.</param>
    private void Initialize(string pathToXml)
    {
      // Load data mappings from the XML file
      GlobalCommunication.dataMappings dataMappings = GlobalCommunication.dataMappings.LoadFromXmlDocument(pathToXml);

      // Iterate through the data maps in the XML
      foreach (var map in dataMappings.dataMap)
      {
        // Check if the protocol contains "Extended"
        if (map.protocol.Contains("Extended"))
        {
          // Step 1: Parse the device ID
          int deviceId = 0;

          // Step 2: Check if the device ID is hexadecimal
          if (map.device.Contains("0x"))
            deviceId = Int32.Parse(map.device.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
          else
            deviceId = Int32.Parse(map.device);

          // Step 3: Iterate through the parameters
          foreach (var param in map.param)
          {

            // Step 4: Create register names based on the device ID and index
            List<string> regNames = new List<string> { $"device#{deviceId}.register#{Int32.Parse(param.index.register)}" };

            // Step 5: Check if the parameter is 32-bit
            if (param.index.is32Bit)
            {
              // Create the next register name
              string reg = $"device#{deviceId}.register#{Int32.Parse(param.index.register) + 1}";
              // A 32-bit parameter takes the next register as well: register 10 on device 3 gives
              // device#3.register#10 and device#3.register#11.
              regNames.Add(reg);
            }

            // Step 6: Add the register names and protocol to the dictionaries
            _nameToIdDict.Add(param.name, regNames.ToArray());
            // Every Extended map entry is tagged ExtendedOpenbus, and a repeated param.name throws
            // here.
            _registersList.Add(param.name, RegisterProtocol.ExtendedOpenbus);

            // Step 7: Add the reverse mapping
            foreach (var item in regNames)
            {
              // A later parameter that claims the same register ID overwrites the reverse mapping,
              // so the last one wins.
              if (_idToNameDict.ContainsKey(item))
                _idToNameDict.Remove(item);
              _idToNameDict.Add(item, param.name);
            }


          }
        }
        // Check if the protocol contains "Openbus"
        else if (map.protocol.Contains("Openbus"))
        {
          // Step 1: Get the namespace
          string nameSpace = map.@namespace;

          // Step 2: Iterate through the parameters
          foreach (var param in map.param)
          {
            // Step 3: Create the register name
            string reg = $"{nameSpace}.{param.name}";

            // Step 4: Add the register name and protocol to the dictionaries
            _nameToIdDict.Add(param.name, new string[] { reg });
            // The ID takes the form namespace.name. Unlike the Extended branch, the reverse Add
            // below throws if the ID appears twice.
            _registersList.Add(param.name, RegisterProtocol.Openbus);

            // Step 5: Add the reverse mapping
            _idToNameDict.Add(reg, param.name);
          }
        }
        // Check if the protocol contains "NID"
        else if (map.protocol.ToLower().Contains("nid:"))
        {

          //Get the nid
          var split = map.protocol.Replace(" ", "").Split(':');
          // The text after the first colon, with spaces removed, must parse as an unsigned
          // integer: "NID: 5" gives 5. With no colon, split[1] throws IndexOutOfRangeException.
          uint nid;
          var success = UInt32.TryParse(split[1], out nid);
          if (!success)
            throw new Exception("NID in Protocol attribute parse error, while loading configuration from xml");

          // Step 1: Get the device ID as uint
          uint deviceId = map.deviceAsUint;

          // Step 2: Get the namespace
          string nameSpace = map.@namespace;

          // NID maps use the namespace.name form for IDs and are tagged ExtendedOpenbus. The
          // register index is parsed only, so a non-numeric index still throws FormatException.
          foreach (var param in map.param)
          {
            // Step 3:Create the register name
            string reg = $"{nameSpace}.{param.name}";

            // Step 4:Parse the register index
            int index = Int32.Parse(param.index.register);
            // add register naming
            _nameToIdDict.Add(param.name, new string[] { reg });
            _registersList.Add(param.name, RegisterProtocol.ExtendedOpenbus);

            // Step 5: Add the reverse mapping
            _idToNameDict.Add(reg, param.name);
          }
        }

      }
    }
  }
}
