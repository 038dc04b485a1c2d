/*
 * Shows a vertically stacked list of up to twelve actuator tables and keeps them in step with
 * incoming readings. Each table has a replace button and a reset-count label pair beside it. Slot
 * arrays indexed by zero-based actuator number hold the controls; AddActuator fills a slot and
 * RemoveActuator disposes and clears it, and both re-lay all filled slots through CorrectLocation.
 * A slot is created when a plain In or Out direction arrives or when Work becomes positive, and
 * removed when Work drops to zero or below. Confirming a replace-button click raises
 * ReplaceButtonClicked with the one-based actuator number.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RenviNix.Tabs.Actuators
{
    public class ActuatorsView : SDTView
    {
        private const int ActuatorCount = 12;
        private Point _startActuatorPosition;
        static string _directoryPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The Images/Actuators folder beside the running assembly, ending in a separator so icon
        /// file names can be appended directly.
        /// </summary>
        static string _imgPath = Path.Combine(_directoryPath, "Images", "Actuators") + Path.DirectorySeparatorChar;
        private System.Windows.Forms.Label _titleLabel;
        private System.Windows.Forms.Label _labelNote;
        private double?[] _prevChStatus;
        private bool[] _chPositionChanged;

        public event EventHandler<CustomEventArgs<int>> ReplaceButtonClicked;
        /// <summary>
        /// All available columns
        /// </summary>
        private Dictionary <string,TableParams> _textList = new Dictionary<string, TableParams>()
        {
            {"Status", new TableParams(0,0,1,1){Width = 95} },

            {"Cutoff Limit", new TableParams(1,0,2,1){Width = 120}},
            {"Work", new TableParams(3,0,1,1){Width = 95}},

            {"Overloads", new TableParams(4,0,1,1){Width = 100}},

            {"Acc.Duration", new TableParams(5,0,1,1){Width = 125}},

            {"Activations", new TableParams(6,0,2,1){Width = 108}},
            {"∑Errors", new TableParams(7,0,1,1){Width = 80}},
        };

        private List<IconTableParams> _tableIcons = new List<IconTableParams>()
        {
           
            new IconTableParams(1, 2, 2, 1, "Cutoff Limit.png"),
            new IconTableParams(3, 2, 1, 1, "Work.png"),
            new IconTableParams(4, 2, 1, 1, "Overload.png"),
            new IconTableParams(5, 2, 1, 1, "Total Acc. Duration.png"),
            new IconTableParams(6, 2, 1, 1, "AActivations IN.png"),
            new IconTableParams(7, 2, 1, 1, "AActivations Out.png"),

            new IconTableParams(8, 2, 1, 1, "Troubleshoot.png")
        };

        /// <summary>
        /// _textList, _tableIcons and this list are shared by every ActuatorTableInfo built in
        /// CreateActuator.
        /// </summary>
        private List<MELVALINDataValueType> _valuesType = new List<MELVALINDataValueType>()
        {
            MELVALINDataValueType.CutOffLimitIn,
            MELVALINDataValueType.CutOffLimitOut,
            MELVALINDataValueType.Work,
            MELVALINDataValueType.Overload,
            MELVALINDataValueType.AccDuration,
            MELVALINDataValueType.ActivationIn,
            MELVALINDataValueType.ActivationOut,
            MELVALINDataValueType.ActuatorErrorSum
        };

        /// <summary>
        /// The four slot arrays are filled and cleared together by AddActuator and RemoveActuator,
        /// so a non-null _actuators entry means the other three entries exist, which
        /// CorrectLocation and UpdateReplacements rely on.
        /// </summary>
        ActuatorTableInfo<MELVALINDataValueType>[] _actuators = new ActuatorTableInfo<MELVALINDataValueType>[ActuatorCount];
        RoundButton[] _replaceButtons = new RoundButton[ActuatorCount];
        private System.Windows.Forms.Label[] _resetsNumberLabels = new System.Windows.Forms.Label[ActuatorCount];
        private System.Windows.Forms.Label[] _resetLabelText = new System.Windows.Forms.Label[ActuatorCount];

        public ActuatorsView()
        {
            InitializeComponent();
            _titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            _titleLabel.UseCompatibleTextRendering = true;
            // Appends the major and minor version numbers to the designer title text.
            _titleLabel.Text = $"{_titleLabel.Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            _labelNote.Font = GlobalUI.FontsManager.Lato9;
            _labelNote.UseCompatibleTextRendering = true;

            // Top-left of the first table, below the title area; CorrectLocation stacks tables
            // downward from here.
            _startActuatorPosition = new System.Drawing.Point(GlobalUI.ControlConstants.LeftControlsGap, GlobalUI.ControlConstants.TopFirstControls + GlobalUI.ControlConstants.GapBetweenControls);
            AutoScrollMinSize = new System.Drawing.Size(GlobalUI.ControlConstants.LeftControlsGap, _labelNote.Height);
            _prevChStatus = new double?[ActuatorCount];
            _chPositionChanged = new bool[ActuatorCount];
        }

        /// <summary>
        /// The update methods index the slot arrays directly, so num must be below ActuatorCount;
        /// updates for an empty slot are ignored unless noted.
        /// </summary>
        public void UpdatePosition(uint num, double position)
        {
           if(_actuators[num] != null)
            {
                _actuators[num].UpdatePosition(position);
            }
        }

        /// <summary>
        /// A missing slot is created only for a plain In or Out direction, and the new table gets
        /// data from later calls. Other statuses for an absent actuator are dropped.
        /// </summary>
        public void UpdateDirection(uint num, DirectionStatus directionStatus)
        {
            if (_actuators[num] != null)
            {
                _actuators[num].UpdateDirection(directionStatus);
            }
            else if (directionStatus == DirectionStatus.In || directionStatus == DirectionStatus.Out)
                AddActuator(num);
        }

        internal void UpdateErrors(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            if (num < 0) return;
            if (_actuators[num] != null)
            {
                _actuators[num].UpdateData(values);
            }
        }

        internal void UpdateExtendedActuatorData(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            if(_actuators[num] != null)
            {
                _actuators[num].UpdateData( values);
                // values must contain ActuatorReplacementsCount, which is truncated from double to
                // uint for the reset-count label; without the key the indexer throws
                // KeyNotFoundException.
                UpdateReplacements(num, (uint)values[MELVALINDataValueType.ActuatorReplacementsCount]);
            }
        }

        internal void UpdateActuatorData(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            if (num < 0) return;
            if (_actuators[num] != null)
            {
                _actuators[num].UpdateData(values);
            }
        }

        internal void UpdateActuatorWork(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            // Returns early when values has no Work entry, so only a Work reading can add or
            // remove an actuator here.
            if (num < 0 || !values.ContainsKey(MELVALINDataValueType.Work)) return;
            if (_actuators[num] != null)
            {
                // Positive Work refreshes the table; zero or negative Work removes the actuator
                // and its side controls.
                if (values[MELVALINDataValueType.Work]>0)
                {
                    _actuators[num].UpdateData( values);
                }
                else
                {
                    RemoveActuator(num);
                }              
                   
            }
            else if(values[MELVALINDataValueType.Work] > 0)
            {
                // An absent actuator with positive Work is created first, so the same values can
                // be shown at once.
                AddActuator(num);
                _actuators[num].UpdateData( values);                
            }
        }

        internal void UpdatePositionWithError(uint num, string error)
        {
            if (_actuators[num] != null)
            {
                _actuators[num].UpdatePositionWithError(error);
            }
        }

        internal void UpdateActuatorValueWithErrors(uint num, Dictionary<MELVALINDataValueType, string> errors)
        {
            if (num < 0) return;
            if (_actuators[num] != null)
            {
                _actuators[num].UpdateDataWithError(errors);
            }
        }


        public void AddActuator(uint num)
        {
            // Controls start at 0,0 and are placed by CorrectLocation. The table name is
            // one-based, so slot 0 shows "Actuator 1", and the reset-count label reads "xx" until
            // UpdateReplacements sets it.
            this._actuators[num] = CreateActuator(num+1, 0, 0);
            this._replaceButtons[num] = CreateReplaceButton(0, 0);
            this._resetsNumberLabels[num] = CreateResetsNumberLabels("xx");
            this._resetLabelText[num] = CreateResetsNumberLabels("No. of resets");
            CorrectLocation();
        }

        private System.Windows.Forms.Label CreateResetsNumberLabels(string text)
        {
            var label = new System.Windows.Forms.Label()
            {
                Text = text,
                Font = GlobalUI.FontsManager.Lato11
            };
            this.Controls.Add(label);
            return label;
        }


        private void RemoveActuator(uint num)
        {
            // Expects a filled slot; each of the four controls is disposed and its slot cleared
            // before the remaining tables close the gap.
            _actuators[num].Dispose();
            _actuators[num] = null;
            _replaceButtons[num].Dispose();
            _replaceButtons[num] = null;
            this._resetsNumberLabels[num].Dispose();
            this._resetsNumberLabels[num] = null;
            this._resetLabelText[num].Dispose();
            this._resetLabelText[num] = null;
            CorrectLocation();
        }

        private void CorrectLocation()
        {
            // Locations are set with the scroll position reset to the origin, so they are in
            // unscrolled coordinates, and the old scroll is restored afterwards.
            // AutoScrollPosition reads back negative offsets, hence Math.Abs when setting it
            // again.
            var pos = _startActuatorPosition;
            int num = 0;
            SuspendLayout();
            var positionY = this.AutoScrollPosition;
            this.AutoScrollPosition = new Point(0, 0);
            for (int i=0;i < this._actuators.Length; i++)
            {
                if(_actuators[i] != null)
                {
                    num++;
                    _actuators[i].Location = pos;
                    // Side controls sit 10 pixels right of the table, at 30, 60 and 80 pixels
                    // below its top.
                    _replaceButtons[i].Location = new Point(_actuators[i].Location.X + _actuators[i].Width + 10, _actuators[i].Location.Y+30);

                    _resetLabelText[i].Location = new Point(_actuators[i].Location.X + _actuators[i].Width + 10, _actuators[i].Location.Y + 60);
                    _resetsNumberLabels[i].Location = new Point(_actuators[i].Location.X + _actuators[i].Width + 10, _actuators[i].Location.Y + 80);

                    int actuatorHeight = _actuators[i].Location.Y + _actuators[i].Height;
                    // The next table starts one gap below this one's bottom. The scroll area grows
                    // to fit this table plus the note label and 5 pixels, and with no tables
                    // AutoScrollMinSize keeps its previous value.
                    pos.Y = actuatorHeight + GlobalUI.ControlConstants.GapBetweenControls;
                    AutoScrollMinSize = new Size(_actuators[i].Location.X + _actuators[i].Width + GlobalUI.ControlConstants.LeftControlsGap, actuatorHeight + _labelNote.Height + 5);
                }
            }
            this.AutoScrollPosition = new Point(Math.Abs(positionY.X), Math.Abs(positionY.Y));
            ResumeLayout();
        }

        private ActuatorTableInfo<MELVALINDataValueType> CreateActuator(uint num,  int xPos, int yPos)
        {
            var control = new ActuatorTableInfo<MELVALINDataValueType>(_textList, _tableIcons, _valuesType, _imgPath, false)
            {
                ActuatorName = $"Actuator {num}"
            };

            control.TroubleshootClick += control_TroubleshootClick;
            control.Location = new System.Drawing.Point(xPos, yPos);
            this.Controls.Add(control);
            return control;
        }

        private RoundButton CreateReplaceButton(int xPos, int yPos)
        {
            var inButton = new RoundButton(RoundButton.Type.Replace);
            inButton.Location = new System.Drawing.Point(xPos, yPos);
            inButton.Click += ReplaceButton_Click;
            this.Controls.Add(inButton);
            return inButton;
        }


        private void InitializeComponent()
        {
            this._titleLabel = new System.Windows.Forms.Label();
            this._labelNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this._titleLabel.AutoSize = true;
            this._titleLabel.Location = new System.Drawing.Point(22, 17);
            this._titleLabel.Name = "_titleLabel";
            this._titleLabel.Size = new System.Drawing.Size(122, 15);
            this._titleLabel.TabIndex = 0;
            this._titleLabel.Text = "Northwind Actuators View";
            // 
            // _labelNote
            // 
            this._labelNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._labelNote.AutoSize = true;
            this._labelNote.Location = new System.Drawing.Point(25, 229);
            this._labelNote.Name = "_labelNote";
            this._labelNote.Size = new System.Drawing.Size(458, 15);
            this._labelNote.TabIndex = 2;
            this._labelNote.Text = "Northwind is not liable for any damage or accidents caused by misuse of OneConnect™ f" +
    "or Microsoft Windows";
            // 
            // ActuatorsView
            // 
            this.AutoScroll = true;
            this.Controls.Add(this._labelNote);
            this.Controls.Add(this._titleLabel);
            this.Name = "ActuatorsView";
            this.Size = new System.Drawing.Size(539, 248);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Event Hanndlers
        private void control_TroubleshootClick(object sender, EventArgs e)
        {
        }

        private void ReplaceButton_Click(object sender, EventArgs e)
        {
            var button = sender as RoundButton;
            if (button != null)
            {
                // The button's slot index identifies the actuator; the dialog and the event both
                // use the one-based number, so slot 0 is actuator 1.
                int num = Array.IndexOf(this._replaceButtons, button);
                if (this.ShowConfirmationDialog(num+1) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The event is raised only after the user answers Yes.
                    if (ReplaceButtonClicked != null)
                    {
                        var args = new CustomEventArgs<int>(num+1);
                        ReplaceButtonClicked(this, args);
                    }
                }


            }
        }

        private void UpdateReplacements(uint num, uint value)
        {          
            this._resetsNumberLabels[num].Text = value.ToString();
        }

        /// <summary>
        /// Modal dialog owned by this view; its result decides whether ReplaceButton_Click raises
        /// the event.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowConfirmationDialog(int actuatorNum)
        {
            var dialog = new BaseDialog();
            dialog.Width = 380;
            dialog.Height = 150;
            dialog.InitMessage($"This will reset all data in actuator {actuatorNum} regarding operation. Do you want to continue?");
            dialog.InitButton("Yes", System.Windows.Forms.DialogResult.Yes, false);
            dialog.InitButton("No", System.Windows.Forms.DialogResult.No, false);
            return dialog.ShowDialog(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Iterates over a copy, because disposing a child control removes it from Controls
            // during the loop. Handlers attached in CreateActuator and CreateReplaceButton are
            // detached before each dispose.
            foreach(var c in new System.Collections.ArrayList(this.Controls))
            {
                var control = c as System.Windows.Forms.Control;
                var actuator = control as ActuatorTableInfo<MELVALINDataValueType>;
                if(actuator != null)
                {
                    actuator.TroubleshootClick -= control_TroubleshootClick;
                }
                if (control is RoundButton)
                    (control as RoundButton).Click -= ReplaceButton_Click;
                control.Dispose();
            }
            Controls.Clear();
            base.Dispose(disposing);
        }
        #endregion

    }
}
