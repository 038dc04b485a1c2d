/*
 * Reads PJ2 registers on a background thread and reports each reading through DataReady. Callers
 * queue either a continuous list, which is read round-robin over registers and channels, or a
 * single one-shot list, which the thread reads first and then clears. Each list has its own lock,
 * and the thread copies the references it needs under that lock before reading. ReadData builds
 * the OpenBus communication object from a base command plus the channel number, or reads over LCI,
 * and wraps the value or the error in PJ2Data. GetOneShotRequestValue turns a one-shot request
 * into a blocking call that returns the first value as an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using GlobalCommunication;

namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    public class PJ2DataReader<U, D> : RegisterReader<U, D>
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        private const int READ_REGISTER_ATTEMPTS = 3;
        /// <summary>
        /// Channel used by the overloads that take no channel list.
        /// </summary>
        private const byte DefaultChannelNumber = 5;

        /// <summary>
        /// Register list that is read in a loop until it is replaced or cleared; null means no
        /// continuous reading.
        /// </summary>
        private Dictionary<D, PJ2IdsDescription> _continuousReadList = null;
        private readonly object _continuousReadListLocked = new object();
        private byte[] _continuousReadChannelNums;

        /// <summary>
        /// Pending one-shot list; _oneShotReadRequested stays true until the thread has read the
        /// list, and it blocks further requests meanwhile.
        /// </summary>
        private Dictionary<D, PJ2IdsDescription> _oneShotReadList = null;
        private byte[] _oneShotReadChannelNums;

        private readonly object _oneShotReadListLocker = new object();
        private bool _oneShotReadRequested = false;

        private const ushort CONTROL_BOX_READ_COMMAND = 0x0500;
        private Thread ReadThread;
        /// <summary>
        /// Event to inform the application
        /// </summary>
        public event Action<D, PJ2Data> DataReady;

        /// <summary>
        /// The context takes the current dictionaries by reference, without copying them. Both
        /// locks are taken in the same order as in OnSetContext and OnSetNullContext.
        /// </summary>
        protected override IServiceContext OnGetContext()
        {
            lock (this._oneShotReadListLocker)
            {
                lock (this._continuousReadListLocked)
                {
                    return new PJ2ReaderContext<U, D>
                    {
                        _continuousReadListSnapshot = this._continuousReadList,
                        _oneShotReadListSnapshot = this._oneShotReadList,
                        _oneShotReadRequestedSnapshot = this._oneShotReadRequested
                    };
                }
            }
        }

        protected override void OnSetContext(IServiceContext context)
        {
            lock (this._oneShotReadListLocker)
            {
                lock (this._continuousReadListLocked)
                {
                    PJ2ReaderContext<U, D> buf = ((PJ2ReaderContext<U, D>)context);
                    this._continuousReadList = buf._continuousReadListSnapshot;
                    this._oneShotReadList = buf._oneShotReadListSnapshot;
                    this._oneShotReadRequested = buf._oneShotReadRequestedSnapshot;
                }
            }
        }
        protected override void OnSetNullContext()
        {
            lock (this._oneShotReadListLocker)
            {
                lock (this._continuousReadListLocked)
                {
                    this._continuousReadList = null;
                    this._oneShotReadList = null;
                    this._oneShotReadRequested = false;
                }
            }
        }

        /// <summary>
        /// A new read thread is created on each start, and it runs until IsStarted turns false.
        /// </summary>
        protected override void OnStarted()
        {
            base.OnStarted();
            this.ReadThread = new Thread(this._threadFunc);
            this.ReadThread.Start();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            this._oneShotReadList = null; // to "resolve" current OneShotRegisterRequest
            this._continuousReadList = null; // to "resolve" current OneShotRegisterRequest

            lock (this._oneShotReadListLocker)
            {
                this._oneShotReadList = null;
                this._oneShotReadRequested = false;
            }
            lock (this._continuousReadListLocked)
            {
                this._continuousReadList = null;
            }

            // The pause handle is set so that a thread blocked in its 35-second wait wakes, sees
            // the service stopped and exits; a disposed handle is ignored.
            try
            {
                this._pauseWaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
            if ((this.ReadThread != null) && (this.ReadThread.IsAlive))
            {
                // Waits up to 5 seconds; if the thread is still running, the reference is kept and
                // the case is only logged.
                if (this.ReadThread.Join(5000))
                {
                    this.ReadThread = null;
                }
                else
                {
                    SDTLogger.Debug("PJ2DataReader: ReadThread was not stopped");
                }
            }
        }

        protected override void OnPaused()
        {
            base.OnPaused();
        }

        protected override void OnResumed()
        {
            base.OnResumed();
        }

        /// <summary>
        /// After base disposal the thread gets up to 1 second to end, and the reference is dropped
        /// either way.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if ((this.ReadThread != null) && (this.ReadThread.IsAlive))
            {
                this.ReadThread.Join(1000);
            }
            this.ReadThread = null;
        }

        /// <summary>
        /// Queues one read of the given registers on a single channel, starts the service if
        /// needed, and blocks until the first value arrives or the service stops. Returns that
        /// value parsed as an int; it returns 0 if another one-shot request is pending, if the
        /// value does not parse, or if the wait ended because the service stopped.
        /// </summary>
        public int GetOneShotRequestValue(byte nud, Dictionary<D, PJ2IdsDescription> registers)
        {
            AutoResetEvent _syncOperationWaitHandle = new AutoResetEvent(false);
            int res = 0;
            this.DataReady += this.PJ2DataReader_DataReady;
            // The callback is assigned under the same lock that queues the request, so the read
            // thread cannot take the request before the callback is set. The wait ends if the
            // service stops.
            bool requested;
            lock (this._oneShotReadListLocker)
            {
                requested = this.AddOneShotRequest(new byte[] { nud }, registers);
                if (requested)
                {
                    _oneShotCallBack = delegate (D t, PJ2Data values)
                    {
                        int.TryParse(values.Value.ToString(), out res);
                        _syncOperationWaitHandle.Set();
                    };
                }
            }
            if (requested)
            {
                if (!this.IsStarted)
                    this.Start();
                // Polling in 200 ms slices lets the loop notice a stop even without a signal.
                while (!_syncOperationWaitHandle.WaitOne(200))
                {
                    if (!this.IsStarted)
                        break;
                }
            }
            this.DataReady -= this.PJ2DataReader_DataReady;
            return res;
        }

        private void PJ2DataReader_DataReady(D t, PJ2Data values)
        {
            int res = 0;
            int.TryParse(values.Value.ToString(), out res);
        }

        /// <summary>
        /// The read thread calls this with the first one-shot reading only, then clears it.
        /// </summary>
        private Action<D, PJ2Data> _oneShotCallBack;
        /// <summary>
        /// Replaces the continuous list and its channels rather than merging them; the read thread
        /// picks up the change on its next pass.
        /// </summary>
        public void AddContinuousCommandRequest(IEnumerable<byte> channelNums, Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (this._continuousReadListLocked)
            {
                this._continuousReadList = registers;
                this._continuousReadChannelNums = channelNums.ToArray();
            }
        }

        public void AddContinuousCommandRequest(Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (this._continuousReadListLocked)
            {
                this._continuousReadList = registers;
                this._continuousReadChannelNums = new byte[] { DefaultChannelNumber };
            }
        }

        /// <summary>
        /// Returns false and changes nothing while an earlier one-shot request is still pending.
        /// </summary>
        public bool AddOneShotRequest(IEnumerable<byte> channelNums, Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (this._oneShotReadListLocker)
            {
                if (!this._oneShotReadRequested)
                {
                    this._oneShotReadRequested = true;
                    this._oneShotReadChannelNums = channelNums.ToArray();
                    this._oneShotReadList = registers;
                    return true;
                }
                return false;
            }
        }
        public bool AddOneShotRequest(Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (this._oneShotReadListLocker)
            {
                if (!this._oneShotReadRequested)
                {
                    this._oneShotReadRequested = true;
                    this._oneShotReadChannelNums = new byte[] { DefaultChannelNumber };
                    this._oneShotReadList = registers;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Each pass waits on the pause handle. It then reads the whole one-shot list on each of
        /// its channels if a request is pending, and otherwise reads a single continuous register.
        /// The continuous indices walk registers first, then channels: with registers r0 and r1 and
        /// channels 5 and 6, the order is r0@5, r1@5, r0@6, r1@6, and then the cycle repeats.
        /// </summary>
        private void _threadFunc()
        {
            int continuousListIndex = 0;
            int continuousNudIndex = 0;
            D id;
            while (this.IsStarted)
            {
                // On a 35-second timeout the loop goes back to check IsStarted.
                if (!_pauseWaitHandle.WaitOne(TimeSpan.FromSeconds(35)))
                    continue;//Timeout
                
                if (!this.IsStarted)
                    return;//Stopped

                Dictionary<D, PJ2IdsDescription> OneShotReadList = null;
                byte[] OneShotReadChannelNums = null;

                lock (this._oneShotReadListLocker)
                {
                    if (this._oneShotReadRequested && (this._oneShotReadList != null))
                    {
                        OneShotReadList = this._oneShotReadList;
                        OneShotReadChannelNums = this._oneShotReadChannelNums;
                    }
                }

                // A pending one-shot request takes priority over the continuous list.
                if ((OneShotReadList != null) && this.IsStarted)
                {
                    for (int j = 0; (j < OneShotReadChannelNums.Length) && this.IsStarted; ++j)
                    {
                        foreach (var register in OneShotReadList)
                        {
                            if (!this.IsStarted)
                                break;
                            PJ2Data data = this.ReadData(OneShotReadChannelNums[j], register.Value);
                            if (this.IsStarted && (this.DataReady != null))
                                this.DataReady(register.Key, data);
                            if(this._oneShotCallBack != null)
                            {

                                this._oneShotCallBack(register.Key, data);
                                this._oneShotCallBack = null;
                            }
                        }
                    }

                    // Cleared only after all reads, so AddOneShotRequest keeps refusing new
                    // requests until this one is done.
                    lock (this._oneShotReadListLocker)
                    {
                        this._oneShotReadList = null;
                        this._oneShotReadRequested = false;
                    }
                }
                else
                {
                    // Quick check without the lock; the list is checked again under the lock
                    // below.
                    if (this._continuousReadList == null)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    PJ2IdsDescription param = null;
                    byte nudNumber = 0;
                    Dictionary<D, PJ2IdsDescription> continuousReadList = null;
                    byte[] continuousReadChannelNums = null;
                    lock (this._continuousReadListLocked)
                    {
                        // The indices are reset when the list has been cleared, and in the else
                        // branch when they fall outside a list or channel array that was replaced
                        // by a shorter one.
                        if (this._continuousReadList == null)
                        {
                            param = null;
                            continuousListIndex = 0;
                            continuousNudIndex = 0;
                            nudNumber = 0;
                        }
                        else if ((this._continuousReadChannelNums.Length > continuousNudIndex) &&
                            (this._continuousReadList.Count > continuousListIndex))
                        {
                            id = this._continuousReadList.ElementAt(continuousListIndex).Key;
                            param = this._continuousReadList[id];
                            nudNumber = this._continuousReadChannelNums[continuousNudIndex];
                            continuousReadList = this._continuousReadList;
                            continuousReadChannelNums = this._continuousReadChannelNums;
                        }
                        else
                        {
                            continuousListIndex = 0;
                            continuousNudIndex = 0;
                        }
                    }

                    // Sleeps 200 ms when nothing was picked, which includes a pass that has just
                    // reset the indices.
                    if (param == null)
                    {
                        Thread.Sleep(200);
                        continue;
                    }

                    // The list and channels taken under the lock are used here, so the id matches
                    // param.
                    if (continuousReadList != null)
                    {
                        id = continuousReadList.ElementAt(continuousListIndex).Key;
                        PJ2Data data = this.ReadData(nudNumber, param);

                        if (this.IsStarted && (this.DataReady != null))
                            this.DataReady(id, data);
                        // After the last register the register index wraps to 0 and the channel
                        // index moves on, wrapping to 0 after the last channel.
                        if (continuousListIndex < continuousReadList.Count - 1)
                            continuousListIndex++;
                        else
                        {
                            continuousListIndex = 0;
                            if (continuousNudIndex < continuousReadChannelNums.Length - 1)
                                continuousNudIndex++;
                            else
                                continuousNudIndex = 0;
                        }
                       
                    }

                }

            }
        }


        /// <summary>
        /// Returns PJ2Data with "N/A" and the error text when the read reports an error. An LCI
        /// read that returns more than one value keeps the whole array; otherwise the single value
        /// is wrapped. For any other communication type no read is made and the value is 0.
        /// </summary>
        private PJ2Data ReadData(byte nud, PJ2IdsDescription param)
        {
            string error = null;
            ulong value = 0;
            ulong[] data = null;
            switch (SDTGlobal.CommunicationType)
            {
                case GlobalCommunication.CommunicationTypeEnum.OpenBus:
                    // For example, nud 5 gives 0x0500 + 5 = 0x0505.
                    ushort CommunicationObject = (ushort)(CONTROL_BOX_READ_COMMAND + nud);
                    value = this.ReadDataExtendedOpenBus(CommunicationObject, param.ID, param.Size, out error);

                    break;
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS_NUD:
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS_PB200S_NUD:
                case GlobalCommunication.CommunicationTypeEnum.LCI_PS:
                    data = this.ReadDataLCI((ushort)nud, param.ID, out error);
                    // Only the first element goes into value; the array itself is used below when
                    // it has more than one element.
                    value = data[0];
                    break;
            }
            if (!string.IsNullOrEmpty(error))
                return new PJ2Data(nud, param.ID, param.Name, "N/A", error);
            if(data != null && data.Length > 1)
                return new PJ2Data(nud, param.ID, param.Name, data);
            else
                return new PJ2Data(nud, param.ID, param.Name, value);
        }
    }
}
