/*
 * Connects logical parameter names to Openbus frames. A name resolves through DataMap, or is
 * parsed as "frame#N" on first use. Subscribe collects names into a frame-sorted subscription and
 * hands it to the Openbus provider. HandleData passes incoming lines to that provider and raises
 * DataEvent with a copy of ResultData. The Set overloads write values and then raise
 * ResumeSubscribtionPhysicalEvent. State blocks a second Set while one runs and keeps Subscribe
 * from sending monitors during a write.
 */
using System;
using System.Collections.Generic;
using Calvoro.CBIB.Public.Data;
using Calvoro.Tools.DIP;
using Calvoro.CB.Exceptions;
using PribeVel.Connection;
using Calvoro.CB.Utils;
using Calvoro.CBIB.Public.Data.Utils;
using log4net;

namespace PribeVel
{
    class OpenbusRequestHandler : RequestHandler
    {

        private static readonly ILog Log = LogManager.GetLogger(typeof(OpenbusRequestHandler));



        /// <summary>
        /// Name-to-index cache. Entries stay after Unsubscribe, so each name is parsed only once.
        /// </summary>
        public Dictionary<string, OpenbusIndex> DataMap = new Dictionary<string, OpenbusIndex>();

        /// <summary>
        /// Index-to-name map of all names currently subscribed, sorted by frame.
        /// </summary>
        SortedDictionary<OpenbusIndex, string> subscribtion = new SortedDictionary<OpenbusIndex, string>(new OBComparer());


        public OpenbusRequestHandler()
        {
            DataProvider = new Openbus();
            Signature = "Openbus";
        }
        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // Dropping the local subscription too means a later ResumeSubscribtion has nothing to
            // resend.
            subscribtion.Clear();
        }
        public override event HandleDataFromIB DataEvent;
        public override event HandleResumeSubscribtionPhysical ResumeSubscribtionPhysicalEvent;

        public override bool HandleData(string data)
        {
            HandleDataResult res = DataProvider.HandleData(data, ref ResultData);
            if (res == HandleDataResult.ParsedDataReady)
            {
                if (DataEvent != null)
                {
                    if (DataEvent != null)
                    {
                        DataEvent(new Dictionary<string, ulong>(ResultData));
                    }
                    // ResultData is emptied after each event, so the provider sees every later
                    // reply as a first value and raises DataEvent again. Without a listener the
                    // values stay, and only changes count as ready.
                    ResultData.Clear();
                }
                // A OneShot subscription ends after the first reply that brings ready data.
                if (SubscribtionMode == SubscribtionState.OneShot) Unsubscribe();
            }
            return res != HandleDataResult.NotParsed; //Stop when parsed, not when we actually have all requested datat
        }

