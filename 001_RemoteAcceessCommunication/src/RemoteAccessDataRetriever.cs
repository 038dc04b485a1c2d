/*
 * Maps parameter names to remote read requests made of a NID, a NAD and a param id, sends each
 * requested set to a RemoteAccessService, and reads the values back in a background task, either
 * once or repeatedly. XML data map files fill a name-keyed map, and SubscribeRegister resolves
 * names through it. Each Subscribe method rebuilds the shared CurrentParamList under semaphoreRead
 * and _lock, then passes a BatchDataRequest to a start method. The start method stops any running
 * read task, sends the list and launches a new task, tracked with its cancellation source. Each
 * read cycle publishes values and error codes through DataCommunication, or raises ReadErrorEvent
 * on a communication error.
 */
using GlobalCommunication;
using LCICommunicationInterface;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Windows.Forms.Design;

namespace RemoteAcceessCommunication
{
    class RemoteAccessDataRetriever
    {
        /// <summary>
        /// Position in this array is the param id sent for an Openbus frame request:
        /// SubscribeOpenbus uses the index of the first entry contained in the requested name, so
        /// "Frame.DATA" is sent as param 3.
        /// </summary>
        public static string[] FrameParams = new[]
{
            "Frame.EXTENDED","Frame.HB","Frame.ACP","Frame.DATA","Frame.SERVICE",
            "Frame.RES1","Frame.RES2","Frame.RES3","NUMBER_OF_OPENBUS_FRAMES"
        };

        /// <summary>
        /// NID used for the frame and power requests built in SubscribeOpenbus.
        /// </summary>
        private const byte OB_NID = 31;
        /// <summary>
        /// NID given to every parameter loaded from an ExtendedOpenbus or ExtendedOB data map, and
        /// to device#/register# names not found in the map.
        /// </summary>
        private const byte EOB_NID = 32;
        private const byte PCP2_NID = 34;
        /// <summary>
        /// Passed as the read operation of every UdsRemoteParam built here; it has the same value
        /// as PCP2_NID but fills a different argument position.
        /// </summary>
        private const byte UDS_READ = 34;
        /// <summary>
        /// Raised with null event args when a read cycle gets ERR_COMMUNICATING_WITH_DEVICE and was
        /// not cancelled.
        /// </summary>
        public event EventHandler ReadErrorEvent;
        /// <summary>
        /// Files passed in so far; CleanConfiguration empties this list without touching the loaded
        /// map.
        /// </summary>
        public List<string> ConfigurationFiles { get; internal set; }

        /// <summary>
        /// Keyed "namespace.name" from the data map files; a later entry with the same key replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string, LCIDataParameter> LCIParamDataMap = new Dictionary<string, LCIDataParameter>();
        /// <summary>
        /// Held by each Subscribe method, by Unsubscribe and by every read cycle, so the list is
        /// not rebuilt while a cycle holds it and cycles run one at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreRead = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes starting and stopping of background read tasks, so two starts cannot
        /// interleave their stop and add steps.
        /// </summary>
        private readonly SemaphoreSlim openTaskSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards CurrentParamList while it is rebuilt or trimmed.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Requests for the current subscription; the continuous loop stops once it becomes empty.
        /// </summary>
        private List<Request> CurrentParamList = new List<Request>();
        /// <summary>
        /// Each background read task with the token source used to cancel it; StopReadTaskAsync
        /// cancels, awaits and disposes them, then clears the dictionary.
        /// </summary>
        private Dictionary<Task, CancellationTokenSource> _openedTasks = new Dictionary<Task, CancellationTokenSource>();
        private RemoteAccessService _communicationService;
        private SubscribtionMode _currentMode;
        public bool ReadInProgress { get; private set; }
        /// <summary>
        /// While set, a read cycle that is still started waits in 500 ms steps before it takes the
        /// read semaphore.
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// Cleared by StopReadTaskAsync and Dispose before tasks are cancelled, so a waiting or
        /// looping read exits at its next check.
        /// </summary>
        private bool isStarted;

