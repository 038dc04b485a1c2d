/*
 * Reads device values two ways: by sending a read command through the write service and polling
 * the subscription service for the device's response registers, or by UDS requests (the LCI reads)
 * issued straight through the subscription service. The command path works through shared response
 * fields under a lock: the read method resets them, the response callback fills them and signals
 * an auto-reset event, and the read loop inspects them to decide whether to finish, re-poll or
 * resend. The two services are toggled so that only one is active while a command is written.
 * OnInitialized must run before any read, since every read path uses the services it resolves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GlobalCommunication;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    /// <summary>
    /// U names the request groups known to the subscription bindings and D names the data fields
    /// the converter produces. Both are enums looked up by member name, so each must contain
    /// members matching the ResponseType names.
    /// </summary>
    public abstract class RegisterReader<U, D> : Service where U : struct, System.IConvertible where D : struct, System.IConvertible
    {
        /// <summary>
        /// Extra resends allowed after the first send when the device rejects the read or answers
        /// for another register, so at most three sends reach the loop's limit.
        /// </summary>
        const int READ_REGISTER_ATTEMPTS = 2;
        const byte DefaultChannelNumber = 5;

        /// <summary>
        /// The first four members are matched by position to the two status bits of the command
        /// response (0 to 3). Canceled is never decoded from the device and is only set locally
        /// when a wait expires.
        /// </summary>
        enum ResponseState
        {
            IN_PROGRESS,
            DONE_OR_DATA_READY,
            REQUEST_REJECTED,
            UNSUPPORTED_COMMAND,
            Canceled
        };

        /// <summary>
        /// Each name is parsed case-insensitively into U or D, so renaming a member here breaks the
        /// lookups in the constructor and the callback.
        /// </summary>
        enum ResponseType
        {
            CommandResponse,
            OldCommandResponse,
            CommandsResponseInfo,
            ResponseValue,
            ResponseValue2
        }

        /// <summary>
        /// Milliseconds to wait for one response callback before the read is treated as canceled.
        /// </summary>
        const int RESPONSE_WAIT_TIMEOUT = 3500;
        /// <summary>
        /// Guards the status, register, value and size fields shared between the read loop and the
        /// response callback.
        /// </summary>
        readonly object _commandResponseLocker = new();
        /// <summary>
        /// Lets only one ReadDataLCI call, of either overload, run at a time.
        /// </summary>
        readonly SemaphoreSlim semaphoreRead = new(1, 1);

        SubscriptionService<U, D> _subscriptionService;
        COWriteService _writeService;
        ResponseState _commandResponse_status;
        uint _commandResponse_register;
        ulong _commandResponse_value;
        byte _currentReadSize;
        /// <summary>
        /// Auto-reset, so each Set from the callback releases exactly one wait in the read loop.
        /// </summary>
        AutoResetEvent _waitHandle = new(false);
        /// <summary>
        /// Starts signaled. OnPaused resets it so that a running register read waits instead of
        /// polling.
        /// </summary>
        protected ManualResetEvent _pauseWaitHandle = new(true);

        U _requestType;
        string[] _requestRegisterNames;

        protected RegisterReader()
        {
            // If the U type is NewInterfaceEnum, then use 'Response'
            if (SDTGlobal.FrameworkInterface == FrameworkInterfaceType.New)
                _requestType = (U)System.Enum.Parse(typeof(U), ResponseType.CommandResponse.ToString(), true);
            // If the U type is OldInterfaceEnum, then use 'OldResponse'
            else
                _requestType = (U)System.Enum.Parse(typeof(U), ResponseType.OldCommandResponse.ToString(), true);

            // The register names bound to the chosen response group are fetched once and reused by
            // every response poll.
            _requestRegisterNames = BindingsRegistry<U>.GetInstance().GetBinding(_requestType);
        }

        D ConvertToDataType(ResponseType type)
        {
            return (D)System.Enum.Parse(typeof(D), type.ToString(), true);
        }

        /// <summary>
        /// Decodes one response snapshot into the shared fields. The status comes from the top two
        /// bits of the 16-bit response word: for 0x4000 this gives 1 (DONE_OR_DATA_READY) and for
        /// 0x8000 it gives 2 (REQUEST_REJECTED). The register and value are only updated when the
        /// status is done. The event is signaled after the lock is released, on every callback
        /// whatever its status.
        /// </summary>
        void _openbusProvider_CommandResponseReady(U type, Dictionary<string, object> values)
        {
            lock (_commandResponseLocker)
            {
                var dataReady = DataConverter.Convert<U, D>(type, values);
                var response = dataReady.UintValues[ConvertToDataType(ResponseType.CommandResponse)];
                _commandResponse_status = (ResponseState)((response & 0xC000) >> 14);
                Trace.WriteLine("Command response: " + _commandResponse_status);
                if (_commandResponse_status == ResponseState.DONE_OR_DATA_READY)
                {
                    var val = dataReady.UintValues[ConvertToDataType(ResponseType.ResponseValue)];
                    switch (SDTGlobal.FrameworkInterface)
                    {
                        case FrameworkInterfaceType.Old:
                        {
                            // Old Protocol
                            _commandResponse_register = val & 0x0000FFFF;
                            // For example, 0x12340056 gives register 0x0056 and value 0x1234.
                            _commandResponse_value = (uint)((val & 0xFFFF0000) >> 16);
                            break;
                        }
                        case FrameworkInterfaceType.New:
                        {
                            _commandResponse_register = dataReady.UintValues[ConvertToDataType(ResponseType.CommandsResponseInfo)];
                            // Sizes 2 and 4 are taken as they arrive. Other sizes are byte-swapped
                            // and then shifted or combined, based on the size stored by
                            // ReadDataExtendedOpenBus before the send.
                            if (_currentReadSize is 2 or 4)
                            {
                                _commandResponse_value = val;
                            }
                            else
                            {
                                val = SwapEndianness(val);
                                if (_currentReadSize > 4)
                                {
                                    // For sizes above 4, the swapped first word becomes the high
                                    // 32 bits and the swapped second word the low 32 bits.
                                    ulong rest = SwapEndianness(dataReady.UintValues[ConvertToDataType(ResponseType.ResponseValue2)]);
                                    ulong tmp = ((ulong)val << 32) & 0xFFFFFFFF00000000;
                                    _commandResponse_value = tmp | rest;
                                }
                                else if (_currentReadSize == 3)
                                {
                                    // Size 3 example: raw 0x00CCBBAA swaps to 0xAABBCC00, and
                                    // shifting right by 8 leaves 0xAABBCC.
                                    _commandResponse_value = val >> 8;
                                }
                                else if (_currentReadSize == 1)
                                {
                                    // Size 1 example: raw 0x000000AB swaps to 0xAB000000, and
                                    // shifting right by 24 leaves 0xAB. Sizes 0 and 5 up match no
                                    // branch here, and neither changes the value.
                                    _commandResponse_value = val >> 24;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // Wakes the read loop even for rejected or in-progress statuses, so the loop can
            // decide to resend or re-poll.
            _waitHandle.Set();
        }

        /// <summary>
        /// Switches from write mode back to subscription mode, and only when the subscription
        /// service is paused, so a call made while already subscribed changes nothing.
        /// </summary>
        protected void ResumeServiceForLCIRequets()
        {
            if (_subscriptionService.IsPaused)
            {
                _writeService.Pause();

                _subscriptionService.Resume();
            }
        }


        /// <summary>
        /// While the write runs, subscription polling is paused and the writer resumed. Afterwards
        /// the writer is paused again, and subscription is resumed only if this service itself is
        /// not paused.
        /// </summary>
        SendCommandResponse _sendCommand(ushort command, uint arg1, uint arg2, bool skipWaitForResponse)
        {
            var response = SendCommandResponse.SetFailed;

            _subscriptionService.Pause();
            _writeService.Resume();
            response = _writeService.SendCommandToDevice(command, arg1, arg2, skipWaitForResponse);
            SDTLogger.Debug($"Send command result: {response}");
            _writeService.Pause();
            if (!IsPaused)
                _subscriptionService.Resume();
            return response;
        }

        /// <summary>
        /// Asks once, at single priority, for the bound response registers, and routes the reply to
        /// the response callback.
        /// </summary>
        void _readResponse()
        {
            _subscriptionService.RequestRegistersAsync(_requestType, _requestRegisterNames, RequestPriority.Single, _openbusProvider_CommandResponseReady,
                SDTSubscriptionMode.OneShot);
        }

        /// <summary>
        /// Reports list-read progress as a whole percentage from 0 to 100.
        /// </summary>
        public event System.Action<int> OneShotReadProgress;

        /// <summary>
        /// Returns an array whose first element is the main value, or ulong.MaxValue when none
        /// arrived, followed by any _part2, _part3 and later values. error is "Timeout error" if no
        /// callback came within 5 s or the service stopped, and otherwise the decoded error code or
        /// an empty string.
        /// </summary>
        protected ulong[] ReadDataLCI(ushort nad, uint id, out string error)
        {
            ulong result = ulong.MaxValue;
            string errorRes = string.Empty;
            bool resultRetrieved = false;
            bool hasPartsValue = false;
            List<ulong> resPartsList = new List<ulong>();
            error = null;

            TimeSpan TIMEOUT_READ_LCI = TimeSpan.FromSeconds(5);

            // Taken before the services are switched, and released in finally, so concurrent LCI
            // reads cannot interleave their mode changes and callbacks.
            semaphoreRead.Wait();
            try
            {
                SDTLogger.Debug($"Start read by LCI Id={id}");
                // UDS reads run through the subscription service, so the writer is paused and
                // subscription resumed first.
                _writeService.Pause();

                _subscriptionService.Resume();

                _subscriptionService.RequestUDSAsync(_requestType, (uint)nad, id, (type,values) =>
                {
                    SDTLogger.Debug($"Recieved result for nad={nad} param={id}");
                    //implementation for one parameter request
                    if (values.Count == 1)
                    {
                        var kvp = values.FirstOrDefault();
                        var sendResult = kvp.Value;
                        if (sendResult != null && sendResult.ToString() != "N/A")
                            result = (ulong)sendResult;
                        else
                            errorRes = CommunicationResultEnum.N_A.ToString();
                    }
                    //implementation for parameters list
                    else if (values.Count > 1)
                    {
                        //find _errorCode value
                        var kvp = values.FirstOrDefault(x => x.Key.Contains("_errorCode"));
                        // A missing _errorCode entry compares equal to the default pair, leaving
                        // the error empty.
                        if(kvp.Equals(default(KeyValuePair<string, object>)))
                            errorRes = string.Empty;
                        else
                        {
                            //try decode the error
                            var err = string.Empty;
                            var errValue = (ulong)kvp.Value;
                            // Codes below 16 are named through CommunicationResultEnum, and higher
                            // codes through NegativeResponseCodes.
                            if (errValue < 16)
                                err = ((CommunicationResultEnum)errValue).ToString();
                            else
                                err = ((NegativeResponseCodes)errValue).ToString();

                            errorRes = err;
                        }
                        //find single value
                        var filtered = values.Where(x => !x.Key.Contains("_part") && !x.Key.Contains("_errorCode") && x.Key.Contains(id.ToString())).ToList();
                        if (filtered.Count == 1)
                        {
                            kvp = filtered[0];
                            if (kvp.Value.ToString() != "N/A")
                                result = (ulong)filtered[0].Value;
                        }
                        //find parts value
                        kvp = values.FirstOrDefault(x => x.Key.EndsWith("_part2"));
                        // Parts are collected in order starting at _part2 and stop at the first
                        // missing index. Keys X_part2, X_part3 and X_part5 yield only the part2
                        // and part3 values.
                        for (int i = 3; !kvp.Equals(default(KeyValuePair<string, object>)); i++)
                        {
                            hasPartsValue = true;
                            resPartsList.Add((ulong)kvp.Value);
                            kvp = values.FirstOrDefault(x => x.Key.EndsWith($"_part{i}"));
                        }
                    }


                    resultRetrieved = true;
                });

                    DateTime startTime = DateTime.UtcNow;
                    // Polls every 50 ms until the callback sets the flag, 5 s pass, or the service
                    // stops.
                    while (!resultRetrieved &&
                           (DateTime.UtcNow - startTime < TIMEOUT_READ_LCI) &&
                           IsStarted)
                    {
                        Thread.Sleep(50);
                    }
            }
            finally
            {
                semaphoreRead.Release();
            }

            if (!resultRetrieved)
            {
                error = "Timeout error";
                SDTLogger.Debug($"ReadDataLCI: timeout getting result Id={id}; IsStarted={IsStarted}");
            }
            else
                error = errorRes;

            ulong[] resultList = new[] {result};
            if (hasPartsValue)
            {
                resultList = resultList.Concat(resPartsList).ToArray();
            }

            return resultList;
        }

        /// <summary>
        /// Behaves like the other overload, but the error entry is matched on the full NID, NAD and
        /// parameter key. The main value is the first key that is neither a part nor an error
        /// entry, with no check on the id.
        /// </summary>
        protected ulong[] ReadDataLCI(ushort nid, ushort nad, uint id, out string error)
        {
            ulong result = ulong.MaxValue;
            string errorRes = string.Empty;
            bool resultRetrieved = false;
            bool hasPartsValue = false;
            List<ulong> resPartsList = new List<ulong>();
            error = null;

            TimeSpan TIMEOUT_READ_LCI = TimeSpan.FromSeconds(5);

            semaphoreRead.Wait();
            try
            {
                SDTLogger.Debug($"Start read by LCI Id={id}");
                _writeService.Pause();

                _subscriptionService.Resume();

                _subscriptionService.RequestUDSAsync(_requestType, (uint)nid, (uint)nad, id, (type, values) =>
                {
                    SDTLogger.Debug($"Recieved result for nid={nid} nad={nad} param={id}");

                    var kvp = values.FirstOrDefault(x => x.Key.Contains($"NID#{nid}.NAD#{nad}.ParamId#{id}_errorCode"));
                    if (kvp.Equals(default(KeyValuePair<string, object>)))
                        errorRes = string.Empty;
                    else
                    {
                        //try decode the error
                        var errValue = (ulong)kvp.Value;
                        if (errValue < 16)
                            errorRes = ((CommunicationResultEnum)errValue).ToString();
                        else
                            errorRes = ((NegativeResponseCodes)errValue).ToString();
                    }

                    //find single value
                    kvp = values.FirstOrDefault(x => !x.Key.Contains("_part") && !x.Key.Contains("_errorCode"));
                    // When no such key exists, the default pair has a null value, so the result
                    // stays ulong.MaxValue.
                    var sendResult = kvp.Value;
                    if (sendResult != null && sendResult.ToString() != "N/A")
                        result = (ulong)sendResult;

                    //find parts value
                    kvp = values.FirstOrDefault(x => x.Key.EndsWith("_part2"));
                    for (int i = 3; !kvp.Equals(default(KeyValuePair<string, object>)); i++)
                    {
                        hasPartsValue = true;
                        resPartsList.Add((ulong)kvp.Value);
                        kvp = values.FirstOrDefault(x => x.Key.EndsWith($"_part{i}"));
                    }

                    resultRetrieved = true;
                });

                DateTime startTime = DateTime.UtcNow;
                while (!resultRetrieved &&
                       (DateTime.UtcNow - startTime < TIMEOUT_READ_LCI) &&
                       IsStarted)
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                semaphoreRead.Release();
            }

            if (!resultRetrieved)
            {
                error = "Timeout error";
                SDTLogger.Debug($"ReadDataLCI: timeout getting result Id={id}; IsStarted={IsStarted}");
            }
            else
                error = errorRes;

            ulong[] resultList = new[] { result };
            if (hasPartsValue)
            {
                resultList = resultList.Concat(resPartsList).ToArray();
            }

            return resultList;
        }

        /// <summary>
        /// Merges the replies of every chunk into one dictionary keyed by the returned names. error
        /// is "Timeout error" if not every chunk answered in time, and the entries received so far
        /// are still returned.
        /// </summary>
        protected Dictionary<string, object> ReadDataListLCI(string[] parameters, out string error)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            bool resultRetrieved = false;
            error = "";

            double TIMEOUT_READ_LIST_LCI_SEC = 7;

            // The timeout grows with the list length. Up to 10 names wait 7 s, 11 to 49 wait 15 s,
            // 50 to 99 wait 30 s, 100 to 149 wait 50 s and 150 or more wait 80 s.
            if (parameters.Length > 10 && parameters.Length < 50)
                TIMEOUT_READ_LIST_LCI_SEC = 15;
            else if (parameters.Length >= 50 && parameters.Length < 100)
                TIMEOUT_READ_LIST_LCI_SEC = 30;
            else if (parameters.Length >= 100 && parameters.Length < 150)
                TIMEOUT_READ_LIST_LCI_SEC = 50;
            else if (parameters.Length >= 150)
                TIMEOUT_READ_LIST_LCI_SEC = 80;

            TimeSpan TIMEOUT_READ_LIST_LCI = TimeSpan.FromSeconds(TIMEOUT_READ_LIST_LCI_SEC);

            _writeService.Pause();
            _subscriptionService.Resume();

            // Requests go out in chunks of at most 50 names, so 120 names become chunks of 50, 50
            // and 20, with a 50 s timeout. An empty array makes no chunks, and the loop below then
            // waits the full 7 s.
            var chunks = parameters.Chunk(50);
            SDTLogger.Debug($"Start read list by LCI chanks size = {50}, chanks count = {chunks.Count()}");

            int read_result_count = 0;
            foreach (var item in chunks)
            {
                _subscriptionService.RequestUDSListAsync(_requestType, item, (type, values) =>
                {
                    read_result_count++;
                    // Each chunk's entries are appended through ToDictionary, which throws on a
                    // key already present, so key names must be unique across chunks.
                    result = result.Concat(values).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                    UpdateProgress(read_result_count, chunks.Count());

                    // Done only once the callback count equals the number of chunks.
                    if (read_result_count == chunks.Count())
                        resultRetrieved = true;
                });

            }

            DateTime startTime = DateTime.UtcNow;
            while (
                    !resultRetrieved &&
                   (DateTime.UtcNow - startTime < TIMEOUT_READ_LIST_LCI) &&
                   IsStarted
                   )
            {
                Thread.Sleep(50);
            }

            if (!resultRetrieved)
            {
                error = "Timeout error";
                SDTLogger.Debug($"ReadDataLCI: timeout getting result for list of parameters {parameters.Length} timeout = {TIMEOUT_READ_LIST_LCI_SEC}sec; IsStarted={IsStarted}");
            }
            return result;
        }

        /// <summary>
        /// Calculate progress point for single parameter from LCI list read progress 
        /// </summary>
        /// <param name="itemIndex">number of chunk on progress</param>
        /// <param name="count">overall chunks count</param>
        public void UpdateProgress(int itemIndex, int count)
        {
            // For example, chunk 2 of 3 reports 66, because the cast truncates 66.67.
            OneShotReadProgress?.Invoke((int)(itemIndex * 100d / count));
        }

        /// <summary>
        /// Reads one register by command and returns its decoded value with error set to null, or 0
        /// with error naming the failure status, the send failure or a register mismatch. The flow
        /// is send, request the response, then loop. The loop re-polls while the device reports in
        /// progress (for up to 10 s after the last send) and resends on rejection or a wrong
        /// register until the attempt limit. It ends on a match, on a pause longer than 2 s, or on
        /// a 3.5 s silence.
        /// </summary>
        protected ulong ReadDataExtendedOpenBus(ushort command, uint id, byte size, out string error)
        {
            SDTLogger.Debug($"Start read Id={id}");
            DateTime send;
            SendCommandResponse response;
            int attempts;
            lock (_commandResponseLocker)
            {
                // Reset
                _commandResponse_status = ResponseState.IN_PROGRESS;
                _commandResponse_register = 0;
                _commandResponse_value = 0;
                // The size is stored before sending so the callback can decode the value width
                // correctly.
                _currentReadSize = size;
            }

            // Send
            send = DateTime.UtcNow;
            // skipWaitForResponse is true because the result is fetched through the response
            // registers, not by the write service.
            response = _sendCommand(command, id, size, true);
            if (response == SendCommandResponse.SetFailed)
            {
                SDTLogger.Debug($"Send command error {response.ToString()} registerId={id} size={size}");
                // Resend
                send = DateTime.UtcNow;
                response = _sendCommand(command, id, size, true);
                if (response == SendCommandResponse.SetFailed)
                {
                    SDTLogger.Debug($"Second try send command error {response.ToString()} registerId={id} size={size}");
                    error = response.ToString();
                    // Returns 0 after two failed sends without polling, so 0 is only meaningful
                    // together with a null error.
                    return 0;
                }
            }
            
            _readResponse();

            // Wait for response
            _waitHandle.WaitOne(RESPONSE_WAIT_TIMEOUT);


            attempts = 0;
            while (IsStarted)
            {
                // Check if SDK is paused - If so wait until resumed
                if (!_pauseWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                {
                    SDTLogger.Debug($"Read register {id} timeout.");
                    break;
                }
                lock (_commandResponseLocker)
                {
                    if (_commandResponse_status != ResponseState.IN_PROGRESS)
                    {
                        if (_commandResponse_status == ResponseState.DONE_OR_DATA_READY)
                        {
                            if (id == _commandResponse_register)
                            {
                                break;
                            }
                            else
                            {
                                // Counting example: after two mismatches attempts reaches 2, so a
                                // third mismatch stops with the mismatch error.
                                if (attempts >= READ_REGISTER_ATTEMPTS)
                                {
                                    SDTLogger.Debug($"Read register {id} reached READ_REGISTER_ATTEMPTS={READ_REGISTER_ATTEMPTS} limit");
                                    break;
                                }
                                SDTLogger.Debug($"Read register {id} received response for register {_commandResponse_register}. Trying to resend command");
                                // A resend after a mismatched register resets the 10 s window and
                                // uses up a retry attempt.
                                send = DateTime.UtcNow;
                                response = _sendCommand(command, id, size, true);
                                _readResponse();
                                attempts++;
                            }
                        }
                        else
                        {
                            // Rejected or unsupported replies are resent without moving the send
                            // time, so they share the original 10 s window.
                            if (attempts < READ_REGISTER_ATTEMPTS)
                            {
                                SDTLogger.Debug($"Read register {id} error {_commandResponse_status} received register number {_commandResponse_register} [{attempts} attempt]. Trying to resend command");
                                response = _sendCommand(command, id, size, true);
                                _readResponse();
                                attempts++;
                            }
                            else
                            {
                                SDTLogger.Debug($"Read register {id} reached READ_REGISTER_ATTEMPTS={READ_REGISTER_ATTEMPTS} limit");
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Still in progress, so the response registers are polled again without
                        // resending the command.
                        if (DateTime.UtcNow - send < TimeSpan.FromSeconds(10))
                        {
                            _readResponse();
                        }
                        else
                        {
                            SDTLogger.Debug($"Read register {id} timeout.");
                            break;
                        }
                    }
                }
                SDTLogger.Debug($"Read in progress registerId={id}");
                // If no callback arrives within 3.5 s, the read is marked Canceled so the final
                // check returns an error.
                if (!_waitHandle.WaitOne(RESPONSE_WAIT_TIMEOUT))
                {
                    SDTLogger.Debug($"Cancel Read registerId={id}");
                    _commandResponse_status = ResponseState.Canceled;
                    break;
                }
            }

            lock (_commandResponseLocker)
            {
                // Any status other than done, including in-progress left by a pause break or a 10
                // s timeout, becomes the error text.
                if (_commandResponse_status != ResponseState.DONE_OR_DATA_READY)
                {
                    SDTLogger.Debug($"Read error {_commandResponse_status} 16 bit registerId={id}");
                    error = _commandResponse_status.ToString();
                    return 0;
                }
                else if (id == _commandResponse_register)
                {
                    SDTLogger.Debug($"Read done 16 bit registerId={id}, Value={_commandResponse_value}");
                    error = null;
                    return _commandResponse_value;
                }
                else
                {
                    string errorTxt = $"16 bit register {id} read " +
                        $"Unknown error: expected register number is {id} but got response for register number {_commandResponse_register}";
                    SDTLogger.Debug(errorTxt);
                    error = errorTxt;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reads a 32-bit value from two consecutive 16-bit registers, where regNum holds the high
        /// half and regNum + 1 the low half. For example, 0x1234 and 0x5678 give 0x12345678. The
        /// second register is read only if the first succeeded, and any error returns 0 with that
        /// register's error.
        /// </summary>
        protected uint OldInterfaceReadData(ushort command, uint regNum, byte size, out string error)
        {
            string error1;
            uint data1 = 0;
            uint data2 = 0;

            data1 = (uint)ReadDataExtendedOpenBus(command, regNum, size, out error1);
            
            if (error1 == null)
            {
                data2 = (uint)ReadDataExtendedOpenBus(command, regNum + 1, size, out error1);
            }
            if (error1 == null)
            {
                uint ret = data1 << 16;
                ret |= data2;
                SDTLogger.Debug($"Read done {32} bit [MSB] registerIds[{regNum}]={data1}, [LSB] registerIds[{regNum + 1}]={data2}, Value={ret}");
                error = null;
                return ret;
            }
            else
            {
                error = error1;
                return 0;
            }
        }


        /// <summary>
        /// Reverses the byte order of a 32-bit value, so 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint SwapEndianness(uint value)
        {
            var b1 = (value >> 0) & 0xff;
            var b2 = (value >> 8) & 0xff;
            var b3 = (value >> 16) & 0xff;
            var b4 = (value >> 24) & 0xff;

            return (((b1 << 24) | (b2 << 16) | (b3 << 8) | (b4 << 0)));
        }

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            // Both services are resolved here and used by every read, so reads before
            // initialization have no services to work with.
            _subscriptionService = serviceLocator.GetService<SubscriptionService<U, D>>();
            _writeService = serviceLocator.GetService<COWriteService>();
        }

        /// <summary>
        /// Stops any data read in progress and drops queued subscription requests. Pending LCI
        /// waits then run until their timeout.
        /// </summary>
        public void CancelRequest()
        {
            _subscriptionService.BreakReadData();
            _subscriptionService.RemoveAllRequests();
        }

        /// <summary>
        /// Opening the pause gate lets the register read loop proceed after a restart.
        /// </summary>
        protected override void OnStarted()
        {
            _subscriptionService.Start();
            _writeService.Start();
            _pauseWaitHandle.Set();
        }

        /// <summary>
        /// Setting the pause gate releases a read loop blocked on it so it can see the stopped
        /// state. The catch covers a gate already disposed.
        /// </summary>
        protected override void OnStopped()
        {
            _subscriptionService.Stop();
            _writeService.Stop();

            try
            {
                _pauseWaitHandle.Set();
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Closing the gate makes a running register read wait at most 2 s and then end.
        /// </summary>
        protected override void OnPaused()
        {
            _subscriptionService.Pause();
            _writeService.Pause();
            _pauseWaitHandle.Reset();
        }

        /// <summary>
        /// Only the writer is resumed here. Subscription is resumed by the read paths when they
        /// need it.
        /// </summary>
        protected override void OnResumed()
        {
            _writeService.Resume(); 
            _pauseWaitHandle.Set();
        }

        /// <summary>
        /// After closing the response event, the pause gate is set so that no waiter stays blocked,
        /// and an already-disposed gate is ignored.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_waitHandle != null)
            {
                _waitHandle.Close();
            };
            try
            {
                _pauseWaitHandle.Set();
            }
            catch (ObjectDisposedException) { };
        }
    }
}
