/*
 * Shows a scrollable summary screen. At the top are a primary check box, a prevent-power-down
 * check box, a power indicator and an info control. Below them sit up to twelve actuator tables,
 * stacked two per column. Actuator tables are created and destroyed on demand from direction and
 * work updates. Each change calls `CorrectLocation`, which repacks the tables, moves the info
 * control and recomputes the scroll area. Check-box changes are passed outward through the
 * `PrimaryChanged`, `PreventPowerDownChanged` and `ActuatorMonitorChanged` events. The constructor
 * must run `InitializeComponent` before `InitControls` and the scroll setup, because both read the
 * labels it creates.
 */
using System.Reflection;
using RenviNix.Helpers;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls.BaseControls;
using Calvoro.CB.SDT.SDK.MVP;
using GlobalCommunication;

namespace RenviNix.Tabs.SummaryView
{
    public class SummaryView : SDTView
    {
        /// <summary>
        /// Carries the 1-based actuator number read from the table's Tag, plus the new check-box
        /// state.
        /// </summary>
        public event EventHandler<CustomEventArgsWith2Params<byte, bool>> ActuatorMonitorChanged;

        private static string _directoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Ends with a directory separator, so image file names can be appended directly.
        /// </summary>
        private static string _imgPath = Path.Combine(_directoryPath, "Images", "Actuators") + Path.DirectorySeparatorChar;
        public event EventHandler<CustomEventArgs<bool>> PreventPowerDownChanged;
        public event EventHandler<CustomEventArgs<bool>> PrimaryChanged;
        private Label _titleLabel;
        private Label _labelNote;

        /// <summary>
        /// Fixes the valid 0-based slot indices at 0–11.
        /// </summary>
        private const uint ActuatorCount = 12;
        private const uint ActuatorsInColumn = 2;
        private ActuatorTableInfo<MELVALINDataValueType>[] _actuators = new ActuatorTableInfo<MELVALINDataValueType>[ActuatorCount];

        private PowerControl _powerControl;
        private Point _startActuatorPosition;
        private CustomInfoControl _infoControl;
        private CustomCheckBox _preventPowerDownCheckbox;
        private CustomCheckBox _isPrimaryCheckbox;

        /// <summary>
        /// This single "Status" entry is shared by every actuator table that `CreateActuatorTable`
        /// builds.
        /// </summary>
        private Dictionary<string, TableParams> textList = new Dictionary<string, TableParams>()
        {
            ["Status"] = new TableParams(0, 0, 1, 1) { Width = 100 }
        };
        private List<IconTableParams> _tableIcons = new List<IconTableParams>();
        private List<MELVALINDataValueType> _valuesType = new List<MELVALINDataValueType>();

        public SummaryView()
        {
            InitializeComponent();
            InitControls();

            // Starts the scroll height at the note label's height. `CorrectLocation` replaces it
            // once tables exist.
            AutoScrollMinSize = new Size(20, _labelNote.Height);
            _titleLabel.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            _prevChStatus = new double?[ActuatorCount];
            _chPositionChanged = new bool[ActuatorCount];
        }

        /// <summary>
        /// num is a 0-based slot, and the table is labelled num + 1, so slot 0 shows "Act 1". Its
        /// (0, 0) location is overwritten by `CorrectLocation`.
        /// </summary>
        public void AddActuator(uint num)
        {
            _actuators[num] = CreateActuatorTable(num + 1, 0, 0);
            CorrectLocation();
        }

        /// <summary>
        /// Nulling the slot lets a later direction or work update recreate the table.
        /// </summary>
        private void RemoveActuator(uint num)
        {
            _actuators[num].Dispose();
            _actuators[num] = null;
            CorrectLocation();
        }

        internal void UpdateErrorStatus(Dictionary<MELVALINDataValueType, uint> values)
        {
            uint sysErrorState = values[MELVALINDataValueType.ErrorState];

            // These are exact comparisons, not bit tests. Only the values 0x01, 0x02 and 0x03 flag
            // the error, so 0x00 or 0x05 clears it.
            bool isSysError   = sysErrorState == 0x01;
            bool isWarning    = sysErrorState == 0x03;
            bool isForcedStop = sysErrorState == 0x02;

            _infoControl.UpdateError(isSysError || isWarning || isForcedStop);
        }

