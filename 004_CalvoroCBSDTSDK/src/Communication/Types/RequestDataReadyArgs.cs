using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
  /// <summary>
  /// Represents the event arguments for the RequestDataReady event.
  /// </summary>
  /// <typeparam name="U">The type of the update type.</typeparam>
  /// <typeparam name="D">The type of the data types.</typeparam>
  public class RequestDataReadyArgs<U, D> : EventArgs
  where U : struct, IConvertible
      where D : struct, IConvertible
  {
    /// <summary>
    /// The update type for the event.
    /// </summary>
    public readonly U UpdateType;

    /// <summary>
    /// The data types associated with the event.
    /// </summary>
    public readonly D[] DataTypes;

    /// <summary>
    /// The uint values associated with the event.
    /// </summary>
    public readonly Dictionary<D, uint> UintValues;

    /// <summary>
    /// The double values associated with the event.
    /// </summary>
    public readonly Dictionary<D, double> DoubleValues;

    /// <summary>
    /// The int values associated with the event.
    /// </summary>
    public readonly Dictionary<D, int> IntValues;

    /// <summary>
    /// The error values associated with the event.
    /// </summary>
    public readonly Dictionary<D, string> ErrorValues;


    /// <summary>
    /// Initializes a new instance of the RequestDataReadyArgs class.
    /// </summary>
    /// <param name="updateType">The update type for the event.</param>
    /// <param name="dataTypes">The data types associated with the event.</param>
    /// <param name="uintValues">The uint values associated with the event.</param>
    /// <param name="doubleValues">The double values associated with the event.</param>
    /// <param name="intValues">The int values associated with the event.</param>
    /// <param name="errorValues">The error values associated with the event.</param>
    public RequestDataReadyArgs(U updateType, D[] dataTypes, Dictionary<D, uint> uintValues, Dictionary<D, double> doubleValues, Dictionary<D, int> intValues, Dictionary<D, string> errorValues)
    {
      // The enum checks happen at runtime because the generic constraints allow any IConvertible
      // struct.
      if (!typeof(U).IsEnum)
      {
        throw new ArgumentException("U must be an enum");
      }
      if (!typeof(D).IsEnum)
      {
        throw new ArgumentException("D must be an enum");
      }
       

      UpdateType = updateType;
      // The arrays and dictionaries are stored by reference, so the creator can still change them.
      DataTypes = dataTypes;
      DoubleValues = doubleValues;
      UintValues = uintValues;
      IntValues = intValues;
      ErrorValues = errorValues;

    }

    /// <summary>
    /// Converts all the uint, int, and double values to double values and returns a dictionary with the converted values.
    /// </summary>
    /// <returns>A dictionary with the converted double values.</returns>
    public Dictionary<D, double> ConvertAllToDouble()
    {
      // Add throws if one type has both a uint and a double value. Error-only types are not
      // included.
      Dictionary<D, double> converted = new Dictionary<D, double>();
      foreach (var kvp in UintValues)
        converted.Add(kvp.Key, kvp.Value);
      foreach (var kvp in IntValues)
        converted.Add(kvp.Key, kvp.Value);
      foreach (var kvp in DoubleValues)
        converted.Add(kvp.Key, kvp.Value);
      return converted;
    }
  }
}
