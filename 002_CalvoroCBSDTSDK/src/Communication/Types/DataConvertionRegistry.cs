/*
 * Keeps one process-wide registry per enum type T with two maps: register names to the data types
 * they feed, and data types to a conversion function. DataConverter reads both maps, using
 * ContainsBinding and GetBinding to expand a register name and HasConvertion and GetConvertion to
 * pick a conversion. Each map has its own lock, and Clear takes both.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public sealed class DataConvertionRegistry<T> : IClearable
    where T : struct, IConvertible
    {
        private static DataConvertionRegistry<T> _instance = null;
        private static readonly object _instanceLocker = new object();

        /// <summary>
        /// A name may map to several data types, kept in registration order.
        /// </summary>
        private IDictionary<string, T[]> _bindings = null;
        /// <summary>
        /// Holds at most one conversion per data type, whatever its result type.
        /// </summary>
        private IDictionary<T, IConvertion> _convertions = null;
        private readonly object _bindingLocker = new object();
        private readonly object _convertionsLocker = new object();

        private DataConvertionRegistry()
        {
            _bindings = new Dictionary<string, T[]>();
            _convertions = new Dictionary<T, IConvertion>();
        }

        /// <summary>
        /// The same locked lazy creation as in BindingsRegistry.
        /// </summary>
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
                {
                    _instance = new DataConvertionRegistry<T>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Appends enumValue to the name's list. Registering the same pair twice lists the value
        /// twice.
        /// </summary>
        public void RegisterBinding(string regName, T enumValue)
        {
            lock (_bindingLocker)
            {
                _addBinding(regName, enumValue);
            }
        }

        /// <summary>
        /// Add throws if the data type already has a conversion, of any result type.
        /// </summary>
        public void RegisterConvertion(T enumValue, Func<uint, uint, double> conversion)
        {
            lock (_convertionsLocker)
            {
                _convertions.Add(enumValue, new Convertion<double>(conversion));
            }
        }

        public void RegisterConvertion(T enumValue, Func<uint, uint, uint> conversion)
        {
            lock (_convertionsLocker)
            {
                _convertions.Add(enumValue, new Convertion<uint>(conversion));
            }
        }

        public void RegisterConvertion(T enumValue, Func<uint, uint, int> conversion)
        {
            lock (_convertionsLocker)
            {
                _convertions.Add(enumValue, new Convertion<int>(conversion));
            }
        }

        /// <summary>
        /// Called only under _bindingLocker. Grows the array by one: a name bound to [A] becomes
        /// [A, B] after binding B. A new array replaces the old one, so arrays already returned by
        /// GetBinding stay unchanged.
        /// </summary>
        private void _addBinding(string regName, T enumValue)
        {
            if (_bindings.ContainsKey(regName))
            {
                var oldLenght = _bindings[regName].Length;
                var newBinding = new T[oldLenght + 1];
                Array.Copy(_bindings[regName], newBinding, oldLenght);
                newBinding[oldLenght] = enumValue;

                _bindings[regName] = newBinding;
            }
            else
            {
                _bindings.Add(regName, new T[] { enumValue });
            }
        }

        public bool ContainsBinding(string regNum)
        {
            lock (_bindingLocker)
            {
                return _bindings.ContainsKey(regNum);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name, so callers check ContainsBinding first.
        /// The stored array itself is returned.
        /// </summary>
        public T[] GetBinding(string regNum)
        {
            lock (_bindingLocker)
            {
                return _bindings[regNum];
            }
        }

        public bool HasConvertion(T enumValue)
        {
            lock (_convertionsLocker)
            {
                return _convertions.ContainsKey(enumValue);
            }
        }

        /// <summary>
        /// Likewise throws for a data type without a conversion, so callers check HasConvertion
        /// first.
        /// </summary>
        public IConvertion GetConvertion(T enumValue)
        {
            lock (_convertionsLocker)
            {
                return _convertions[enumValue];
            }
        }

        /// <summary>
        /// Holds both locks so that bindings and conversions are emptied together, taking the
        /// binding lock before the conversions lock. The instance itself stays in place.
        /// </summary>
        public void Clear()
        {
            lock (_bindingLocker)
            {
                lock (_convertionsLocker)
                {
                    _bindings.Clear();
                    _convertions.Clear();
                }
            }
        }
    }
}
