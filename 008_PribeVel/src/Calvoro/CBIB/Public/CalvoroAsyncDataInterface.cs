/*
 * Manages data subscriptions and parameter writes through DataDecoder for DataType Openbus,
 * ExtendedOpenbus and Service. A start records its parameter array as the current subscription,
 * attaches NewDataAvailableHandler and subscribes by type, and incoming data maps go onto a
 * DataEventQueue, with DequeData raising DataReady. The non-invasive start and stop are serialized
 * by sync, while MyLock guards the current-subscription array, which one-shot data and
 * RemoveAllSubscribtions also clear. SomeOneIsSubscribed and EveryOneIsUnsubscribed let
 * CalvoroAsyncConnectionInterface defer its disposal until subscriptions end, and subscribing goes
 * ahead only while its ConnState is Connected or Disconnected.
 */
using System.Collections.Generic;
using Calvoro.CBIB.Public.Data;
using PribeVel;
using PribeVel.Connection;
using GlobalCommunication;
using log4net;

namespace Calvoro.CBIB.Public
{
    public static class CalvoroAsyncDataInterface
    {
        /// <summary>
        /// Has one member, and every path sets it, so the check in NewDataAvailableHandler always
        /// routes data through the queue.
        /// </summary>
        private enum CallMode { Asyncronos};

        public delegate void OnDataReady(Dictionary<string, ulong> dataMap);
        public delegate void OnDataProgress(uint count);
        private static object sync = new object();
        /// <summary>
        /// The mode of the last started subscription; OneShot makes the next data arrival clear the
        /// current subscription.
        /// </summary>
        private static SubscribtionMode _currentMode = SubscribtionMode.RealTime;       
        private static CallMode _callMode = CallMode.Asyncronos;
        private static readonly ILog Log = LogManager.GetLogger(typeof(CalvoroAsyncDataInterface));
        private static DataEventQueue _dataQueue = new DataEventQueue();
        private static readonly object MyLock = new object();
        /// <summary>
        /// The array reference from the last start, not a copy, so later changes by the caller show
        /// here; null means no subscription is held.
        /// </summary>
        private static string[] _currentSubscribtions;

        public static event OnDataReady DataReady;

        public static event OnDataProgress DataLoadProgress;

        public static event EventHandler SomeOneIsSubscribed;
        public static event EventHandler EveryOneIsUnsubscribed;

        #region Public

        /// <summary>
        /// Only a missing file is turned into a result; any other exception from LoadFile reaches
        /// the caller.
        /// </summary>
        public static LoadFileresult LoadConfiguration(string file)
        {
            LoadFileresult result = LoadFileresult.FileLoadSuccess;
            try
            {
                DataDecoder.Instance.LoadFile(file);
            }
            catch (System.IO.FileNotFoundException)
            {                
                result = LoadFileresult.FileNotFound;
            }
            return result;
        }

        public static void ClearConfiguration()
        {
            DataDecoder.Instance.ClearDataMaps();
        }

        /// <summary>
        /// With a subscription already held, arrays are compared only over the shorter length, and
        /// mode and type are ignored. Example: current {"A","B"} with new {"A"} matches and is
        /// replaced, {"A","C"} gets Blocked, and an empty new array always matches.
        /// </summary>
        public static ParameterResult StartSubscribtionNonInvasive(SubscribtionMode mode, DataType type, string[] parameters)
        {
            Log.Debug("Starting non invasive subscribtion");
            lock (sync)
            {
                string[] current;
                lock (MyLock)
                {
                    current = _currentSubscribtions;
                }
                if (current == null)
                {
                    Log.Debug("Non invasive subscribtion succeded");
                    return StartSubscribtionInternal(mode, type, parameters);
                }
                Log.Debug("Non invasive subscribtion was blocked");
                bool same = true;
                for (int i = 0; i < System.Math.Min(current.Length, parameters.Length); i++)
                {
                    if (current[i] != parameters[i]) same = false;
                }
                if (same)
                {
                    // This unsubscribe does not clear the current array or raise
                    // EveryOneIsUnsubscribed; the restart overwrites the array.
                    RemoveAllSubscribtionsInternal();                    
                    return StartSubscribtionInternal(mode, type, parameters);
                }
                else
                {
                    return ParameterResult.Blocked;
                }     
            }
        }

