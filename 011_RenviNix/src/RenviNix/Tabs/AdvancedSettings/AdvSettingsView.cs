/*
 * A settings panel that shows per-actuator statistics and system status values in two tables, with
 * buttons that raise GetDataClicked and SaveDataClicked for a listener to handle. Channels are
 * reported one at a time through AddActiveChannel, which records them in the shared activeChanels
 * array. Once the number of active channels reaches ChannelsCount, InitializeTable rebuilds both
 * tables, sizes the scroll area and places the buttons. The UpdateData, UpdateErrors and Get
 * methods only work after that build, because they go straight to the table fields.
 */
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using GlobalUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;

namespace RenviNix.Tabs.AdvancedSettings
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Calvoro.CB.SDT.SDK;
    using Calvoro.CB.SDT.SDK.Controls;
    using Calvoro.CB.SDT.SDK.MVP;

    public partial class AdvSettingsView : SDTView
    {
        /// <summary>
        /// Used both as a horizontal margin from the right edge and as a vertical offset below the
        /// section titles.
        /// </summary>
        private const int RightControlGap = 30;
        private const int GetDataBtnY = 80;
        public const uint MaxChannelsCount = 12;
        private const string ValueNamerStrFormat = "Actuator {0}: {1}";
        private ActuatorDataTable<MELVALINDataValueType> table;
        private DataTable<MELVALINDataValueType> statusTable;
        /// <summary>
        /// One flag per channel, indexed from zero, so it has MaxChannelsCount entries;
        /// InitializeTable builds the actuator table from it.
        /// </summary>
        private bool[] activeChanels = new bool[MaxChannelsCount];
        /// <summary>
        /// Ends with a directory separator so icon file names can be appended directly.
        /// </summary>
        private static string _imgPath = Path.Combine(SDTGlobal.ViewDllDirectory, "Images", "Actuators") + Path.DirectorySeparatorChar;
        private RoundedButton getDataButton;
        private RoundedButton saveDataButton;
        private Label labelTableTitle;
        private Label labelTitle;
        private Label labelTitleNote;
        private Label labelNote;
        private Label labelSystemTableTitle;
        /// <summary>
        /// Keeps the reminder labels created by AddSaveBtn so a later rebuild can remove and
        /// dispose them instead of stacking duplicates.
        /// </summary>
        private readonly List<Label> saveReminderLabels = new List<Label>();
        /// <summary>
        /// Row captions for the actuator table: 13 entries in the same order as _valuesType, so a
        /// new row needs an entry at the same position in both lists.
        /// </summary>
        private List<string> _infoList = new List<string>()
        {
            "Cutoff Limit OUT",
            "Cutoff Limit IN",
            "Overloads OUT",
            "Overloads IN",
            "Work OUT",
            "Work IN",
            "Acc. Duration OUT",
            "Acc. Duration IN",
            "Activations OUT",
            "Activations IN",
            "EOS OUT",
            "EOS IN",
            "Actuator errors",
        };
        /// <summary>
        /// Five captions in the same order as _statusValuesType.
        /// </summary>
        private List<string> _statusList = new List<string>()
        {
            "Application status 1",
            "Application status 2",
            "Application status 3",
            "Application status 4",
            "Application status 5",
        };
        private List<IconTableParams> _tableIcons = new List<IconTableParams>()
        {
            new IconTableParams(1, 1, 1, 2, "Cutoff Limit.png"),
            new IconTableParams(1, 3, 1, 2, "Overload.png"),
            new IconTableParams(1, 5, 1, 2, "Work.png"),
            new IconTableParams(1, 7, 1, 2, "Total Acc. Duration.png"),
            new IconTableParams(1, 9, 1, 1, "AActivations OUT.png"),
            new IconTableParams(1, 10, 1, 1, "AActivations IN.png"),
            new IconTableParams(2, 1, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 2, 1, 1, "Arrow IN.png"),     // IN
            new IconTableParams(2, 3, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 4, 1, 1, "Arrow IN.png"),     // IN
            new IconTableParams(2, 5, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 6, 1, 1, "Arrow IN.png"),     // IN
            new IconTableParams(2, 7, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 8, 1, 1, "Arrow IN.png"),     // IN
            new IconTableParams(2, 11, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 12, 1, 1, "Arrow IN.png"),     // IN
            new IconTableParams(1, 13, 1, 1, "Troubleshoot.png")

        };

        private List<MELVALINDataValueType> _valuesType = new List<MELVALINDataValueType>()
        {
            MELVALINDataValueType.CutOffLimitOut,
            MELVALINDataValueType.CutOffLimitIn,
            MELVALINDataValueType.OverloadOut,
            MELVALINDataValueType.OverloadIn,
            MELVALINDataValueType.WorkOut,
            MELVALINDataValueType.WorkIn,
            MELVALINDataValueType.AccDurationOut,
            MELVALINDataValueType.AccDurationIn,
            MELVALINDataValueType.ActivationOut,
            MELVALINDataValueType.ActivationIn,
            MELVALINDataValueType.EndStopsOut,
            MELVALINDataValueType.EndStopsIn,
  MELVALINDataValueType.ActuatorErrorCount,
        };

        private List<MELVALINDataValueType> _statusValuesType = new List<MELVALINDataValueType>()
        {
            MELVALINDataValueType.ApplicationStatus1,
            MELVALINDataValueType.ApplicationStatus2,
            MELVALINDataValueType.ApplicationStatus3,
            MELVALINDataValueType.ApplicationStatus4,
            MELVALINDataValueType.ApplicationStatus5,
        };

        public event EventHandler SaveDataClicked;
        public event EventHandler GetDataClicked;
        /// <summary>
        /// Target number of active channels; UpdateTableIfNeeded rebuilds the tables only when the
        /// running count equals this value.
        /// </summary>
        public uint ChannelsCount { get; set; }


        public AdvSettingsView()
        {
            // Fonts and the version suffix are applied after InitializeComponent, because the
            // designer labels do not exist before it runs.
            this.InitializeComponent();
            this.labelTableTitle.Font = FontsManager.LatoBold12;
            this.labelTableTitle.UseCompatibleTextRendering = true;
            this.labelSystemTableTitle.Font = FontsManager.LatoBold12;
            this.labelSystemTableTitle.UseCompatibleTextRendering = true;
            this.labelTitle.Font = FontsManager.LatoBold18;
            this.labelTitle.UseCompatibleTextRendering = true;
            this.labelTitle.Text = $"{this.labelTitle.Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            this.labelTitleNote.Font = FontsManager.Lato10;
            this.labelTitleNote.UseCompatibleTextRendering = true;
            this.labelNote.Font = FontsManager.Lato9;
            this.labelNote.UseCompatibleTextRendering = true;

            // The Get Data button gets no location here; InitializeTable places it to the left of
            // the Save Data button once that button exists.
            getDataButton = new RoundedButton("Get Data from CB", FontsManager.Lato10, 50, 130);
            this.getDataButton.Anchor =  AnchorStyles.Bottom | AnchorStyles.Right;
            this.getDataButton.Click += this.getDataButton_Click;
            this.Controls.Add(this.getDataButton);
        }

        private void AddTable()
        {
            var count = 4;
            if (SDTGlobal.ExternalChannelDefined[6] || SDTGlobal.ExternalChannelDefined[7])
                count = 12;
            else if (SDTGlobal.ExternalChannelDefined[4] || SDTGlobal.ExternalChannelDefined[5])
                count = 10;
            else if (SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
                count = 8;
            else if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
                count = 6;
        }

        /// <summary>
        /// Replaces any existing tables, so calling it again yields one actuator table, one status
        /// table and one save button, not extra copies. If no flag is true it returns right after
        /// removing the old actuator table, and the other controls stay as they were.
        /// </summary>
        internal void InitializeTable(bool[] activeChanels)
        {
            if (this.table != null)
            {
                this.Controls.Remove(this.table);
                this.table.Dispose();
                this.table = null;
            }

            if (!activeChanels.Contains(true))
                return;

            this.table = new ActuatorDataTable<MELVALINDataValueType>(activeChanels, _infoList, _tableIcons, _valuesType, _imgPath);
            this.table.Location = new Point(ControlConstants.LeftControlsGap, labelTableTitle.Location.Y + RightControlGap);
            // One flag per channel, 12 in all, matching MaxChannelsCount.
            this.table.SetReadOnlyActuators(new[]
                { false, false, false, false, true, true, true, true, true, true, true, true });
            this.table.ReadOnlyValues(new[] { MELVALINDataValueType.CutOffLimitOut, MELVALINDataValueType.CutOffLimitIn,MELVALINDataValueType.ActuatorErrorCount}, true);
            Controls.Add(this.table);
            
            if (this.statusTable != null)
            {
                this.Controls.Remove(this.statusTable);
                this.statusTable.Dispose();
            }

            statusTable = new DataTable<MELVALINDataValueType>(_statusList, null, _statusValuesType, _imgPath);
            // The status table sits to the right of the actuator table, on the same row.
            this.statusTable.Location = new Point(this.table.Location.X + table.Size.Width + ControlConstants.GapBetweenControls, labelTableTitle.Location.Y + RightControlGap);
            // All five status value types are listed, so the whole status table is marked
            // read-only.
            this.statusTable.ReadOnlyValues(
                new[]
                {
                    MELVALINDataValueType.ApplicationStatus1, MELVALINDataValueType.ApplicationStatus2, MELVALINDataValueType.ApplicationStatus3,
                    MELVALINDataValueType.ApplicationStatus4, MELVALINDataValueType.ApplicationStatus5
                }, true);
            // Moves the system title so it lines up with the status table's left edge.
            this.labelSystemTableTitle.Location = new Point(this.statusTable.Location.X, labelTableTitle.Location.Y);
            
            Controls.Add(this.statusTable);

            // AddSaveBtn places its controls from this size, so it must be set first. Width is the
            // left gap plus the table width, room for two button widths, and the fixed gaps.
            // Height is the table's bottom edge plus the note label and 5 pixels.
            this.AutoScrollMinSize = new Size(ControlConstants.LeftControlsGap + table.Width +getDataButton.Width*2 + RightControlGap + ControlConstants.GapBetweenControls + 50, table.Height + table.Location.Y + labelNote.Height + 5);
            AddSaveBtn();
            // Runs after AddSaveBtn because it reads the new save button's position: same Y,
            // shifted left by its own width plus GapBetweenControls plus 20.
            this.getDataButton.Location = new Point(this.saveDataButton.Location.X - this.getDataButton.Width - ControlConstants.GapBetweenControls - 20, this.saveDataButton.Location.Y);

        }

        /// <summary>
        /// num is zero-based and must be below MaxChannelsCount. The helpers take one-based
        /// numbers, hence num + 1. A channel that is already active is not set again, but the
        /// rebuild check still runs and can rebuild the tables once more.
        /// </summary>
        internal void AddActiveChannel(uint num)
        {
            if (!activeChanels[num])
            {
                this.UpdateChannelState(num + 1, true);
            }

            this.UpdateTableIfNeeded(num + 1);
        }

        /// <summary>
        /// Example: ChannelsCount = 2, with channels 0 and 2 active. Adding channel 2 passes 3, the
        /// count over indices 0..2 is 2, and the tables are rebuilt.
        /// </summary>
        private void UpdateTableIfNeeded(uint num)
        {
            var channelNum = GetActiveChannelNum(num);
            
            if (channelNum == ChannelsCount)
            {
                this.InitializeTable(this.activeChanels);
            }
        }

        /// <summary>
        /// Counts true flags among the first actuatorNum entries. For flags [true, false, true,
        /// ...] and actuatorNum 3 it returns 2, and the array length caps the loop.
        /// </summary>
        private int GetActiveChannelNum(uint actuatorNum)
        {
            int num = 0;
            for (int i = 0; i < activeChanels.Length && i < actuatorNum; i++)
            {
                if (activeChanels[i]) num++;
            }

            return num;
        }

        /// <summary>
        /// num is one-based, so channel 1 maps to index 0.
        /// </summary>
        private void UpdateChannelState(uint num, bool activate)
        {
            this.activeChanels[num - 1] = activate;
        }

        public void Initialize()
        {
            AddTable();
        }

        /// <summary>
        /// Disposes the previous button, after unhooking its handler, and the previous reminder
        /// labels before creating new ones. Positions come from AutoScrollMinSize, with the button
        /// 30 pixels in from the right and bottom edges.
        /// </summary>
        private void AddSaveBtn()
        {
            if (this.saveDataButton != null)
            {
                this.saveDataButton.Click -= this.saveDataButton_Click;
                this.Controls.Remove(this.saveDataButton);
                this.saveDataButton.Dispose();
            }

            foreach (var oldLabel in this.saveReminderLabels)
            {
                this.Controls.Remove(oldLabel);
                oldLabel.Dispose();
            }

            this.saveReminderLabels.Clear();
            var message = new List<string> { "Please remember to save", "report with existing data", "before exchanging the", "control box" };
            this.saveDataButton = new RoundedButton("Save Data", FontsManager.Lato10, 50, 130);
            var x = AutoScrollMinSize.Width - saveDataButton.Width - RightControlGap;
            var y = AutoScrollMinSize.Height - saveDataButton.Height - RightControlGap;//таблица + btn + label
            var j = 0;
            // The four labels start 67 pixels above the button (15 + 13 × 4) and are 13 pixels
            // apart. The last one starts at y - 28 and, at 15 pixels tall, ends 13 pixels above
            // the button.
            var fooY = y - 15 - 13 * message.Count;
            foreach (
                var label in
                message.Select(item => new Label {Font = FontsManager.Lato9})
            )
            {
                label.UseCompatibleTextRendering = true;
                using (var gh = this.CreateGraphics())
                {
                    // The measured text width is rounded up so the label never clips, for example
                    // 131.2 becomes 132.
                    var size = gh.MeasureString(message[j], label.Font);
                    label.Size = new Size((int)Math.Ceiling(size.Width), 15);
                }
                label.Location = new Point(x, fooY + j * 13);
                label.Name = "label" + (j + 1);
                label.Text = message[j];
                // Bottom-right anchoring keeps the labels fixed relative to the save button when
                // the view is resized.
                label.Anchor =  AnchorStyles.Bottom | AnchorStyles.Right;
                this.Controls.Add(label);
                this.saveReminderLabels.Add(label);
                j++;
            }

            this.saveDataButton.Location = new Point(x, y);
            this.saveDataButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.saveDataButton.Click += this.saveDataButton_Click;
            this.Controls.Add(this.saveDataButton);
        }

        /// <summary>
        /// num is zero-based here; the table receives it as one-based.
        /// </summary>
        public void UpdateErrors(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            table.UpdateErrors(num + 1, values);
        }

        public void UpdateData(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            table.UpdateData(num + 1, values);
        }

        public void UpdateData(uint num, Dictionary<MELVALINDataValueType, string> values)
        {
            table.UpdateData(num + 1, values);
        }

        private void getDataButton_Click(object sender, EventArgs e)
        {
            if (this.GetDataClicked != null)
                this.GetDataClicked(this, EventArgs.Empty);
        }

        private void saveDataButton_Click(object sender, EventArgs e)
        {
            if (this.SaveDataClicked != null)
                this.SaveDataClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// actuatorNum is passed to the table unchanged, with no +1 as in UpdateData.
        /// </summary>
        public Dictionary<MELVALINDataValueType, double> GetActuatorData(int actuatorNum)
        {
            return table.GetData(actuatorNum);
        }

        public Dictionary<MELVALINDataValueType, double> GetStatusData()
        {
            return statusTable.GetData();
        }

        public void UpdateStatusData(Dictionary<MELVALINDataValueType, double> statusValues)
        {
            statusTable.UpdateData(statusValues);
        }

        /// <summary>
        /// Unhooks both button click handlers before disposing the designer components and the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.saveDataButton != null) this.saveDataButton.Click -= this.saveDataButton_Click;

                if (this.getDataButton != null) this.getDataButton.Click -= this.getDataButton_Click;
            }

            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
