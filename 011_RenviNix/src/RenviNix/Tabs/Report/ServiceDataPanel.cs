/*
 * A WinForms panel that shows what identifies the control box and the notes it stores, and
 * collects the notes to add. Values arrive through the HardwareIdentifier setter, UpdateData and
 * UpdateSoftwareNumber, possibly off the UI thread, and reach the controls through RunOnUiThread.
 * Numbers are also cached in fields, which is what GetData reports, not the label text.
 * GetNoteText turns every code into text for both lists. The checkable list is rebuilt by
 * FillNewNotes whenever channel visibility changes.
 */
using Calvoro.CB.SDT.SDK.Controls;
using GlobalUI;

namespace RenviNix.Tabs.Report
{
    /// <summary>
    /// The "Service Data" page of the Report tab: the control box software and hardware, the service
    /// notes the box holds (ServiceCode1, up to four note codes, one per byte) and the notes the user
    /// picks for the next save. Notes for actuator n are listed only while channel n is active.
    /// The note codes are defined here, once (README).
    /// </summary>
    public class ServiceDataPanel : UserControl, IGetDataList
    {
        /// <summary>
        /// Actuator notes use code 10 + channel, i.e. 11..18. Channel 3 gives 13, shown as
        /// "Actuator 3 replaced". Code 10 itself matches neither table, so GetNoteText gives
        /// "Service note 10".
        /// </summary>
        private const uint ActuatorReplacedCode = 10;
        private const uint MaxChannels = 8;

        /// <summary>
        /// These codes (1..6) are always offered in the new-notes list, whatever channels are
        /// visible. FillNewNotes lists them in the dictionary's key enumeration order.
        /// </summary>
        private static readonly Dictionary<uint, string> GeneralNotes = new Dictionary<uint, string>
        {
            { 1, "Control box replaced" },
            { 2, "Battery replaced" },
            { 3, "Handset replaced" },
            { 4, "Cables checked" },
            { 5, "Software updated" },
            { 6, "Service inspection done" }
        };

        private readonly Label _softwareLabel;
        private readonly Label _hardwareLabel;
        private readonly ListBox _storedNotes;
        private readonly CheckedListBox _newNotes;
        /// <summary>
        /// Indexed by channel - 1. All entries start false, so at first only the general notes are
        /// offered.
        /// </summary>
        private readonly bool[] _visibleChannels = new bool[MaxChannels];
        /// <summary>
        /// Kept so GetData can report the numbers. Before the first update they stay 0, and GetData
        /// shows version "0.0".
        /// </summary>
        private uint _softwareNumber;
        private uint _versionMajor;
        private uint _versionMinor;
        private byte _hardwareIdentifier;

        public ServiceDataPanel()
        {
            Dock = DockStyle.Fill;
            AutoScroll = true;

            _softwareLabel = AddLabel("Control box software: -", FontsManager.Lato10, 15);
            _hardwareLabel = AddLabel("Hardware identifier: -", FontsManager.Lato10, 40);
            AddLabel("Service notes in the control box", FontsManager.LatoBold10, 75);
            _storedNotes = new ListBox { Font = FontsManager.Lato10, Location = new Point(ControlConstants.LeftControlsGap, 100), Size = new Size(300, 90) };
            Controls.Add(_storedNotes);
            AddLabel("Service notes to save with the report", FontsManager.LatoBold10, 205);
            _newNotes = new CheckedListBox { Font = FontsManager.Lato10, CheckOnClick = true, Location = new Point(ControlConstants.LeftControlsGap, 230), Size = new Size(300, 200) };
            Controls.Add(_newNotes);
            // Runs before any channel is visible, so the list starts with the six general notes
            // only.
            FillNewNotes();
        }

        /// <summary>
        /// The MCU type of the control box (bits 12-15 of MCUType).
        /// </summary>
        public byte HardwareIdentifier
        {
            // Write-only: the value is stored for GetData as well as shown.
            set
            {
                _hardwareIdentifier = value;
                RunOnUiThread(() => _hardwareLabel.Text = $"Hardware identifier: {value}");
            }
        }

        /// <summary>
        /// Shows the note codes read from the box; 0 is an empty slot.
        /// </summary>
        public void UpdateData(List<uint> codes)
        {
            // Texts are built on the calling thread before marshalling. For codes [3, 0, 12, 0]
            // the list shows "Handset replaced" and "Actuator 2 replaced"; the zeros are dropped.
            List<string> texts = codes.Where(code => code != 0).Select(GetNoteText).ToList();
            RunOnUiThread(() =>
            {
                _storedNotes.Items.Clear();
                _storedNotes.Items.AddRange(texts.ToArray());
            });
        }