        /// <summary>
        /// Uses the same shorter-length comparison; a match goes through RemoveAllSubscribtions, so
        /// the array is cleared and EveryOneIsUnsubscribed is raised. With nothing held, it does
        /// nothing.
        /// </summary>
        public static void StopSubscribtionNonInvasive(string[] parameters)
        {
            lock (sync)
            {
                string[] current;
                lock (MyLock)
                {
                    current = _currentSubscribtions;
                }
                if (current != null)
                {
                    bool same = true;
                    for (int i = 0; i < System.Math.Min(current.Length, parameters.Length); i++)
                    {
                        if (current[i] != parameters[i]) same = false;
                    }
                    if (same)
                    {
                        RemoveAllSubscribtions(); 
                    }
                }
            }
            
        }

        /// <summary>
        /// Takes neither lock for the comparison and replaces whatever subscription is held.
        /// </summary>
        public static ParameterResult StartSubscribtion(SubscribtionMode mode, DataType type, string[] parameters)
        {
            return StartSubscribtionInternal(mode, type, parameters);                                    
        }

        /// <summary>
        /// The event passes DataDecoder.Instance as sender and null arguments, and can trigger the
        /// deferred disposal in CalvoroAsyncConnectionInterface.
        /// </summary>
        public static void RemoveAllSubscribtions()
        {
            RemoveAllSubscribtionsInternal();
            lock (MyLock)
            {
                _currentSubscribtions = null;
            }
           
            if (EveryOneIsUnsubscribed != null) EveryOneIsUnsubscribed(DataDecoder.Instance, null);            
        }

        public static void GenerateDocumentation()
        {
            DataDecoder.Instance.GenerateDocumentation();
        }

        public static List<string> GetAvailableParameters(DataType type)
        {
            return DataDecoder.Instance.GetAvailableParameters(type);
        }
                

        /// <summary>
        /// A DataType outside the three cases leaves success true and returns Ok; a false write
        /// gives WriteFailed and any exception gives Failed.
        /// </summary>
        public static ParameterResult SetParameter(DataType type, string param, uint value)
        {
            bool success = true;
            ParameterResult retVal = ParameterResult.Ok;
            _callMode = CallMode.Asyncronos;
            try
            {
                switch (type)
                {
                    case DataType.ExtendedOpenbus:
                        success = DataDecoder.Instance.SetExtendedOpenbus(param, value);
                        break;
                    case DataType.Service:
                        success = DataDecoder.Instance.SetService(param, value);
                        break;
                    case DataType.Openbus:
                        success = DataDecoder.Instance.SetOpenbus(param, value);
                        break;
                }
                if (!success) retVal = ParameterResult.WriteFailed;
                return retVal;
            }
            catch (System.Exception)
            {
                retVal = ParameterResult.Failed;
                return retVal;
            }          
        }

        /// <summary>
        /// Batch form with the same result rules as SetParameter.
        /// </summary>
        public static ParameterResult SetParameters(DataType type, Dictionary<string, uint> indexes)
        {
            bool success = true;
            _callMode = CallMode.Asyncronos;
            ParameterResult retVal = ParameterResult.Ok;
            try
            {
                switch (type)
                {
                    case DataType.ExtendedOpenbus:
                        success = DataDecoder.Instance.SetExtendedOpenbus(indexes);
                        break;
                    case DataType.Service:
                        success = DataDecoder.Instance.SetService(indexes);
                        break;
                    case DataType.Openbus:
                        success = DataDecoder.Instance.SetOpenbus(indexes);
                        break;
                }
                if (!success) retVal = ParameterResult.WriteFailed;
                return retVal;
            }
            catch
            {
                retVal = ParameterResult.Failed;
                return retVal;
            }            
        }

