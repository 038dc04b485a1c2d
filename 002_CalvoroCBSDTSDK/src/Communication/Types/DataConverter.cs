/*
 * Turns the raw values read for one update type into RequestDataReadyArgs, split by result type.
 * Both overloads look up each key in DataConvertionRegistry<D> to find the data types bound to it.
 * For each of those data types they record an error string, run the registered conversion, or copy
 * the value as a uint. The first overload takes ulong values keyed by name. The second takes
 * objects, accepts only ulong values, and turns "N/A" strings into an error with a uint.MaxValue
 * placeholder. Keys with no binding are skipped.
 */
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public static class DataConverter
    {
        public static RequestDataReadyArgs<U, D> Convert<U, D>(U updateType, Dictionary<string, ulong> values)
            where U : struct, IConvertible
            where D : struct, IConvertible
        {
            // num is passed to every conversion and stays 0 unless the update type name starts
            // with "Ch".
            uint num = 0;

            if (updateType.ToString().StartsWith("Ch"))
            {
                // Only the third character is read: "Ch3Temp" gives 3 and "Ch12" gives 1. A
                // non-digit leaves num at 0 because TryParse fails.
                uint.TryParse(updateType.ToString().Substring(2, 1), out num);
            }
            var dataTypes = new List<D>();
            var doubleValues = new Dictionary<D, double>();
            var uintValues = new Dictionary<D, uint>();
            var intValues = new Dictionary<D, int>();
            var errors = new Dictionary<D, string>();


            var dataConvertions = DataConvertionRegistry<D>.GetInstance();

            foreach (var data in values)
            {
                string name = data.Key;

                // An error-code entry is looked up under the name of the register it belongs to,
                // so it maps to the same data types as that register's value.
                if (name.Contains("_errorCode"))
                {
                    name = name.Replace("_errorCode", "");
                }

                if (dataConvertions.ContainsBinding(name))
                {

                    var dataTypesBinded = dataConvertions.GetBinding(name);
                    // Every dictionary insert in this overload uses Add, so two keys that write
                    // the same data type into the same map make the call throw.
                    foreach (var dataType in dataTypesBinded)
                    {
                        // The data type is added for error entries too, so a key and its
                        // "_errorCode" twin both list it, and DataTypes can hold it twice.
                        dataTypes.Add(dataType);

                        if (data.Key.Contains("_errorCode"))
                        {
                            string errorStr = string.Empty;
                            ulong errorText = data.Value;

                            // Codes below 16 are named as CommunicationResultEnum values and the
                            // rest as NegativeResponseCodes. A number with no member in that enum
                            // prints as its digits.
                            if (errorText < 16)
                            {
                                errorStr = ((CommunicationResultEnum)errorText).ToString();
                            }
                            else
                            {
                                errorStr = ((NegativeResponseCodes)errorText).ToString();
                            }

                            // Add throws if the same data type already has an error, for example
                            // when two error keys bind to it.
                            errors.Add(dataType, errorStr);
                            continue;
                        }
                        else if (dataConvertions.HasConvertion(dataType))
                        {
                                IConvertion convertion = dataConvertions.GetConvertion(dataType);

                                // The registered Type decides which typed cast and result
                                // dictionary are used. Each value is narrowed to uint before the
                                // conversion sees it.
                                if (convertion.Type == typeof(double))
                                {
                                    double convertedValue = (convertion as Convertion<double>).Execute(num, (uint)data.Value);
                                    doubleValues.Add(dataType, convertedValue);
                                }
                                else if (convertion.Type == typeof(uint))
                                {
                                    uint convertedValue = (convertion as Convertion<uint>).Execute(num, (uint)data.Value);
                                    uintValues.Add(dataType, convertedValue);
                                }
                                else if (convertion.Type == typeof(int))
                                {
                                    int convertedValue = (convertion as Convertion<int>).Execute(num, (uint)data.Value);
                                    intValues.Add(dataType, convertedValue);
                                }
                                else
                                {
                                    throw new Exception($"Convertion of type {convertion.Type} is not supported");
                                }
                        }
                        else
                        {
                            //simply copy values
                            uintValues.Add(dataType, (uint)data.Value);
                        }
                    }
                }
            }

            return new RequestDataReadyArgs<U, D>(updateType, dataTypes.ToArray(), uintValues, doubleValues, intValues, errors);
        }

        /// <summary>
        /// Follows the same flow as the ulong overload, but values arrive as objects, and repeated
        /// data types are handled more leniently: errors keep the first entry and uint results
        /// overwrite earlier ones.
        /// </summary>
        public static RequestDataReadyArgs<U, D> Convert<U, D>(U updateType, Dictionary<string, object> values)
            where U : struct, IConvertible
            where D : struct, IConvertible
        {
            uint num = 0;

            if (updateType.ToString().StartsWith("Ch"))
            {
                uint.TryParse(updateType.ToString().Substring(2, 1), out num);
            }
            var dataTypes = new List<D>();
            var doubleValues = new Dictionary<D, double>();
            var uintValues = new Dictionary<D, uint>();
            var intValues = new Dictionary<D, int>();
            var errors = new Dictionary<D, string>();


           DataConvertionRegistry<D> dataConvertions = DataConvertionRegistry<D>.GetInstance();

            foreach (var data in values)
            {
                string name = data.Key;

                if (name.Contains("_errorCode"))
                {
                    name = name.Replace("_errorCode", "");
                }

                if (dataConvertions.ContainsBinding(name))
                {

                    var dataTypesBinded = dataConvertions.GetBinding(name);
                    foreach (var dataType in dataTypesBinded)
                    {
                        //just a convertion to ulong
                        ulong value;

                        // Only boxed ulong values are processed. Any other type is skipped without
                        // adding the data type to DataTypes.
                        if(data.Value is ulong)
                        {
                            value = (ulong)data.Value;
                        }
                        else
                        {
                            // A value of "N/A" records "Error read data" and uint.MaxValue for the
                            // data type, unless either is already present, and leaves DataTypes
                            // unchanged.
                            if(data.Value.Equals("N/A"))
                            {
                                if(!errors.ContainsKey(dataType))
                                {
                                    errors.Add(dataType, "Error read data");
                                }

                                if(!uintValues.ContainsKey(dataType))
                                {
                                    //max value 0xFFFFFFFF
                                    uintValues.Add(dataType,uint.MaxValue);
                                }
                                

                                continue; //skip N/A
                            }

                            //type isn't supported
                           continue;
                        }

                        dataTypes.Add(dataType);
                        if (data.Key.Contains("_errorCode"))
                        {
                            string errorStr = string.Empty;
                            // This cast succeeds because non-ulong values were skipped above.
                            ulong errorText = (ulong)data.Value;

                            if (errorText < 16)
                            {
                                errorStr = ((CommunicationResultEnum)errorText).ToString();
                            }
                            else
                            {
                                errorStr = ((NegativeResponseCodes)errorText).ToString();
                            }

                            // The first error per data type wins, including an "Error read data"
                            // set by an earlier N/A entry.
                            if(!errors.ContainsKey(dataType))
                            {
                                errors.Add(dataType, errorStr);
                            }
                        }
                        else if (dataConvertions.HasConvertion(dataType))
                        {
                            IConvertion convertion = dataConvertions.GetConvertion(dataType);
                            SDTLogger.Debug($"{dataType} has conversation with type: {convertion.Type}");
                                if (convertion.Type == typeof(double))
                                {
                                    double convertedValue = (convertion as Convertion<double>).Execute(num, (uint)value);
                                    doubleValues.Add(dataType, convertedValue);
                                }
                                else if (convertion.Type == typeof(uint))
                                {
                                    uint convertedValue = (convertion as Convertion<uint>).Execute(num, (uint)value);
                                    // The indexer overwrites, so a real uint value replaces the
                                    // uint.MaxValue placeholder left by an earlier N/A entry. The
                                    // double and int branches use Add and throw on a repeat.
                                    uintValues[dataType] = convertedValue;
                                }
                                else if (convertion.Type == typeof(int))
                                {
                                    int convertedValue = (convertion as Convertion<int>).Execute(num, (uint)value);
                                    intValues.Add(dataType, convertedValue);
                                }
                                else
                                {
                                    throw new Exception($"Convertion of type {convertion.Type} is not supported");
                                }
                            
                        }
                        else
                        {
                            //simply copy values
                           uintValues[dataType] = (uint)value;
                        }
                    }
                }
            }

            // DataTypes lists only data types that received a ulong entry, while errors and uint
            // placeholders can also exist for data types that only had N/A.
            return new RequestDataReadyArgs<U, D>(updateType, dataTypes.ToArray(), uintValues, doubleValues, intValues, errors);
        }
    }
}