        public override bool Subscribe(SubscribtionState subscribeState, string[] parameters)
        {
            foreach (string param in parameters)
            {
                if (DataMap.ContainsKey(param))
                {
                    // A frame that is already subscribed keeps its entry, and its parameter name
                    // is replaced.
                    subscribtion[DataMap[param]] = param;
                }
                else
                {
                    try
                    {
                        // An unknown name must parse as "frame#N". Otherwise the catch logs it and
                        // Subscribe returns false, and names handled before it stay in the
                        // subscription.
                        DataMap.Add(param, new OpenbusIndex(param));
                        subscribtion[DataMap[param]] = param;
                    }
                    catch
                    {
                        // If the name did get into DataMap, the failure came after parsing, and
                        // the exception is rethrown.
                        if (!DataMap.ContainsKey(param))
                        {
                            string msg = string.Format("Subscribtion failed to find logical parameter name for Openbus™ {0}", param);
                            if (ConnectionFactory.Instance != null)
                                ConnectionFactory.Instance.UpdateStatus(msg);
                            Log.Error(msg);
                            return false;
                        }
                        else
                            throw;
                    }
                }
            }

            if (subscribtion.Count > 0)
            {
                // During a Set the names are stored and true is returned, but no monitor command
                // is sent now.
                if (State != RequestState.Set)
                {
                    State = RequestState.Get;

                    SubscribtionMode = subscribeState;
                    (DataProvider as Openbus).Subscribe(subscribtion);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resends the stored subscription and sets State to Get. Nothing happens when no name is
        /// subscribed.
        /// </summary>
        public override void ResumeSubscribtion()
        {
            if (this.subscribtion.Count > 0)
            {
                State = RequestState.Get;
                (DataProvider as Openbus).Subscribe(this.subscribtion);
            }
        }

        public override void SimulateData()
        {
            try
            {
                Random rnd = new Random();

                // Feeds one made-up data line per subscribed frame through HandleData, with a
                // random value below 0xFFFFFF. rnd.Next(1) always yields 0. Any exception stops
                // the loop and is ignored.
                foreach (KeyValuePair<OpenbusIndex, string> entry in subscribtion)
                {
                    HandleData("<OB resp='data' frame='" + entry.Key.Frame + "' id='" + Frames.FrameToId(entry.Key.Frame) + "' value='" + rnd.Next(0xFFFFFF) + "' pwr='" + rnd.Next(1) + "'/>");
                }
            }
            catch(Exception)
            {
                //Just simulation, carry on!
            }
        }

        public override string GetAddressAsString(string parameter)
        {
            // Only names already resolved by Subscribe or Set have an address here; no parsing is
            // tried.
            if (DataMap.ContainsKey(parameter))
            {
                return DataMap[parameter].RepresentAsString();
            }
            else
            {
                return "Unknown parameter: " + parameter;
            }
        }

        public override bool Set(Dictionary<string, uint> indexes)
        {
            // While a Set is still running, this call returns false at once without writing.
            if (State == RequestState.Set) return false;
            bool res = true;
            State = RequestState.Set;
            // Every entry is attempted. An unknown or unparsable name makes the result false
            // without stopping the rest, and an empty dictionary returns true.
            foreach (KeyValuePair<string, uint> curIndex in indexes)
            {
                if (DataMap.ContainsKey(curIndex.Key))
                {
                    res &= (DataProvider as Openbus).SetData(DataMap[curIndex.Key], curIndex.Value);
                }
                else
                {
                    try
                    {
                        DataMap.Add(curIndex.Key, new OpenbusIndex(curIndex.Key));
                        res &= (DataProvider as Openbus).SetData(DataMap[curIndex.Key], curIndex.Value);
                    }
                    catch
                    {
                        string msg = string.Format("Set failed to find/add logical parameter name for openbus {0}", curIndex.Key);
                        ConnectionFactory.Instance.UpdateStatus(msg);
                        Log.Error(msg);
                        res = false;
                    }
                }
            }
            // State returns to Idle before the resume event, so a Subscribe made from its handler
            // does send monitors.
            State = RequestState.Idle;
            if (ResumeSubscribtionPhysicalEvent != null) ResumeSubscribtionPhysicalEvent();
            return res;
        }

        /// <summary>
        /// Follows the same rules as the dictionary overload, for a single name.
        /// </summary>
        public override bool Set(string parameter, uint value)
        {
            bool res = true;
            if (State == RequestState.Set) return false;
            State = RequestState.Set;
            if (DataMap.ContainsKey(parameter))
            {
                res = (DataProvider as Openbus).SetData(DataMap[parameter], value);
            }
            else
            {
                try
                {
                    DataMap.Add(parameter, new OpenbusIndex(parameter));
                    res = (DataProvider as Openbus).SetData(DataMap[parameter], value);
                }
                catch
                {
                    string msg = string.Format("Set failed to find/add logical parameter name for openbus {0}", parameter);
                    ConnectionFactory.Instance.UpdateStatus(msg);
                    Log.Error(msg);
                    res = false;
                }
            }
            State = RequestState.Idle;
            if (ResumeSubscribtionPhysicalEvent != null) ResumeSubscribtionPhysicalEvent();
            return res;
        }
    }
}
