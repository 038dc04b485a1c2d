using System;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Logging;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
  /// <summary>
  /// Provides methods for converting data from different sources into a common format.
  /// </summary>
  public static class DataConverter
  {
    /// <summary>
    /// Converts data from a dictionary of register names and values into a common format.
    /// </summary>
    /// <typeparam name="U">The type of the register names.</typeparam>
    /// <typeparam name="D">The type of the data values.</typeparam>
    /// <param name="updateType">The type of the update.</param>
    /// <param name="values">The dictionary of register names and values.</param>
    /// <returns>The converted data in a common format.</returns>
    public static RequestDataReadyArgs<U, D> Convert<U, D>(U updateType, Dictionary<string, ulong> values)
      where U : struct, IConvertible
      where D : struct, IConvertible
    {
      // Stays 0 when the update type has no "Ch" prefix, or when the third character is not a
      // digit.
      uint channelId = 0;

      // Parse the channel ID from the update type
      if (updateType.ToString().StartsWith("Ch"))
      {
        // Only one digit is read: "Ch2Foo" gives 2, and "Ch12" also gives 1.
        UInt32.TryParse(updateType.ToString().Substring(2, 1), out channelId);
      }

      // Initialize the lists and dictionaries
      List<D> dataTypesList = new List<D>();
      Dictionary<D, double> doubleValuesDict = new Dictionary<D, double>();
      Dictionary<D, uint> uintValuesDict = new Dictionary<D, uint>();
      Dictionary<D, int> intValuesDict = new Dictionary<D, int>();
      Dictionary<D, string> errorValuesDict = new Dictionary<D, string>();

      // Get the data convertion registry
      DataConvertionRegistry<D> registry = DataConvertionRegistry<D>.GetInstance();

      // Loop through each key-value pair in the dictionary
      foreach (KeyValuePair<string, ulong> kvp in values)
      {
        // An error-code entry shares its bindings with its base register, so "X_errorCode" looks
        // up the bindings of "X".
        string regNum = kvp.Key;

        // Check if the key contains "_errorCode" and remove it
        if (regNum.Contains("_errorCode"))
        {
          regNum = regNum.Replace("_errorCode", "");
        }

        // Check if the register name is registered for conversion
        if (!registry.ContainsBinding(regNum)) continue;

        // Get the attributes associated with the register name
        D[] attributes = registry.GetBinding(regNum);

        // Loop through each attribute
        foreach (D att in attributes)
        {
          // The type is listed even when its value ends up only in errorValuesDict.
          dataTypesList.Add(att);

          // Check if the key contains "_errorCode" and add the error message to the errorValuesDict
          if (kvp.Key.Contains("_errorCode"))
          {
            String meassage = string.Empty;
            ulong value = kvp.Value;
            // Values below 16 are read as CommunicationResultEnum. Larger values are cut to their
            // low byte and read as NegativeResponseCodes: 0x1_33 gives 0x33.
            if (value < 16)
              meassage = ((CommunicationResultEnum)value).ToString();
            else
              meassage = ((NegativeResponseCodes)(byte)value).ToString();
            // Add throws if the same type is filled twice in one batch, for example when two
            // registers are bound to the same type.
            errorValuesDict.Add(att, meassage);
            continue;
          }
          // Check if the attribute has a convertion
          else if (registry.HasConvertion(att))
          {
            IConvertion convertion = registry.GetConvertion(att);

            // Perform the convertion based on the convertion type
            if (convertion.Type == typeof(double))
            {
              // The value is cut to its low 32 bits before conversion.
              doubleValuesDict.Add(att, ((Convertion<double>)convertion).Execute(channelId, (uint)kvp.Value));
            }
            else if (convertion.Type == typeof(UInt32))
            {
              uintValuesDict.Add(att, ((Convertion<uint>)convertion).Execute(channelId, (uint)kvp.Value));
            }
            else if (convertion.Type == typeof(int))
            {
              intValuesDict.Add(att, ((Convertion<int>)convertion).Execute(channelId, (uint)kvp.Value));
            }
            else
              throw new Exception($"Convertion of type {convertion.Type} is not supported");
          }
          else
          {
            // If no convertion is found, add the raw value to the uintValuesDict
            uintValuesDict.Add(att, (uint)kvp.Value);
          }
        }
      }

      // Create a RequestDataReadyArgs object with the converted data and return it
      return new RequestDataReadyArgs<U, D>(updateType, dataTypesList.ToArray(), uintValuesDict, doubleValuesDict, intValuesDict, errorValuesDict);
    }
    /// <summary>
    /// Converts data from an object dictionary to the specified data reading types.
    /// </summary>
    /// <typeparam name="U">The type of the update type.</typeparam>
    /// <typeparam name="D">The type of the data reading types.</typeparam>
    /// <param name="updateType">The type of the update.</param>
    /// <param name="values">The dictionary of object values.</param>
    /// <returns>A RequestDataReadyArgs object containing the converted data.</returns>
    public static RequestDataReadyArgs<U, D> Convert<U, D>(U updateType, Dictionary<string, object> values)
      where U : struct, IConvertible
      where D : struct, IConvertible
    {
      // Step 1: Initialize the channel ID to 0.
      uint channelId = 0;

      // Step 2: Check if the update type starts with "Ch".
      if (updateType.ToString().StartsWith("Ch"))
      {
        // Step 3: Extract the channel ID from the update type.
        UInt32.TryParse(updateType.ToString().Substring(2, 1), out channelId);
      }

      // Step 4: Create lists and dictionaries to store the converted data.
      List<D> dataTypesList = new List<D>();
      // This overload takes mixed values: a ulong reading, or the string "N/A" for a failed read.
      Dictionary<D, double> doubleValuesDict = new Dictionary<D, double>();
      Dictionary<D, uint> uintValuesDict = new Dictionary<D, uint>();
      Dictionary<D, int> intValuesDict = new Dictionary<D, int>();
      Dictionary<D, string> errorValuesDict = new Dictionary<D, string>();

      // Step 5: Get the data convertion registry instance.
      DataConvertionRegistry<D> registry = DataConvertionRegistry<D>.GetInstance();
      // Step 6: Iterate over each key-value pair in the input dictionary.
      foreach (KeyValuePair<string, object> kvp in values)
      {
        // Step 7: Extract the register number from the key.
        string regNum = kvp.Key;




        // Step 8: Check if the register number contains "_errorCode" and remove it.
        if (regNum.Contains("_errorCode"))
        {
          regNum = regNum.Replace("_errorCode", "");
        }

        // Step 9: Check if the register number is registered for conversion.
        if (!registry.ContainsBinding(regNum)) continue;


        // Step 10: Retrieve the data reading types bound to the register number.
        D[] attributes = registry.GetBinding(regNum);


        // Step 11: Iterate over each data reading type.
        foreach (D att in attributes)
        {
          // Step 12: If the value is not of type ulong, record "N/A" values as read errors.
          ulong value;
          // Non-ulong values other than "N/A" are dropped silently. The types they affect are not
          // put in dataTypesList.
          if (!(kvp.Value is ulong))
          {
            if (kvp.Value.Equals("N/A"))
            {
              if (!errorValuesDict.ContainsKey(att))
                errorValuesDict.Add(att, "Error read data");
              // UInt32.MaxValue marks a value that could not be read.
              if (!uintValuesDict.ContainsKey(att))
                uintValuesDict.Add(att, UInt32.MaxValue);

            }
          }
          else
          {
            value = (ulong)kvp.Value;

            // Step 13: Add the data reading type to the list.
            dataTypesList.Add(att);

            // Step 14: Check if the register number contains "_errorCode".
            if (kvp.Key.Contains("_errorCode"))
            {
              // Step 15: Determine the error message based on the value.
              String meassage = string.Empty;
              // Unlike the other overload, the value is not cut to a byte before the cast to
              // NegativeResponseCodes.
              ulong errorValue = (ulong)kvp.Value;

              if (errorValue < 16)
                meassage = ((CommunicationResultEnum)value).ToString();
              else
                meassage = ((NegativeResponseCodes)errorValue).ToString();

              // Step 16: Add the error message to the errorValuesDict.
              if (!errorValuesDict.ContainsKey(att))
                errorValuesDict.Add(att, meassage);


            }
            else if (registry.HasConvertion(att))
            {
              // Step 17: Get the convertion for the data reading type.
              IConvertion convertion = registry.GetConvertion(att);
              // This logs once for every attribute that has a conversion, on every conversion
              // call.
              SDTLogger.Debug($"{att} has conversation with type: {convertion.Type}");
              // Step 18: Perform the convertion based on the convertion type.
              if (convertion.Type == typeof(double))
              {
                // Step 19: Convert the value to double and add it to the doubleValuesDict.
                doubleValuesDict.Add(att, ((Convertion<double>)convertion).Execute(channelId, (uint)value));
              }
              else if (convertion.Type == typeof(UInt32))
              {
                // Step 20: Convert the value to uint and add it to the uintValuesDict.
                uintValuesDict.Add(att, ((Convertion<uint>)convertion).Execute(channelId, (uint)value));
              }
              else if (convertion.Type == typeof(int))
              {
                // Step 21: Convert the value to int and add it to the intValuesDict.
                intValuesDict.Add(att, ((Convertion<int>)convertion).Execute(channelId, (uint)value));
              }
              else
                // Step 22: Throw an error if the convertion type is not supported.
                throw new Exception($"Convertion of type {convertion.Type} is not supported");
            }
            else
            {
              // Step 23: Add the value to the uintValuesDict if no convertion is found.
              uintValuesDict.Add(att, (uint)value);
            }
          }
        }
      }

      // Step 24: Create a RequestDataReadyArgs object with the converted data.
      return new RequestDataReadyArgs<U, D>(updateType, dataTypesList.ToArray(), uintValuesDict, doubleValuesDict, intValuesDict, errorValuesDict);
    }
  }
}
