using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
  /// <summary>
  /// Represents a data convertion registry that maps register names to data reading types and convertion functions.
  /// </summary>
  /// <typeparam name="T">The type of the data reading types enum.</typeparam>
  public sealed class DataConvertionRegistry<T> : IClearable where T : struct, IConvertible
  {
    /// <summary>
    /// There is one registry per enum type D, shared by every caller of DataConverter.
    /// </summary>
    private static DataConvertionRegistry<T> _instance;
    private static readonly object _instanceLocker = new object();
    /// <summary>
    /// One register name can feed several enum types, and the array keeps them in registration
    /// order.
    /// </summary>
    private IDictionary<string, T[]> _bindings;
    private IDictionary<T, IConvertion> _convertions;

    private readonly object _bindingLocker = new object();
    /// <summary>
    /// Bindings and conversions use separate locks, so their lookups do not block each other.
    /// </summary>
    private readonly object _convertionsLocker = new object();

    private DataConvertionRegistry()
    {
      _bindings = new Dictionary<string, T[]>();
      _convertions = new Dictionary<T, IConvertion>();
    }

    /// <summary>
    /// Gets the singleton instance of the DataConvertionRegistry class.
    /// </summary>
    /// <returns>The singleton instance of the DataConvertionRegistry class.</returns>
    public static DataConvertionRegistry<T> GetInstance()
    {
      if (!typeof(T).IsEnum)
      {
        throw new ArgumentException("T must be an enum");
      }

      // Lazy creation under a lock, so only one registry is ever created.
      lock (_instanceLocker)
      {
        if (_instance == null)
          _instance = new DataConvertionRegistry<T>();
        return _instance;
      }
    }

    /// <summary>
    /// Registers a binding between a register name and a data reading type.
    /// </summary>
    /// <param name="regName">The register name.</param>
    /// <param name="enumValue">The data reading type.</param>
    public void RegisterBinding(string regName, T enumValue)
    {
      lock (_bindingLocker)
      {
        _addBinding(regName, enumValue);
      }
    }

    /// <summary>
    /// Registers a convertion function for a specific data reading type.
    /// </summary>
    /// <param name="enumValue">The data reading type.</param>
    /// <param name="conversion">The convertion function.</param>
    public void RegisterConvertion(T enumValue, Func<uint, uint, double> conversion)
    {
      // Each enum value takes one conversion; registering a second one throws ArgumentException.
      lock (_convertionsLocker)
      {
        _convertions.Add(enumValue, new Convertion<double>(conversion));
      }
    }

    /// <summary>
    /// Registers a convertion function for a specific data reading type.
    /// </summary>
    /// <param name="enumValue">The data reading type.</param>
    /// <param name="conversion">The convertion function.</param>
    public void RegisterConvertion(T enumValue, Func<uint, uint, uint> conversion)
    {
      lock (_convertionsLocker)
      {
        _convertions.Add(enumValue, new Convertion<UInt32>(conversion));
      }
    }

    /// <summary>
    /// Registers a convertion function for a specific data reading type.
    /// </summary>
    /// <param name="enumValue">The data reading type.</param>
    /// <param name="conversion">The convertion function.</param>
    public void RegisterConvertion(T enumValue, Func<uint, uint, int> conversion)
    {
      lock (_convertionsLocker)
      {
        _convertions.Add(enumValue, new Convertion<int>(conversion));
      }
    }

    /// <summary>
    /// Must run while _bindingLocker is held. Duplicate enum values are not filtered, so a repeat
    /// registration shows up twice.
    /// </summary>
    private void _addBinding(string regName, T enumValue)
    {
      if (_bindings.ContainsKey(regName))
      {
        int size = _bindings[regName].Length;
        // A new array is built instead of resizing in place, so an array already handed out by
        // GetBinding stays the same.
        T[] insert = new T[size + 1];
        Array.Copy(_bindings[regName], insert, size);
        insert[size] = enumValue;
        _bindings[regName] = insert;
      }
      else
      {
        _bindings.Add(regName, new T[] { enumValue });
      }
    }

    /// <summary>
    /// Checks if a binding exists for a specific register number.
    /// </summary>
    /// <param name="regNum">The register number.</param>
    /// <returns>True if a binding exists for the register number, false otherwise.</returns>
    public bool ContainsBinding(string regNum)
    {
      lock (_bindingLocker)
      {
        return _bindings.ContainsKey(regNum);
      }
    }

    /// <summary>
    /// Gets the data reading types bound to a specific register number.
    /// </summary>
    /// <param name="regNum">The register number.</param>
    /// <returns>The data reading types bound to the register number.</returns>
    public T[] GetBinding(string regNum)
    {
      lock (_bindingLocker)
      {
        // Throws KeyNotFoundException for an unknown name; check ContainsBinding first.
        return _bindings[regNum];
      }
    }

    /// <summary>
    /// Checks if a convertion function exists for a specific data reading type.
    /// </summary>
    /// <param name="enumValue">The data reading type.</param>
    /// <returns>True if a convertion function exists for the data reading type, false otherwise.</returns>
    public bool HasConvertion(T enumValue)
    {
      lock (_convertionsLocker)
      {
        return _convertions.ContainsKey(enumValue);
      }
    }

    /// <summary>
    /// Gets the convertion function for a specific data reading type.
    /// </summary>
    /// <param name="enumValue">The data reading type.</param>
    /// <returns>The convertion function for the data reading type.</returns>
    public IConvertion GetConvertion(T enumValue)
    {
      lock (_convertionsLocker)
      {
        return _convertions[enumValue];
      }
    }

    /// <summary>
    /// Clears all the bindings and convertions in the registry.
    /// </summary>
    public void Clear()
    {
      // Both locks are taken in the same order as elsewhere, so Clear cannot deadlock with itself.
      lock (_bindingLocker)
      lock (_convertionsLocker)
      {
        _bindings.Clear();
        _convertions.Clear();
      }
    }
  }
}