        /// <summary>
        /// Returns an empty string for any other DataType.
        /// </summary>
        public static string GetAddressStringFromParam(DataType type, string parameter)
        {
            switch (type)
            {
                case DataType.ExtendedOpenbus:
                    return DataDecoder.Instance.GetExtendedOpenbusAddressAsString(parameter);                    
                case DataType.Service:
                    return DataDecoder.Instance.GetServiceAddressAsString(parameter);
                case DataType.Openbus:
                    return DataDecoder.Instance.GetOpenbusAddressAsString(parameter);
            }
            return "";
        }

        public static void Dispose()
        {
            if (_dataQueue != null) _dataQueue.Dispose();
        }       

        /// <summary>
        /// Clearing the array on one-shot data means a later non-invasive start is not blocked by a
        /// finished one-shot request.
        /// </summary>
        private static void NewDataAvailableHandler(Dictionary<string, ulong> data)
        {
            if (_currentMode == SubscribtionMode.OneShot)
            {
                lock(MyLock)
                {
                    _currentSubscribtions = null;
                }
               
            }
            if (_callMode == CallMode.Asyncronos)
            {
                // Recreates the queue if it is null.
                if (_dataQueue == null) _dataQueue = new DataEventQueue();
                if (_dataQueue != null) _dataQueue.Push(data);
            }
        }

        internal static void DequeData(Dictionary<string, ulong> data)
        {
            if (DataReady != null) DataReady(data);
        }

        internal static void DataProgress(uint counter)
        {
            if (DataLoadProgress != null) DataLoadProgress(counter);
        }

        

        /// <summary>
        /// The parameters are recorded before the connection check. When ConnState is anything
        /// else, e.g. Refreshing, nothing is subscribed, no event is raised and Ok is returned, but
        /// the parameters stay recorded as current.
        /// </summary>
        private static ParameterResult StartSubscribtionInternal(SubscribtionMode mode, DataType type, string[] parameters)
        {
            Log.Debug("Profiling: Begin startsubscribtion");
            lock (MyLock)
            {
                _currentSubscribtions = parameters;
            }

            _callMode = CallMode.Asyncronos;
            _currentMode = mode;
            Log.Debug("Profiling: Step1");
            if (CalvoroAsyncConnectionInterface.ConnState == ConnectionStatus.Connected || CalvoroAsyncConnectionInterface.ConnState == ConnectionStatus.Disconnected)
            {
                ParameterResult retVal = ParameterResult.Ok;
                bool success = true;
                try
                {
                    RemoveAllSubscribtionsInternal();
                    Log.Debug("Profiling: Step2");
                    // Removing before adding keeps one data handler across repeated starts.
                    DataDecoder.Instance.NewDataAvailable -= NewDataAvailableHandler;
                    DataDecoder.Instance.NewDataAvailable += NewDataAvailableHandler;
                    // OneShot is passed to the decoder as a boolean.
                    switch (type)
                    {
                        case DataType.ExtendedOpenbus:
                            success = DataDecoder.Instance.SubscribeExtendedOpenbus(mode == SubscribtionMode.OneShot, parameters);
                            break;
                        case DataType.Service:
                            success = DataDecoder.Instance.SubscribeService(mode == SubscribtionMode.OneShot, parameters);
                            break;
                        case DataType.Openbus:
                            success = DataDecoder.Instance.SubscribeOpenbus(mode == SubscribtionMode.OneShot, parameters);
                            break;
                    }
                    Log.Debug("Profiling: Step3");
                    Log.Debug("Profiling: End startsubscribtion");
                    if (!success) retVal = ParameterResult.Failed;
                    // Raised even when the decoder reported failure, but not when an exception was
                    // thrown.
                    if (SomeOneIsSubscribed != null) SomeOneIsSubscribed(DataDecoder.Instance, null);
                    return retVal;
                }
                catch (System.Exception e)
                {
                    retVal = ParameterResult.Failed;
                    Log.Error("Failed to start subscribtion Exception: " + e.Message + " Stacktrace: " + e.StackTrace);
                    return retVal;
                }
            }
            return ParameterResult.Ok;
        }

        private static void RemoveAllSubscribtionsInternal()
        {
            DataDecoder.Instance.UnsubscribeAll();
        }
        #endregion
    }
}
