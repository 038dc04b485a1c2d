/*
 * Keeps one process-wide registry per enum type T that maps each enum value to an array of
 * register or frame names. Instance creation and every read or write of the map run under locks.
 * PJ2Request reads this map when it is built, so bindings must be registered before requests are
 * made.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public sealed class BindingsRegistry<T> : IClearable
    where T : struct, IConvertible
    {
        private static BindingsRegistry<T> _instance = null;
        private static readonly object _instanceLocker = new object();

        /// <summary>
        /// Each enum value has at most one name array, and the array is stored and returned as
        /// given.
        /// </summary>
        private IDictionary<T, string[]> _bindings = null;
        private readonly object _bindingLocker = new object();

        private BindingsRegistry()
        {
            _bindings = new Dictionary<T, string[]>();
        }

        /// <summary>
        /// The enum check is made at run time because C# generic constraints here allow any
        /// IConvertible struct.
        /// </summary>
        public static BindingsRegistry<T> GetInstance()
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enum");
            }

            // Lazy creation under a lock, so only one registry is ever created.
            lock (_instanceLocker)
            {
                if (_instance == null)
                {
                    _instance = new BindingsRegistry<T>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Throws if enumValue is already bound, so an existing binding must be removed before it
        /// can be replaced.
        /// </summary>
        public void RegisterBinding(T enumValue, string[] registers)
        {
            lock (_bindingLocker)
            {
                if (_bindings.ContainsKey(enumValue))
                {
                    throw new Exception($"Binding to {enumValue} is already registered");
                }

                _bindings.Add(enumValue, registers);
            }
        }

        /// <summary>
        /// Throws if nothing is bound to enumValue.
        /// </summary>
        public void RemoveBinding(T enumValue)
        {
            lock (_bindingLocker)
            {
                if (!_bindings.ContainsKey(enumValue))
                {
                    throw new Exception($"Binding to {enumValue} is not registered");
                }

                _bindings.Remove(enumValue);
            }
        }

        public bool IsRegistered(T enumValue)
        {
            lock (_bindingLocker)
            {
                return _bindings.ContainsKey(enumValue);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the value is unbound.
        /// </summary>
        public string[] GetBinding(T enumValue)
        {
            lock (_bindingLocker)
            {
                if (_bindings.ContainsKey(enumValue))
                {
                    return _bindings[enumValue];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Empties the map but keeps the singleton, so later GetInstance calls return this same
        /// registry, now empty.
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