        internal void UpdateBattery(Dictionary<MELVALINDataValueType, uint> values)
        {
            uint powerState = values[MELVALINDataValueType.CBStatus];
            bool isForcedDOG = (powerState & 0x40) != 0;
            _infoControl.UpdateDCG(isForcedDOG);

            bool isNormalBattery = (powerState & 0x04) != 0;
            bool isMainPowerOn   = (powerState & 0x02) == 0x02;
            bool isMainPowerOnly = (powerState & 0x01) == 0x01;

            // The battery branch takes precedence, so the mains-only and mains-on bits matter here
            // only when bit 0x04 is clear.
            if (isNormalBattery)
            {
                // Only the low byte is kept, so a raw value of 0x150 becomes 0x50 (80).
                uint batteryState = values[MELVALINDataValueType.BatteryActualCapacityPercent] & 0xFF;
                // This value is shown as "Unknown capacity" instead of a percentage.
                if (batteryState == 0x7F)
                {
                    _powerControl.UpdatePowerStateText(batteryState, "Unknown capacity");
                }
                else if (isNormalBattery)
                {
                    // With bit 0x01 also set, the indicator shows battery plus mains. Otherwise it
                    // shows battery alone with the capacity.
                    if (isMainPowerOnly) _powerControl.UpdatePowerState(PowerControlType.BatteryAndMainsPower, batteryState);
                    else _powerControl.UpdatePowerState(PowerControlType.BatteryPersent, batteryState); //Only battery on
                }
                else
                {
                    if (batteryState == 0)
                    {
                        _powerControl.UpdatePowerStateText(0, "Low capacity");
                    }
                    else
                    {
                        _powerControl.UpdatePowerStateText(batteryState, "");
                    }
                }
            }
            else if (isMainPowerOnly)
            {
                // Mains-only without bit 0x04 shows mains power with a value of 0.
                _powerControl.UpdatePowerState(PowerControlType.MainsPower, 0);
            }
            else if (isMainPowerOn)
            {
                _powerControl.UpdatePowerState(PowerControlType.BatteryPersent, 0);
            }
            // Moves the info control to four gaps right of the power indicator, keeping its Y
            // position.
            _infoControl.Location = new(_powerControl.Location.X+_powerControl.Width+ ControlConstants.GapBetweenControls*4, _infoControl.Location.Y);
        }

        /// <summary>
        /// Any exception is swallowed. An update name the helper cannot map, or an index outside
        /// 0–11, leaves the view unchanged.
        /// </summary>
        public void UpdatePosition(MELVALINUpdateType update, double position)
        {
            try
            {
                // The helper returns a 1-based actuator number, and subtracting 1 turns it into
                // the slot index.
                uint actuatorNumber = ActuatorDataHelper.GetActuatorNum(update.ToString()) - 1;
                if (_actuators[actuatorNumber] != null)
                {
                    _actuators[actuatorNumber].UpdatePosition(position);
                }
            }
            catch 
            {
                // Ignore
            }

        }
        /// <summary>
        /// Unlike `UpdatePosition`, this method has no try block. A missing table is created only
        /// for In or Out. The new table is not handed this direction, and other statuses for a
        /// missing table are dropped.
        /// </summary>
        public void UpdateDirection(MELVALINUpdateType update, DirectionStatus directionStatus)
        {
            uint actuatorNumber = ActuatorDataHelper.GetActuatorNum(update.ToString())-1;

            if (_actuators[actuatorNumber] != null)
            {
                _actuators[actuatorNumber].UpdateDirection(directionStatus);
            }
            else
            {
                if(directionStatus==DirectionStatus.In || directionStatus == DirectionStatus.Out) AddActuator(actuatorNumber);
            }
        }

        /// <summary>
        /// Same as the overload above, but takes the 0-based slot directly.
        /// </summary>
        public void UpdateDirection(uint num, DirectionStatus directionStatus)
        {
            if (_actuators[num] != null)
            {
                _actuators[num].UpdateDirection(directionStatus);
            }
            else
            {
                if (directionStatus == DirectionStatus.In || directionStatus == DirectionStatus.Out) AddActuator(num);
            }
        }

        /// <summary>
        /// Work equal to 0 removes an existing table, and work above 0 creates a missing one. A
        /// dictionary without the Work key throws.
        /// </summary>
        internal void UpdateActuatorWork(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            if (_actuators[num] != null)
            {
                if (values[MELVALINDataValueType.Work] == 0)
                {
                    RemoveActuator(num);
                }
            }
            else
            {
                if (values[MELVALINDataValueType.Work] > 0)
                {
                    AddActuator(num);
                }
            }
        }

