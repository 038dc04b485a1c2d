/*
 * Reads device registers and parameters through two services obtained at initialization: a
 * subscription service that requests register values and a write service that sends commands to
 * the device. A register read pauses subscription, sends a command through the write service and
 * then asks for a one-shot read of the command-response registers. That read's callback decodes
 * the status, register number and value into shared fields under a lock and signals an
 * AutoResetEvent, which the reading thread waits on while it resends or re-requests as needed. LCI
 * reads instead issue UDS requests through the subscription service and poll, every 50 ms, a flag
 * that the callback sets, until a timeout or until the service stops. Pause, resume and stop are
 * passed on to both services and to a manual-reset event, which blocks the register read loop
 * while the service is paused.
 */
using GlobalCommunication;
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommunicationResultEnum = GlobalCommunication.CommunicationResultEnum;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    /// <summary>
    /// Provides a base implementation for reading device registers.
    /// </summary>
    public abstract class RegisterReader<U, D> : Core.Service where U : struct, IConvertible where D : struct, IConvertible
    {
        /// <summary>
        /// Raised through UpdateProgress after each chunk callback in ReadDataListLCI, with a whole
        /// percentage from 0 to 100.
        /// </summary>
        public event Action<int> OneShotReadProgress;

        /// <summary>
        /// Number of resends allowed in ReadDataExtendedOpenBus after a non-DONE status, so a
        /// rejected command is resent at most twice before the loop gives up.
        /// </summary>
        private const int READ_REGISTER_ATTEMPTS = 2;

        /// <summary>
        /// Assigned only in OnInitialized, together with _writeService, so every read and lifecycle
        /// method depends on that call having run first.
        /// </summary>
        private Subscription.SubscriptionService<U, D> _subscriptionService;
        private COWriteService _writeService;

        /// <summary>
        /// Guards the three _commandResponse_ fields and _currentReadSize, which the response
        /// callback writes and ReadDataExtendedOpenBus resets and reads.
        /// </summary>
        private readonly object _commandResponseLocker = new object();
        /// <summary>
        /// Decoded from bits 14–15 of the command-response register; IN_PROGRESS means no answer
        /// has arrived yet for the current read.
        /// </summary>
        private ResponseState _commandResponse_status = ResponseState.IN_PROGRESS;
        private uint _commandResponse_register = 0;
        private ulong _commandResponse_value = 0;
        /// <summary>
        /// Lets only one single-parameter LCI read run at a time across both ReadDataLCI overloads;
        /// ReadDataListLCI does not take it.
        /// </summary>
        private readonly SemaphoreSlim semaphoreRead = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Byte count of the read in progress, which the callback uses to pick how the raw response
        /// is byte-swapped and shifted.
        /// </summary>
        private byte _currentReadSize = 0;
        /// <summary>
        /// Chosen in the constructor from the framework interface and passed with every one-shot
        /// and UDS request.
        /// </summary>
        private U _requestType;
        private string[] _requestRegisterNames;

        private const byte DefaultChannelNumber = 5;

        /// <summary>
        /// Milliseconds that the register read waits for each response signal before it cancels.
        /// </summary>
        private const int RESPONSE_WAIT_TIMEOUT = 3500;
        /// <summary>
        /// Set once per response callback; being auto-reset, each successful wait uses up exactly
        /// one signal.
        /// </summary>
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Signalled while running and reset in OnPaused, so the register read loop waits here
        /// while the service is paused.
        /// </summary>
        protected ManualResetEvent _pauseWaitHandle = new ManualResetEvent(true);

        /// <summary>
        /// Values 0–3 match the two-bit status field; Canceled (4) cannot come from that field and
        /// is set only by the read loop when a wait times out.
        /// </summary>
        private enum ResponseState : int
        {
            IN_PROGRESS = 0,
            DONE_OR_DATA_READY = 1,
            REQUEST_REJECTED = 2,
            UNSUPPORTED_COMMAND = 3,
            Canceled = 4
        }

        /// <summary>
        /// These names are parsed case-insensitively into members of U and D, so both enums must
        /// define members with matching names.
        /// </summary>
        private enum ResponseType: int
        {
            CommandResponse,
            OldCommandResponse,
            CommandsResponseInfo,
            ResponseValue,
            ResponseValue2,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterReader"/> class.
        /// </summary>
        protected RegisterReader()
        {
            // Enum.Parse throws if U has no member with the chosen name.
            if (SDTGlobal.FrameworkInterface == Common.FrameworkInterfaceType.New)
                _requestType = (U)Enum.Parse(typeof(U), ResponseType.CommandResponse.ToString(), true);
            else
                _requestType = (U)Enum.Parse(typeof(U), ResponseType.OldCommandResponse.ToString(), true);
            // The register names bound to the request type form the set that _readResponse asks
            // for on every one-shot request.
            _requestRegisterNames = BindingsRegistry<U>.GetInstance().GetBinding(_requestType);
        }

        /// <summary>
        /// Maps a ResponseType to the D member of the same name, which serves as the key into the
        /// converted value dictionary.
        /// </summary>
        private D ConvertToDataType(ResponseType type) => (D)Enum.Parse(typeof(D), type.ToString(), true);

        private void _openbusProvider_CommandResponseReady(U type, Dictionary<string, object> values)
        {
            lock (_commandResponseLocker)
            {
                RequestDataReadyArgs<U, D> asRequestDataReadyArgs = Types.DataConverter.Convert(type, values);
                var asUintValues = asRequestDataReadyArgs.UintValues;


                uint commandRegisterValue = asUintValues[ConvertToDataType(ResponseType.CommandResponse)];
                // Example: a register value of 0x4000 gives (0x4000 >> 14) & 3 = 1,
                // DONE_OR_DATA_READY; 0x8000 gives 2, REQUEST_REJECTED.
                _commandResponse_status = (ResponseState)((commandRegisterValue >> 14) & 0x3);
                Trace.WriteLine($"Command response: {_commandResponse_status}");
                // Register number and value are updated only for a DONE status; for other statuses
                // they keep the zeros set when the read began.
                if (_commandResponse_status == ResponseState.DONE_OR_DATA_READY)
                {
                    uint responseValue = asUintValues[ConvertToDataType(ResponseType.ResponseValue)];

                    switch (SDTGlobal.FrameworkInterface)
                    {
                        case Common.FrameworkInterfaceType.New:

                            // Under the new interface the register number comes from its own
                            // response register, not from the value.
                            _commandResponse_register = asUintValues[ConvertToDataType(ResponseType.CommandsResponseInfo)];

                            // Sizes 2 and 4 are taken as they are; every other size is
                            // byte-swapped first and then shifted down to its width.
                            if (_currentReadSize == 2 || _currentReadSize == 4)
                                _commandResponse_value = responseValue;
                            else
                            {
                                // Example: for size 1, a raw 0x000000AB swaps to 0xAB000000 and >>
                                // 24 gives 0xAB; for size 3, 0x00CCBBAA swaps to 0xAABBCC00 and >>
                                // 8 gives 0xAABBCC.
                                responseValue = SwapEndianness(responseValue);
                                if (_currentReadSize > 4)
                                {
                                    // For sizes above 4, the swapped first value becomes the high
                                    // 32 bits and the swapped second value the low 32 bits; for
                                    // example 0x11223344 and 0x55667788 give 0x1122334455667788.
                                    ulong responseValue1 = SwapEndianness(asUintValues[ConvertToDataType(ResponseType.ResponseValue2)]);
                                    ulong res = (((ulong)responseValue << 32) & 0xFFFFFFFF00000000);
                                    _commandResponse_value = (res | (responseValue1));
                                }
                                else if (_currentReadSize == 3)
                                    _commandResponse_value = responseValue >> 8;
                                else if (_currentReadSize == 1)
                                    _commandResponse_value = responseValue >> 24;
                            }
                            break;

                        case Common.FrameworkInterfaceType.Old:
                            // The old interface packs both parts into one value: 0x12340056 gives
                            // register 0x56 and value 0x1234.
                            _commandResponse_register = responseValue & 0xFFFF;
                            _commandResponse_value = (ushort)(responseValue >> 16);
                            break;
                    }
                }
            }
            // Signalled outside the lock and for every status, so the waiting loop wakes up and
            // checks the new state even after a rejection.
            _waitHandle.Set();
        }

        /// <summary>
        /// Turns subscription requests back on for LCI use, pausing the write service first so that
        /// only one of the two is active.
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
        /// Sends one UDS request for a node address and parameter id and waits up to 5 s for its
        /// callback. It returns an array whose first element is the main value, ulong.MaxValue if
        /// none arrived, followed by any _part2, _part3 and later values in order. The error is
        /// "Timeout error" when no callback came in time; otherwise it is the text the callback
        /// set, or an empty string.
        /// </summary>
        protected ulong[] ReadDataLCI(ushort nad, uint id, out string error)
        {
            error = null;

            ulong result = ulong.MaxValue;
            string errorRes = String.Empty;
            TimeSpan waitingTimeout = TimeSpan.FromSeconds(5);

            bool resultRetrieved = false;
            bool hasPartsValue = false;

            List<ulong> resPartsList = new List<ulong>();

            // Held across both the request and the wait, and released in finally even if the
            // request throws.
            semaphoreRead.Wait();

            try
            {
                SDTLogger.Debug($"Start read by LCI Id={id}");

                // Uses the reverse of _sendCommand's order, so the write service is idle while the
                // subscription service carries the UDS request.
                _writeService.Pause();

                _subscriptionService.Resume();

                _subscriptionService.RequestUDSAsync(_requestType, (uint)nad, id, (type, values) =>
                {
                    SDTLogger.Debug($"Recieved result for nad={nad} param={id}");

                    // A single entry is the parameter itself; a null or "N/A" value is reported as
                    // no_data, and the result stays ulong.MaxValue.
                    if (values.Count == 1)
                    {
                        var firstValue = values.FirstOrDefault();

                        var valObj = firstValue.Value;

                        if (valObj != null && !valObj.ToString().Equals("N/A"))
                        {
                            result = (ulong)valObj;
                        }
                        else
                        {
                            errorRes = CommunicationResultEnum.no_data.ToString();
                        }
                    }
                    else if (values.Count > 1)
                    {
                        // With several entries, the error code is looked for by key; a default
                        // KeyValuePair means no key matched.
                        var errorParam = values.FirstOrDefault(x => x.Key.Contains("_errorCode"));

                        if (errorParam.Equals(default(KeyValuePair<string, object>)))
                        {
                            errorRes = String.Empty;
                        }
                        else
                        {
                            errorRes = String.Empty;
                            ulong errorCode = (ulong)errorParam.Value;

                            // Codes below 16 are named through CommunicationResultEnum and larger
                            // ones through NegativeResponseCodes; for example, 0x31 (49) goes to
                            // the second enum.
                            if (errorCode < 16)
                                errorRes = ((CommunicationResultEnum)errorCode).ToString();
                            else
                                errorRes = ((NegativeResponseCodes)errorCode).ToString();
                        }

                        // The main value is the entry whose key names the id and is neither a part
                        // nor an error code; if zero or several keys match, the result stays
                        // ulong.MaxValue.
                        var parSimpleVal = values.Where(x => !x.Key.Contains("_part") && !x.Key.Contains("_errorCode") && x.Key.Contains(id.ToString())).ToList();

                        if (parSimpleVal.Count == 1 && parSimpleVal[0].Value.ToString() != "N/A")
                        {
                            result = (ulong)parSimpleVal[0].Value;
                        }

                        // Parts are collected from _part2 upwards and stop at the first missing
                        // index, so keys _part2, _part3 and _part5 yield only the values of parts
                        // 2 and 3.
                        var firstPartValue = values.FirstOrDefault(x => x.Key.EndsWith("_part2"));

                        for (int i = 2; !firstPartValue.Equals(default(KeyValuePair<string, object>)); i++, firstPartValue = values.FirstOrDefault(x => x.Key.EndsWith($"_part{i}")))
                        {
                            hasPartsValue = true;
                            resPartsList.Add((ulong)firstPartValue.Value);
                        }
                    }

                    // Set only after the result, error and parts have been filled in by this
                    // callback.
                    resultRetrieved = true;
                });

                DateTime startedTime = DateTime.UtcNow;

                // Stops early if the service stops; that case is then reported the same way as a
                // timeout.
                while (!resultRetrieved && DateTime.UtcNow - startedTime < waitingTimeout && IsStarted)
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
            {
                error = errorRes;
            }

            // The main value always takes index 0, and it is ulong.MaxValue after a timeout or
            // when no value came back.
            var res = new ulong[] { result };

            if (hasPartsValue)
                res = res.Concat(resPartsList).ToArray();

            return res;
        }

        /// <summary>
        /// Works like the other overload, but the request is addressed by nid and nad, and the
        /// error code is found through the full NID#.NAD#.ParamId# key. The main value is simply
        /// the first key that is neither a part nor an error code.
        /// </summary>
        protected ulong[] ReadDataLCI(ushort nid, ushort nad, uint id, out string error)
        {
            error = null;

            ulong result = ulong.MaxValue;
            string errorRes = String.Empty;
            TimeSpan waitingTimeout = TimeSpan.FromSeconds(5);

            bool resultRetrieved = false;
            bool hasPartsValue = false;

            List<ulong> resPartsList = new List<ulong>();

            semaphoreRead.Wait();

            try
            {
                SDTLogger.Debug($"Start read by LCI Id={id}");

                _writeService.Pause();

                _subscriptionService.Resume();

                _subscriptionService.RequestUDSAsync(_requestType, (uint)nid, (uint)nad, id, (type, values) =>
                {
                    SDTLogger.Debug($"Recieved result for nid={nid} nad={nad} param={id}");

                    var errorParam = values.FirstOrDefault(x => x.Key.Contains($"NID#{nid}.NAD#{nad}.ParamId#{id}_errorCode"));


                    if (errorParam.Equals(default(KeyValuePair<string, object>)))
                    {
                        errorRes = String.Empty;
                    }
                    else
                    {
                        ulong errorCode = (ulong)errorParam.Value;

                        if (errorCode < 16)
                            errorRes = ((CommunicationResultEnum)errorCode).ToString();
                        else
                            errorRes = ((NegativeResponseCodes)errorCode).ToString();
                    }

                    // If values is empty, the default KeyValuePair has a null Value, so the result
                    // stays ulong.MaxValue and no error is reported.
                    var parValue = values.FirstOrDefault(x => !x.Key.Contains("_part") && !x.Key.Contains("_errorCode"));

                    var valObj = parValue.Value;

                    if (valObj != null && !valObj.ToString().Equals("N/A"))
                    {
                        result = (ulong)valObj;
                    }

                    var firstPartValue = values.FirstOrDefault(x => x.Key.EndsWith("_part2"));

                    for (int i = 2; !firstPartValue.Equals(default(KeyValuePair<string, object>)); i++, firstPartValue = values.FirstOrDefault(x => x.Key.EndsWith($"_part{i}")))
                    {
                        hasPartsValue = true;
                        resPartsList.Add((ulong)firstPartValue.Value);
                    }

                    resultRetrieved = true;
                });

                DateTime startedTime = DateTime.UtcNow;

                while (!resultRetrieved && DateTime.UtcNow - startedTime < waitingTimeout && IsStarted)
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
            {
                error = errorRes;
            }

            var res = new ulong[] { result };
            if (hasPartsValue)
                res = res.Concat(resPartsList).ToArray();

            return res;
        }

        /// <summary>
        /// Requests the parameters in chunks of 50 and merges each chunk's callback values into one
        /// dictionary. The read counts as complete when the number of callbacks equals the number
        /// of chunks.
        /// </summary>
        protected Dictionary<string, object> ReadDataListLCI(string[] parameters, out string error)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            bool resultRetrieved = false;

            error = "";
            double LCIWaitTime = 7;
            // Timeout by count: up to 10 gives 7 s, 11–49 gives 15 s, 50–99 gives 30 s, 100–149
            // gives 50 s, and 150 or more gives 80 s. For example, 120 parameters give 50 s and
            // three chunks of 50, 50 and 20.
            if (parameters.Length > 10 && parameters.Length < 50)
                LCIWaitTime = 15;
            else if (parameters.Length >= 50 && parameters.Length < 100)
                LCIWaitTime = 30;
            else if (parameters.Length >= 100 && parameters.Length < 150)
                LCIWaitTime = 50;
            else if (parameters.Length >= 150)
                LCIWaitTime = 80;


            TimeSpan waitingTimeout = TimeSpan.FromSeconds(LCIWaitTime);

            _writeService.Pause();

            _subscriptionService.Resume();

            var chunks = parameters.Chunk(50);

            SDTLogger.Debug($"Start read list by LCI chanks size = {50}, chanks count = {chunks.Count()}");

            int chunkIndex = 0;

            foreach (var chunk in chunks)
            {
                _subscriptionService.RequestUDSListAsync(_requestType, chunk, (type, values) =>
                {
                    chunkIndex++;
                    // Rebuilds the dictionary on each callback; a key already in the result makes
                    // ToDictionary throw inside the callback.
                    result = result.Concat(values).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                    UpdateProgress(chunkIndex, chunks.Count());
                    // With an empty parameter array there are no chunks and no callbacks, so the
                    // wait runs the full 7 s and ends as "Timeout error".
                    if (chunkIndex == chunks.Count())
                        resultRetrieved = true;
                });
            }

            DateTime startedTime = DateTime.UtcNow;

            while (!resultRetrieved && DateTime.UtcNow - startedTime < waitingTimeout && IsStarted)
            {
                Thread.Sleep(50);
            }


            // On timeout the dictionary still holds whatever chunks had already arrived.
            if (!resultRetrieved)
            {
                error = "Timeout error";

                SDTLogger.Debug($"ReadDataLCI: timeout getting result for list of parameters {parameters.Length} timeout = {LCIWaitTime}sec; IsStarted={IsStarted}");
            }

            return result;
        }
        /// <summary>
        /// Example: chunk 2 of 3 gives 2 * 100.0 / 3 = 66.67, which truncates to 66.
        /// </summary>
        public void UpdateProgress(int itemIndex, int count)
        {
            OneShotReadProgress?.Invoke((int)(itemIndex * 100.0 / count));
        }

        /// <summary>
        /// Reads one register by command: it resets the shared state, sends the command (retrying
        /// once if the send fails), requests the response registers, and then loops until the right
        /// register answers, an error limit is hit, or a wait times out. It returns 0 with a
        /// non-null error on failure; since 0 can also be a real value, callers must check the
        /// error.
        /// </summary>
        protected ulong ReadDataExtendedOpenBus(ushort command, uint id, byte size, out string error)
        {
            SDTLogger.Debug($"Start read Id={id}");

            lock (_commandResponseLocker)
            {
                // Reset under the lock so a response left over from an earlier read is not taken
                // as this read's result.
                _commandResponse_status = ResponseState.IN_PROGRESS;
                _commandResponse_register = 0;
                _commandResponse_value = 0;
                _currentReadSize = size;
            }

            var startedTime = DateTime.UtcNow;
            SendCommandResponse responseCode = _sendCommand(command, id, size, true);

            if (responseCode == SendCommandResponse.SetFailed)
            {
                SDTLogger.Debug($"Send command error {responseCode.ToString()} registerId={id} size={size}");

                startedTime = DateTime.UtcNow;
                responseCode = _sendCommand(command, id, size, true);

                if (responseCode == SendCommandResponse.SetFailed)
                {
                    SDTLogger.Debug($"Second try send command error {responseCode.ToString()} registerId={id} size={size}");

                    error = responseCode.ToString();
                    return 0;
                }
            }

            // The outcome of this first wait is not checked; the loop below reads the shared state
            // either way.
            _readResponse();

            _waitHandle.WaitOne(RESPONSE_WAIT_TIMEOUT);

            int readWriteRegAttempts = 0;
            while (IsStarted)
            {
                // Waits up to 2 s while the service is paused, then ends the read.
                if(!_pauseWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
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

                            // A DONE answer for another register triggers a resend that does not
                            // count toward READ_REGISTER_ATTEMPTS, so this can repeat for as long
                            // as responses keep arriving.
                            SDTLogger.Debug($"Read register {id} received response for register {_commandResponse_register}. Trying to resend command");

                            startedTime = DateTime.UtcNow;
                            responseCode = _sendCommand(command, id, size, true);
                            _readResponse();
                        }
                        else
                        {
                            // REQUEST_REJECTED or UNSUPPORTED_COMMAND: the command is resent until
                            // the attempt limit is reached.
                            if (readWriteRegAttempts >= READ_REGISTER_ATTEMPTS)
                            {
                                SDTLogger.Debug($"Read register {id} reached READ_REGISTER_ATTEMPTS={READ_REGISTER_ATTEMPTS} limit");
                                break;
                            }

                            SDTLogger.Debug($"Read register {id} error {_commandResponse_status} received register number {_commandResponse_register} [{readWriteRegAttempts} attempt]. Trying to resend command");
                            responseCode = _sendCommand(command, id, size, true);
                            _readResponse();
                            readWriteRegAttempts++;
                        }
                    }
                    else
                    {
                        // Still IN_PROGRESS: the response registers are requested again until 10 s
                        // have passed since the last send through the retry path.
                        var differenceTime = DateTime.UtcNow - startedTime;
                        if (differenceTime < TimeSpan.FromSeconds(10))
                            _readResponse();
                        else
                        {
                            SDTLogger.Debug($"Read register {id} timeout.");
                            break;
                        }
                    }
                }

                SDTLogger.Debug($"Read in progress registerId={id}");

                // Each pass needs a new callback within 3.5 s, or the read is marked Canceled;
                // that status is written without the lock.
                if (!_waitHandle.WaitOne(RESPONSE_WAIT_TIMEOUT))
                {
                    SDTLogger.Debug($"Cancel Read registerId={id}");
                    _commandResponse_status = ResponseState.Canceled;
                    break;
                }
            }

            lock (_commandResponseLocker)
            {
                // A non-DONE status turns its enum name, such as "REQUEST_REJECTED", into the
                // error text.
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
                    var err = $"16 bit register {id} read Unknown error: expected register number is {id} but got response for register number {_commandResponse_register}";
                    SDTLogger.Debug(err);
                    error = err;
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds a 32-bit value from two consecutive registers, with the first as the high 16 bits
        /// and the second as the low 16 bits. Example: register 100 = 0x0012 and register 101 =
        /// 0x3456 give 0x00123456. The second read is skipped if the first one fails.
        /// </summary>
        protected uint OldInterfaceReadData(ushort command, uint regNum, byte size, out string error)
        {
            string errorReg;
            uint value = 0;
            uint value1 = 0;

            // Casting the ulong result to uint keeps only its low 32 bits.
            uint val = (uint)ReadDataExtendedOpenBus(command, regNum, size, out errorReg);
            value = val;

            if (errorReg == null)
            {
                val = (uint)ReadDataExtendedOpenBus(command, regNum + 1, size, out errorReg);
                value1 = val;
            }

            if (errorReg == null)
            {
                uint v = value << 16;
                v |= value1;

                SDTLogger.Debug($"Read done 32 bit [MSB] registerIds[{regNum}]={value}, [LSB] registerIds[{regNum + 1}]={value1}, Value={v}");
                error = null;
                return v;
            }
            else
            {
                error = errorReg;
                return 0;
            }
        }

        /// <summary>
        /// Reverses the byte order: 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint SwapEndianness(uint value)
        {
            uint byte0 = (value & 0x000000FF);
            uint byte1 = (value & 0x0000FF00) >> 8;
            uint byte2 = (value & 0x00FF0000) >> 16;
            uint byte3 = (value & 0xFF000000) >> 24;

            return (byte0 << 24) | (byte1 << 16) | (byte2 << 8) | (byte3);
        }


        /// <summary>
        /// Pauses subscription and resumes the write service only for the duration of the send.
        /// Afterwards it pauses the write service again and resumes subscription unless this
        /// service itself is paused. The size is passed as arg2.
        /// </summary>
        private SendCommandResponse _sendCommand(ushort command, uint arg1, uint arg2, bool skipWaitForResponse)
        {
            SendCommandResponse responseCode = SendCommandResponse.SetFailed;

            _subscriptionService.Pause();

            _writeService.Resume();

            responseCode = _writeService.SendCommandToDevice(command, arg1, arg2, skipWaitForResponse);

            SDTLogger.Debug($"Send command result: {responseCode}");

            _writeService.Pause();

            if (!IsPaused)
                _subscriptionService.Resume();

            return responseCode;
        }


        /// <summary>
        /// A single-priority one-shot request for the bound response registers, which answers
        /// through _openbusProvider_CommandResponseReady.
        /// </summary>
        private void _readResponse()
        {
            _subscriptionService.RequestRegistersAsync(_requestType, _requestRegisterNames, RequestPriority.Single, _openbusProvider_CommandResponseReady, SDTSubscriptionMode.OneShot);
        }

        /// <summary>
        /// Initializes the specified services.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        /// <param name="dataProvider">The data provider.</param>
        /// <param name="xmlRegistersList">The XML registers list.</param>
        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            _subscriptionService = serviceLocator.GetService<Subscription.SubscriptionService<U, D>>();
            _writeService = serviceLocator.GetService<COWriteService>();
        }

        /// <summary>
        /// Cancels any reading request.
        /// </summary>
        public void CancelRequest()
        {
            _subscriptionService.BreakReadData();
            _subscriptionService.RemoveAllRequests(); 
        }

        /// <summary>
        /// Called when the service started.
        /// </summary>
        protected override void OnStarted()
        {
            _subscriptionService.Start();
            _writeService.Start();
            // Set so that a read loop is not blocked by an earlier pause.
            _pauseWaitHandle.Set();
        }

        /// <summary>
        /// Called when the service stopped.
        /// </summary>
        protected override void OnStopped()
        {
            _subscriptionService.Stop();
            _writeService.Stop();

            try
            {
                // Wakes any read loop waiting on the pause handle; an ObjectDisposedException from
                // a disposed handle is ignored.
                _pauseWaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Called when the service paused.
        /// </summary>
        protected override void OnPaused()
        {
            _subscriptionService.Pause();
            _writeService.Pause();
            // After this reset, a register read in progress waits up to 2 s at the pause check and
            // then gives up.
            _pauseWaitHandle.Reset();
        }

        /// <summary>
        /// Called when the service resumed.
        /// </summary>
        protected override void OnResumed()
        {
            // Only the write service is resumed here; subscription is turned back on by
            // _sendCommand or by the LCI reads.
            _writeService.Resume();
            _pauseWaitHandle.Set();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // Closes the response event and then sets the pause handle so nothing stays blocked on
            // it, ignoring an ObjectDisposedException.
            base.Dispose();
            if (_waitHandle != null)
                _waitHandle.Close();

            try
            {
                _pauseWaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
