/*
 * Builds a panel for one actuator: an uppercased title with a troubleshoot icon, then a
 * FrameLayoutPanel table holding an ActuatorStatusControl, a direction label, header labels,
 * IN/OUT sub-headers, icons and one value label per DataValueType entry. The constructor's order
 * matters: AddTitle creates the title controls, InitializeTable creates tablePanel and sets this
 * control's size, and only then are value labels added and the optional checkbox placed against
 * the final width. Later updates find value labels by name, the entry's ToString(), and keep the
 * status control and direction label in step.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls.BaseControls;
using System.Diagnostics;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ActuatorTableInfo<DataValueType> : UserControl
    {
        /// <summary>
        /// Raised after the checkbox tooltip is updated, carrying the new Checked value.
        /// </summary>
        public event EventHandler<CustomEventArgs<bool>> ActuatorCheckBoxChanged;

        /// <summary>
        /// Switches the tooltip to describe what the next click will do, then reports the new
        /// state.
        /// </summary>
        private void ActivateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (activateCheckBox.Checked)
                checkBoxToolTip.SetToolTip(activateCheckBox, $"Deactivate read out for current channel");
            else
                checkBoxToolTip.SetToolTip(activateCheckBox, $"Activate read out for current channel");

            ActuatorCheckBoxChanged?.Invoke(this, new CustomEventArgs<bool>(activateCheckBox.Checked));
        }

        /// <summary>
        /// The setter stores the name uppercased, so the getter returns that form; a new name
        /// resizes the AutoSize title but the troubleshoot icon keeps its place until
        /// UpdateTroubleshootIcon runs again.
        /// </summary>
        public string ActuatorName
        {
            get
            {
                return actuatorLabel.Text;
            }
            set
            {
                actuatorLabel.Text = value.ToUpper();
            }
        }

        public DirectionStatus CurrentDirectionStatus { get; private set; }

        /// <summary>
        /// Builds the text from the state read back from the status control, not from the argument,
        /// so NoDataIn and NoDataOut yield IN and OUT. In gives "Direction IN", OutEos gives "EOS
        /// OUT", each PositionLost state gives "POS LOST", and None or NoData give "IDLE". The
        /// label is then resized to its measured text width and the value row height.
        /// </summary>
        public void UpdateDirection(DirectionStatus direction)
        {
            this.CurrentDirectionStatus = direction;
            actuatorStatusControl.State = direction;
            string directionText = GetDirectionTextByState(actuatorStatusControl.State.ToString().ToUpper());

            if (direction == DirectionStatus.In || direction == DirectionStatus.Out
                || direction == DirectionStatus.NoDataIn || direction == DirectionStatus.NoDataOut)
                directionLabel.Text = $"{DirectionText} {directionText}";
            else if (direction == DirectionStatus.InEos || direction == DirectionStatus.OutEos)
            {
                directionLabel.Text = $"{EOSText} {directionText}";
            }
            else if (direction == DirectionStatus.PositionLost || direction == DirectionStatus.PositionLostIn || direction == DirectionStatus.PositionLostOut
                || direction == DirectionStatus.PositionLostEOSIn || direction == DirectionStatus.PositionLostEOSOut)
            {
                directionLabel.Text = PosLostText;
            }
            else
            {
                directionLabel.Text = DefaultDirectionText;
            }

            directionLabel.UseCompatibleTextRendering = true;
            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(directionLabel.Text, directionLabel.Font);
                directionLabel.Size = new Size((int)Math.Ceiling(size.Width), ValueRowHeight);
            }
        }

        /// <summary>
        /// The position is truncated to an integer, so the readout shows whole millimetres: 12.7
        /// displays as "12 mm". The position is written before the direction, and the readout is
        /// only visible if the new direction is one that shows it.
        /// </summary>
        public void UpdatePosition(DirectionStatus direction, double position)
        {
            actuatorStatusControl.Position = (int)position;
            this.UpdateDirection(direction);
        }

        /// <summary>
        /// Leaves direction and visibility unchanged; the same truncation applies.
        /// </summary>
        public void UpdatePosition(double position)
        {
            actuatorStatusControl.Position = (int)position;
        }

        /// <summary>
        /// The error text is not displayed; the readout becomes N/A.
        /// </summary>
        public void UpdatePositionWithError(String error)
        {
            actuatorStatusControl.PositionError = "N/A";
        }

        /// <summary>
        /// Each key is matched to a label whose Name is the key's ToString(), searching nested
        /// controls of the table; keys with no label are skipped silently. A matched label shows
        /// the number's default text, loses any error tooltip left by UpdateDataWithError, and is
        /// resized to its measured text width.
        /// </summary>
        public void UpdateData(Dictionary<DataValueType, double> values)
        {
            foreach (var valueType in values.Keys)
            {
                Label valueLabel = tablePanel.Controls.Find(valueType.ToString(), true).FirstOrDefault() as Label;
                if (valueLabel != null)
                {
                    valueLabel.Text = values[valueType].ToString();
                    valueLabel.UseCompatibleTextRendering = true;
                    toolTip.SetToolTip(valueLabel, "");
                    using (Graphics g = this.CreateGraphics())
                    {
                        SizeF size = g.MeasureString(valueLabel.Text, valueLabel.Font);
                        valueLabel.Size = new Size((int)Math.Ceiling(size.Width), ValueRowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Places the icon 20 pixels right of the title's current width, so it must be called after
        /// the title text is set to keep the two from overlapping.
        /// </summary>
        public void UpdateTroubleshootIcon(bool show)
        {
            troubleshootIcon.Location = new Point(actuatorLabel.Location.X + actuatorLabel.Width + 20, 3);
            troubleshootIcon.Visible = show;
        }

        /// <summary>
        /// IN is tested before OUT on the uppercased state name: INEOS gives IN, OUTEOS gives OUT,
        /// and names with neither, such as NONE, give an empty string.
        /// </summary>
        protected virtual String GetDirectionTextByState(String state)
        {
            if (state.Contains("IN"))
                return "IN";
            if (state.Contains("OUT"))
                return "OUT";

            return string.Empty;
        }

        /// <summary>
        /// Creates the title label and the troubleshoot icon, whose clicks are forwarded as
        /// TroubleshootClick; both sit above the table, which InitTablePanel places at y = 35.
        /// </summary>
        protected virtual void AddTitle()
        {
            actuatorLabel = new Label();
            actuatorLabel.AutoSize = true;
            actuatorLabel.Font = FontsManager.LatoBold14;
            actuatorLabel.UseCompatibleTextRendering = true;
            actuatorLabel.Location = new Point(3, 2);
            actuatorLabel.Height = actuatorLabel.Height;
            actuatorLabel.Name = "actuatorLabel";
            actuatorLabel.AutoSize = true;
            this.Controls.Add(actuatorLabel);

            troubleshootIcon = new PictureBox();
            troubleshootIcon.Image = Properties.Resources.TroubleshootIcon_ON;
            troubleshootIcon.Location = new Point(20, 3);
            troubleshootIcon.Name = "troubleshootIcon";
            troubleshootIcon.Size = new Size(26, 20);
            troubleshootIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            troubleshootIcon.Click += new EventHandler(troubleshootIcon_Click);
            this.Controls.Add(troubleshootIcon);
        }

        private void troubleshootIcon_Click(object sender, EventArgs e)
        {
            if (TroubleshootClick != null)
            {
                this.TroubleshootClick(this, EventArgs.Empty);
            }
        }

        public event EventHandler TroubleshootClick;

        /// <summary>
        /// The table width is the sum of all entry widths. Column styles are added in dictionary
        /// order for each entry except the last, and an entry spanning two columns gets two styles
        /// of half its width: widths 100, 120 (span 2) and 80 give styles 100, 60 and 60. Every
        /// entry, the last included, still gets a header label.
        /// </summary>
        protected virtual void InitializeTable(int valueCount, Dictionary<string, TableParams> textList, List<IconTableParams> tableIcons)
        {

            var width = textList.Sum(t => t.Value.Width);

            // init table
            tablePanel = InitTablePanel(valueCount, width);

            int i = 0;
            foreach (var text in textList)
            {
                if (i == textList.Count - 1)
                {
                    break;
                }
                if (text.Value.ColumnSpan == 2)
                {
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width / 2));
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width / 2));
                }
                else
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width));

                i++;
            }

            this.AddActuatorStatus();

            // add text
            foreach (String key in textList.Keys)
            {
                var value = textList[key];
                this.AddLabel(key, value);
            }

            // add icons
            this.AddIcons(tableIcons);

            this.Controls.Add(tablePanel);
        }

        /// <summary>
        /// Adds 7 pixels to the summed width; if the sum is zero or less each column gets 100
        /// pixels, so 3 values give 4 columns and 400 pixels. The height is 30 + 45 + 12 + 12 = 99,
        /// the panel is 114 high and the frame is drawn 113 high. The owning control is resized
        /// here to the panel width and a height of 35 + 114 = 149, which AddCheckBox later relies
        /// on.
        /// </summary>
        protected virtual FrameLayoutPanel InitTablePanel(int valueCount, int width)
        {
            var tablePanel = new FrameLayoutPanel();
            tablePanel.ColumnCount = valueCount + 1;
            int divideToEqualColumn = width + 7;
            if (divideToEqualColumn <= 7)
                divideToEqualColumn = DefaultColumnWidth * tablePanel.ColumnCount;
            int tableHeight = HeaderHeight + IconRowHeight + ValueRowHeight + 12;
            tablePanel.Size = new Size(divideToEqualColumn, tableHeight + 15);
            tablePanel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, divideToEqualColumn - 1, tableHeight + InOutRowHeight);
            tablePanel.Location = new Point(0, 35);
            this.Size = new Size(tablePanel.Size.Width, tablePanel.Location.Y + tablePanel.Size.Height);
            tablePanel.Padding = new Padding(5, 2, 5, 2);
            tablePanel.RowCount = RowCount;
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, HeaderHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, InOutRowHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, IconRowHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, ValueRowHeight));
            return tablePanel;
        }

        /// <summary>
        /// The status control takes column 0 across rows 1 and 2, and the direction label column 0
        /// of row 3, sized to fit IDLE at 17 pixels high.
        /// </summary>
        protected virtual void AddActuatorStatus()
        {
            actuatorStatusControl = new ActuatorStatusControl();
            actuatorStatusControl.Anchor = AnchorStyles.None;
            tablePanel.Controls.Add(actuatorStatusControl, 0, 1);
            tablePanel.SetRowSpan(actuatorStatusControl, 2);

            directionLabel = new Label();
            directionLabel.Text = DefaultDirectionText;
            directionLabel.Font = FontsManager.Lato9;
            directionLabel.Anchor = AnchorStyles.Left;
            directionLabel.UseCompatibleTextRendering = true;
            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(DefaultDirectionText, directionLabel.Font);
                directionLabel.Size = new Size((int)Math.Ceiling(size.Width), 17);
            }

            directionLabel.Margin = new Padding(0);
            tablePanel.Controls.Add(directionLabel, 0, 3);
        }

        /// <summary>
        /// The header label goes to the cell and span given by the parameters, sized to its
        /// measured text. A label spanning more than one column also gets IN and OUT sub-labels in
        /// row 1 of its first two columns.
        /// </summary>
        protected virtual void AddLabel(String text, TableParams tableParams)
        {
            Label label = new Label();
            label.Text = text;
            label.Anchor = AnchorStyles.None;
            label.Font = FontsManager.LatoBold11;
            label.UseCompatibleTextRendering = true;
            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(text, label.Font);
                label.Size = new Size((int)Math.Ceiling(size.Width), 17);
            }
            label.ForeColor = ControlConstants.ButtonTextColor;
            label.BackColor = ControlConstants.PanelsColor;
            label.Padding = new Padding(0);
            label.Margin = new Padding(0);
            tablePanel.Controls.Add(label, tableParams.ColumnPosition, tableParams.RowPosition);
            tablePanel.SetColumnSpan(label, tableParams.ColumnSpan);

            int width = tableParams.Width > 0 ? tableParams.Width : DefaultColumnWidth;
            if (tableParams.ColumnSpan > 1)
            {
                width = width / 2;
                AddInOutLabels(tableParams.ColumnPosition);
            }
        }

        /// <summary>
        /// Adds one label per value type to row 3, starting at column 1 because column 0 holds the
        /// direction label. Each Name is the value's ToString(), which the update methods search
        /// for; if two values share a name, only the first label is ever found. The "x" text stays
        /// until the first update.
        /// </summary>
        protected virtual void AddValueLabels(List<DataValueType> values)
        {
            int column = 1;

            foreach (DataValueType value in values)
            {
                Label valueLabel = new Label();
                tablePanel.Controls.Add(valueLabel, column, 3);
                valueLabel.AutoSize = true;
                valueLabel.Anchor = AnchorStyles.None;
                valueLabel.Font = FontsManager.Lato11;
                valueLabel.UseCompatibleTextRendering = true;
                valueLabel.Name = value.ToString();
                valueLabel.Text = "x";
                column++;
            }
        }

        /// <summary>
        /// IN goes in the given column and OUT in the next, both in row 1 beside the upper half of
        /// the status control.
        /// </summary>
        protected virtual void AddInOutLabels(int column)
        {
            Label inLabel = new Label();
            inLabel.Text = "IN";
            inLabel.Anchor = AnchorStyles.Bottom;
            inLabel.Font = FontsManager.LatoBold9;
            inLabel.UseCompatibleTextRendering = true;
            inLabel.Size = new Size(18, ValueRowHeight);
            tablePanel.Controls.Add(inLabel, column, 1);

            Label outLabel = new Label();
            outLabel.Text = "OUT";
            outLabel.Anchor = AnchorStyles.Bottom;
            outLabel.Font = FontsManager.LatoBold9;
            outLabel.UseCompatibleTextRendering = true;
            outLabel.Size = new Size(40, ValueRowHeight);
            tablePanel.Controls.Add(outLabel, column + 1, 1);
        }

        /// <summary>
        /// The file path is IconPath joined directly to the icon name, so IconPath needs its
        /// trailing separator. A missing file is traced and an empty PictureBox is still added,
        /// keeping its cell and span occupied.
        /// </summary>
        protected virtual void AddIcons(List<IconTableParams> icons)
        {
            foreach (var tableIcon in icons)
            {
                PictureBox icon = new PictureBox();
                if (File.Exists(this.IconPath + tableIcon.IconName))
                {
                    icon.Image = Image.FromFile(this.IconPath + tableIcon.IconName);
                    icon.AutoSize = true;
                    icon.Anchor = AnchorStyles.Bottom;
                }
                else
                    Trace.WriteLine("File not found " + tableIcon.IconName);

                tablePanel.Controls.Add(icon, tableIcon.ColumnPosition, tableIcon.RowPosition);
                tablePanel.SetColumnSpan(icon, tableIcon.ColumnSpan);
            }
        }

        protected string IconPath { get; set; }

        /// <summary>
        /// Like UpdateData, but each matched label shows N/A with the error text as its tooltip,
        /// and a missing label is traced instead of skipped silently.
        /// </summary>
        public void UpdateDataWithError(Dictionary<DataValueType, string> errors)
        {
            foreach (var valueType in errors.Keys)
            {
                Label valueLabel = tablePanel.Controls.Find(valueType.ToString(), true).FirstOrDefault() as Label;
                if (valueLabel != null)
                {
                    valueLabel.Text = "N/A";
                    valueLabel.UseCompatibleTextRendering = true;
                    toolTip.SetToolTip(valueLabel, errors[valueType]);
                    using (Graphics g = this.CreateGraphics())
                    {
                        SizeF size = g.MeasureString(valueLabel.Text, valueLabel.Font);
                        valueLabel.Size = new Size((int)Math.Ceiling(size.Width), ValueRowHeight);
                    }
                }
                else
                    Trace.WriteLine($"label with " + valueType.ToString() + " was not found");
            }
        }

        /// <summary>
        /// Iterates a snapshot of the direct child controls because disposing a child removes it
        /// from Controls. Handlers added by this class are detached from child checkboxes and
        /// picture boxes before each child is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var item in this.Controls.OfType<Control>().ToArray())
                {
                    var control = item as Control;
                    if (control == null) continue;

                    if (control is CheckBox)
                    {
                        (control as CheckBox).CheckedChanged -= ActivateCheckBox_CheckedChanged;
                    }
                    if (control is PictureBox)
                    {
                        (control as PictureBox).Click -= troubleshootIcon_Click;
                    }

                    control.Dispose();
                }
                this.Controls.Clear();
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// Pixel sizes used by InitTablePanel and for label heights; RowCount matches the four row
        /// styles added there.
        /// </summary>
        private const int RowCount = 4;
        private const int DefaultColumnWidth = 100;
        private const int HeaderHeight = 30;
        private const int InOutRowHeight = 14;
        private const int IconRowHeight = 45;
        private const int ValueRowHeight = 12;

        /// <summary>
        /// Direction label texts: IDLE with no direction, EOS and Direction as prefixes, POS LOST
        /// for each PositionLost state.
        /// </summary>
        private const string DefaultDirectionText = "IDLE";
        private const string EOSText = "EOS";
        private const string PosLostText = "POS LOST";
        private const string DirectionText = "Direction";

        private FrameLayoutPanel tablePanel;
        private Label directionLabel;
        private ActuatorStatusControl actuatorStatusControl;
        private Label actuatorLabel;
        private ToolTip toolTip = new ToolTip();
        private System.ComponentModel.IContainer components = null;
        private List<DataValueType> valueTypeList;
        private PictureBox troubleshootIcon;
        private CheckBox activateCheckBox;
        private ToolTip checkBoxToolTip;

        /// <summary>
        /// switchOffEnable adds a checkbox that starts checked; its changes are reported through
        /// ActuatorCheckBoxChanged.
        /// </summary>
        public ActuatorTableInfo(Dictionary<string, TableParams> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath, bool switchOffEnable = false)
        {
            InitializeComponent();
            this.IconPath = iconPath;
            this.AddTitle();
            this.InitializeTable(values.Count, textList, tableIcons);
            valueTypeList = values;
            this.AddValueLabels(values);
            UpdateTroubleshootIcon(false);

            if (switchOffEnable)
                AddCheckBox();
        }

        /// <summary>
        /// Anchored top-right at the width set by InitTablePanel minus 14 pixels; the tooltip
        /// starts with the deactivate text to match the checked state.
        /// </summary>
        private void AddCheckBox()
        {
            activateCheckBox = new CustomCheckBox();
            checkBoxToolTip = new ToolTip();

            activateCheckBox.Checked = true;
            activateCheckBox.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            activateCheckBox.Location = new Point(this.Width - InOutRowHeight, 2);

            activateCheckBox.Text = string.Empty;
            activateCheckBox.CheckedChanged += ActivateCheckBox_CheckedChanged;
            checkBoxToolTip.SetToolTip(activateCheckBox, $"Deactivate read out for current channel");
            this.Controls.Add(activateCheckBox);
        }
    }
}
