/*
 * Reads identification data from up to four PJ2 boxes through a shared data reader and passes the
 * decoded values to Pj2View. OnInitialized gets the reader, maps each PJ2 value type to its
 * command description, registers a continuous request and has the view build its panels.
 * OnActivated and OnDeactivated resume and pause the reader and attach and detach the DataReady
 * handler. The handler turns the channel into a box index 0-3, counts errors, parses and decodes
 * the value by type, and queues each view update with BeginInvoke. Major and minor version numbers
 * are held until both have arrived.
 */
using System.Collections.Generic;
using System.Linq;
using Logger = Calvoro.CB.SDT.SDK.Logging.SDTLogger;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
using Calvoro.CB.SDT.SDK.Controls;
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK.Communication.Types;

namespace RenviNix.Tabs.PJ2
{
    public class Pj2Presenter : Presenter<Pj2View>
    {
        /// <summary>
        /// Threshold for _errorCount: with 2, the first error reading is ignored and the second one
        /// shows the error text.
        /// </summary>
        private const byte ErrorsCountToNotify = 2;

        /// <summary>
        /// Searched by Name in GetPj2IdsByNames to pair each value type with its command
        /// description.
        /// </summary>
        private List<PJ2IdsDescription> _commandIds;
        private PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType> _pj2Reader;
        private Dictionary<MELVALINDataValueType, PJ2IdsDescription> _pJ2Ids;
        /// <summary>
        /// Index 0 holds the major revision and index 1 the minor one; these and the flags below
        /// are shared by all boxes.
        /// </summary>
        private uint[] _version = new uint[2];
        private bool[] _versionRecieved = new bool[2];
        /// <summary>
        /// Indexed by box number 0-3, as computed in the DataReady handler; true while error text
        /// is shown for that box.
        /// </summary>
        private bool[] _errorShown = new bool[4];

        private uint _errorCount = 0;

        public Pj2Presenter()
        {
            _commandIds = CommandParamsHelper.Pj2IdList;
        }

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _pj2Reader = serviceLocator.GetService<PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType>>();
            _pj2Reader.ResumeAutomatically = true;
            _pj2Reader.DataReady += _pj2Reader_DataReady;
            // Value names bound to the PJ2Info update type, which GetPj2IdsByNames turns into the
            // map sent with every request.
            var pJ2Names = Calvoro.CB.SDT.SDK.Communication.Types.BindingsRegistry<MELVALINUpdateType>.GetInstance().GetBinding(MELVALINUpdateType.PJ2Info);
            _pJ2Ids = GetPj2IdsByNames(pJ2Names);
            // The request is registered before the view builds its panels; the view drops any
            // value that arrives for a box without a panel.
            AddRequest();
            View.AddPJ2Info();
        }

        public override void OnActivated()
        {
            // Removing the handler before adding it keeps repeated activations from attaching it
            // twice; removing an unattached handler does nothing.
            _pj2Reader.DataReady -= _pj2Reader_DataReady;
            _pj2Reader.DataReady += _pj2Reader_DataReady;
            AddRequest();
            _pj2Reader.Start();
            _pj2Reader.Resume();
        }

        public override void OnDeactivated()
        {
            _pj2Reader.Pause();
            // Detaching the handler means no readings reach the view while the tab is inactive.
            _pj2Reader.DataReady -= _pj2Reader_DataReady;
        }

        /// <summary>
        /// For each of the four PJ2 slots that is defined and supported, adds one channel from its
        /// pair (5/6, 7/8, 9/10, 11/12), choosing the lower number if Pj2SwNumbers has it. For
        /// example, a second slot with only key 8 present adds 8. If no slot adds a channel, no
        /// request is sent.
        /// </summary>
        private void AddRequest()
        {
            var commandIds = new List<byte>();
            if (SDTGlobal.PJ2DefinedAndSupported)
            {
                if (SDTGlobal.Pj2SwNumbers.ContainsKey(5))
                {
                    commandIds.Add(5);
                }
                else if (SDTGlobal.Pj2SwNumbers.ContainsKey(6))
                {
                    commandIds.Add(6);
                }
            }
            if (SDTGlobal.PJ2SecondDefinedAndSupported)
            {
                if (SDTGlobal.Pj2SwNumbers.ContainsKey(7))
                {
                    commandIds.Add(7);
                }
                else if (SDTGlobal.Pj2SwNumbers.ContainsKey(8))
                {
                    commandIds.Add(8);
                }
            }
            if (SDTGlobal.PJ2ThirdDefinedAndSupported)
            {
                if (SDTGlobal.Pj2SwNumbers.ContainsKey(9))
                {
                    commandIds.Add(9);
                }
                else if (SDTGlobal.Pj2SwNumbers.ContainsKey(10))
                {
                    commandIds.Add(10);
                }
            }
            if (SDTGlobal.PJ2ForthDefinedAndSupported)
            {
                if (SDTGlobal.Pj2SwNumbers.ContainsKey(11))
                {
                    commandIds.Add(11);
                }
                else if (SDTGlobal.Pj2SwNumbers.ContainsKey(12))
                {
                    commandIds.Add(12);
                }
            }

            if (commandIds.Count > 0)
                _pj2Reader.AddContinuousCommandRequest(commandIds.ToArray(), _pJ2Ids);
        }

