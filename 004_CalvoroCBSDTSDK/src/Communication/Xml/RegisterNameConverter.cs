using System;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Xml {
  /// <summary>
  /// Helper class for converting data into different formats
  /// </summary>
  public static class RegisterNameConverter {
    /// <summary>
    /// Converts the given register ID into a register name using the provided XML register list.
    /// </summary>
    /// <param name="regIdData">A dictionary containing register IDs and their corresponding data.</param>
    /// <param name="xmlRegisters">An instance of XmlRegistersList containing register information.</param>
    /// <returns>A dictionary where the keys are register names and the values are the corresponding data.</returns>
    public static Dictionary<string, object> ConvertToRegisterOrFrameNames(Dictionary<string, ulong> regIdData, XmlRegistersList xmlRegisters) {
      // Step 1: Initialize the result dictionary
      var result = new Dictionary<string, object>();

      // Step 2: Iterate through the input dictionary
      foreach (var pair in regIdData) {
        // Each reading is keyed by register ID; the key must exist in IdToNameDictionary, or the
        // lookup below throws KeyNotFoundException.
        string key = pair.Key;

        // Step 3: Handle error codes
        if (key.Contains("_errorCode")) {
          // Error-code entries never reach the result; the stripped key is not used.
          key = pair.Key.Replace("_errorCode", "");
          continue;
        }

        // Step 4: Convert register ID to register name
        string registerName = xmlRegisters.IdToNameDictionary[key];

        // Step 5: Skip if the register name is already in the result dictionary
        if (result.ContainsKey(registerName)) continue;

        // Step 6: Determine the number of registers
        string[] registers = xmlRegisters.NameToIdDictionaty[registerName];
        // A name maps to one ID for a 16-bit value and to two IDs for a 32-bit value. Both words
        // must then be in regIdData, or the indexer throws.
        if (registers.Length == 1) {
          // Step 7: Handle 16-bit values
          result.Add(registerName, pair.Value);
        } else if (registers.Length == 2) {
          // Step 8: Handle 32-bit values
          result.Add(registerName, ConvertDoubleWordValue((uint)regIdData[registers[0]], (uint)regIdData[registers[1]]));
        } else {
          // Step 9: Log an error and throw an exception for unsupported values
          SDTLogger.Debug("RequestDataConverter: Only 16bit and 32bit values are supported!");
          // Throwing here aborts the whole conversion, so readings already placed in the result
          // are lost.
          throw new Exception("RequestDataConverter: Only 16bit and 32bit values are supported!");
        }
      }

      // Step 10: Return the result dictionary
      return result;
    }

    /// <summary>
    /// Converts the given register or frame names into their corresponding IDs.
    /// </summary>
    /// <param name="registerOrFrameNames">An array of register or frame names to convert.</param>
    /// <param name="xmlRegisters">An instance of XmlRegistersList containing register and frame information.</param>
    /// <returns>An array of IDs corresponding to the provided register or frame names.</returns>
    public static string[] ConvertToRegisterOrFrameIds(string[] registerOrFrameNames, XmlRegistersList xmlRegisters) {
      // Step 1: Initialize the result list
      var result = new List<string>();

      // Step 2: Iterate through the input names
      foreach (var name in registerOrFrameNames) {
        // Step 3: Convert name to ID and add to the result list
        result.AddRange(xmlRegisters.NameToIdDictionaty[name]);
      }

      // Step 4: Return the result array
      return result.ToArray();
    }


    /// <summary>
    /// Converts two 16-bit values into a single 32-bit value.
    /// </summary>
    /// <param name="lsb">Least significant word value.</param>
    /// <param name="msb">Most significant word value.</param>
    /// <returns>The combined 32-bit value.</returns>
    private static uint ConvertDoubleWordValue(
      uint lsb,
      uint msb
    )
    {
      // Step 1: Initialize the result value
      uint num = 0;

      // Step 2: Combine the least significant word
      num |= lsb & ushort.MaxValue;

      // Step 3: Combine the most significant word
      num |= (msb & ushort.MaxValue) << 16;

      // Step 4: Return the combined 32-bit value
      return num;
    }
  }
}
