/*
 * Sends a command code with two 32-bit arguments and a CRC to the device, and on the register path
 * waits for a status reply. OnInitialized picks the old or new set of command register names by
 * SDTGlobal.FrameworkInterface, resolves the reply register's id and hooks the provider's
 * DataReady event, so it must run before any send. SendCommandToDevice with a name routes by
 * SDTGlobal.CommunicationType. The LCI-style types go to WriteDataLCI, which passes all four
 * values in one provider call. OpenBus goes to the overload that writes the values one register at
 * a time under a lock and then polls for the reply, whose value and wait handle it shares with the
 * DataReady handler.
 */
using GlobalCommunication;
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Logging;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    public class COWriteService: Service
    {
        /// <summary>
        /// Each wait for a reply event lasts up to 500 ms and is repeated up to
        /// READRESPONSE_ATTEMPTS times, so a reply is awaited for at most about 10 × 500 ms = 5 s.
        /// </summary>
        private const int RESPONSE_TIMEOUT = 500;
        private const int READRESPONSE_ATTEMPTS = 10;

        private const string REQUEST_COMMAND = "Commands.RequestCommand";
        private const string REQUEST_ARGUMENT1 = "Commands.RequestArgument1";
        private const string REQUEST_ARGUMENT2 = "Commands.RequestArgument2";
        private const string REQUEST_CRC = "Commands.RequestCRC";
        private const string COMMAND_RESPONSE = "Commands.ResponseCommand";
        /// <summary>
        /// The OldCommands names replace the Commands names when SDTGlobal.FrameworkInterface is
        /// Old; both sets name four request registers and one reply register.
        /// </summary>
        private const string OLDREQUEST_COMMAND = "OldCommands.RequestCommand";
        private const string OLDREQUEST_ARGUMENT1 = "OldCommands.RequestArgument1";
        private const string OLDREQUEST_ARGUMENT2 = "OldCommands.RequestArgument2";
        private const string OLDREQUEST_CRC = "OldCommands.RequestCRC";
        private const string OLDCOMMAND_RESPONSE = "OldCommands.ResponseCommand";
        private IDataProvider? _dataProvider;
        private Xml.XmlRegistersList? _registersList;

        /// <summary>
        /// Provider id of the reply register, the first id listed for its name. DataReady batches
        /// are searched for this key, and it is the only subscription parameter while a reply is
        /// awaited.
        /// </summary>
        string? _responseCmdStr;
        /// <summary>
        /// Held for a whole register-path command, so the writes and reply waits of two callers
        /// never interleave and commandResponse belongs to one command at a time.
        /// </summary>
        readonly object _sendCommandLocker = new object();
        AutoResetEvent? _waitHandle;
        /// <summary>
        /// Last reply value, written by the DataReady handler and read by the polling loop in
        /// SendCommandToDevice.
        /// </summary>
        private uint commandResponse;
        /// <summary>
        /// Register names set in OnInitialized from the old or new set; they stay null until then.
        /// </summary>
        private string? _requestCommand;
        private string? _requestArgument1;
        private string? _requestArgument2;
        private string? _requestCrc;
        private string? _responseCommand;

        public COWriteService()
        {
            _waitHandle = new AutoResetEvent(false);
        }

        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, Xml.XmlRegistersList xmlRegistersList)
        {
            switch (SDTGlobal.FrameworkInterface)
            {
            case FrameworkInterfaceType.Old:
                _requestCommand = OLDREQUEST_COMMAND;
                _requestArgument1 = OLDREQUEST_ARGUMENT1;
                _requestArgument2 = OLDREQUEST_ARGUMENT2;
                _requestCrc = OLDREQUEST_CRC;
                _responseCommand = OLDCOMMAND_RESPONSE;
                break;
            case FrameworkInterfaceType.New:
                _requestCommand = REQUEST_COMMAND;
                _requestArgument1 = REQUEST_ARGUMENT1;
                _requestArgument2 = REQUEST_ARGUMENT2;
                _requestCrc = REQUEST_CRC;
                _responseCommand = COMMAND_RESPONSE;
                break;
            }

            _dataProvider = dataProvider;
            _registersList = xmlRegistersList;
            // Only element 0 of the id list is kept, even if the reply register has two ids.
            _responseCmdStr = _registersList.NameToIdDictionaty[_responseCommand][0];
            // Removed again in Dispose; until then every DataReady batch from this provider
            // reaches the handler, not only batches that arrive during a send.
            _dataProvider.DataReady += _dataProvider_DataReady;
        }

        protected override IServiceContext? OnGetContext()
        {
            return new COWriteServiceContext();
        }

        protected override void OnSetContext(IServiceContext context)
        {
        }

        protected override void OnSetNullContext()
        {
        }

        public override void Dispose()
        {
            _dataProvider.DataReady -= _dataProvider_DataReady;
            base.Dispose();
            if (_waitHandle != null)
            {
                _waitHandle.Close();
            }
        }

        public bool SetFrameValue(string frame, uint value)
        {
            // ParameterDataType is set on the shared provider right before the write because the
            // other methods here set it to Integer32Bit.
            _dataProvider.ParameterDataType = DataType.ULong64Bit;
            return _dataProvider.SetParameter(frame, value);
        }

        public SendCommandResponse SendCommandToDevice(ushort command, uint arg1, uint arg2, string name)
        {
			switch (SDTGlobal.CommunicationType)
            {
            case CommunicationTypeEnum.OpenBus:
                {
                    // OpenBus uses the register-by-register path and waits for the reply; the name
                    // is only used by the LCI path.
                    return SendCommandToDevice(command, arg1, arg2, false);
                }
            case CommunicationTypeEnum.LightControlInterface:
            case CommunicationTypeEnum.Cable:
            case CommunicationTypeEnum.BLE:
            case CommunicationTypeEnum.LCi2:
            case CommunicationTypeEnum.LightControlInterface_Network:
                {
                    return WriteDataLCI(command, arg1, arg2, name);

                }

            default:
                return SendCommandResponse.Usupported;
            }
        }

		/// <summary>
		/// Sends the command in one LCIWriteData call, with the four values keyed by the request
		/// register names; value and mask are the caller's arg1 and arg2. It returns Done when that
		/// call returns true and SetFailed otherwise, without waiting for a device reply.
		/// </summary>
		private SendCommandResponse WriteDataLCI(ushort command, uint value, uint mask, string name)
		{
			SendCommandResponse response = SendCommandResponse.SetFailed;
			Logging.SDTLogger.Debug($"Start write by LCi™ {name} to value {value}");
			Trace.WriteLine($"Write register {name} to value {value}");
			_dataProvider.ParameterDataType = DataType.Integer32Bit;
            // Same CRC input as on the register path: command, first argument, second argument.
            uint crcValue = CrcCalculator.CalculateExtendedCrc2(command, value, mask);
            Dictionary<string, uint> cmdDict = new Dictionary<string, uint>
            {
                {
                    _requestCommand, command
                },
                {
                    _requestArgument1, value
                },
                {
                    _requestArgument2, mask
                },
                {
                    _requestCrc, crcValue
                }
            };

			if (_dataProvider.LCIWriteData(name, cmdDict))
			{
				response = SendCommandResponse.Done;
			}

			return response;
		}

		public SendCommandResponse SendCommandToDevice(ushort command, uint arg1, uint arg2, bool skipWaitForResponse)
        {
            // A stopped service writes nothing and reports SetFailed.
            if (!IsStarted)
            {
                return SendCommandResponse.SetFailed;
            }

            SDTLogger.Debug($"Send Command To Device {command}, arg1={arg1}, arg2={arg2}");

            lock (_sendCommandLocker)
            {

                var res = false;
                // The writes run in the order command, argument 1, argument 2, CRC, each only if
                // the one before succeeded. The CRC goes last and is computed from the three
                // values just written.
                res = _setRegisterValue(_requestCommand, command);


                if (res)
                {
                    res = _setRegisterValue(_requestArgument1, arg1);
                }

                if (res)
                {
                    res = _setRegisterValue(_requestArgument2, arg2);
                }

                if (res)
                {
                    uint crcValue = CrcCalculator.CalculateExtendedCrc2(command, arg1, arg2);
                    res = _setRegisterValue(_requestCrc, crcValue);
                }

                if (!res)
                {
                    return SendCommandResponse.SetFailed;
                }

                // With skipWaitForResponse, Done only means the four writes succeeded; the reply
                // register is not read.
                if (skipWaitForResponse)
                {
                    return SendCommandResponse.Done;
                }

                // Cleared before subscribing so a reply kept from an earlier command does not end
                // the loop below at once.
                commandResponse = 0;
                // The provider subscription is replaced by one on the reply register alone, in
                // frame-monitor mode, and is stopped again after the loop.
                _dataProvider.SubscriptionMode = SubscribtionMode.FrameMonitor;
                _dataProvider.SubscriptionParameters = new string[]
                {
                    _responseCmdStr
                };

                _dataProvider.StartSubscription(this, System.EventArgs.Empty);
                // The status is bits 14 and 15 of the reply. For a reply of 0x8000, 0x8000 >> 14 =
                // 2 and 2 & 0x03 = 2, so status 2 would end the loop.
                uint res1 = (commandResponse >> 14) & 0x03;
                // The loop ends on the first nonzero status or after the last attempt. The value
                // is read again after every wait, so a handle already set by an earlier event only
                // costs one attempt.
                for (int i = 0; res1 == 0 && i < READRESPONSE_ATTEMPTS; i++)
                {
                    _waitHandle.WaitOne(RESPONSE_TIMEOUT);
                    res1 = (commandResponse >> 14) & 0x03;
                    SDTLogger.Debug($"COWriteService: ResponseCommand={res1} attempt:{i}");
                    Trace.WriteLine($"COWriteService: ResponseCommand={res1} attempt:{i}");
                }

                _dataProvider.StopSubscribtion();
                // The two-bit status, 0 to 3, is cast straight to SendCommandResponse; 0 means no
                // status bits were seen in time.
                return (SendCommandResponse)res1;
            }
        }
        /// <summary>
        /// Writes a value of up to 32 bits to a register that the list maps to one or two ids: the
        /// low 16 bits go to the first id and the high 16 bits to the second. It returns false when
        /// the service is not started, the DataAccessor provider is not activated or a write fails.
        /// </summary>
        private bool _setRegisterValue(string registerName, uint value)
        {
            var addrs = _registersList.NameToIdDictionaty[registerName];
            if (addrs.Length > 2)
            {
                throw new Exception("COWriteService: The registers larger then 32bit are not supported");
            }

            // For 0x00012345 the low half is 0x2345 and the high half 0x0001; with a single id the
            // high half is not written.
            uint lsb = value & 0xffff;
            uint msb = (value >> 16);
            if (!IsStarted)
            {
                return false;
            }

            _dataProvider.ParameterDataType = DataType.Integer32Bit;
            if (_dataProvider is Core.DataAccessor)
            {
                if ((_dataProvider as Core.DataAccessor).IsActivated == false)
                {
                    SDTLogger.Debug($"Can't set register value. Data accessor is not activated");
                    return false;
                }
            }

            var result = _dataProvider.SetParameter(addrs[0], lsb);
            // IsStarted is checked again after the first write, so if the service stopped in
            // between, the second half is not written and the call reports false.
            if (!IsStarted)
            {
                SDTLogger.Debug($"Can't set register value. Service is not started");
                return false;
            }
            else if (result && (addrs.Length > 1))
            {
                result = _dataProvider.SetParameter(addrs[1], msb);
            }

            SDTLogger.Debug($"COWriteService: Set register {registerName} to {value} result={result}");
            return result;
        }

        /// <summary>
        /// Runs for every provider batch but only acts when the batch holds the reply id, storing
        /// its value and waking the waiting sender.
        /// </summary>
        private void _dataProvider_DataReady(Dictionary<string, ulong> values)
        {
            if (values.ContainsKey(_responseCmdStr))
            {
                // The 64-bit value is cast to 32 bits, keeping only the low half; bits 14 and 15
                // used by the sender are within it.
                commandResponse = (UInt32)values[_responseCmdStr];
                _waitHandle.Set();
            }
        }

    }
}