        /// <summary>
        /// With a null file no configuration is loaded and the map stays empty until
        /// AddConfiguration; the service can also be replaced later through SetRemoteAccessService.
        /// </summary>
        public RemoteAccessDataRetriever(string file, RemoteAccessService communicationService)
        {
            ConfigurationFiles = [];
            if (file!=null)
            {
                ConfigurationFiles.Add(file);
                LoadConfiguration(file);
            }
            _communicationService = communicationService;
        }
        /// <summary>
        /// Fills LCIParamDataMap from one XML data map file; entries whose protocol matches neither
        /// branch are skipped. Any exception, including the missing-register one thrown below, is
        /// caught and discarded, so loading stops at that point while entries already added stay in
        /// the map.
        /// </summary>
        private void LoadConfiguration(string file)
        {
            try
            {
                foreach (dataMappingsDataMap p in dataMappings.LoadFromXmlDocument(file).dataMap)
                {
                    if (p != null)
                    {
                        // Case-sensitive match; these entries always get EOB_NID, and true as the
                        // last constructor argument when no size is given.
                        if (p.protocol.Contains("ExtendedOpenbus") || p.protocol.Contains("ExtendedOB"))
                        {
                            uint nad = p.deviceAsUint;
                            foreach (dataMappingsDataMapParam par in p.param)
                            {
                                // Removing first lets Add succeed for a name already loaded, so a
                                // later file or entry overrides the earlier one.
                                if (LCIParamDataMap.ContainsKey(p.@namespace + "." + par.name))
                                    LCIParamDataMap.Remove(p.@namespace + "." + par.name);
                                if (par.index.registerSpecified)
                                {
                                    LCIDataParameter lcilDataParameter;
                                    // With an explicit size the size constructor is used;
                                    // otherwise the width comes from is32Bit.
                                    if (par.index.sizeSpecified)
                                        lcilDataParameter = new LCIDataParameter(EOB_NID, nad, par.index.registerAsUint, par.index.sizeAsUint);
                                    else
                                        lcilDataParameter = new LCIDataParameter(EOB_NID, nad, par.index.registerAsUint, par.index.is32Bit, true);
                                    LCIParamDataMap.Add(p.@namespace + "." + par.name, lcilDataParameter);
                                }
                                else
                                    throw new Exception("attribute register is missing in xml, it is required for extendedOB");
                            }
                        }
                        else if (p.protocol.ToLower().Contains("nid:"))
                        {
                            uint result;
                            // A non-numeric or missing value after the colon throws, and the catch
                            // below ends loading of the rest of this file.
                            if (!uint.TryParse(p.protocol.Replace(" ", "").Split(':')[1], out result))
                                throw new Exception("NID in Protocol attribute parse error, while loading configuration from xml");
                            uint nad = p.deviceAsUint;
                            foreach (dataMappingsDataMapParam par in p.param)
                            {
                                if (LCIParamDataMap.ContainsKey(p.@namespace + "." + par.name))
                                    LCIParamDataMap.Remove(p.@namespace + "." + par.name);
                                if (par.index.registerSpecified)
                                {
                                    LCIDataParameter lcilDataParameter;
                                    if (par.index.sizeSpecified)
                                        lcilDataParameter = new LCIDataParameter(result, nad, par.index.registerAsUint, par.index.sizeAsUint);
                                    else
                                        lcilDataParameter = new LCIDataParameter(result, nad, par.index.registerAsUint, par.index.is32Bit, false);
                                    LCIParamDataMap.Add(p.@namespace + "." + par.name, lcilDataParameter);
                                }
                                else
                                    throw new Exception("attribute register is missing in xml, it is required for extendedOB");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads on top of the current map, so keys from this file replace equal keys already
        /// present.
        /// </summary>
        public void AddConfiguration(string file)
        {
            if (file != null)
            {
                ConfigurationFiles.Add(file);
                LoadConfiguration(file);
            }
        }
        /// <summary>
        /// Only the file list is cleared; loaded parameters stay usable until ClearDataMap.
        /// </summary>
        public void CleanConfiguration()
        {
            ConfigurationFiles.Clear();
        }
        /// <summary>
        /// Each name is tried in order: as a data map key suffix, as "device#N.register#M", then as
        /// "nid#A.nad#B.param#C". The return is false if any name fits none of these, but the
        /// recognized ones are still sent and a read task still starts.
        /// </summary>
        internal bool SubscribeRegister(SubscribtionMode mode, string[] parameters)
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"SubscribeRegister {parameters.Count()} params in {mode.ToString()}");
            // Blocking wait; the read task started below needs the same semaphore, so its first
            // cycle only proceeds after this method releases it.
            semaphoreRead.Wait();
            try
            {
                var result = true;
                lock (_lock)
                {
                    _currentMode = mode;
                    CurrentParamList.Clear();
                    foreach (var parameter in parameters)
                    {
                        string searchParamValue = parameter;
                        // A bare name gets a leading dot, so "Temp" matches the key "ns.Temp" but
                        // not "ns.XTemp".
                        if (!parameter.Contains(".", StringComparison.InvariantCultureIgnoreCase))
                            searchParamValue = "." + parameter;

                        // Takes the first key in dictionary enumeration order that ends with the
                        // search text, so if two namespaces hold the same name, whichever comes
                        // first is used.
                        string matchingKey = LCIParamDataMap.Keys.FirstOrDefault(x => x.EndsWith(searchParamValue));
                        if (matchingKey != null && LCIParamDataMap.TryGetValue(matchingKey, out LCIDataParameter value))
                        {
                            // NID and NAD are cast to byte in an unchecked context, so values
                            // above 255 keep only their low eight bits.
                            CurrentParamList.Add(new Request(parameter, new UdsRemoteParam((byte)value.NID, (byte)value.NAD, UDS_READ, value.ParameterId)));
                        }
                        else
                        {
                            //try analysing parameter as Register:
                            string registerPattern = @"device#(\d+)\.register#(\d+)";
                            // Regex.Match is unanchored, so the pattern may appear anywhere inside
                            // the name.
                            var match = Regex.Match(parameter, registerPattern);
                            if (match.Success)
                            {
                                uint deviceNumber = uint.Parse(match.Groups[1].Value);
                                uint registerNumber = uint.Parse(match.Groups[2].Value);
                                // For "device#5.register#12", a loaded parameter with NAD 5 and
                                // register 12 supplies its NID and ParameterId; without one, the
                                // request goes to EOB_NID with 12 as the param id.
                                var dataParameter = LCIParamDataMap.Values
                                    .FirstOrDefault(x => x.NAD == deviceNumber && x.Register == registerNumber);
                                if (dataParameter != null)
                                {
                                    CurrentParamList.Add(new Request(parameter, new UdsRemoteParam((byte)dataParameter.NID, (byte)dataParameter.NAD, UDS_READ, dataParameter.ParameterId)));
                                }
                                else
                                {
                                    CurrentParamList.Add(new Request(parameter, new UdsRemoteParam((byte)EOB_NID, (byte)deviceNumber, UDS_READ, registerNumber)));
                                }
                            }
                            else
                            {
                                //try analysing parameter as Nid:Nad:Param:
                                string nidNodeParam = @"nid#(\d+)\.nad#(\d+).param#(\d+)";
                                var nidNodeParamMatch = Regex.Match(parameter, nidNodeParam);
                                if (nidNodeParamMatch.Success)
                                {
                                    uint nid = uint.Parse(nidNodeParamMatch.Groups[1].Value);
                                    uint nad = uint.Parse(nidNodeParamMatch.Groups[2].Value);
                                    uint param = uint.Parse(nidNodeParamMatch.Groups[3].Value);
                                    CurrentParamList.Add(new Request(parameter, new UdsRemoteParam((byte)nid, (byte)nad, UDS_READ, param)));
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                    var requestCollection = new BatchDataRequest(_currentMode, CurrentParamList);

                    // The mode stored above picks one-shot or continuous start; the returned task
                    // is not awaited, so this call goes on once the start method reaches its first
                    // pending await.
                    if (_currentMode == SubscribtionMode.OneShot)
                        StartOneShotTask(requestCollection);
                    else
                        StartContitiousTask(requestCollection);
                    return result;
                }
            }
            finally { semaphoreRead.Release(); }
        }
        /// <summary>
        /// Accepts only names containing "NAD#n.ParamId#m" and sends them with PCP2_NID, so
        /// "NAD#3.ParamId#40" becomes NAD 3 and param 40; any other name sets the return to false.
        /// </summary>
        public bool SubscribePCP2(SubscribtionMode mode, string[] parameters)
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"SubscribePCP2 {parameters.Count()} {mode.ToString()}");
            semaphoreRead.Wait();
            try
            {
                var result = true;
                lock (_lock)
                {
                    _currentMode = mode;
                    CurrentParamList.Clear();
                    foreach (var parameter in parameters)
                    {
                        string nidNodeParam = @"NAD#(\d+)\.ParamId#(\d+)";
                        var nidNodeParamMatch = Regex.Match(parameter, nidNodeParam);
                        if (nidNodeParamMatch.Success)
                        {
                            uint nad = uint.Parse(nidNodeParamMatch.Groups[1].Value);
                            uint param = uint.Parse(nidNodeParamMatch.Groups[2].Value);
                            CurrentParamList.Add(new Request(parameter, new UdsRemoteParam(PCP2_NID, (byte)nad, UDS_READ, param)));
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                // Unlike SubscribeRegister, the start call happens after the lock is left, though
                // semaphoreRead is still held.
                var requestCollection = new BatchDataRequest(_currentMode, CurrentParamList);

                if (_currentMode == SubscribtionMode.OneShot)
                    StartOneShotTask(requestCollection);
                else
                    StartContitiousTask(requestCollection);
                return result;
            }
            finally { semaphoreRead.Release(); }
        }
        /// <summary>
        /// Names must contain "NID#a.NAD#b.ParamId#c"; the pattern is case-sensitive, unlike the
        /// lower-case form SubscribeRegister accepts.
        /// </summary>
        public bool SubscribeNidNadParam(SubscribtionMode mode, string[] parameters)
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"SubscribeNidNadParam {parameters.Count()} {mode.ToString()}");
            semaphoreRead.Wait();
            try
            {
                var result = true;
                lock (_lock)
                {
                    _currentMode = mode;
                    CurrentParamList.Clear();
                    foreach (var parameter in parameters)
                    {
                        string nidNodeParam = @"NID#(\d+).NAD#(\d+)\.ParamId#(\d+)";
                        var nidNodeParamMatch = Regex.Match(parameter, nidNodeParam);
                        if (nidNodeParamMatch.Success)
                        {
                            uint nid = uint.Parse(nidNodeParamMatch.Groups[1].Value);
                            uint nad = uint.Parse(nidNodeParamMatch.Groups[2].Value);
                            uint param = uint.Parse(nidNodeParamMatch.Groups[3].Value);
                            CurrentParamList.Add(new Request(parameter, new UdsRemoteParam((byte)nid, (byte)nad, UDS_READ, param)));
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                var requestCollection = new BatchDataRequest(_currentMode, CurrentParamList);

                if (_currentMode == SubscribtionMode.OneShot)
                    StartOneShotTask(requestCollection);
                else
                    StartContitiousTask(requestCollection);
                return result;
            }
            finally { semaphoreRead.Release(); }
        }
        /// <summary>
        /// Names containing "Frame" become frame requests to NAD 1 with OB_NID, names containing
        /// "PowerRequest" use param id 3, and anything else makes the return false.
        /// </summary>
        public bool SubscribeOpenbus(SubscribtionMode mode, string[] parameters)
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"SubscribeOpenbus {parameters.Count()} {mode.ToString()}");

            semaphoreRead.Wait();
            try
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug("Start reading Openbus frames.");
                var result = true;

                lock (_lock)
                {
                    _currentMode = mode;
                    CurrentParamList.Clear();
                    foreach (var param in parameters)
                    {
                        if (param.Contains("Frame"))
                        {
                            // Picks the first FrameParams entry contained in the name; a "Frame"
                            // name that matches none is dropped without changing the return value.
                            var foudedFrameIndex = Array.FindIndex(FrameParams, s => param.Contains(s));
                            if (foudedFrameIndex >= 0)
                            {
                                CurrentParamList.Add(new Request(param, new UdsRemoteParam((byte)OB_NID, 1, UDS_READ, (uint)foudedFrameIndex)));
                            }
                        }
                        else
                        if (param.Contains("PowerRequest"))
                        {
                            int powerUDSParam = 3;
                            CurrentParamList.Add(new Request(param, new UdsRemoteParam((byte)OB_NID, 1, UDS_READ, (uint)powerUDSParam)));

                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                var requestCollection = new BatchDataRequest(_currentMode, CurrentParamList);

                if (_currentMode == SubscribtionMode.OneShot)
                    StartOneShotTask(requestCollection);
                else
                    StartContitiousTask(requestCollection);

                return result;
            }
            finally { semaphoreRead.Release(); }
        }

        /// <summary>
        /// Replaces whatever read task is running with a single read cycle for the given batch.
        /// </summary>
        internal async Task StartOneShotTask(BatchDataRequest request)
        {
            await openTaskSemaphore.WaitAsync();
            try
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Wait until task finishing");
                // Earlier tasks are cancelled and awaited before the new list is sent, so only the
                // task added below remains in _openedTasks.
                await StopReadTaskAsync();
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Task finished");
                // Set after the stop, which clears the flag, so the new task sees it set.
                isStarted = true;
                await _communicationService.SendDataListRequest(request);
                var cts = new CancellationTokenSource();
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Start ReadCurrentParams task {request.requests[0].name}");
                // Stored with its source so that the next start, Break or Dispose can cancel it.
                var task = Task.Run(() => this.ReadCurrentParams(cts.Token));

                _openedTasks.Add(task, cts);
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Created ReadCurrentParams task");

            }
            finally
            {
                openTaskSemaphore.Release();
            }

        }

        /// <summary>
        /// Same sequence as StartOneShotTask, but the background task repeats read cycles until it
        /// is cancelled or stopped, or has no requests left.
        /// </summary>
        internal async Task StartContitiousTask(BatchDataRequest request)
        {
            await openTaskSemaphore.WaitAsync();
            try
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever continious: Wait until task finishing");
                await StopReadTaskAsync();
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever continious: Task finished");
                isStarted = true;
                await _communicationService.SendDataListRequest(request);
                var cts = new CancellationTokenSource();
                var task = Task.Run(() => this.ReadCurrentParamsContiniously(request, cts.Token));
                _openedTasks.Add(task, cts);
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Created ReadCurrentParamsContiniously task");

            }
            finally
            {
                openTaskSemaphore.Release();
            }

        }

        /// <summary>
        /// Performs one read cycle: it waits out a pause, takes semaphoreRead, posts a status line,
        /// asks the service for the response packet and publishes the values.
        /// </summary>
        private async Task ReadCurrentParams(CancellationToken token)
        {
            // Returns early only when there is neither a service nor any request.
            if (_communicationService == null && CurrentParamList.Count() == 0) return;
            // Wait while the task is paused
            while (isPaused && isStarted && !token.IsCancellationRequested)
            {
                // Blocks the thread-pool thread instead of yielding; cancellation or
                // StopReadTaskAsync clearing isStarted ends the wait within about 500 ms.
                Thread.Sleep(500); // Sleep for a short duration
            }
            // Throws OperationCanceledException if the token is cancelled during the wait; this is
            // outside the try, so the exception ends the task and StopReadTaskAsync catches it
            // when it awaits that task.
            await semaphoreRead.WaitAsync(token);
            try
            {
                // Rechecked after the wait because a stop may have happened meanwhile; the finally
                // still releases the semaphore.
                if (token.IsCancellationRequested || !isStarted) return;

                int paramListCount = 0;
                string firstParamName = string.Empty;
                lock (_lock)
                {
                    if (CurrentParamList.Count > 0)
                    {
                        paramListCount = CurrentParamList.Count();
                        firstParamName = CurrentParamList[0].name;
                        if (CurrentParamList == null || CurrentParamList.Count() == 0) return;

                        // The status text names one, two or the first three parameters; for a
                        // single one it also shows its NID, NAD and param id.
                        if (paramListCount == 1)
                        {
                            DataCommunication.UpdateStatusMsg($"Reading {firstParamName} - NID:{CurrentParamList[0].udsRead.nid}, NAD:{CurrentParamList[0].udsRead.nad}, ParamId:{CurrentParamList[0].udsRead.param}");
                        }
                        else
                        if (paramListCount == 2)
                        {
                            DataCommunication.UpdateStatusMsg($"Reading {paramListCount} params: {firstParamName}, {CurrentParamList[1].name}");
                        }
                        else
                        if (paramListCount > 2)
                        {
                            DataCommunication.UpdateStatusMsg($"Reading {paramListCount} params: {firstParamName}, {CurrentParamList[1].name}, {CurrentParamList[2].name} ....");
                        }
                    }

                }

                Dictionary<string, ulong> result = new Dictionary<string, ulong>();
                int index = 1;
                ReadInProgress = true;
                Dictionary<string, ulong[]> dataResult = new Dictionary<string, ulong[]>();

                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug("RemoteAccessDataRetriever: Run ReceiveDataListPacket with firstParamName = " + firstParamName);
                // Count and first name were copied under the lock, so the service call runs
                // without holding it.
                var responcePacket = _communicationService.ReceiveDataListPacket(token, paramListCount, firstParamName);

                dataResult = responcePacket.dataResult;
                var receivedResult = responcePacket.theResult;
                var errorCodes = responcePacket.errorCodes;

                // A communication error raises ReadErrorEvent only if the cycle was not cancelled;
                // the error and break returns both skip the reset of ReadInProgress below.
                if (receivedResult == CommunicationResultEnum.ERR_COMMUNICATING_WITH_DEVICE)
                {
                    if (!token.IsCancellationRequested)
                    {
                        Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Recieved result - false. Fire ReadErrorEvent");
                        if (ReadErrorEvent != null)
                        {
                            ReadErrorEvent.Invoke(this, null);
                            return;
                        }
                    }
                    else Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Recieved result - false. Request canceled");
                    return;
                }
                if (receivedResult == CommunicationResultEnum.RESULT_BREAK)
                {
                    return;
                }

                DataCommunication.UpdateStatusMsg($"Recived {dataResult.Count()} params values");
                // The first element of each entry is the parameter value; an entry that has an
                // error code yields "name_errorCode" instead, and its values are skipped.
                foreach (var dataItem in dataResult)
                {
                    var parName = dataItem.Key;
                    var parValue = dataItem.Value[0];
                    Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Readed {parName} value {parValue}");
                    if (errorCodes.ContainsKey(parName))
                    {
                        var errorCode = errorCodes[parName];
                        Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Error reading data! ErrorCode = {errorCode}, {index} item");
                        // For example "Temp" with error code 5 is published as "Temp_errorCode" =
                        // 5.
                        result.Add(parName + "_errorCode", (ulong)errorCode);
                        continue;
                    }
                    Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Recieved value = {parValue}, {index} item");
                    // Counts only successful items, for the log lines.
                    index++;
                    result.Add(parName, parValue);
                    // Extra elements become numbered parts: value [10, 20, 30] for "X" yields X =
                    // 10, X_part2 = 20 and X_part3 = 30.
                    for (var i = 1; i < dataItem.Value.Length; i++)
                    {
                        Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Result value length = {dataItem.Value.Length}. Added part{i + 1} to param. Value = {dataItem.Value[i]} ");
                        result.Add($"{dataItem.Key}_part{i + 1}", dataItem.Value[i]);
                    }
                }
                ReadInProgress = false;
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Data result count = {result.Count}");

                // Nothing is published when the packet held no entries, though the status still
                // returns to "Idle".
                if (result.Count() > 0)
                    DataCommunication.DataAvailable(result);
                DataCommunication.UpdateStatusMsg("Idle");
            }
            catch (Exception e)
            {
                // Any failure here, including a duplicate key added to result, is only logged, and
                // the semaphore is still released.
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Exception: {e.Message}");
            }
            finally
            {
                semaphoreRead.Release();
            }

        }
        /// <summary>
        /// Runs read cycles back to back with a 300 ms blocking sleep between them. The loop ends
        /// when Unsubscribe empties the shared list, the token is cancelled, isStarted is cleared,
        /// or the batch has no requests.
        /// </summary>
        private async Task ReadCurrentParamsContiniously(BatchDataRequest request, CancellationToken token)
        {
            // Continue while the list contains items
            while (CurrentParamList.Count > 0 && (!token.IsCancellationRequested && isStarted && request.requests.Length != 0))
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"ReadContiniouslyParams: Start reading {request.requests[0].name}");
                await ReadCurrentParams(token);
                Thread.Sleep(300);
            }
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"ReadContiniouslyParams: Stop reading");
        }

        /// <summary>
        /// Cancels every tracked task, waits for each one, disposes its token source and empties
        /// the tracking dictionary.
        /// </summary>
        private async Task StopReadTaskAsync()
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: Stopped read task");
            // One delay is created for the whole call, so the five seconds count from here for all
            // tasks together, not for each task.
            var timeout = Task.Delay(5000);
            // Cleared first, so loops and paused waits exit on their next check even before they
            // see their tokens.
            isStarted = false;

            foreach (var taskPair in _openedTasks)
            {
                if (taskPair.Value != null && !taskPair.Value.IsCancellationRequested)
                {
                    taskPair.Value.Cancel();
                    Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: task canceled");
                    try
                    {
                        if (taskPair.Key != null)
                        {
                            var task = taskPair.Key;
                            // The timeout only decides whether a message is logged; the following
                            // await still waits for the task to finish.
                            if (await Task.WhenAny(task, timeout) != task)
                                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug("task did not finish within 5 seconds.");
                            // A task that ended through cancellation rethrows
                            // OperationCanceledException here, and the catch below absorbs it.
                            await task;

                        }
                    }
                    catch (OperationCanceledException) { }
                }
                // Sources that were already cancelled are disposed without their tasks being
                // awaited.
                taskPair.Value?.Dispose();
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"RemoteAccessDataRetriever: task completed");
            }

            _openedTasks.Clear();
        }
        /// <summary>
        /// Only sets the flag; a cycle already past the pause wait runs to completion.
        /// </summary>
        internal void Pause()
        {
            isPaused = true;
        }

        internal void Resume()
        {
            isPaused = false;
        }
        /// <summary>
        /// The service is disposed and dropped, isStarted is cleared, held semaphores are released,
        /// tasks are stopped, the list is emptied and the map is cleared. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        internal void Dispose()
        {

            if (_communicationService != null)
            {
                _communicationService.Dispose();
                _communicationService = null;
            }

            isStarted = false;
            try
            {
                // Releases the read semaphore if it is currently taken, so that a cancelled read
                // or a waiting subscriber is not left blocked.
                if (semaphoreRead.CurrentCount == 0)
                    semaphoreRead.Release();
                // Not awaited: only the part before its first pending await runs before the next
                // lines.
                StopReadTaskAsync();
                if (openTaskSemaphore.CurrentCount == 0)
                    openTaskSemaphore.Release();
                UnsubscribeAll();
                ClearDataMap();

            }
            catch (Exception ex)
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Error("Exception on dispose", ex);
            }
        }

        /// <summary>
        /// For each given name, removes the first request with that exact name, so a name listed
        /// twice in CurrentParamList must be passed twice. Nothing is sent to the service here;
        /// emptying the list ends the continuous loop after its current cycle.
        /// </summary>
        internal void Unsubscribe(string[] parameters)
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Unsubscribe");
            semaphoreRead.Wait();
            try
            {
                lock (_lock)
                {
                    parameters.ToList().ForEach(x =>
                    {
                        Request param = CurrentParamList.FirstOrDefault(p => p.name == x);
                        if (param != null)
                            CurrentParamList.Remove(param);
                    });
                }
            }
            finally
            {
                semaphoreRead.Release();
            }
        }
        /// <summary>
        /// Takes only the lock, not semaphoreRead, so it can run while a read cycle holds the
        /// semaphore.
        /// </summary>
        internal void UnsubscribeAll()
        {
            Calvoro.CB.SDT.Utils.SDTLoggerBase.Debug($"Unsubscribe All");
            lock (_lock)
            {
                CurrentParamList.Clear();
            }
        }
        /// <summary>
        /// Stops all read tasks under openTaskSemaphore, so it cannot interleave with a start.
        /// </summary>
        internal async Task Break()
        {
            await openTaskSemaphore.WaitAsync();
            try
            {
                await StopReadTaskAsync();
            }
            finally
            {
                openTaskSemaphore.Release();
            }
        }

        /// <summary>
        /// Unlike CleanConfiguration, this also empties the loaded parameter map, so names must be
        /// loaded again before SubscribeRegister can resolve them.
        /// </summary>
        internal void ClearDataMap()
        {
            ConfigurationFiles.Clear();
            LCIParamDataMap.Clear();
        }

        /// <summary>
        /// Replaces the service used by later starts and read cycles; a running task picks it up on
        /// its next cycle, since each cycle reads the field.
        /// </summary>
        internal void SetRemoteAccessService(RemoteAccessService remoteService)
        {
            _communicationService = remoteService;
        }
    }
}