        /// <summary>
        /// Pairs the first value type bound to each name with the command description of the same
        /// Name, or null if none matches. Dictionary.Add throws if two names resolve to the same
        /// value type.
        /// </summary>
        private Dictionary<MELVALINDataValueType, PJ2IdsDescription> GetPj2IdsByNames(string[] names)
        {
            var result = new Dictionary<MELVALINDataValueType, PJ2IdsDescription>();

            foreach (var name in names)
            {
                var valDescription = DataConvertionRegistry<MELVALINDataValueType>.GetInstance().GetBinding(name).FirstOrDefault();
                var id = _commandIds.FirstOrDefault(d => d.Name == name);

                result.Add(valDescription, id);
            }

            return result;
        }

        private void _pj2Reader_DataReady(MELVALINDataValueType type, PJ2Data obj)
        {
            Logger.Debug($"DataReady for {type} id:{obj.ID} name:{obj.Name} channel:{obj.Channel} error:{obj.Error} value:{obj.Value}");

            // Channels 7/8 give box 1, 9/10 give 2 and 11/12 give 3; 5/6 and any other channel
            // keep 0, matching the view's panel slots.
            uint pj2Num = 0;
            if (obj.Channel == 7 || obj.Channel == 8)
                pj2Num = 1;
            if (obj.Channel == 9 || obj.Channel == 10)
                pj2Num = 2;
            if (obj.Channel == 11 || obj.Channel == 12)
                pj2Num = 3;

            // Processing continues after an error: if the value still parses, the flag set here is
            // cleared and RemoveError is queued in the same call.
            if (obj.Error != null)
            {
                _errorCount++;
                if (_errorCount >= ErrorsCountToNotify)
                {
                    _errorShown[pj2Num] = true;
                    View.BeginInvoke((MethodInvoker)(() =>
                    {
                        View.ReportError(pj2Num);
                    }));
                }
            }

            uint uintValue = 0;
            ulong ulongValue = 0;

            // A value whose text is not an unsigned integer ends the call here, leaving the error
            // count unchanged.
            if (!ulong.TryParse(obj.Value.ToString(), out ulongValue))
            {
                return;
            }

            // Keeps only the low 32 bits; used for the types whose value fits in 32 bits.
            uintValue = (uint)ulongValue;

            Logger.Debug($"Parsed values: uintValue:{uintValue} ulongValue:{ulongValue}");

            // The error text is removed only if it was shown for this box.
            if (_errorShown[pj2Num])
            {
                _errorShown[pj2Num] = false;
                View.BeginInvoke((MethodInvoker)(() =>
                {
                    View.RemoveError(pj2Num);
                }));
            }

            // Any parsed value resets the count, so the error text appears only after two error
            // readings with no parsed value between them.
            _errorCount = 0;

            switch (type)
            {
                case MELVALINDataValueType.Pj2SoftwareNumber:
                    View.BeginInvoke((MethodInvoker)(() =>
                    {
                        View.UpdateSoftwareNumber(pj2Num, uintValue);
                    }));
                    break;
                case MELVALINDataValueType.Pj2ProductionOrderAndSerialNum:
                    {
                        // Bits 48-63 hold the serial number and bits 16-47 the PO number; the low
                        // 16 bits are dropped. For example, 0x0003000012340000 gives serNum 3 and
                        // poNum 0x1234 = 4660.
                        var serNum = (uint)((ulongValue >> 48) & 65535);
                        var poNum = (uint)((ulongValue >> 16) & 4294967295);
                        View.BeginInvoke((MethodInvoker)(() =>
                        {
                            View.UpdatePOAndSeriesNumber(pj2Num, poNum, serNum);
                        }));
                        break;
                    }
                case MELVALINDataValueType.Pj2ProductionWeekAndYear:
                    {
                        // Bits 16-23 hold the week and the low 16 bits the year; for example,
                        // 0x00050010 gives week 5 and year 16.
                        var week = (uint)((uintValue >> 16) & 255);
                        var year = (uint)(uintValue & 65535);
                        View.BeginInvoke((MethodInvoker)(() =>
                        {
                            View.UpdateProdWeekYear(pj2Num, week, year);
                        }));
                        break;
                    }
                case MELVALINDataValueType.Pj2SoftwareMajorRevison:
                    _versionRecieved[0] = true;
                    _version[0] = uintValue;
                    UpdateVersion(pj2Num);
                    break;
                case MELVALINDataValueType.Pj2SoftwareMinorRevison:
                    _versionRecieved[1] = true;
                    _version[1] = uintValue;
                    UpdateVersion(pj2Num);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sends the version only once both halves are flagged, then clears both flags so a new
        /// pair is needed; pj2Num is the box of the reading that completes the pair.
        /// </summary>
        private void UpdateVersion(uint pj2Num)
        {
            if (_versionRecieved[0] && _versionRecieved[1])
            {
                View.BeginInvoke((MethodInvoker)(() =>
                {
                    // The lambda reads _version when it runs on the UI thread, not when it is
                    // queued.
                    View.UpdateVersion(pj2Num, _version[0], _version[1]);
                }));

                _versionRecieved[0] = _versionRecieved[1] = false;
            }
        }

        public override void Dispose()
        {
            // The reader is null if OnInitialized never ran, so the check avoids an exception
            // during disposal.
            if (_pj2Reader != null)
                _pj2Reader.DataReady -= _pj2Reader_DataReady;

            base.Dispose();
        }
    }
}
