/*
 * Adapts the generic request handler to ExtendedOpenbus: it maps logical parameter names to
 * device/register indexes, subscribes to them, and writes values one at a time. A set call queues
 * name/value pairs in setParameters, sends the first one and moves State to Set. Each SetOk status
 * for the current index, seen in HandleResponse, sends the next queued value. When the queue is
 * empty, State returns to Idle and ResumeSubscribtionPhysicalEvent is raised. A timer also forces
 * State back to Idle when a write stays unanswered too long, and _locker guards the queue shared
 * by both set overloads and HandleResponse.
 */
using GlobalCommunication;
using Calvoro.CB.Exceptions;
using Calvoro.CB.SDT.Utils;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;

namespace PribeVel
{
    internal class ExtendedOpenbusRequestHandler : RequestHandler, IDisposable
    {
        /// <summary>
        /// Index of the write most recently sent; HandleResponse matches incoming statuses against
        /// it by device and register.
        /// </summary>
        private ExtendedOpenbusIndex currIndex;
        /// <summary>
        /// Logical name of the write most recently sent; it is copied onto the matching status so
        /// listeners see which parameter was acknowledged.
        /// </summary>
        private string currParam;
        /// <summary>
        /// One queued write; Value is held as ulong but cast to uint before it is sent.
        /// </summary>
        private struct DataMapType
        {
            public readonly string Parameter;
            public readonly ulong Value;

            public DataMapType(string iParameter, ulong iValue)
            {
                Parameter = iParameter;
                Value = iValue;
            }
        }

        /// <summary>
        /// Variable for keeping track of the subscription.
        /// </summary>
        private readonly SortedDictionary<ExtendedOpenbusIndex, string> subscribtion = new SortedDictionary<ExtendedOpenbusIndex, string>(new ExtOBComparer());
        /// <summary>
        /// Guards setParameters, currParam and currIndex in both Set overloads and in the SetOk
        /// branch of HandleResponse, so queue removal and the send that follows happen together.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Contains the mapping between the parameter name and connected device and register.
        /// </summary>
        public Dictionary<string, ExtendedOpenbusIndex> DataMap = new Dictionary<string, ExtendedOpenbusIndex>();
        /// <summary>
        /// Milliseconds since the latest write after which the timer gives up on Set state.
        /// </summary>
        private const int SET_DATA_TIMEOUT = 2000;
        /// <summary>
        /// Also used as the pause after each write and before a continuous subscription is
        /// restored.
        /// </summary>
        private const int SET_DATA_CHECK_INTERVAL = 100;
        private readonly Timer setDataChecker;
        /// <summary>
        /// Time of the latest write; the timeout is measured from it, so each step of a chained set
        /// gets its own 2000 ms.
        /// </summary>
        private DateTime setDataStartTime;

