/*
 * Carries the converted results for one update type to event handlers: the data types touched,
 * plus separate maps of uint, double, int and error-string values keyed by data type. The
 * dictionaries passed in are kept, not copied.
 */
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public class RequestDataReadyArgs<U, D> : EventArgs
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public readonly U UpdateType;
        /// <summary>
        /// Can list a data type more than once, and need not cover every key in the value maps.
        /// </summary>
        public readonly D[] DataTypes;
        public readonly Dictionary<D, uint> UintValues;
        public readonly Dictionary<D, double> DoubleValues;
        public readonly Dictionary<D, int> IntValues;
        public readonly Dictionary<D, string> ErrorValues;

        public RequestDataReadyArgs(U updateType, D[] dataTypes,
            Dictionary<D, uint> uintValues, Dictionary<D, double> doubleValues, Dictionary<D,int> intValues, Dictionary<D, string> errorValues)
        {
            if (!typeof(U).IsEnum)
            {
                throw new ArgumentException("U must be an enum");
            }

            if (!typeof(D).IsEnum)
            {
                throw new ArgumentException("D must be an enum");
            }

            UpdateType = updateType;
            DataTypes = dataTypes;
            DoubleValues = doubleValues;
            UintValues = uintValues;
            IntValues = intValues;
            ErrorValues = errorValues;
        }

        /// <summary>
        /// Merges the three numeric maps into one and leaves error strings out. Add throws if the
        /// same data type appears in more than one map. Example: UintValues {A: 5} and IntValues
        /// {B: -2} give {A: 5.0, B: -2.0}.
        /// </summary>
        public Dictionary<D, double> ConvertAllToDouble()
        {
            var values = new Dictionary<D, double>();

            foreach (var uintPair in UintValues)
            {
                values.Add(uintPair.Key, uintPair.Value);
            }

            foreach(var intPair in IntValues)
            {
                values.Add(intPair.Key, intPair.Value); 
            }

            foreach (var doublePair in DoubleValues)
            {
                values.Add(doublePair.Key, doublePair.Value);
            }

            return values;
        }
    }
}