        /// <summary>
        /// Stacks the controls vertically, each placed below the previous one's bottom edge. The
        /// actuator area starts one gap below the power indicator.
        /// </summary>
        private void InitControls()
        {
            _isPrimaryCheckbox = new CustomCheckBox();
            _isPrimaryCheckbox.Text = "Is primary";
            _isPrimaryCheckbox.Location = new Point(ControlConstants.LeftControlsGap, ControlConstants.TopFirstControls);
            _isPrimaryCheckbox.Font = FontsManager.Lato10;
            _isPrimaryCheckbox.CheckedChanged += PrimaryCheckbox_CheckedChanged;
            // Set after the handler is attached. During construction nothing can have subscribed
            // yet, so the null check in the handler keeps this silent.
            _isPrimaryCheckbox.Checked = SDTGlobal.IsPrimary;
            _isPrimaryCheckbox.AutoSize = true;
            _isPrimaryCheckbox.Enabled = true;
            Controls.Add(_isPrimaryCheckbox);

            _preventPowerDownCheckbox = new CustomCheckBox();
            _preventPowerDownCheckbox.Text = "Prevent power down";
            _preventPowerDownCheckbox.Location = new Point(ControlConstants.LeftControlsGap, _isPrimaryCheckbox.Location.Y + _isPrimaryCheckbox.Height);
            _preventPowerDownCheckbox.Font = FontsManager.Lato10;
            _preventPowerDownCheckbox.CheckedChanged += PreventPowerDownCheckbox_CheckedChanged;
            _preventPowerDownCheckbox.AutoSize = true;
            // Stays disabled until `InitKeepAliveCheckBox` runs, and is visible only for USB
            // communication.
            _preventPowerDownCheckbox.Enabled = false;
            _preventPowerDownCheckbox.Visible = SDTGlobal.CommunicationType == CommunicationTypeEnum.USB;
            Controls.Add(_preventPowerDownCheckbox);

            _powerControl = new PowerControl(PowerControlType.Unknown, 20, 40);
            _powerControl.Location = new Point(ControlConstants.LeftControlsGap, _preventPowerDownCheckbox.Location.Y + _preventPowerDownCheckbox.Height + ControlConstants.GapBetweenControls);
            Controls.Add(_powerControl);

            _startActuatorPosition = new Point(ControlConstants.LeftControlsGap, _powerControl.Location.Y + _powerControl.Height + ControlConstants.GapBetweenControls);

            _infoControl = new CustomInfoControl();
            _infoControl.Location = new Point(_powerControl.Location.X + _powerControl.Width + ControlConstants.GapBetweenControls * 4, 60);
            _infoControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            Controls.Add(_infoControl);
        }

        private void PrimaryCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (PrimaryChanged != null)
                PrimaryChanged(this, new CustomEventArgs<bool>(_isPrimaryCheckbox.Checked));
        }

        internal void InitKeepAliveCheckBox(bool isKeepAlive)
        {
            // Enabling before setting Checked means a changed value raises
            // `PreventPowerDownChanged`, echoing the initial state to subscribers.
            _preventPowerDownCheckbox.Enabled = true;
            _preventPowerDownCheckbox.Checked = isKeepAlive;
        }

