using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;


namespace Calvoro.CB.SDT.SDK.Communication.Types
{
  /// <summary>
  /// Represents a registry of bindings for a specific enum type.
  /// </summary>
  /// <typeparam name="T">The enum type.</typeparam>
  public sealed class BindingsRegistry<T> : IClearable where T : struct, IConvertible
  {
    /// <summary>
    /// There is one instance per closed generic type T, so each enum has its own registry.
    /// </summary>
    private static BindingsRegistry<T> _instance;
    private static readonly object _instanceLocker = new object();
    private IDictionary<T, string[]> _bindings;

    private readonly object _bindingLocker = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingsRegistry{T}"/> class.
    /// </summary>
    private BindingsRegistry()
    {
      _bindings = new Dictionary<T, string[]>();
    }

    /// <summary>
    /// Gets the singleton instance of the <see cref="BindingsRegistry{T}"/> class.
    /// </summary>
    /// <returns>The singleton instance.</returns>
    public static BindingsRegistry<T> GetInstance()
    {
      // The constraint cannot express enum, so the check happens at runtime on every call.
      if (!typeof(T).IsEnum)
      {
        throw new ArgumentException("T must be an enum");
      }

      // Lazy creation under a lock, so only one registry is ever created.
      lock (_instanceLocker)
      {
        if (_instance == null)
          _instance = new BindingsRegistry<T>();
        return _instance;
      }
    }

    /// <summary>
    /// Registers a binding for a specific enum value.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <param name="registers">The registers to bind.</param>
    /// <exception cref="Exception">Thrown when the binding is already registered.</exception>
    public void RegisterBinding(T enumValue, string[] registers)
    {
      lock (_bindingLocker)
      {
        // Each enum value may be bound only once; call RemoveBinding before rebinding.
        if (_bindings.ContainsKey(enumValue))
          throw new Exception(string.Format("Binding to {0} is already registered", enumValue));
        _bindings.Add(enumValue, registers);
      }
    }

    /// <summary>
    /// Removes a binding for a specific enum value.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <exception cref="Exception">Thrown when the binding is not registered.</exception>
    public void RemoveBinding(T enumValue)
    {
      lock (_bindingLocker)
      {
        if (!_bindings.ContainsKey(enumValue))
          throw new Exception(string.Format("Binding to {0} is not registered", enumValue));
        _bindings.Remove(enumValue);
      }
    }

    /// <summary>
    /// Checks if a binding is registered for a specific enum value.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <returns>True if the binding is registered, false otherwise.</returns>
    public bool IsRegistered(T enumValue)
    {
      lock (_bindingLocker)
      {
        return _bindings.ContainsKey(enumValue);
      }
    }

    /// <summary>
    /// Gets the registers associated with a specific enum value.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <returns>The registers if the binding is registered, null otherwise.</returns>
    public string[] GetBinding(T enumValue)
    {
      lock (_bindingLocker)
      {
        // This returns the stored array itself, so changes made by a caller show up in the
        // registry.
        if (_bindings.ContainsKey(enumValue))
          return _bindings[enumValue];
        return null;
      }
    }

    /// <summary>
    /// Clears all the bindings in the registry.
    /// </summary>
    public void Clear()
    {
      lock (_bindingLocker)
      {
        _bindings.Clear();
      }
    }
  }
}
