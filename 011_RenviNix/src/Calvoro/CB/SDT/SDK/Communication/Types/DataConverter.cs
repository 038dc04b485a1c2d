/*
 * Turns raw register values, keyed by string, into typed results for the data types of D. Each key
 * is looked up in the DataConvertionRegistry to find the data types it is bound to. Each bound
 * data type then goes into one of four dictionaries: uint, double or int values, or result-code
 * text. The two Convert overloads differ only in their input: the second takes object values and
 * records "N/A" entries as read errors. The channel handed to every conversion comes from the
 * update type's name.
 */
using System;
using System.Collections.Generic;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public static class DataConverter
    {
        /// <summary>
        /// Converts plain ulong values, with error-code keys turned into result-code text. Each
        /// data type may come from at most one key per call, because Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        public static RequestDataReadyArgs<U, D> Convert<U, D>(
            U updateType,
            Dictionary<string, ulong> values
        )
            where U : struct, IConvertible
            where D : struct, IConvertible
        {
            // The channel stays 0 unless the update type's name starts with "Ch". Only the one
            // character after "Ch" is parsed, so a name like "Ch3Data" gives 3 and "Ch12Data"
            // gives 1. A non-digit there leaves 0, because TryParse writes 0 on failure. The name
            // needs at least one character after "Ch", or Substring throws.
            uint chosenChannel = 0;

            if (updateType.ToString().StartsWith("Ch"))
            {
                uint.TryParse(updateType.ToString().Substring(2, 1), out chosenChannel);
            }

            List<D> readDoneDataTypes = new();
            Dictionary<D, double> convertedDoublesCollection = new();
            Dictionary<D, uint> convertedUintsCollection = new();
            Dictionary<D, int> convertedIntsCollection = new();
            Dictionary<D, string> resultCodeData = new();

            DataConvertionRegistry<D> daCoRegistry = DataConvertionRegistry<D>.GetInstance();

            foreach (KeyValuePair<string, ulong> regIdValueKeyValue in values)
            {
                string dataKey = regIdValueKeyValue.Key;

                // The suffix is removed only to find the binding, so "X_errorCode" is looked up as
                // "X". The original key is checked again below to choose the error-code branch.
                if (dataKey.Contains("_errorCode"))
                {
                    dataKey = dataKey.Replace("_errorCode", "");
                }

                // Keys with no binding are dropped without any trace in the result.
                if (!daCoRegistry.ContainsBinding(dataKey))
                {
                    continue;
                }

                // One key can fan out to several data types, and each of them gets the same value.
                D[] dataTypes = daCoRegistry.GetBinding(dataKey);

                foreach (D dataType in dataTypes)
                {
                    // Every bound data type is listed as read, whether it carries a value or an
                    // error code.
                    readDoneDataTypes.Add(dataType);
                    if (regIdValueKeyValue.Key.Contains("_errorCode"))
                    {
                        string res = string.Empty;

                        ulong tempCode = regIdValueKeyValue.Value;

                        // Codes below 16 are named from CommunicationResultEnum, and larger codes
                        // from NegativeResponseCodes. Enum ToString gives the number itself when
                        // the value is not a defined member.
                        if (tempCode < 16)
                            res = ((CommunicationResultEnum)tempCode).ToString();
                        else
                            res = ((NegativeResponseCodes)tempCode).ToString();

                        resultCodeData.Add(dataType, res);
                    }
                    else if (daCoRegistry.HasConvertion(dataType))
                    {
                        IConvertion conversion = daCoRegistry.GetConvertion(dataType);
                        // The conversion is chosen by the Type it reports, and its result goes to
                        // the matching dictionary. The (uint) cast keeps only the low 32 bits in
                        // an unchecked context, so 0x1_0000_0005 reaches Execute as 5.
                        if (conversion.Type == typeof(double))
                        {
                            convertedDoublesCollection.Add(
                                dataType,
                                ((Convertion<double>)conversion).Execute(
                                    chosenChannel,
                                    (uint)regIdValueKeyValue.Value
                                )
                            );
                        }
                        else if (conversion.Type == typeof(uint))
                        {
                            convertedUintsCollection.Add(
                                dataType,
                                ((Convertion<uint>)conversion).Execute(
                                    chosenChannel,
                                    (uint)regIdValueKeyValue.Value
                                )
                            );
                        }
                        else if (conversion.Type == typeof(int))
                        {
                            convertedIntsCollection.Add(
                                dataType,
                                ((Convertion<int>)conversion).Execute(
                                    chosenChannel,
                                    (uint)regIdValueKeyValue.Value
                                )
                            );
                        }
                        else
                            throw new Exception(
                                $"Convertion of type {conversion.Type} is not supported"
                            );
                    }
                    else
                    {
                        // Data types without a conversion keep the raw value, truncated to uint.
                        convertedUintsCollection.Add(dataType, (uint)regIdValueKeyValue.Value);
                    }
                }
            }

            // The update type and all four collections are returned together, so a consumer can
            // check readDoneDataTypes before looking a type up.
            return new RequestDataReadyArgs<U, D>(
                updateType,
                readDoneDataTypes.ToArray(),
                convertedUintsCollection,
                convertedDoublesCollection,
                convertedIntsCollection,
                resultCodeData
            );
        }

        /// <summary>
        /// Converts object values, which are either a boxed ulong or something else. A non-ulong
        /// "N/A" marks each bound type with the text "Error read data" and uint.MaxValue. Any other
        /// non-ulong value is skipped.
        /// </summary>
        public static RequestDataReadyArgs<U, D> Convert<U, D>(
            U updateType,
            Dictionary<string, object> values
        )
            where U : struct, IConvertible
            where D : struct, IConvertible
        {
            uint chosenChannel = 0;

            if (updateType.ToString().StartsWith("Ch"))
            {
                uint.TryParse(updateType.ToString().Substring(2, 1), out chosenChannel);
            }

            List<D> readDoneDataTypes = new();
            Dictionary<D, double> convertedDoublesCollection = new();
            Dictionary<D, uint> convertedUintsCollection = new();
            Dictionary<D, int> convertedIntsCollection = new();
            Dictionary<D, string> resultCodeData = new();

            DataConvertionRegistry<D> daCoRegistry = DataConvertionRegistry<D>.GetInstance();

            foreach (KeyValuePair<string, object> regIdValueKeyValue in values)
            {
                string dataKey = regIdValueKeyValue.Key;
                // Reset for each key, then set once per bound data type inside the loop.
                ulong value = 0;

                if (dataKey.Contains("_errorCode"))
                {
                    dataKey = dataKey.Replace("_errorCode", "");
                }

                if (!daCoRegistry.ContainsBinding(dataKey))
                {
                    continue;
                }

                D[] dataTypes = daCoRegistry.GetBinding(dataKey);

                foreach (D dataType in dataTypes)
                {
                    if (regIdValueKeyValue.Value is ulong ulongValue)
                        value = ulongValue;
                    else
                    {
                        if (regIdValueKeyValue.Value.Equals("N/A"))
                        {
                            // The ContainsKey checks keep the first entry when several "N/A" keys
                            // bind to the same data type.
                            if (!resultCodeData.ContainsKey(dataType))
                                resultCodeData.Add(dataType, "Error read data");

                            if (!convertedUintsCollection.ContainsKey(dataType))
                                convertedUintsCollection.Add(dataType, uint.MaxValue);
                        }
                        // Non-ulong values skip the rest of the loop, so those data types are not
                        // added to readDoneDataTypes.
                        continue;
                    }

                    readDoneDataTypes.Add(dataType);
                    if (regIdValueKeyValue.Key.Contains("_errorCode"))
                    {
                        string res = string.Empty;

                        // Value was already seen to be a boxed ulong above, so the unboxing cast
                        // succeeds.
                        ulong tempCode = (ulong)regIdValueKeyValue.Value;

                        if (tempCode < 16)
                            res = ((CommunicationResultEnum)tempCode).ToString();
                        else
                            res = ((NegativeResponseCodes)tempCode).ToString();

                        // Unlike the ulong overload, a repeated error code for the same data type
                        // keeps the first text instead of throwing.
                        if (!resultCodeData.ContainsKey(dataType))
                            resultCodeData.Add(dataType, res);
                    }
                    else if (daCoRegistry.HasConvertion(dataType))
                    {
                        IConvertion conversion = daCoRegistry.GetConvertion(dataType);
                        SDTLogger.Debug($"{dataType} has conversation with type: {conversion.Type}");

                        if (conversion.Type == typeof(double))
                        {
                            convertedDoublesCollection.Add(
                                dataType,
                                ((Convertion<double>)conversion).Execute(chosenChannel, (uint)value)
                            );
                        }
                        else if (conversion.Type == typeof(uint))
                        {
                            convertedUintsCollection.Add(
                                dataType,
                                ((Convertion<uint>)conversion).Execute(chosenChannel, (uint)value)
                            );
                        }
                        else if (conversion.Type == typeof(int))
                        {
                            convertedIntsCollection.Add(
                                dataType,
                                ((Convertion<int>)conversion).Execute(chosenChannel, (uint)value)
                            );
                        }
                        else
                            throw new Exception(
                                $"Convertion of type {conversion.Type} is not supported"
                            );
                    }
                    else
                    {
                        // As in the ulong overload, the raw value is stored as uint when there is
                        // no conversion.
                        convertedUintsCollection.Add(dataType, (uint)value);
                    }
                }
            }

            return new RequestDataReadyArgs<U, D>(
                updateType,
                readDoneDataTypes.ToArray(),
                convertedUintsCollection,
                convertedDoublesCollection,
                convertedIntsCollection,
                resultCodeData
            );
        }
    }
}
