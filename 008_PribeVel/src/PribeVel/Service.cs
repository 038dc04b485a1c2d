/*
 * Reads service data values by file and offset as a chain of block requests. Subscribe groups the
 * subscribed indexes by file into optimizedSubsc, one request per file spanning its lowest to its
 * highest offset, and sends the first request. Each matching reply in HandleData triggers the next
 * request, until the enumerator runs out and ParsedDataReady is returned. A corrupted reply
 * restarts the chain from the first group. Subscribe, RestoreSubscribtion, RetryRequestData and
 * UnsubscribeAll all replace or dispose the shared enumerator.
 */
using GlobalCommunication;
using PribeVel.Connection;
using Calvoro.CBIB.Public.Data;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PribeVel
{
    class Service : IDataProtocol
    {
        /// <summary>
        /// Index-to-name map used for lookups in HandleData. MyComparer ignores Range, so a lookup
        /// matches on file and offset only.
        /// </summary>
        SortedDictionary<ServiceDataIndex, string> subsc = new SortedDictionary<ServiceDataIndex, string>(new MyComparer());

        /// <summary>
        /// Holds one key per file with the Range to request, tagged "Single" or "Collected"; each
        /// Subscribe rebuilds it.
        /// </summary>
        private readonly SortedDictionary<ServiceDataIndex, string> optimizedSubsc = new SortedDictionary<ServiceDataIndex, string>(new MyComparer());
        SortedDictionary<ServiceDataIndex, string>.Enumerator enumerator;
        /// <summary>
        /// Returns 0 for any index.
        /// </summary>
        public uint GetDataSimple(object index)
        {
            return 0;

        }


        public void Subscribe(SortedDictionary<ServiceDataIndex, string> subcribtion)
        {
            subsc = new SortedDictionary<ServiceDataIndex, string>(subcribtion, new MyComparer());
            // File 0 marks that no group has started yet. For keys (5,10), (5,12) and (7,3), the
            // file-5 group closes when file 7 appears, with Range 12 - 10 + 1 = 3 because scanner2
            // holds (5,12). File 7 has no later entry, so it is added as Single after the loop.
            ServiceDataIndex scanner = new ServiceDataIndex(), scanner2 = new ServiceDataIndex();

            optimizedSubsc.Clear();
            foreach (KeyValuePair<ServiceDataIndex, string> entry in subsc)
            {
                if (scanner.File != entry.Key.File)
                {
                    if (scanner.File != 0)
                    {
                        if (scanner2.File != scanner.File)
                        {
                           optimizedSubsc.Add(scanner, "Single");
                        }
                        else
                        {
                            scanner.Range = scanner2.Offset - scanner.Offset + 1;
                            optimizedSubsc.Add(scanner, "Collected");
                        }
                    }
                    // scanner is the key object itself, so setting its Range also changes that key
                    // in subsc. Lookups there are unaffected because Range is not compared.
                    scanner = entry.Key;
                }
                else
                    scanner2 = entry.Key;
            }
            // Closes the last group, which the loop never reaches.
            if (scanner.File != 0)
            {
                if (scanner2.File != scanner.File)
                {
                    optimizedSubsc.Add(scanner, "Single");
                }
                else
                {
                    scanner.Range = scanner2.Offset - scanner.Offset + 1;
                    optimizedSubsc.Add(scanner, "Collected");
                }
            }

            enumerator = optimizedSubsc.GetEnumerator();
            RequestData();
        }
        bool RequestData()
        {
            bool ret;
            try
            {
                // MoveNext throws if optimizedSubsc changed after the enumerator was made. That
                // case ends the chain as if it were done.
                ret = enumerator.MoveNext();
            }
            catch { ret = false;}
            if (ret)
            {
                // The status shows the Range of the block being requested, which counts any gaps
                // between subscribed offsets.
                ConnectionFactory.Instance.UpdateStatus("Collecting " + enumerator.Current.Key.Range + " parameters from service data....");
                ConnectionFactory.Instance.WriteSerialPortDataReq(ServiceCommands.get(enumerator.Current.Key.File, enumerator.Current.Key.Offset, enumerator.Current.Key.Range));
            }
            return ret;
        }
        /// <summary>
        /// Starts over from the first group; it runs after a corrupted reply.
        /// </summary>
        void RetryRequestData()
        {
            enumerator.Dispose();
            enumerator = optimizedSubsc.GetEnumerator();
            RequestData();
        }
        public bool ClearData(ServiceDataIndex index)
        {
            ConnectionFactory.Instance.WriteSerialPortDataReq(ServiceCommands.clear(index.File, index.Offset, index.Range));
            ConnectionFactory.Instance.UpdateStatus("Clearing " + index.Range + " parameters in service data....");
            return true;
        }
        /// <summary>
        /// The value is ignored, and the whole index range is cleared.
        /// </summary>
        public bool ClearData(ServiceDataIndex index, UInt32 value)
        {
            return ClearData(index);
        }

        public HandleDataResult HandleData(string data, ref Dictionary<string, ulong> resultData)
        {
            HandleDataResult ret = HandleDataResult.NotParsed;
            ServiceDataIndex scanner = new ServiceDataIndex();
            uint[] values;

            ServiceCommands.ParseResult res = ServiceCommands.data_TryParse(data, out scanner.File, out scanner.Offset, out scanner.Range, out values);
            if (res == ServiceCommands.ParseResult.Found)
            {
                ret = HandleDataResult.Parsed;
                bool found = false;
                // A reply whose value count differs from its Range is parsed, but it stores
                // nothing and does not move the chain on.
                if ((uint)values.Length == scanner.Range)
                {
                    if (scanner.Range > 1)
                    {
                        // Each value belongs to the next offset. A reply for file 5, offset 10,
                        // range 3 covers offsets 10, 11 and 12, and offsets not subscribed are
                        // skipped.
                        foreach (uint value in values)
                        {
                            scanner.Range = 1;
                            if (subsc.ContainsKey(scanner))
                            {
                                found = true;
                                if (resultData.ContainsKey(subsc[scanner]))
                                {
                                    resultData[subsc[scanner]] = value;
                                }
                                else
                                {
                                    resultData.Add(subsc[scanner], value);
                                }
                            }
                            scanner.Offset++;
                        }
                    }
                    else
                    {
                        if (subsc.ContainsKey(scanner))
                        {
                            found = true;
                            // A reply that comes again, after a restarted chain, replaces the
                            // earlier value.
                            resultData[subsc[scanner]] = values[0];
                        }
                    }
                }
                if (found)
                {
                    // Each reply with a subscribed value asks for the next group. Data is reported
                    // ready only when no group is left.
                    if (!RequestData()) ret = HandleDataResult.ParsedDataReady; 
                }
            }
            else if(res == ServiceCommands.ParseResult.Corrupted)
            {
                // Waits 100 ms, then re-requests every group from the start, not only the damaged
                // one.
                Thread.Sleep(100);
                RetryRequestData();
            }
            
            return ret;
        }
        public ResponseType HandleResponse(string data)
        {
            uint file, offset, range;
            if (ServiceCommands.cleared_TryParse(data, out file, out offset, out range) == ServiceCommands.ParseResult.Found)
            {
                return new ServiceDataStatus { Type = ServiceDataStatusType.Cleared, File = file, Offset = offset, Range = range };
            }
            uint err;
            if (ServiceCommands.error_TryParse(data,out err, out file, out offset, out range) == ServiceCommands.ParseResult.Found)
            {
                // The error number from the reply is used directly as the ServiceDataStatusType.
                return new ServiceDataStatus { Type = (ServiceDataStatusType)err, File = file, Offset = offset, Range = range };
            }
            return null;
        }

        public void RestoreSubscribtion()
        {
            if (subsc.Count > 0)
            {
                // Restarts the chain over the existing groups without rebuilding them from subsc.
                enumerator = optimizedSubsc.GetEnumerator();
                RequestData();
            }
        }

        public void UnsubscribeAll()
        {
            // The stop command goes out only when something was subscribed, but the groups are
            // cleared in both cases.
            enumerator.Dispose();
            if (subsc != null && subsc.Count > 0)
            {
                ConnectionFactory.Instance.WriteSerialPortDataReq(ServiceCommands.stop());
                ConnectionFactory.Instance.UpdateStatus("Idle");
                subsc.Clear();
            }
            this.optimizedSubsc.Clear();
        }
    }
}
