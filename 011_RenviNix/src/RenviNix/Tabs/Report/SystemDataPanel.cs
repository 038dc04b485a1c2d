using System.IO;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using GlobalUI;

namespace RenviNix.Tabs.Report
{
    /// <summary>
    /// The "System Data" page of the Report tab: the statistics of every active actuator in one
    /// MELVALINActuatorDataTable (read only), and the rows the saved report lists for them.
    /// The three error counts are shown as one summed row, so they come last.
    /// </summary>
    public class SystemDataPanel : UserControl, IGetDataList
    {
        private const string ValueNameFormat = "Actuator {0}: {1}";

        private static readonly List<string> RowTexts = new List<string>
        {
            "Work",
            "Overloads",
            "Activations OUT",
            "Activations IN",
            "Acc. Duration",
            "Cutoff Limit OUT",
            "Cutoff Limit IN",
            "Replacements",
            "EOS OUT",
            "EOS IN",
            "Actuator Error 1",
            "Actuator Error 2",
            "Actuator Error 3"
        };

        private static readonly List<MELVALINDataValueType> RowValues = new List<MELVALINDataValueType>
        {
            MELVALINDataValueType.Work,
            MELVALINDataValueType.Overload,
            MELVALINDataValueType.ActivationOut,
            MELVALINDataValueType.ActivationIn,
            MELVALINDataValueType.AccDuration,
            MELVALINDataValueType.CutOffLimitOut,
            MELVALINDataValueType.CutOffLimitIn,
            MELVALINDataValueType.ActuatorReplacementsCount,
            MELVALINDataValueType.EndStopsOut,
            MELVALINDataValueType.EndStopsIn,
            MELVALINDataValueType.ActuatorError1Count,
            MELVALINDataValueType.ActuatorError2Count,
            MELVALINDataValueType.ActuatorError3Count
        };

        private MELVALINActuatorDataTable _table;
        private bool[] _activeChannels = new bool[0];

        public SystemDataPanel()
        {
            Dock = DockStyle.Fill;
            AutoScroll = true;
        }

        /// <summary>
        /// Builds the table again for the given channels (index 0 = channel 1). Its columns run from
        /// channel 1 to the highest active one, so a column's number is its channel.
        /// </summary>
        public void InitializeTable(bool[] activeChannels)
        {
            if (_table != null)
            {
                Controls.Remove(_table);
                _table.Dispose();
                _table = null;
            }

            _activeChannels = activeChannels.ToArray();
            int columns = Array.LastIndexOf(_activeChannels, true) + 1;
            if (columns == 0)
            {
                return;
            }

            string iconPath = Path.Combine(SDTGlobal.ViewDllDirectory, "Images", "Actuators") + Path.DirectorySeparatorChar;
            _table = new MELVALINActuatorDataTable(columns, RowTexts, new List<IconTableParams>(), RowValues, iconPath);
            _table.ReadOnly = true;
            _table.ReadOnlyValues(RowValues.ToArray(), true);
            _table.Location = new Point(ControlConstants.LeftControlsGap, ControlConstants.GapBetweenControls);
            Controls.Add(_table);
        }

        /// <summary>
        /// Shows the values of one channel (1-based); the error counts go into the summed row.
        /// </summary>
        public void UpdateData(uint channel, Dictionary<MELVALINDataValueType, double> values)
        {
            if (_table == null)
            {
                return;
            }

            _table.UpdateData(channel, values);
            if (values.ContainsKey(MELVALINDataValueType.ActuatorError1Count)
                || values.ContainsKey(MELVALINDataValueType.ActuatorError2Count)
                || values.ContainsKey(MELVALINDataValueType.ActuatorError3Count))
            {
                _table.UpdateErrors(channel, values);
            }
        }

        public List<ReportData> GetData()
        {
            List<ReportData> data = new List<ReportData>();
            if (_table == null)
            {
                return data;
            }

            for (int channel = 1; channel <= _activeChannels.Length; channel++)
            {
                if (!_activeChannels[channel - 1])
                {
                    continue;
                }

                // The error counts share one row, the last one of the table.
                int rows = RowTexts.Count - 2;
                for (int row = 0; row < rows; row++)
                {
                    string text = row == rows - 1 ? "Actuator Errors" : RowTexts[row];
                    data.Add(new ReportData(string.Format(ValueNameFormat, channel, text), _table.GetValue(channel, row)));
                }
            }
            return data;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _table != null)
            {
                _table.Dispose();
                _table = null;
            }
            base.Dispose(disposing);
        }
    }
}