        public void UpdateSoftwareNumber(uint softwareNumber, uint versionMajor, uint versionMinor)
        {
            _softwareNumber = softwareNumber;
            _versionMajor = versionMajor;
            _versionMinor = versionMinor;
            RunOnUiThread(() => _softwareLabel.Text = $"Control box software: {softwareNumber} v{versionMajor}.{versionMinor}");
        }

        /// <summary>
        /// Lists or hides the notes of actuator channel (1-based, 1..8).
        /// </summary>
        public void SetVisibleChannel(uint channel, bool visible)
        {
            // Out-of-range channels are ignored silently. For 0 this check also keeps channel - 1
            // from wrapping around as a uint.
            if (channel < 1 || channel > MaxChannels)
            {
                return;
            }
            _visibleChannels[channel - 1] = visible;
            // Rebuilds the whole list. A checked actuator note whose channel is hidden is dropped,
            // and comes back unchecked when the channel is shown again.
            RunOnUiThread(FillNewNotes);
        }

        /// <summary>
        /// The picked notes as "code:text", in list order.
        /// </summary>
        public List<string> GetServiceNotes()
        {
            // Example: a checked note 13 gives "13:Actuator 3 replaced".
            return _newNotes.CheckedItems.Cast<ServiceNote>().Select(note => $"{note.Code}:{note.Text}").ToList();
        }

        /// <summary>
        /// Only unchecks; the offered items stay listed.
        /// </summary>
        public void ClearNotes()
        {
            for (int i = 0; i < _newNotes.Items.Count; i++)
            {
                _newNotes.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Row order is fixed: the three identity rows, then every stored note, then every checked
        /// new note.
        /// </summary>
        public List<ReportData> GetData()
        {
            List<ReportData> data = new List<ReportData>
            {
                new ReportData("Control box software number", _softwareNumber.ToString()),
                new ReportData("Control box software version", $"{_versionMajor}.{_versionMinor}"),
                new ReportData("Hardware identifier", _hardwareIdentifier.ToString())
            };
            foreach (object note in _storedNotes.Items)
            {
                data.Add(new ReportData("Service note", note.ToString()));
            }
            // New-note rows carry only the text, unlike GetServiceNotes, which adds the code.
            foreach (ServiceNote note in _newNotes.CheckedItems)
            {
                data.Add(new ReportData("New service note", note.Text));
            }
            return data;
        }

        /// <summary>
        /// Lookup order: general table first, then the actuator range, else a generic "Service note
        /// N".
        /// </summary>
        private static string GetNoteText(uint code)
        {
            if (GeneralNotes.TryGetValue(code, out string text))
            {
                return text;
            }
            // Accepts 11..18 only; the subtraction gives the 1-based channel.
            if (code > ActuatorReplacedCode && code <= ActuatorReplacedCode + MaxChannels)
            {
                return $"Actuator {code - ActuatorReplacedCode} replaced";
            }
            return $"Service note {code}";
        }

        private void FillNewNotes()
        {
            // The checked codes are captured before Items.Clear(), which discards the check
            // states, so checks survive the rebuild for codes still listed.
            List<uint> checkedCodes = _newNotes.CheckedItems.Cast<ServiceNote>().Select(note => note.Code).ToList();
            _newNotes.Items.Clear();
            foreach (uint code in GeneralNotes.Keys)
            {
                _newNotes.Items.Add(new ServiceNote(code), checkedCodes.Contains(code));
            }
            for (uint channel = 1; channel <= MaxChannels; channel++)
            {
                if (_visibleChannels[channel - 1])
                {
                    uint code = ActuatorReplacedCode + channel;
                    _newNotes.Items.Add(new ServiceNote(code), checkedCodes.Contains(code));
                }
            }
        }

        private Label AddLabel(string text, Font font, int y)
        {
            Label label = new Label { Text = text, Font = font, AutoSize = true, Location = new Point(ControlConstants.LeftControlsGap, y) };
            Controls.Add(label);
            return label;
        }

        private void RunOnUiThread(Action action)
        {
            // Until the handle exists (during construction) the action runs inline. BeginInvoke
            // does not wait, so a label may change after the caller has returned.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The text is fixed when the note is created. ToString is what the list box displays.
        /// </summary>
        private class ServiceNote
        {
            public ServiceNote(uint code)
            {
                Code = code;
                Text = GetNoteText(code);
            }

            public uint Code { get; }

            public string Text { get; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