        public override event HandleResponseFromIB ResponseEvent;
        public override event HandleResumeSubscribtionPhysical ResumeSubscribtionPhysicalEvent;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ExtendedOpenbusRequestHandler));
        /// <summary>
        /// FIFO of writes not yet sent; the head is removed at the moment it is sent.
        /// </summary>
        private readonly List<DataMapType> setParameters = new List<DataMapType>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExtendedOpenbusRequestHandler()
        {
            // Created as ExtendedOpenbus so the `as ExtendedOpenbus` casts in SetData, Subscribe
            // and ResumeSubscribtion find that type.
            DataProvider = new ExtendedOpenbus();
            Signature = "ExtendedOpenbus";
            
            // The timer is created here, then configured and started by InitSetDataTimeoutChecker;
            // Dispose unhooks and stops it.
            setDataChecker = new Timer();
            InitSetDataTimeoutChecker();
        }

        private void InitSetDataTimeoutChecker()
        {
            // MaxValue makes DateTime.Now minus this negative, so the timeout cannot fire before
            // the first write.
            setDataStartTime = DateTime.MaxValue; 
            setDataChecker.AutoReset = true;
            setDataChecker.Interval = SET_DATA_CHECK_INTERVAL;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this State change
            // happens off the caller's thread.
            setDataChecker.Elapsed += SetDataChecker_Elapsed;
            setDataChecker.Start();

            SDTLoggerBase.Debug("-- % --setDataChecker start-- % --");
        }
    
        private void SetDataChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: a write at t=0 gets no SetOk; ticks come every 100 ms, and the first tick
            // after 2000 ms (about 2100 ms) sets Idle. Unlike the SetOk path, no
            // ResumeSubscribtionPhysicalEvent is raised here.
            if (
                State == RequestState.Set &&
                DateTime.Now - setDataStartTime > TimeSpan.FromMilliseconds(SET_DATA_TIMEOUT)
               ) 
            {
                State = RequestState.Idle;    //Accept next pending request or start subscription
                SDTLoggerBase.Debug("-- % -- State set to Idle -- % --");
            }
        }

        /// <summary>
        /// The start time is stamped before sending, so the timeout covers the provider call
        /// itself.
        /// </summary>
        private void ExtendedOpenbusSetData(ExtendedOpenbusIndex index, uint value)
        {
            setDataStartTime = DateTime.Now;
            (DataProvider as ExtendedOpenbus).SetData(index, value);
        }

        public override event HandleDataFromIB DataEvent;
        /// <summary>
        /// Handle data from CIM.
        /// </summary>
        /// <param name="data">String representing received data.</param>
        /// <returns>True when some meaningfull XML was parsed.</returns>
        public override bool HandleData(string data)
        {
            // The provider fills ResultData through the ref parameter and reports ParsedDataReady
            // once a complete set of values has been collected.
            HandleDataResult result = DataProvider.HandleData(data, ref ResultData);
            if (result == HandleDataResult.ParsedDataReady)
            {
                if (DataEvent != null)
                {
                    // A copy is raised so that clearing ResultData afterwards leaves the
                    // subscriber's dictionary intact.
                    DataEvent(new Dictionary<string, ulong>(ResultData));
                    SDTLoggerBase.Debug("Request handler: ParsedDataReady");
                    ResultData.Clear();
                }
                else
                {
                    SDTLoggerBase.Debug("Request handler: ParsedDataReady ---- DataEvent is null");
                    // With no DataEvent listener, all subscriptions are dropped through
                    // CalvoroAsyncDataInterface; ResultData is not cleared on this path.
                    CalvoroAsyncDataInterface.RemoveAllSubscribtions();
                }

                // A OneShot subscription ends after its first complete data set; any other mode
                // waits 100 ms and asks the provider to restore the subscription.
                if (SubscribtionMode == SubscribtionState.OneShot)
                    Unsubscribe();
                else
                {
                    System.Threading.Thread.Sleep(SET_DATA_CHECK_INTERVAL);
                    DataProvider.RestoreSubscribtion();
                }
            }
            else
            {
                SDTLoggerBase.Debug("Request handler: " + result.ToString());
            }
            // Any result other than NotParsed counts as handled, including partial data that
            // raised no event.
            return (result != HandleDataResult.NotParsed);
        }

        /// <summary>
        /// Handle responses from CIM.
        /// </summary>
        /// <param name="data">String representing received data.</param>
        /// <returns>True when some meaningfull XML was parsed.</returns>
        public override bool HandleResponse(string data)
        {
            ResponseType type = DataProvider.HandleResponse(data);
            if (type != null)
            {
                // An exact type match, so only ExtendedOpenbusStatus itself gets parameter naming
                // and queue handling; every non-null response is still forwarded below.
                if (type.GetType() == typeof(ExtendedOpenbusStatus))
                {
       
                    ExtendedOpenbusStatus eostatus = (ExtendedOpenbusStatus)type;

                    // A status concerns the pending write only when both device and register equal
                    // currIndex.
                    if (currIndex != null && currIndex.Device == eostatus.Device && currIndex.Register == eostatus.Register)
                    {
                        eostatus.Parameter = currParam;
                        // Only SetOk in Set state advances the queue; other status types just
                        // receive the parameter name.
                        if (eostatus.Type == ExtendedOpenbusStatusType.SetOk && State == RequestState.Set)
                        {
                            lock (_locker)
                            {
                                // The next queued write becomes current and is sent, followed by a
                                // 100 ms pause while the lock is held.
                                if (setParameters.Count > 0)
                                {
                                    currParam = setParameters[0].Parameter;
                                    currIndex = DataMap[currParam];
                                    uint setData = (uint)setParameters[0].Value;
                                    setParameters.RemoveAt(0);

                                    ExtendedOpenbusSetData(currIndex, setData);                                        
                                    System.Threading.Thread.Sleep(SET_DATA_CHECK_INTERVAL);
                                }
                                else
                                {
                                    // Queue drained: after a pause, State returns to Idle and
                                    // listeners are told the physical subscription may resume.
                                    System.Threading.Thread.Sleep(SET_DATA_CHECK_INTERVAL);
                                    State = RequestState.Idle;            //Accept next pending request or start subscription
                                    SDTLoggerBase.Debug("-- % -- State set to Idle -- % --");

                                    if (ResumeSubscribtionPhysicalEvent != null)
                                    {
                                        ResumeSubscribtionPhysicalEvent();
                                    }
                                }
                            }
                        }
                    }

                    // If the index is subscribed, the subscription's name replaces the currParam
                    // name set above; the lookup uses ExtOBComparer ordering.
                    if (subscribtion.ContainsKey(new ExtendedOpenbusIndex(eostatus.Device, eostatus.Register)))
                    {
                        eostatus.Parameter = subscribtion[new ExtendedOpenbusIndex(eostatus.Device, eostatus.Register)];
                    }
                }
                if (ResponseEvent != null)
                {
                    ResponseEvent(type);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Remove a subscription.
        /// </summary>
        public override void Unsubscribe()
        {
            // The base only unsubscribes at the provider when not in Set, but the local map is
            // cleared either way.
            base.Unsubscribe();
            subscribtion.Clear();
        }
        /// <summary>
        /// Subscribes to one or more parameters.
        /// </summary>
        /// <param name="parameters">Parameters to subscribe upon.</param>
        /// <returns>True when successfull.</returns>
        public override bool Subscribe(SubscribtionState subscribeState, string[] parameters)
        {
            // A null array returns false; any other array returns true, even if no parameter
            // resolved.
            if (parameters == null)
                return false;

            foreach (string parameter in parameters)
            {
                // Takes the first DataMap key, in dictionary order, that contains the parameter as
                // a whole word; e.g. "Temp" matches "Temp Out" but not "Temperature".
                string fittingKey = DataMap.Keys.FirstOrDefault(x => { return Regex.IsMatch(x, @"\b" + parameter + @"\b"); });

                if (fittingKey != null)
                {
                    // An index that is already subscribed keeps its entry, and its parameter name
                    // is replaced.
                    subscribtion[DataMap[fittingKey]] = parameter;
                    // A 32-bit value also subscribes the following register (Register + 1),
                    // flagged true, under the same parameter name.
                    if (DataMap[fittingKey].Is32Bit)
                        subscribtion[new ExtendedOpenbusIndex(DataMap[fittingKey].Device, DataMap[fittingKey].Register + 1, true)] = parameter;
                    Log.Debug("Found param " + fittingKey + " by parameter " + parameter);
                }
                else
                {
                    Log.Debug("Parameter " + parameter + " not found in DataMap");
                    try
                    {
                        // Unknown names are parsed into an index directly. If parsing or either
                        // Add throws, the status is updated only when the name did not end up in
                        // DataMap; the exception message is logged in both cases.
                        DataMap.Add(parameter, new ExtendedOpenbusIndex(parameter));
                        subscribtion.Add(DataMap[parameter], parameter);
                    }
                    catch (Exception ex)
                    {
                        if (!DataMap.ContainsKey(parameter))
                        {
                            string errMsg = string.Format("Subscribtion failed to find logical parameter name for Extended Openbus™ {0}", parameter);
                            ConnectionFactory.Instance.UpdateStatus(errMsg);
                            Log.Error(errMsg);
                            SDTLoggerBase.Debug("Subscribe extended openbus parameter: " + parameter + " Error: " + errMsg);
                        }
                        Log.Error(ex.Message);
                    }
                }
            }

            if (subscribtion.Count > 0)
            {
                SDTLoggerBase.Debug("Subscription first item is " + subscribtion.Values.First());

                // During a set, entries stay in subscribtion without being sent, and State and
                // SubscribtionMode are left unchanged; ResumeSubscribtion can send them later.
                if ((State != RequestState.Set))
                {
                    SubscribtionMode = subscribeState;
                    State = RequestState.Get;
                    SDTLoggerBase.Debug(string.Format("ExtendedOpenbus subscribe list count = {0}", subscribtion.Count));
                    (DataProvider as ExtendedOpenbus).Subscribe(subscribtion);
                }
                else
                {
                    SDTLoggerBase.Debug("Subscribtion.Count > 0, but State is Set - dont subscribe");
                }
            }
            return true;
        }

        /// <summary>
        /// Resends the whole subscription map without touching State or SubscribtionMode.
        /// </summary>
        public override void ResumeSubscribtion()
        {
            (DataProvider as ExtendedOpenbus).Subscribe(subscribtion);
        }

        /// <summary>
        /// Feeds one fake data message per subscribed index, with a random value from 0 to 3999,
        /// through HandleData; any exception silently ends the loop.
        /// </summary>
        public override void SimulateData()
        {
            try
            {
                System.Random rnd = new Random();
                foreach (KeyValuePair<ExtendedOpenbusIndex, string> index in subscribtion)
                {
                    HandleData("<Ext resp='data' device='" + index.Key.Device.ToString() + "' reg='" + index.Key.Register.ToString() + "' value='" + rnd.Next(4000).ToString() + "'/>");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unknown names yield a descriptive text rather than null.
        /// </summary>
        public override string GetAddressAsString(string parameter)
        {
            if (DataMap.ContainsKey(parameter))
                return DataMap[parameter].RepresentAsString();
            return "Unknown parameter: " + parameter;
        }

        /// <summary>
        /// Use ths set function to set one or more ExtendedOpenbus parameters.
        /// </summary>
        /// <param name="indexes">A dictionary containing parameter names and values.</param>
        /// <returns>Result of set.</returns>
        public override bool Set(Dictionary<string, uint> indexes)
        {
            // Any earlier queued writes are discarded. If any name cannot be resolved, OK is
            // false, nothing is sent and the queue is emptied. Example: {A:5, B:7} sends A now and
            // sends B after A's SetOk.
            bool OK = true;
            lock (_locker)
            {
                setParameters.Clear();
                foreach (KeyValuePair<string, uint> pair in indexes)
                {
                    if (DataMap.ContainsKey(pair.Key))
                    {
                        setParameters.Add(new DataMapType(pair.Key, pair.Value));
                    }
                    else
                    {
                        try
                        {
                            DataMap.Add(pair.Key, new ExtendedOpenbusIndex(pair.Key));
                            setParameters.Add(new DataMapType(pair.Key, pair.Value));
                        }
                        catch
                        {
                            if (!DataMap.ContainsKey(pair.Key))
                            {
                                string errMsg = string.Format("Set failed to find/add logical parameter name for extended openbus {0}", pair.Key);
                                ConnectionFactory.Instance.UpdateStatus(errMsg);
                                Log.Error(errMsg);
                                OK = false;
                            }
                        }
                    }
                }

                if (OK && setParameters.Count > 0)
                {
                    // PauseSubscribtion sets Idle and unsubscribes everything at the provider
                    // before State becomes Set.
                    if (State != RequestState.Idle)
                        PauseSubscribtion();

                    State = RequestState.Set;
                    currParam = setParameters[0].Parameter;
                    currIndex = DataMap[currParam];
                    uint setData = (uint)setParameters[0].Value;
                    setParameters.RemoveAt(0);
                
                    SDTLoggerBase.Debug($"-- % -- ExtendedOpenbus set Data {setData}-- % --");
                    ExtendedOpenbusSetData(currIndex, setData);
                    System.Threading.Thread.Sleep(SET_DATA_CHECK_INTERVAL);
                }
                else
                    setParameters.Clear();
            }
            return OK;
        }

        /// <summary>
        /// Use ths set function to set one or more ExtendedOpenbus parameters.
        /// </summary>
        /// <param name="indexes">parameters name and value.</param>
        /// <returns>Result of set.</returns>
        public override bool Set(string parameter, uint value)
        {
            // Name resolution runs outside the lock. The pair is appended to the queue rather than
            // replacing it, and the queue head is sent. Example: with B still queued, Set("C", 1)
            // sends B now and leaves C waiting for B's SetOk.
            bool OK = true;
            if (!DataMap.ContainsKey(parameter))
            {
                try
                {
                    DataMap.Add(parameter, new ExtendedOpenbusIndex(parameter));
                }
                catch
                {
                    if (!DataMap.ContainsKey(parameter))
                    {
                        string errMsg = string.Format("Set failed to find/add logical parameter name for extended openbus {0}", parameter);
                        ConnectionFactory.Instance.UpdateStatus(errMsg);
                        Log.Error(errMsg);
                        OK = false;
                    }
                }
            }
            if (!OK)
                return OK;
            lock (_locker)
            {
                setParameters.Add(new DataMapType(parameter, value));
                if (State != RequestState.Idle)
                    PauseSubscribtion();
                State = RequestState.Set;
                currParam = setParameters[0].Parameter;
                currIndex = DataMap[currParam];
                uint setData = (uint)setParameters[0].Value;
                setParameters.RemoveAt(0);

                SDTLoggerBase.Debug($"-- % -- ExtendedOpenbus set Data {setData}-- % --");
                ExtendedOpenbusSetData(currIndex, setData);
            }
            return OK;
        }

        /// <summary>
        /// Elapsed is unhooked before stopping, so no later tick can change State.
        /// </summary>
        public void Dispose()
        {
            setDataChecker.Elapsed -= SetDataChecker_Elapsed;
            setDataChecker.Stop();
            SDTLoggerBase.Debug("-- % --setDataChecker stop-- % --");
            setDataChecker.Dispose();
        }
    }

}
