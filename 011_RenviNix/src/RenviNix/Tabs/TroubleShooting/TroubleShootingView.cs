/*
 * Builds a WinForms troubleshooting page with an actuator statistics table, a control box
 * statistics panel and a button for downloading and sending a log file. Channels are registered
 * one at a time through AddActiveChannel. Once the count of active channels up to and including
 * the newest one equals ChannelsCount, InitializeTable disposes any existing table and button and
 * builds new ones from the active-channel flags. The Statistics_ and ActuatorTable_ methods
 * forward incoming values to those controls, so they need a table build to have run first. Save
 * clicks are re-raised as SaveButtonClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviNix.Helpers;
using GlobalUI;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.TroubleShooting
{
    public class TroubleShootingView : SDTView
    {
        #region Fields
        /// <summary>
        /// Horizontal gap between the table and the save button, and the vertical offset of the
        /// table below its title label.
        /// </summary>
        private const int RightControlGap = 30;
        private static string _imgPath = Path.Combine(SDTGlobal.ViewDllDirectory, "Images", "Actuators") + Path.DirectorySeparatorChar;
        public const uint MaxChannelsCount = 12;

        private ActuatorDataTable<MELVALINDataValueType> actuatorTable = null;
        private StatisticsInfo controlBoxStatisticsControl = null;
        private RoundedButton saveDataButton = null;
        private Label labelNote;
        private Label labelTitle;
        private Label labelTableTitle;
        /// <summary>
        /// Row captions for the table, in the same order as valuesType below: eleven entries each,
        /// matched by position.
        /// </summary>
        private List<string> infoList = new List<string>()
        {
            "Cutoff Limit OUT",
            "Cutoff Limit IN",
            "Total Overloads",
            "Total Work",
            "Total Acc. Duration",
            "Activations OUT",
            "Activations IN",
            "Actuator error type 1",
            "Actuator error type 2",
            "Actuator error type 3",
            "Position Lost"
        };
        /// <summary>
        /// Icon layout handed unchanged to ActuatorDataTable together with the image folder in
        /// _imgPath.
        /// </summary>
        private List<IconTableParams> tableIcons = new List<IconTableParams>()
        {
            new IconTableParams(1, 1, 1, 2, "Cutoff Limit.png"),
            new IconTableParams(1, 3, 1, 1,"Overload.png"),
            new IconTableParams(1, 4, 1, 1,"Work.png"),
            new IconTableParams(1, 5, 1, 1,"Total Acc. Duration.png"),
            new IconTableParams(1, 6, 1, 1,"AActivations OUT.png"),
            new IconTableParams(1, 7, 1, 1,"AActivations IN.png"),
            new IconTableParams(2, 1, 1, 1, "Arrow OUT.png"),
            new IconTableParams(2, 2, 1, 1, "Arrow IN.png"),
            new IconTableParams(1, 8,  1, 1,"Troubleshoot.png"),
            new IconTableParams(1, 9,  1, 1,"Troubleshoot.png"),
            new IconTableParams(1, 10, 1, 1,"Troubleshoot.png"),
            new IconTableParams(1, 11, 1, 1,"Troubleshoot.png"),
        };
        private List<MELVALINDataValueType> valuesType = new List<MELVALINDataValueType>()
        {
            MELVALINDataValueType.CutOffLimitOut,
            MELVALINDataValueType.CutOffLimitIn,
            MELVALINDataValueType.Overload,
            MELVALINDataValueType.Work,
            MELVALINDataValueType.AccDuration,
            MELVALINDataValueType.ActivationOut,
            MELVALINDataValueType.ActivationIn,
            MELVALINDataValueType.ActuatorError1Count,
            MELVALINDataValueType.ActuatorError2Count,
            MELVALINDataValueType.ActuatorError3Count,
            MELVALINDataValueType.PositionLostCount,

        };

        /// <summary>
        /// Maps each caption in the right-hand panel to the value it shows. Only "Actuator error"
        /// has HasCount false.
        /// </summary>
        private Dictionary<string, ErrorValueInfo> controlBoxStatisticTexts = new Dictionary<string, ErrorValueInfo>
        {
            { "Control box error", new ErrorValueInfo() { StateType = MELVALINDataValueType.CotrolBoxErrorCount, HasCount = true } },
            { "Controls error", new ErrorValueInfo() { StateType = MELVALINDataValueType.ControlsErrorCount, HasCount = true } },
            { "Duty cycle guard", new ErrorValueInfo() { StateType = MELVALINDataValueType.DcgCount, HasCount = true } },
            { "Actuator error", new ErrorValueInfo() { StateType = MELVALINDataValueType.ActuatorErrorSum, HasCount = false } },
        };

        /// <summary>
        /// One flag per channel, indexed by channel number. Flags are only ever set, so a channel
        /// that stops sending data keeps its place in the table.
        /// </summary>
        private bool[] activeChanels = new bool[MaxChannelsCount];

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Properties
        /// <summary>
        /// Number of active channels that must be counted before the table is built; see
        /// UpdateTableIfNeeded.
        /// </summary>
        public uint ChannelsCount { get; set; }
        #endregion

        #region Constructors
        public TroubleShootingView()
        {
            InitializeComponent();

            // Fonts are assigned after InitializeComponent because the labels are created there.
            // The title gets the SDK major and minor version appended, for example "CALVORO
            // Troubleshooting v2.5".
            labelTitle.Font = FontsManager.LatoBold18;
            labelTitle.UseCompatibleTextRendering = true;
            labelTitle.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";

            labelTableTitle.Font = FontsManager.LatoBold12;
            labelTableTitle.UseCompatibleTextRendering = true;

            labelNote.Font = FontsManager.Lato9;
            labelNote.UseCompatibleTextRendering = true;

            labelTitleNote.Font = FontsManager.Lato10;
            labelTitleNote.UseCompatibleTextRendering = true;
        }
        #endregion

        #region Public
        /// <summary>
        /// The checks run from the highest external channel pair down, so the first defined pair
        /// wins: 6 or 7 gives 12, 4 or 5 gives 10, 2 or 3 gives 8, 0 or 1 gives 6, and none keeps
        /// 4.
        /// </summary>
        public void Initialize()
        {
            int channelsCount = 4;

            // Temp data for showing.
            if (SDTGlobal.ExternalChannelDefined[6] || SDTGlobal.ExternalChannelDefined[7])
                channelsCount = 12;
            else if (SDTGlobal.ExternalChannelDefined[4] || SDTGlobal.ExternalChannelDefined[5])
                channelsCount = 10;
            else if (SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
                channelsCount = 8;
            else if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
                channelsCount = 6;
        }
        #endregion

        #region Private
        /// <summary>
        /// Rebuilds the table each time it is called. The old table and button are removed and
        /// disposed first, and the button's click handler is detached so the disposed button holds
        /// no reference to this view.
        /// </summary>
        private void InitializeTable()
        {
            if (actuatorTable != null)
            {
                Controls.Remove(actuatorTable);
                actuatorTable.Dispose();
                actuatorTable = null;
            }

            if (saveDataButton != null)
            {
                saveDataButton.Click -= OnSaveBtnClick;
                Controls.Remove(saveDataButton);
                saveDataButton.Dispose();
                saveDataButton = null;
            }

            // With no active channel, nothing is built and the statistics panel stays null.
            if (!activeChanels.Contains(true))
                return;

            actuatorTable = new ActuatorDataTable<MELVALINDataValueType>(activeChanels, infoList, tableIcons, valuesType, _imgPath)
            {
                Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, labelTableTitle.Location.Y + RightControlGap)
            };

            // Marks the cut-off limits and the actuator error count as read-only in the table.
            actuatorTable.ReadOnlyValues(new MELVALINDataValueType[]
            {
                MELVALINDataValueType.CutOffLimitOut,
                MELVALINDataValueType.CutOffLimitIn,
                MELVALINDataValueType.ActuatorErrorCount,
            }, true);

            actuatorTable.ReadOnly = true;
            Controls.Add(actuatorTable);

            // Add statistic panel on the right side
            if (controlBoxStatisticsControl == null)
            {
                controlBoxStatisticsControl = new StatisticsInfo(controlBoxStatisticTexts)
                {
                    Location = new System.Drawing.Point(labelTitleNote.Location.X + labelTitleNote.Width + (ControlConstants.GapBetweenControls * 5), labelTitle.Location.Y + 10)
                };

                Controls.Add(controlBoxStatisticsControl);
            }

            // Must run after the table is placed, because the button's position is computed from
            // the table's size.
            AddSaveBtn();
            // Width covers the left gap, the table, the button and a 60 px margin. Height reaches
            // the table's bottom plus the note label and 5 px, so scrolling shows everything.
            AutoScrollMinSize = new System.Drawing.Size(ControlConstants.LeftControlsGap + actuatorTable.Width + saveDataButton.Width + 60,
                                                        actuatorTable.Height + actuatorTable.Location.Y + labelNote.Height + 5);

            controlBoxStatisticsControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            saveDataButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        }
        private void AddSaveBtn()
        {
            // Expects actuatorTable to be set. The button sits 30 px to the right of the table,
            // and y = table bottom - button height lines up the bottoms of both.
            saveDataButton = new RoundedButton("Download and send log file", FontsManager.Lato10, 55);
            saveDataButton.Width = 115;
            int x = ControlConstants.LeftControlsGap + actuatorTable.Width + RightControlGap;
            int y = actuatorTable.Height + actuatorTable.Location.Y - saveDataButton.Height;
            saveDataButton.Location = new Point(x, y);
            saveDataButton.Click += OnSaveBtnClick;
            Controls.Add(saveDataButton);
        }
        #endregion

        #region Interface methods

        /// <summary>
        /// Needs the panel from InitializeTable; before any channel is active it is null.
        /// </summary>
        public void Statistics_UpdateCounters(Dictionary<MELVALINDataValueType, double> values)
        {
            controlBoxStatisticsControl.UpdateCounters(values);
        }

        public void Statistics_UpdateState(MELVALINDataValueType type, bool error)
        {
            controlBoxStatisticsControl.UpdateState(type, error);
        }

        /// <summary>
        /// actNum is passed as is to the table, which was built from the activeChanels flags.
        /// </summary>
        public void ActuatorTable_UpdateData(uint actNum, Dictionary<MELVALINDataValueType, double> values)
        {
            actuatorTable.UpdateData(actNum, values);
        }

        public void ActuatorTable_UpdateErrors(uint actNum, Dictionary<MELVALINDataValueType, double> values)
        {
            actuatorTable.UpdateErrors(actNum, values);
        }

        /// <summary>
        /// ActuatorDataHelper reduces the direction status bits for this channel to a single error
        /// flag, which the table then shows.
        /// </summary>
        public void ActuatorTable_UpdateErrorStatus(uint actNum, uint directionStatus)
        {
            if (ActuatorDataHelper.GetErrorStatusOnChannel(actNum, directionStatus))
                actuatorTable.UpdateErrorsStatus(actNum, true);
            else
                actuatorTable.UpdateErrorsStatus(actNum, false);

        }

        void OnSaveBtnClick(object sender, EventArgs e)
        {
            SaveButtonClick?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler SaveButtonClick;

        /// <summary>
        /// Position-lost values go through the same table update as ordinary data.
        /// </summary>
        internal void ActuatorTable_UpdatePositionLost(uint actNum, Dictionary<MELVALINDataValueType, double> values)
        {
            actuatorTable.UpdateData(actNum, values);
        }

        internal void ActuatorTable_UpdateWithErrors(uint actNum, Dictionary<MELVALINDataValueType, string> errors)
        {
            actuatorTable.UpdateDataWithError(actNum, errors);
        }
        /// <summary>
        /// num is a zero-based channel index and must be below MaxChannelsCount, or the array
        /// access throws.
        /// </summary>
        internal void AddActiveChannel(uint num)
        {
            //there is a non-stiop problem where a channel reissues data even if not present
            //keeping the channel number solves this problem
            if (!activeChanels[num])
            {
                activeChanels[num] = true;
            }
            // Passes num + 1 so that the count includes channel num itself.
            UpdateTableIfNeeded(num + 1);
        }

        /// <summary>
        /// Example: ChannelsCount 3, channels 0, 1 and 2 active. Adding channel 2 counts 3 and
        /// builds the table. Adding channel 1 counts only 2 and skips the build.
        /// </summary>
        private void UpdateTableIfNeeded(uint num)
        {
            int numberOfChannels = GetActiveChannelNum(num);

            ///hot fix 
            /// we disable partiatly initialized tables and wait until all the channels initialize their tables
            /// this way avoiding initialization normal tables after detecting extra ones
            if (numberOfChannels == ChannelsCount)
            {
                InitializeTable();
            }
        }


        /// <summary>
        /// Counts set flags in indices 0 to actuatorNum - 1, capped at the array length.
        /// </summary>
        private int GetActiveChannelNum(uint actuatorNum)
        {
            int count = 0;

            for (int i = 0; i < activeChanels.Length && i < actuatorNum; i++)
            {
                if (activeChanels[i])
                    count++;
            }

            return count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Iterates over a copy because disposing a child removes it from Controls, which
                // would change the collection during the loop.
                foreach (Control item in new System.Collections.ArrayList(Controls))
                {
                    Control control = item as Control;
                    if (control is RoundedButton)
                        (control as RoundedButton).Click -= this.OnSaveBtnClick;

                    control.Dispose();
                }
                Controls.Clear();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer-Generated Code
        private void InitializeComponent()
        {
            this.labelNote = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelTableTitle = new System.Windows.Forms.Label();
            this.labelTitleNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelNote
            // 
            this.labelNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelNote.AutoSize = true;
            this.labelNote.Location = new System.Drawing.Point(25, 462);
            this.labelNote.Name = "labelNote";
            this.labelNote.Size = new System.Drawing.Size(418, 13);
            this.labelNote.TabIndex = 7;
            this.labelNote.Text = "CALVORO is not liable for any damage or accidents caused by misuse of Service Data " +
    "Tool";
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(25, 17);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(147, 13);
            this.labelTitle.TabIndex = 6;
            this.labelTitle.Text = "CALVORO Troubleshooting";
            // 
            // labelTableTitle
            // 
            this.labelTableTitle.AutoSize = true;
            this.labelTableTitle.Location = new System.Drawing.Point(25, 110);
            this.labelTableTitle.Name = "labelTableTitle";
            this.labelTableTitle.Size = new System.Drawing.Size(131, 13);
            this.labelTableTitle.TabIndex = 5;
            this.labelTableTitle.Text = "ACTUATOR STATISTICS";
            // 
            // labelTitleNote
            // 
            this.labelTitleNote.AutoSize = true;
            this.labelTitleNote.Location = new System.Drawing.Point(25, 45);
            this.labelTitleNote.Name = "labelTitleNote";
            this.labelTitleNote.Size = new System.Drawing.Size(344, 13);
            this.labelTitleNote.TabIndex = 8;
            this.labelTitleNote.Text = "This page is only intended for trained or authorized Service Technicians";
            // 
            // TroubleShootingView
            // 
            this.Controls.Add(this.labelTitleNote);
            this.Controls.Add(this.labelNote);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelTableTitle);
            this.Name = "TroubleShootingView";
            this.Size = new System.Drawing.Size(751, 480);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private Label labelTitleNote;
    }
}
