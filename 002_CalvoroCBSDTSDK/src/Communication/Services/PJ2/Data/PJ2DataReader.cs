/*
 * Reads PJ2 values from a device on a background thread and reports each result through DataReady.
 * Callers either queue a single one-shot request, which reads a set of registers once on each
 * given channel, or set a continuous list that the thread cycles through one register per pass. A
 * pending one-shot request is served before continuous reading resumes, and GetOneShotRequestValue
 * wraps a one-shot request in a blocking call. ReadData chooses an OpenBus or LCI read from the
 * base reader by the global communication type and packs the outcome into PJ2Data.
 */
using System.Linq;

namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    public class PJ2DataReader<U, D> : Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands.RegisterReader<U, D>
    where U : struct, System.IConvertible
    where D : struct, System.IConvertible
    {
        /// <summary>
        /// When both locks are taken, the one-shot lock is taken first, then the continuous lock.
        /// </summary>
        private readonly object _continuousReadListLocked = new object();
        private readonly object _oneShotReadListLocker = new object();
        private const int READ_REGISTER_ATTEMPTS = 3;
        /// <summary>
        /// Original channel
        /// </summary>
        private const byte DefaultChannelNumber = 5;

        /// <summary>
        /// Registers read round after round; null means no continuous reading and the thread
        /// sleeps.
        /// </summary>
        private System.Collections.Generic.Dictionary<D, PJ2IdsDescription> _continuousReadList;
        private byte[] _continuousReadChannelNums;

        private System.Collections.Generic.Dictionary<D, PJ2IdsDescription> _oneShotReadList;
        private byte[] _oneShotReadChannelNums;

        /// <summary>
        /// True from an accepted one-shot request until the thread has read it completely; while
        /// true, every further one-shot request is refused.
        /// </summary>
        private bool _oneShotReadRequested;

        /// <summary>
        /// Base of the OpenBus read command; the channel is added, so channel 5 gives 0x0505.
        /// </summary>
        private const ushort CONTROL_BOX_READ_COMMAND = 0x0500;
        public event System.Action<D, PJ2Data> DataReady;

        private System.Threading.Thread? ReadThread;
        /// <summary>
        /// Set by GetOneShotRequestValue and called once by the thread, after the first register
        /// read of the next one-shot request, then cleared.
        /// </summary>
        private System.Action<D, PJ2Data>? _oneShotCallBack;
        protected override Calvoro.CB.SDT.SDK.Communication.Core.IServiceContext OnGetContext()
        {
            lock(_oneShotReadListLocker)
            lock (_continuousReadListLocked)
            {
                // The context holds the same dictionary references, not copies, and leaves out the
                // channel arrays, which a restore keeps as they are.
                return new PJ2ReaderContext<U, D>
                {
                    _continuousReadListSnapshot = _continuousReadList,
                    _oneShotReadListSnapshot = _oneShotReadList,
                    _oneShotReadRequestedSnapshot = _oneShotReadRequested,
                };
            }
        }

        protected override void OnSetContext(Calvoro.CB.SDT.SDK.Communication.Core.IServiceContext context)
        {
            lock(_oneShotReadListLocker)
            lock (_continuousReadListLocked)
            {
                var ctx = (PJ2ReaderContext<U, D>)context;
                _continuousReadList = ctx._continuousReadListSnapshot;
                _oneShotReadList = ctx._oneShotReadListSnapshot;
                _oneShotReadRequested = ctx._oneShotReadRequestedSnapshot;
            }
        }

        protected override void OnSetNullContext()
        {
            lock(_oneShotReadListLocker)
            lock (_continuousReadListLocked)
            {
                _continuousReadList = null;
                _oneShotReadList = null;
                _oneShotReadRequested = false;
            }
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            // A new read thread is made on each start; OnStopped waits for it to end.
            ReadThread = new System.Threading.Thread(_threadFunc);
            ReadThread.Start();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            _oneShotReadList = null;
            _continuousReadList = null;
            lock (_oneShotReadListLocker)
            {
				_oneShotReadList = null;
				_oneShotReadRequested = false;
			}
			lock (_continuousReadListLocked)
			{
				_continuousReadList = null;
			}

			try
			{
				// Setting the inherited pause handle wakes a thread blocked on it, so it sees
				// IsStarted false and leaves its loop.
				_pauseWaitHandle.Set();
			}
			catch (System.ObjectDisposedException)
			{
				//May happen when disposing the service
			}

            if (ReadThread != null && ReadThread.IsAlive)
            {
                // If the thread does not end within 5 s, the reference is kept and only a log line
                // is written.
                if (ReadThread.Join(5000))
                {
                    ReadThread = null;
                }
                else
                {
                    Logging.SDTLogger.Debug("PJ2DataReader: ReadThread was not stopped");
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

        public override void Dispose()
        {
            base.Dispose();
            if (ReadThread != null && ReadThread.IsAlive)
            {
                // Dispose waits at most 1 s for the thread and drops the reference either way.
                ReadThread.Join(1000);
            }

            ReadThread = null;
        }

        /// <summary>
        /// Add one shot request and wait until the value is available
        /// </summary>
        /// <param name="nud">channel to read</param>
        /// <param name="registers">registers to read</param>
        /// <returns>the value read</returns>
        public int GetOneShotRequestValue(byte nud, System.Collections.Generic.Dictionary<D, PJ2IdsDescription> registers)
        {
            // Blocks until the first register of this request has been read and returns its value
            // parsed as int, so a value text of "42" gives 42 and one that does not parse gives 0.
            // It returns 0 at once when another one-shot request is pending, and also returns 0 if
            // the service stops before the read.
            var _syncOperationWaitHandle = new System.Threading.AutoResetEvent(false);
            var res = 0;
            DataReady += PJ2DataReader_DataReady;
            bool added;
            lock (_oneShotReadListLocker)
            {
                added = AddOneShotRequest(new byte[] { nud }, registers);
                if (added)
                {
                    // The callback is stored under the same lock that queues the request. It is cleared after its
                    // first use, so only the first register read completes the wait.
                    _oneShotCallBack = (t, values) =>
                    {
                        _ = int.TryParse(values.Value.ToString(), out res);
                        _syncOperationWaitHandle.Set();
                    };
                }
            }

            if (added)
            {
                if (!IsStarted)
                {
                    // Starting the service creates the read thread that serves the request.
                    Start();
                }
                // The wait returns once the read thread processes this request, or ends if the
                // service stops.
                while (!_syncOperationWaitHandle.WaitOne(200))
                {
                    if (!IsStarted)
                        break;
                }
            }
            DataReady -= PJ2DataReader_DataReady;
            return res;
        }

        private void PJ2DataReader_DataReady(D t, PJ2Data values)
        {
            int res = 0;
            _ = int.TryParse(values.Value.ToString(), out res);
        }

        /// <summary>
        /// Replaces the whole continuous list and channel set. The thread keeps its position and
        /// resets it once that position no longer fits the new sizes.
        /// </summary>
        public void AddContinuousCommandRequest(System.Collections.Generic.IEnumerable<byte> channelNums, System.Collections.Generic.Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (_continuousReadListLocked)
            {
                _continuousReadList = registers;
                _continuousReadChannelNums = channelNums.ToArray();
            }
        }

        /// <summary>
        /// Same as above, but reads only on the default channel.
        /// </summary>
        public void AddContinuousCommandRequest(
			System.Collections.Generic.Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (_continuousReadListLocked)
            {
                _continuousReadList = registers;
                _continuousReadChannelNums = new byte[] { DefaultChannelNumber };
            }
        }

        /// <summary>
        /// Queues a one-shot read of the registers on each channel. Returns false, keeping the
        /// pending request, when one is already queued.
        /// </summary>
        public bool AddOneShotRequest(System.Collections.Generic.IEnumerable<byte> channelNums, System.Collections.Generic.Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (_oneShotReadListLocker)
            {
                if (!_oneShotReadRequested)
                {
                    _oneShotReadRequested = true;
                    _oneShotReadChannelNums = channelNums.ToArray();
                    _oneShotReadList = registers;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool AddOneShotRequest(
            System.Collections.Generic.Dictionary<D, PJ2IdsDescription> registers)
        {
            lock (_oneShotReadListLocker)
            {
                if (!_oneShotReadRequested)
                {
                    _oneShotReadRequested = true;
                    _oneShotReadChannelNums = new byte[] { DefaultChannelNumber };
                    _oneShotReadList = registers;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void _threadFunc()
        {
            // Position in the continuous round, kept across passes: the index of the next register
            // and of the current channel.
            int registerIndex = 0;
            D key = default;
            int channelChangedCount = 0;
            while (IsStarted)
            {
                // Waits on the inherited pause handle for up to 35 s; on timeout the loop checks
                // IsStarted and waits again.
                if (!_pauseWaitHandle.WaitOne(System.TimeSpan.FromSeconds(35)))
                {
                    continue;
                }

                if (!IsStarted)
                {
                    break;
                }

                // The pending request is taken under the lock and read outside it, so new requests
                // can be refused without waiting for the device reads.
                System.Collections.Generic.Dictionary<D, PJ2IdsDescription> oneShotReadListSnapshot = null;
                byte[] oneShotReadChannelsSnapShot = null;
                lock (_oneShotReadListLocker)
                {
					if (_oneShotReadRequested && (_oneShotReadList != null))
					{
						oneShotReadListSnapshot = _oneShotReadList;
						oneShotReadChannelsSnapShot = _oneShotReadChannelNums;
					}
				}

                //Process one shot request
                if (oneShotReadListSnapshot != null && IsStarted)
                {
                    // Channels form the outer loop and registers the inner one, so 2 channels and
                    // 3 registers give 6 reads in that order.
                    for (int i = 0; (i < oneShotReadChannelsSnapShot.Length) && IsStarted; i++)
                    {
                        int iterator = 0;
						foreach (System.Collections.Generic.KeyValuePair<D, PJ2IdsDescription> param in oneShotReadListSnapshot)
						{
							if (IsStarted)
							{
								PJ2Data result = ReadData(oneShotReadChannelsSnapShot[i], param.Value);
								if (IsStarted && DataReady != null)
								{
									DataReady(param.Key, result);
								}

								// The callback is cleared after its first call, so only the first
								// register read of the request completes GetOneShotRequestValue.
								if (_oneShotCallBack != null)
								{
									_oneShotCallBack(param.Key, result);
									_oneShotCallBack = null;
								}
							}
							iterator++;
						}
					}

                    // Cleared only after every read, so a one-shot request added during the reads
                    // is refused.
                    lock (_oneShotReadListLocker)
                    {
						_oneShotReadList = null;
						_oneShotReadRequested = false;
					}
				}
				//Process continuous request
				else if (_continuousReadList == null)
				{
					// With no one-shot request and no continuous list, the thread sleeps 200 ms
					// and checks again.
					System.Threading.Thread.Sleep(200);
					continue;
				}
				else
				{
					PJ2IdsDescription? param = null;
					byte channel = 0;
					int registerCount = 0;
					int channelCount = 0;
					lock (_continuousReadListLocked)
					{
						if (_continuousReadList == null)
						{
							param = null;
							registerIndex = 0;
							channelChangedCount = 0;
							channel = 0;
						}
						else if (_continuousReadChannelNums.Length > channelChangedCount && _continuousReadList.Count > registerIndex)
						{
							// Registers are taken by index in the dictionary's enumeration order,
							// one register per pass, so one-shot requests are checked between
							// continuous reads.
							key = _continuousReadList.ElementAt(registerIndex).Key;
							param = _continuousReadList[key];
							channel = _continuousReadChannelNums[channelChangedCount];
							registerCount = _continuousReadList.Count;
							channelCount = _continuousReadChannelNums.Length;
						}
						else
						{
							// The indices no longer fit a smaller list or channel set that
							// replaced the old one, so after the 200 ms sleep below the round
							// restarts at register 0 of the first channel.
							registerIndex = 0;
							channelChangedCount = 0;
						}
					}

					if (param == null)
					{
						System.Threading.Thread.Sleep(200);
						continue;
					}
					else
					{
						PJ2Data result = ReadData(channel, param);
						if (IsStarted && DataReady != null)
						{
							DataReady(key, result);
						}

						// With 3 registers and 2 channels, the passes read (r0,c0), (r1,c0),
						// (r2,c0), (r0,c1), (r1,c1), (r2,c1) and then start again at (r0,c0).
						if (registerIndex < registerCount - 1)
						{
							registerIndex++;
						}
						else
						{
							registerIndex = 0;
							channelChangedCount = channelChangedCount < channelCount - 1 ? channelChangedCount + 1 : 0;
						}
					}
				}
			}
        }

        /// <summary>
        /// Reads one value according to the global communication type. OpenBus uses the extended
        /// read with the channel command, the register ID and its size; the LCI-style types use the
        /// list read and keep element 0 as the single value. For any other type no read happens,
        /// and a PJ2Data with value 0 and no error is returned.
        /// </summary>
        private PJ2Data ReadData(byte nud, PJ2IdsDescription param)
        {
            string? error = null;
            ulong receivedValue = 0;
            ulong[]? list = null;

            switch (SDTGlobal.CommunicationType)
            {
            case GlobalCommunication.CommunicationTypeEnum.OpenBus:
            {
                ushort command = (ushort)(CONTROL_BOX_READ_COMMAND + ((byte)(nud)));

                receivedValue = ReadDataExtendedOpenBus(command, param.ID, param.Size, out error);
                break;
            }

            case GlobalCommunication.CommunicationTypeEnum.LightControlInterface:
            case GlobalCommunication.CommunicationTypeEnum.Cable:
            case GlobalCommunication.CommunicationTypeEnum.BLE:
            case GlobalCommunication.CommunicationTypeEnum.RemoteAccess:
            case GlobalCommunication.CommunicationTypeEnum.LCi2:
            case GlobalCommunication.CommunicationTypeEnum.LightControlInterface_Network:
            {
                list = ReadDataLCI((ushort)nud, param.ID, out error);
                receivedValue = list[0];
                    break;
                }
            }

            // A nonempty error wins over any value and is reported with the text N/A.
            if (!string.IsNullOrEmpty(error))
            {
                return new PJ2Data(nud, param.ID, param.Name, "N/A", error);
            }
            else if (list?.Length > 1)
            {
                // An LCI read that returned more than one value keeps the whole list.
                return new PJ2Data(nud, param.ID, param.Name, list);
            }
            else
            {
                return new PJ2Data(nud, param.ID, param.Name, receivedValue);
            }
        }
    }
}