        private void PreventPowerDownCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (PreventPowerDownChanged != null)
                PreventPowerDownChanged(this, new CustomEventArgs<bool>(_preventPowerDownCheckbox.Checked));
        }

        #region  ACTUATOR_RECTANGLE

        private ActuatorTableInfo<MELVALINDataValueType> CreateActuatorTable(uint num, int posX, int posY)
        {
            // All tables receive the same list and dictionary instances held by this view.
            ActuatorTableInfo<MELVALINDataValueType> actuator = new ActuatorTableInfo<MELVALINDataValueType>(this.textList, _tableIcons, _valuesType, _imgPath, true);
            Controls.Add(actuator);
            actuator.ActuatorCheckBoxChanged += actuator_CheckBoxChanged;
            // Stores the 1-based number that `actuator_CheckBoxChanged` parses back.
            actuator.Tag = num;
            actuator.Location = new Point(posX, posY);
            actuator.ActuatorName = string.Format("Act {0}", num);
            return actuator;
        }
 
        private void actuator_CheckBoxChanged(object sender, CustomEventArgs<bool> e)
        {
            var actuator = sender as ActuatorTableInfo<MELVALINDataValueType>;
            byte actNum = byte.Parse(actuator.Tag.ToString());
            if (ActuatorMonitorChanged != null)
                ActuatorMonitorChanged(this, new CustomEventArgsWith2Params<byte, bool>(actNum, e.Paremeter));

            // Converts back to the 0-based slot. The table exists at this point, so its direction
            // is reset to NoData.
            UpdateDirection(actNum - 1u, DirectionStatus.NoData);
        }

        #endregion

        #region position


        /// <summary>
        /// Walks slots in order and skips nulls, so gaps close up. Tables fill each column top to
        /// bottom. With tables in slots 0, 3 and 5, slot 0 sits at the start and slot 3 below it.
        /// Slot 5 then begins a new column, placed the last table's width plus four gaps to the
        /// right.
        /// </summary>
        private void CorrectLocation()
        {
            Point pos = _startActuatorPosition;
            this.SuspendLayout();
            var oldPos = this.AutoScrollPosition;
            // Scrolling to the origin makes the assigned Locations unscrolled coordinates. The
            // getter reports negative offsets, so `Math.Abs` restores the old position afterwards.
            this.AutoScrollPosition = new System.Drawing.Point(0, 0);
            int minY = 0;
            int minX = 0;
            int width = 0;
            int num = 0;
            for (int i = 0; i < _actuators.Length; i++)
            {
                if (_actuators[i] != null)
                {
                    width = _actuators[i].Width;
                    _actuators[i].Location = pos;
                    num++;
                    if (num % ActuatorsInColumn == 0)
                    {
                        pos = new Point(_actuators[i].Location.X + _actuators[i].Width + ControlConstants.GapBetweenControls * 4, _startActuatorPosition.Y);
                    }
                    else
                    {
                        pos.Y = _actuators[i].Location.Y + _actuators[i].Height + ControlConstants.GapBetweenControls;
                    }

                    // Tracks the lowest bottom edge and the rightmost edge of all placed tables.
                    minY = minY < _actuators[i].Location.Y + _actuators[i].Height ? _actuators[i].Location.Y + _actuators[i].Height : minY;
                    minX = minX < _actuators[i].Location.X + _actuators[i].Width ? _actuators[i].Location.X + _actuators[i].Width : minX;
                }
            }
            // With the right edge beyond the power width plus one table width, the info control
            // goes at minX − width (for example, 700 − 300 = 400). Otherwise it sits beside the
            // power indicator.
            _infoControl.Location = new Point(minX > (_powerControl.Width + width) ? minX - width : _powerControl.Location.X + _powerControl.Width + ControlConstants.GapBetweenControls*4, _infoControl.Location.Y);
            this.AutoScrollPosition = new System.Drawing.Point(Math.Abs(oldPos.X), Math.Abs(oldPos.Y));

            // The width reaches the right edge of the last column, partial columns and gaps
            // included.
            AutoScrollMinSize = new Size(ControlConstants.LeftControlsGap + Math.Max(minX, ControlConstants.LeftControlsGap), minY + _labelNote.Height + 15 - AutoScrollPosition.Y);
            this.ResumeLayout();

        }
 
        #endregion

        private double?[] _prevChStatus;
        private bool[] _chPositionChanged;

        #region InitializeComponent      
        private void InitializeComponent()
        {
            this._titleLabel = new System.Windows.Forms.Label();
            this._labelNote = new System.Windows.Forms.Label();
            this.SuspendLayout();

            _titleLabel.AutoSize = true;
            _titleLabel.Font = FontsManager.LatoBold18;
            _titleLabel.Location = new System.Drawing.Point(22, 17);
            _titleLabel.Name = "_titleLabel";
            _titleLabel.Size = new System.Drawing.Size(260, 34);
            _titleLabel.TabIndex = 0;
            _titleLabel.Text = "CALVORO Summary View";
            _titleLabel.UseCompatibleTextRendering = true; 

            _labelNote.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _labelNote.AutoSize = true;
            _labelNote.Font = FontsManager.Lato9;
            _labelNote.Location = new System.Drawing.Point(25, 356);
            _labelNote.Name = "_labelNote";
            _labelNote.Size = new System.Drawing.Size(481, 19);
            _labelNote.TabIndex = 1;
            _labelNote.Text = "CALVORO is not liable for any damage or accidents caused by misuse of Service Data Tool";
            _labelNote.UseCompatibleTextRendering = true;

            this.AutoScroll = true;
            this.Controls.Add(_labelNote);
            this.Controls.Add(_titleLabel);
            this.Name = "SummaryView";
            this.Size = new System.Drawing.Size(517, 375);  
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Detaches each actuator table's check-box handler before disposing it. Iterating a copy
        /// avoids changing `Controls` during enumeration.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var element in new System.Collections.ArrayList(Controls))
                {
                    var control = element as Control;
                    var actuator = control as ActuatorTableInfo<MELVALINDataValueType>;
                    if (actuator != null)
                    {
                        actuator.ActuatorCheckBoxChanged -= actuator_CheckBoxChanged;
                    }
                    control.Dispose();
                }
                Controls.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
