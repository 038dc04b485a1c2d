/*
 * Sends a command with two 32-bit arguments to a device and, on the register path, waits for the
 * device's status. OnInitialized picks the old or the new set of register names from
 * SDTGlobal.FrameworkInterface, resolves the response register's id and hooks the data provider's
 * DataReady event. SendCommandToDevice writes the command, the arguments and a CRC register by
 * register, and _setRegisterValue splits each value into 16-bit halves. It then subscribes
 * cyclically to the response register; the DataReady handler stores the value and signals an
 * AutoResetEvent, which the sender polls until bits 14–15 become non-zero. The LCI path instead
 * writes all four values in one LCIWriteData call and does not wait.
 */
using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Logging;
using System.Threading;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    /// <summary>
    /// Context returned by OnGetContext; it carries no state, only the service type.
    /// </summary>
    internal class COWriteServiceContext : IServiceContext
    {
        public Type ServiceType
        {
            get
            {
                return typeof(COWriteService);
            }
        }
    }

    public class COWriteService : Service
    {
        #region Public
        /// <summary>
        /// The event starts unsignaled, so the first wait blocks until a response arrives or the
        /// timeout passes.
        /// </summary>
        public COWriteService()
        {
            _waitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Milliseconds per wait; with 10 attempts a command waits up to about 5 seconds for a
        /// status.
        /// </summary>
        const int RESPONSE_TIMEOUT = 500;
        const int READRESPONSE_ATTEMPTS = 10;

        private const string REQUEST_COMMAND = "Commands.RequestCommand";
        private const string REQUEST_ARGUMENT1 = "Commands.RequestArgument1";
        private const string REQUEST_ARGUMENT2 = "Commands.RequestArgument2";
        private const string REQUEST_CRC = "Commands.RequestCRC";
        private const string COMMAND_RESPONSE = "Commands.ResponseCommand";

        private const string OLDREQUEST_COMMAND = "OldCommands.RequestCommand";
        private const string OLDREQUEST_ARGUMENT1 = "OldCommands.RequestArgument1";
        private const string OLDREQUEST_ARGUMENT2 = "OldCommands.RequestArgument2";
        private const string OLDREQUEST_CRC = "OldCommands.RequestCRC";
        private const string OLDCOMMAND_RESPONSE = "OldCommands.ResponseCommand";

        /// <summary>
        /// Must run before any send, since it fills the register-name fields used by every write
        /// and by the response lookup.
        /// </summary>
        protected override void OnInitialized(IServiceLocator serviceLocator, IDataProvider dataProvider, XmlRegistersList xmlRegistersList)
        {
            switch (SDTGlobal.FrameworkInterface)
            {
                case FrameworkInterfaceType.New:
                    this._requestCommand = REQUEST_COMMAND;
                    this._requestArgument1 = REQUEST_ARGUMENT1;
                    this._requestArgument2 = REQUEST_ARGUMENT2;
                    this._requestCrc = REQUEST_CRC;
                    this._responseCommand = COMMAND_RESPONSE;
                    break;
                case FrameworkInterfaceType.Old:
                    this._requestCommand = OLDREQUEST_COMMAND;
                    this._requestArgument1 = OLDREQUEST_ARGUMENT1;
                    this._requestArgument2 = OLDREQUEST_ARGUMENT2;
                    this._requestCrc = OLDREQUEST_CRC;
                    this._responseCommand = OLDCOMMAND_RESPONSE;
                    break;
            }

            this._dataProvider = dataProvider;
            this._registersList = xmlRegistersList;

            // The first id of the response register is the one subscribed to and matched in
            // _dataProvider_DataReady.
            this._responseCmdStr = this._registersList.NameToIdDictionaty[this._responseCommand][0];

            this._dataProvider.DataReady += this._dataProvider_DataReady;
        }

        protected override IServiceContext OnGetContext()
        {
            return new COWriteServiceContext();
        }
        protected override void OnSetContext(IServiceContext context)
        {
            
        }

        protected override void OnSetNullContext()
        {
           
        }

        /// <summary>
        /// DataReady is unhooked before the wait handle is closed, so the handler is detached by
        /// the time the handle goes away.
        /// </summary>
        public override void Dispose()
        {
            this._dataProvider.DataReady -= this._dataProvider_DataReady;
            base.Dispose();
            if (this._waitHandle != null)
                this._waitHandle.Close();
        }

        /// <summary>
        /// Writes a value straight to the named OpenBus frame, with no CRC and no wait for a
        /// response.
        /// </summary>
        public bool SetFrameValue(string frame, uint value)
        {
            this._dataProvider.ParameterDataType = DataType.OpenBus;
            return this._dataProvider.SetParameter(frame, value);
        }

        /// <summary>
        /// Chooses the path by SDTGlobal.CommunicationType: OpenBus uses the register write that
        /// waits for a status, the LCI types write all values in one call, and any other type
        /// returns Usupported without writing anything.
        /// </summary>
        public SendCommandResponse SendCommandToDevice(ushort command, uint arg1, uint arg2, string name)
        {
            switch (SDTGlobal.CommunicationType)
            {
                case GlobalCommunication.CommunicationTypeEnum.OpenBus:
                    return this.SendCommandToDevice(command, arg1, arg2, false);
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS_NUD:
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS_PB200S_NUD:
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS:
                    return this.WriteDataLCI(command, arg1, arg2, name);
            }
            return SendCommandResponse.Usupported;
        }
        /// <summary>
        /// arg2 arrives here as mask. Returns Done when LCIWriteData reports success, otherwise
        /// SetFailed; no response is awaited.
        /// </summary>
        private SendCommandResponse WriteDataLCI(ushort command, uint value, uint mask, string name)
        {
            SendCommandResponse result = SendCommandResponse.SetFailed;

            SDTLogger.Debug($"Start write by LCi™ {name} to value {value}");
            System.Diagnostics.Trace.WriteLine($"Write register {name} to value {value}");

            this._dataProvider.ParameterDataType = DataType.LCI;
            // The CRC is computed over the three values in the same order as in the register path
            // of SendCommandToDevice.
            uint crc = CrcCalculator.CalculateExtendedCrc2(command, value, mask);
            Dictionary<string, uint> values = new Dictionary<string, uint>
            {
                { this._requestCommand, command },
                { this._requestArgument1, value },
                { this._requestArgument2, mask },
                { this._requestCrc, crc },
            };
            if (this._dataProvider.LCIWriteData(name, values))
            {
                result = SendCommandResponse.Done;
            }

            return result;
        }
        /// <summary>
        /// Returns SetFailed when the service is not started or any register write fails, Done when
        /// skipWaitForResponse is set, and otherwise the two status bits of the response register
        /// cast to SendCommandResponse.
        /// </summary>
        public SendCommandResponse SendCommandToDevice(ushort command, uint arg1, uint arg2, bool skipWaitForResponse)
        {
            if (!this.IsStarted)
                return SendCommandResponse.SetFailed;

            SDTLogger.Debug(string.Format("Send Command To Device {0}, arg1={1}, arg2={2}", command, arg1, arg2));
            // The lock keeps one command's write-and-wait sequence whole, because commandResponse
            // and the wait handle are shared by every caller.
            lock (this._sendCommandLocker)
            {
                bool isSuccess = false;
                // Writes go command, argument 1, argument 2, then CRC; the chain stops at the
                // first write that fails.
                isSuccess = this._setRegisterValue(this._requestCommand, command);
                if (isSuccess)
                    isSuccess = this._setRegisterValue(this._requestArgument1, arg1);
                if (isSuccess)
                    isSuccess = this._setRegisterValue(this._requestArgument2, arg2);
                if (isSuccess)
                {
                    uint crc = CrcCalculator.CalculateExtendedCrc2(command, arg1, arg2);
                    isSuccess = this._setRegisterValue(this._requestCrc, crc);
                }
                if (!isSuccess)
                    return SendCommandResponse.SetFailed;

                if (skipWaitForResponse)
                    return SendCommandResponse.Done;

                // Cleared before subscribing so that a value left from an earlier command is not
                // read as this command's status.
                this.commandResponse = 0;
                this._dataProvider.SubscriptionMode = SubscribtionMode.Cyclic;
                this._dataProvider.SubscriptionParameters = new[] { this._responseCmdStr };
                this._dataProvider.StartSubscription(this, System.EventArgs.Empty);
                // The status sits in bits 14 and 15; for example, a response of 0x8001 gives
                // (0x8001 >> 14) & 3 = 2. Zero means no status yet.
                uint cmdStatus = (this.commandResponse >> 14) & 0x3;
                // Each pass waits up to 500 ms for a DataReady signal; the loop ends on the first
                // non-zero status or after 10 passes, and a status still 0 is returned as the cast
                // of 0.
                for (int i = 0; (cmdStatus == 0) && (i < READRESPONSE_ATTEMPTS); i++)
                {
                    this._waitHandle.WaitOne(RESPONSE_TIMEOUT);
                    cmdStatus = (this.commandResponse >> 14) & 0x3;
                    SDTLogger.Debug(string.Format("COWriteService: ResponseCommand={0} attempt:{1}", cmdStatus, i));
                    System.Diagnostics.Trace.WriteLine(string.Format("COWriteService: ResponseCommand={0} attempt:{1}", cmdStatus, i));
                }
                this._dataProvider.StopSubscribtion();
                return (SendCommandResponse)cmdStatus;
            }
        }

        #endregion Public
        #region Private

        /// <summary>
        /// Writes a value of up to 32 bits: ids[0] gets the low 16 bits and, if the register has a
        /// second id, ids[1] gets the high 16 bits. For example, 0x00012345 writes 0x2345 and then
        /// 0x0001, while a one-id register gets only 0x2345. Returns false if the service is not
        /// started or the provider is an inactive DataAccessor.
        /// </summary>
        private bool _setRegisterValue(string registerName, uint value)
        {
            string[] ids = this._registersList.NameToIdDictionaty[registerName];
            // More than two ids would need more than two 16-bit halves, which this method does not
            // split.
            if (ids.Length > 2)
            {
                throw new Exception("COWriteService: The registers larger then 32bit are not supported");
            }
            uint lowValue = value & 0xffff;
            uint highValue = value >> 16;
            if (!this.IsStarted)
                return false;
            this._dataProvider.ParameterDataType = DataType.LCI;
            DataAccessor da = this._dataProvider as DataAccessor;
            if(da != null && !(this._dataProvider as DataAccessor).IsActivated)
            {
                SDTLogger.Debug("Can't set register value. Data accessor is not activated");
                return false;
            }


            bool res = this._dataProvider.SetParameter(ids[0], lowValue);
            // Checked again after the first write so that the high half is not written once the
            // service has stopped.
            if (!this.IsStarted)
            {
                SDTLogger.Debug("Can't set register value. Service is not started");
                return false;
            }
            if (res && (ids.Length > 1))
                res = this._dataProvider.SetParameter(ids[1], highValue);
            SDTLogger.Debug(string.Format("COWriteService: Set register {0} to {1} result={2}", registerName, value, res));
            return res;

        }

        /// <summary>
        /// Runs on the data provider's notifications; batches without the response id are ignored.
        /// </summary>
        private void _dataProvider_DataReady(Dictionary<string, ulong> values)
        {
            if (values.ContainsKey(this._responseCmdStr))
            {
                this.commandResponse = (uint)values[this._responseCmdStr];
                this._waitHandle.Set();
            }
        }
        #endregion Private

        IDataProvider _dataProvider;
        XmlRegistersList _registersList;
        uint commandResponse = 0;
        string _responseCmdStr;
        readonly object _sendCommandLocker = new object();
        AutoResetEvent _waitHandle;

        string _requestCommand;
        string _requestArgument1;
        string _requestArgument2;
        string _requestCrc;
        string _responseCommand;
    }
}
