/*
 * Implements IDataProtocol for Openbus frames. Subscribe stores the frame-to-name map and sends
 * one monitor command per frame, HandleData turns each parsed data reply into a named value, and
 * UnsubscribeAll sends stop and forgets the map. Writes go straight out through ConnectionFactory
 * as set commands. RestoreSubscribtion replays the stored map, so it has an effect only until
 * UnsubscribeAll clears it.
 */
using GlobalCommunication;
using PribeVel.Connection;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PribeVel
{
    class Openbus : IDataProtocol
    {
        /// <summary>
        /// Frame-to-logical-name map of the current subscription; it stays null until the first
        /// non-empty Subscribe.
        /// </summary>
        SortedDictionary<OpenbusIndex, string> subsc = null;


        public void Subscribe(SortedDictionary<OpenbusIndex, string> subscribtion)
        {
            // A null or empty request leaves the previous subscription and its monitors in place.
            if (subscribtion == null || subscribtion.Count == 0) return;
            ConnectionFactory.Instance.UpdateStatus("Monitoring Openbus....");
            subsc = new SortedDictionary<OpenbusIndex, string>(subscribtion, new OBComparer());

            // Monitor commands go out in ascending frame order, one per frame.
            SortedDictionary<uint, string> dic = new SortedDictionary<uint, string>(
                                                        subscribtion.ToDictionary(entry => entry.Key.Frame
                                                                                    , entry => entry.Value));
            foreach(KeyValuePair<uint, string> entry in dic)
                        ConnectionFactory.Instance.WriteSerialPortDataReq(OpenbusCommands.monitor(entry.Key));

        }

        /// <summary>
        /// Clearing is a set of the frame to 0. Both writes report true without waiting for any
        /// reply.
        /// </summary>
        public bool ClearData(OpenbusIndex index)
        {
            ConnectionFactory.Instance.WriteSerialPortDataReq(OpenbusCommands.set(index.Frame, 0));
            return true;
        }

        public bool SetData(OpenbusIndex index, uint value)
        {
            ConnectionFactory.Instance.WriteSerialPortDataReq(OpenbusCommands.set(index.Frame, value));
            return true;
        }

        public HandleDataResult HandleData(string data, ref Dictionary<string, ulong> resultData)
        {
            HandleDataResult ret = HandleDataResult.NotParsed;
            uint frame, id, val;

            if (OpenbusCommands.data_TryParse(data, out frame, out id, out val) == OpenbusCommands.ParseResult.Found)
            {
                ret = HandleDataResult.Parsed;//Parsed means that we match the format but not requested above, in this case no false
              
                //Find parameter value that we have requested this and maps them to the logical name
                OpenbusIndex index = new OpenbusIndex(frame);
                // Only a first or changed value returns ParsedDataReady. If name A already holds 5
                // and a reply of 5 arrives, the result stays Parsed.
                if (subsc != null)
                {
                    if (subsc.ContainsKey(index))
                    {
                        if (resultData.ContainsKey(subsc[index]))
                        {
                            if (resultData[subsc[index]] != val)
                            {
                                ret = HandleDataResult.ParsedDataReady;
                                resultData[subsc[index]] = val;
                            }
                        }
                        else
                        {
                            ret = HandleDataResult.ParsedDataReady;
                            resultData.Add(subsc[index], val);
                        }
                    }
                }
            }
            return ret;
        }

        public ResponseType HandleResponse(string data)
        {
            // No Openbus reply is treated as a response, so null comes back for any data.
            return null;
        }

        public void UnsubscribeAll()
        {
            if (subsc != null && subsc.Count > 0)
            {
                ConnectionFactory.Instance.UpdateStatus("Idle");
                ConnectionFactory.Instance.WriteSerialPortDataReq(OpenbusCommands.stop());
                Thread.Sleep(100);
                // After this the map is empty, so a later RestoreSubscribtion reaches Subscribe
                // with no entries and sends nothing.
                subsc.Clear();
            }
        }

        public void RestoreSubscribtion()
        {
            if(subsc != null)
            {
                Subscribe(subsc);
            }
        }
    }
}
