/*
 * Builds a WinForms grid for viewing and editing numeric values per actuator: one labelled row per
 * value type, one column per active actuator. A constructor fixes the active-actuator mask and
 * calls Initialize, which builds an outer FrameLayoutPanel and a scrollable inner TableLayoutPanel
 * that holds header images and text boxes. Each text box is named "{type}Act{n}", where n is the
 * actuator's 1-based number in the full mask, and that name is the key that UpdateData, GetData,
 * ReadOnlyValues and the error-provider dictionary use to find it. Callers push values in through
 * the UpdateData methods, read edits back with GetData or GetValue, and toggle per-actuator error
 * icons.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Calvoro.CB.SDT.SDK.Logging;
    using Calvoro.CB.SDT.SDK.Properties;

    public class ActuatorDataTable<DataValueType> : UserControl
    {
        /// <summary>
        /// When true, TextBox_Validating skips all checks and textBox_KeyPressed swallows every
        /// key, so no box can be edited from the keyboard.
        /// </summary>
        public bool ReadOnly { get; set; }

        protected const int IconColumnWidth = 60;
        protected const int ArrowColumnWidth = 20;
        protected const int MaxShownActuators = 8;
        protected const int RowHeight = 40;
        protected const int ColActrWidth = 100;
        protected const int FirstRowHeight = 50;
        protected const int StartActuatorColumn = 3;
        protected const string TextBoxNameFormat = "{0}Act{1}";
        private System.ComponentModel.IContainer components = null; // required for visual studios designer

        protected FrameLayoutPanel tablePanel;
        protected TableLayoutPanel actuatorPanel;
        protected List<DataValueType> valueTypeList;
        protected int actuatorCount;
        protected string IconPath { get; set; }
        /// <summary>
        /// Mask over all actuators, indexed by actuator number minus one; only true entries get a
        /// column, so actuatorCount is the number of true entries.
        /// </summary>
        protected bool[] activeActuators;
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Keyed by text box name ("{type}Act{n}"); AddTextBoxesRow adds one provider per text box,
        /// so a lookup throws for a name with no box.
        /// </summary>
        protected readonly Dictionary<string, ErrorProvider> errorProviders = new Dictionary<string, ErrorProvider>();
        private ActuatorDataTable(string iconPath)
        {
            this.InitializeComponent();
            this.IconPath = iconPath;
        }
        /// <summary>
        /// Takes an explicit mask; actuators {true,false,true} gives actuatorCount 2, with
        /// actuators 1 and 3 shown in columns 0 and 1. No row is a sum row here, because every
        /// valueIsSum flag is false.
        /// </summary>
        public ActuatorDataTable(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath)
            : this(iconPath)
        {
            this.activeActuators = actuators;
            this.valueTypeList = values;
            this.actuatorCount = actuators.Where(a => a == true).Count();
            if (this.actuatorCount == 0) throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            bool[] valueActuatorsSum = new bool[textList.Count];
            valueActuatorsSum = Enumerable.Repeat(false, textList.Count).ToArray();

            this.Initialize(actuators, textList, tableIcons, valueActuatorsSum);
        }
        /// <summary>
        /// Shows actuators 1..actuators, all active, with no sum rows; zero throws before any
        /// layout is built.
        /// </summary>
        public ActuatorDataTable(int actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath)
            : this(iconPath)
        {
            this.valueTypeList = values;
            this.actuatorCount = actuators;
            if (this.actuatorCount == 0) throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            this.activeActuators = new bool[actuators];
            this.activeActuators = Enumerable.Repeat(true, actuators).ToArray();
            bool[] valueActuatorsSum = new bool[textList.Count];
            valueActuatorsSum = Enumerable.Repeat(false, textList.Count).ToArray();
            this.Initialize(this.activeActuators, textList, tableIcons, valueActuatorsSum);
        }
        /// <summary>
        /// Like the int overload, but valueIsSum marks, per row, which rows show a single total
        /// instead of one box per actuator.
        /// </summary>
        public ActuatorDataTable(int actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath, bool[] valueIsSum)
            : this(iconPath)
        {
            this.valueTypeList = values;
            this.actuatorCount = actuators;
            if (this.actuatorCount == 0) throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            this.activeActuators = new bool[actuators];
            this.activeActuators = Enumerable.Repeat(true, actuators).ToArray();
            this.Initialize(this.activeActuators, textList, tableIcons, valueIsSum);
        }
        /// <summary>
        /// Mask plus per-row sum flags; the mask array is stored as given, not copied here.
        /// </summary>
        public ActuatorDataTable(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath, bool[] valueIsSum)
            : this(iconPath)
        {
            this.activeActuators = actuators;
            this.valueTypeList = values;
            this.actuatorCount = actuators.Where(a => a == true).Count();
            if (this.actuatorCount == 0) throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            this.Initialize(actuators, textList, tableIcons, valueIsSum);
        }
        /// <summary>
        /// Locks or unlocks the boxes of the given value types on every active actuator. Boxes are
        /// looked up non-recursively because they are direct children of actuatorPanel; names with
        /// no box, such as the extra actuators of a sum row, are skipped.
        /// </summary>
        public void ReadOnlyValues(DataValueType[] types, bool readOnly)
        {
            foreach (var t in types)
            {
                for (var i = 0; i < this.activeActuators.Count(); i++)
                {
                    if (!this.activeActuators[i])
                        continue;
                    var name = string.Format(TextBoxNameFormat, t.ToString(), i + 1);
                    if (this.actuatorPanel.Controls.Find(name, false).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                    {
                        textBox.ReadOnly = readOnly;
                    }
                }
            }
        }
        /// <summary>
        /// Element i-1 sets the read-only state of every box whose name ends in "Act{i}", across
        /// all rows, so the array is indexed by actuator number minus one.
        /// </summary>
        public void SetReadOnlyActuators(bool[] readonlyActuators)
        {
            for (int i = 1; i <= readonlyActuators.Length; i++)
            {
                var name = $"Act{i}";
                (this.actuatorPanel.Controls.OfType<TextBox>()
                     .Where(t => t.Name.EndsWith(name))
                     .ToList())
                     .ForEach(t => t.ReadOnly = readonlyActuators[i - 1]);
            }
        }
        /// <summary>
        /// actuatorNum is 1-based over the full mask and row is a 0-based data row; row+1 skips the
        /// image header row. It returns an empty string for an inactive actuator or a cell that
        /// holds no TextBox.
        /// </summary>
        public string GetValue(int actuatorNum, int row)
        {
            var value = string.Empty;
            if (this.activeActuators[actuatorNum - 1])
            {
                // Converts the actuator number to its 0-based visible column; with mask
                // {true,false,true}, actuator 3 counts two active entries, so x = 1.
                var x = GetActuatorPositionX(actuatorNum) - 1;
                if (this.actuatorPanel.GetControlFromPosition(x, row + 1) is System.Windows.Forms.TextBox textBox)
                {
                    value = textBox.Text;
                }
            }
            return value;
        }
        /// <summary>
        /// Counts the active entries among the first actuatorNum mask slots, which gives the
        /// 1-based visible column of that actuator.
        /// </summary>
        private int GetActuatorPositionX(int actuatorNum)
        {
            int column = 0;
            for (int i = 0; i < activeActuators.Length && i < actuatorNum - 1 + 1; i++)
            {
                if (activeActuators[i])
                    column++;
            }
            return column;
        }
        /// <summary>
        /// Writes numeric values into actuator actNum's boxes and clears any tooltip and error
        /// mark. Boxes are nested inside actuatorPanel, so the search is recursive from tablePanel.
        /// </summary>
        public void UpdateData(uint actNum, Dictionary<DataValueType, double> values)
        {
            foreach (DataValueType type in values.Keys)
            {
                var name = string.Format(TextBoxNameFormat, type.ToString(), actNum);
                if (this.tablePanel.Controls.Find(name, true).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                {
                    toolTip.SetToolTip(textBox, "");
                    // Read-only state is saved, cleared for the write and restored, so the box
                    // keeps whatever lock it had before.
                    bool readOnlyState = textBox.ReadOnly;
                    textBox.ReadOnly = false;
                    textBox.Font = GlobalUI.FontsManager.Lato9;
                    // A value equal to uint.MaxValue is shown as "N/A" instead of the number.
                    textBox.Text = values[type] != uint.MaxValue ? values[type].ToString() : "N/A";
                    textBox.ReadOnly = readOnlyState;
                    errorProviders[textBox.Name].Clear();
                }
            }
        }
        /// <summary>
        /// String variant of UpdateData: the text is written unchanged, with the same tooltip,
        /// font, read-only and error-provider handling.
        /// </summary>
        public void UpdateData(uint actNum, Dictionary<DataValueType, string> values)
        {
            foreach (DataValueType type in values.Keys)
            {
                var name = string.Format(TextBoxNameFormat, type.ToString(), actNum);
                if (this.tablePanel.Controls.Find(name, true).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                {
                    toolTip.SetToolTip(textBox, "");
                    bool readOnlyState = textBox.ReadOnly;
                    textBox.ReadOnly = false;
                    textBox.Font = GlobalUI.FontsManager.Lato9;
                    textBox.Text = values[type];
                    textBox.ReadOnly = readOnlyState;
                    errorProviders[textBox.Name].Clear();
                }
            }
        }
        /// <summary>
        /// Marks each listed box as unavailable: it shows "N/A", the message becomes its tooltip
        /// and the box is locked. UpdateData later keeps that lock, because it restores the
        /// ReadOnly state it finds.
        /// </summary>
        public void UpdateDataWithError(uint actNum, Dictionary<DataValueType, string> errors)
        {
            foreach (DataValueType type in errors.Keys)
            {
                var name = string.Format(TextBoxNameFormat, type.ToString(), actNum);
                if (this.tablePanel.Controls.Find(name, true).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                {
                    textBox.Text = "N/A";
                    toolTip.SetToolTip(textBox, errors[type]);
                    textBox.ReadOnly = true;
                }
            }
        }
        /// <summary>
        /// Reads actuator actNum's boxes for every value type; entries whose text does not parse as
        /// a double, including empty ones, are left out of the result.
        /// </summary>
        public Dictionary<DataValueType, double> GetData(int actNum)
        {
            var data = new Dictionary<DataValueType, double>();
            foreach (var t in this.valueTypeList)
            {
                string name = string.Format(TextBoxNameFormat, t.ToString(), actNum);
                if (this.tablePanel.Controls.Find(name, true).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                {
                    if (double.TryParse(textBox.Text, out double value))
                        data.Add(t, value);
                }
            }
            return data;
        }
        /// <summary>
        /// Returns false as soon as any text box in the first TableLayoutPanel child
        /// (actuatorPanel) is empty, read-only boxes included. It returns true when that panel or
        /// its boxes are absent.
        /// </summary>
        public bool CheckFilledData()
        {
            bool filledData = true;
            var tableLayoutPanel = this.tablePanel.Controls.OfType<TableLayoutPanel>().FirstOrDefault();

            if (tableLayoutPanel != null)
            {
                var v = tableLayoutPanel.Controls.OfType<System.Windows.Forms.TextBox>().ToList();

                foreach (var textBox in v)
                {

                    if (textBox.Text == string.Empty)
                    {
                        filledData = false;
                        break;
                    }
                }
            }

            return filledData;
        }
        /// <summary>
        /// Build order matters: InitTablePanel sizes the control, AddScrollableTable nests
        /// actuatorPanel at column 3, and AddActuatorsImages adds row 0's style before AddLabel
        /// appends one style per data row. This keeps RowStyles indices aligned with row numbers.
        /// </summary>
        protected virtual void Initialize(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, bool[] valueActuatorsSum)
        {
            // Header column width is 8 pixels per character of the longest label; 12 characters
            // gives 96. An empty textList makes Max throw.
            int headerWidth = textList.Select(text => text.Length).Max() * 8;
            this.tablePanel = this.InitTablePanel(headerWidth, textList.Count);
            this.actuatorPanel = this.AddScrollableTable(textList.Count, this.tablePanel);

            this.tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, headerWidth));
            this.AddActuatorsImages(actuators);

            int i = 0;
            // valueTypeList and valueActuatorsSum are indexed in parallel with textList, so both
            // need at least textList.Count entries. Data rows start at 1 because row 0 holds the
            // actuator images.
            foreach (var text in textList)
            {
                AddLabel(i + 1, text);
                AddTextBoxesRow(actuators, i + 1, this.valueTypeList[i], valueActuatorsSum[i]);
                i++;
            }

            this.AddIcons(tableIcons);
            // A 1x1 PictureBox occupies column 1 of the row after the last data row.
            this.tablePanel.Controls.Add(new PictureBox { Size = new System.Drawing.Size(1, 1) }, 1, i + 1);//blank control at the end

            if (this.actuatorCount == 0)
                this.actuatorCount = 1;

            // The inner panel spans all actuator columns and every row from the header through the
            // blank row, i.e. textList.Count + 2 rows.
            this.tablePanel.SetColumnSpan(this.actuatorPanel, this.actuatorCount);
            this.tablePanel.SetRowSpan(this.actuatorPanel, textList.Count + 2);

            this.Controls.Add(this.tablePanel);
        }

        /// <summary>
        /// Visible width stops growing at MaxShownActuators columns; 10 actuators gives 800 pixels,
        /// and AutoScroll lets the rest scroll horizontally. Height for 3 rows is 50 + 120 + 17 =
        /// 187.
        /// </summary>
        protected virtual TableLayoutPanel AddScrollableTable(int rowsCount, FrameLayoutPanel parent)
        {
            TableLayoutPanel actuatorPanel = new TableLayoutPanel();
            actuatorPanel.VerticalScroll.Enabled = false;
            int columnsMaxCount = actuatorCount < MaxShownActuators ? actuatorCount : MaxShownActuators;
            int width = ColActrWidth * columnsMaxCount;
            int height = FirstRowHeight + (rowsCount * RowHeight) + 17;
            actuatorPanel.Padding = new Padding(0);
            actuatorPanel.Margin = new Padding(1);
            actuatorPanel.ColumnCount = actuatorCount;
            actuatorPanel.RowCount = rowsCount + 1;
            parent.Controls.Add(actuatorPanel, 3, 0);
            actuatorPanel.AutoScroll = true;
            actuatorPanel.Size = new System.Drawing.Size(width, height);
            actuatorPanel.MaximumSize = new System.Drawing.Size(width, height);
            return actuatorPanel;
        }
        /// <summary>
        /// Columns 0-2 hold labels, icons and arrows, and actuator columns follow. With headerWidth
        /// 96, 3 actuators and 3 rows, the table is 476x170 and the control becomes 497x199.
        /// </summary>
        protected virtual FrameLayoutPanel InitTablePanel(int headerWidth, int rowsCount)
        {
            var tablePanel = new FrameLayoutPanel();
            int columnsMaxCount = actuatorCount < MaxShownActuators ? actuatorCount : MaxShownActuators;
            int tableWidth = headerWidth + IconColumnWidth + ArrowColumnWidth + ColActrWidth * columnsMaxCount;
            int tableHeight = FirstRowHeight + (rowsCount * RowHeight);

            // Draws the background frame with the header width, the table width plus one arrow
            // column, and the height plus 25.
            tablePanel.DrawBackgraundFrame(TableStyle.VerticalHead, headerWidth, tableWidth + ArrowColumnWidth, tableHeight + 25);
            tablePanel.Padding = new Padding(5, 5, 10, 5);
            tablePanel.Margin = new Padding(5);
            // Also resizes this control, so InitTablePanel must run before anything that relies on
            // the control's size.
            this.Size = new System.Drawing.Size(tableWidth + 21, tableHeight + 17 + 12);

            tablePanel.ColumnCount = actuatorCount + StartActuatorColumn;
            tablePanel.RowCount = rowsCount + 1;
            tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, FirstRowHeight));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, headerWidth));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, IconColumnWidth));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ArrowColumnWidth));
            return tablePanel;
        }
        /// <summary>
        /// Adds the 50-pixel header row and one 100-pixel column per active actuator. Each column
        /// gets a panel holding the actuator image and a label with the actuator's 1-based number
        /// in the full mask.
        /// </summary>
        protected virtual void AddActuatorsImages(bool[] actuators)
        {
            actuatorPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
            int column = 0;
            for (int i = 0; i < actuators.Length; i++)
            {
                if (actuators[i])
                {
                    actuatorPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
                    System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
                    PictureBox pictureBox = new PictureBox();
                    actuatorPanel.Controls.Add(panel, column, 0);
                    pictureBox.Image = Calvoro.CB.SDT.SDK.Properties.Resources.Actuator;
                    panel.Size = new System.Drawing.Size(30 + pictureBox.Image.Width + 15, pictureBox.Image.Height + 5);
                    panel.Controls.Add(pictureBox);
                    panel.Margin = new Padding(1, 1, 0, 0);
                    // The panel is named by its visible column ("act1" is the first shown column),
                    // not by actuator number; AddErrorIcon and RemoveErrorIcon look panels up by
                    // this name.
                    panel.Name = string.Format("act{0}", column + 1);
                    pictureBox.Size = new System.Drawing.Size(pictureBox.Image.Width, pictureBox.Image.Height);
                    pictureBox.Location = new System.Drawing.Point(28, 5);
                    System.Windows.Forms.Label lb = new System.Windows.Forms.Label();
                    lb.Text = (i + 1).ToString();
                    lb.Location = new System.Drawing.Point(28 + pictureBox.Image.Width + 2, pictureBox.Height / 2);
                    panel.Controls.Add(lb);
                    column++;
                }
            }
        }
        /// <summary>
        /// Adds the row title in column 0 and a 40-pixel row style to both panels so label rows and
        /// text-box rows line up.
        /// </summary>
        protected virtual void AddLabel(int row, string text)
        {
            var lbl = new System.Windows.Forms.Label();
            lbl.Text = text;
            lbl.AutoSize = true;
            lbl.Font = GlobalUI.FontsManager.LatoBold10;
            lbl.UseCompatibleTextRendering = true;
            lbl.ForeColor = GlobalUI.ControlConstants.ButtonTextColor;
            lbl.BackColor = GlobalUI.ControlConstants.PanelsColor;
            lbl.Margin = new Padding(2, 10, 0, 10);
            lbl.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.tablePanel.Controls.Add(lbl, 0, row);
            this.tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
            this.actuatorPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
        }
        /// <summary>
        /// i is the next free visible column and col walks the full mask. Each active actuator gets
        /// a box named after its own number (col+1) and placed at column i.
        /// </summary>
        protected virtual void AddTextBoxesRow(bool[] actuators, int row, DataValueType dataType, bool isSum)
        {
            for (int i = 0, col = 0; col < actuators.Length; col++)
            {
                // In a sum row, once the first active actuator's box is placed, a label spanning
                // the remaining active columns replaces the other boxes and the loop stops. With 4
                // active actuators, box "XAct1" sits at column 0 and the label spans 3 columns
                // from column 1.
                if (isSum && i == 1 && actuators[col])
                {
                    var rowSpan = actuators.Where(x => x == true == true).Count() - 1;
                    var sumLabel = new System.Windows.Forms.Label { Text = "the total value of all actuators" };
                    sumLabel.AutoSize = true;
                    sumLabel.Margin = new Padding(5, 10, 15, 10);
                    sumLabel.Font = GlobalUI.FontsManager.Lato8;
                    this.actuatorPanel.Controls.Add(sumLabel, i, row);
                    actuatorPanel.SetColumnSpan(sumLabel, rowSpan);
                    break;
                }

                if (actuators[col])
                {
                    var textBox = new System.Windows.Forms.TextBox();
                    textBox.BorderStyle = BorderStyle.FixedSingle;
                    textBox.Margin = new Padding(5, 10, 15, 10);
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Font = GlobalUI.FontsManager.Lato9;
                    textBox.Name = string.Format(TextBoxNameFormat, dataType.ToString(), col + 1);
                    // The Tag carries the value type, in addition to the type encoded in the name.
                    textBox.Tag = dataType;
                    textBox.KeyPress += textBox_KeyPressed;
                    textBox.Validating += TextBox_Validating;
                    this.actuatorPanel.Controls.Add(textBox, i, row);

                    var errorProvider = new ErrorProvider();
                    errorProvider.SetIconAlignment(textBox, ErrorIconAlignment.MiddleRight);
                    errorProvider.SetIconPadding(textBox, 2);
                    errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                    // Dictionary.Add throws on a duplicate name, so each value type may appear
                    // only once in valueTypeList.
                    this.errorProviders.Add(textBox.Name, errorProvider);
                    i++;

                }
            }
        }

        /// <summary>
        /// An editable box must hold text that parses as uint; empty text, a sign or a decimal
        /// point fails. Setting Cancel keeps focus in the box until it is corrected, and a valid
        /// value clears the error mark.
        /// </summary>
        protected void TextBox_Validating(object sender, CancelEventArgs e)
        {
            if (this.ReadOnly)
            {
                return;
            }

            var textbox = (System.Windows.Forms.TextBox)sender;
            if (textbox.ReadOnly)
            {
                return;
            }

            if (!uint.TryParse(textbox.Text, out uint value))
            {
                e.Cancel = true;
                textbox.SelectAll();
                //set the error message
                this.errorProviders[textbox.Name].SetError(textbox, "The value is invalid");
            }
            else
            {
                this.errorProviders[textbox.Name].SetError(textbox, string.Empty);
            }


        }
        /// <summary>
        /// Lets through only digits and backspace (char 8); any other key is marked handled and
        /// discarded. A digit typed into an editable box switches it to bold, and UpdateData or
        /// UpdateErrors later resets it to Lato9.
        /// </summary>
        protected void textBox_KeyPressed(object sender, KeyPressEventArgs e)
        {
            var isNumber = Char.IsDigit(e.KeyChar) || e.KeyChar == 8; //8-backspace
            var ctrl = sender as System.Windows.Forms.TextBox;
            if (isNumber && !this.ReadOnly && !ctrl.ReadOnly)
            {
                ctrl.Font = GlobalUI.FontsManager.LatoBold9;
            }

            e.Handled = this.ReadOnly || !isNumber;
        }
        /// <summary>
        /// Places each icon at its given column, row and row span in tablePanel. IconPath is joined
        /// to IconName by plain concatenation, so it must end with a separator. A missing file
        /// still adds an empty PictureBox and writes a trace line.
        /// </summary>
        protected virtual void AddIcons(List<IconTableParams> icons)
        {
            foreach (var icon in icons)
            {
                PictureBox picbox = new PictureBox();
                if (File.Exists(this.IconPath + icon.IconName))
                {
                    picbox.Image = System.Drawing.Image.FromFile(this.IconPath + icon.IconName);
                    picbox.AutoSize = true;
                    picbox.Anchor = AnchorStyles.None;
                    picbox.Margin = new Padding(10, 0, 0, 0);
                }
                else
                    Trace.WriteLine("File not found " + icon.IconName);

                this.tablePanel.Controls.Add(picbox, icon.ColumnPosition, icon.RowPosition);
                this.tablePanel.SetRowSpan(picbox, icon.RowSpan);
            }
        }
        /// <summary>
        /// Adds a trouble icon at the top-left of the header panel named "act{actNum}", which is a
        /// visible-column index; it does nothing if no such panel exists.
        /// </summary>
        protected void AddErrorIcon(uint actNum)
        {
            var control = this.actuatorPanel.Controls.Find(string.Format("act{0}", actNum), true).FirstOrDefault();
            if (control != null)
            {
                PictureBox pictureBox = new PictureBox();
                pictureBox.Image = Calvoro.CB.SDT.SDK.Properties.Resources.TroubleshootIcon_ON;
                pictureBox.Size = new System.Drawing.Size(pictureBox.Image.Width, pictureBox.Image.Height);
                pictureBox.Margin = new Padding(0, 0, 0, 0);
                pictureBox.Location = new System.Drawing.Point(0, 0);
                pictureBox.Name = string.Format("errorIcon{0}", actNum);
                control.Controls.Add(pictureBox);
            }
        }
        /// <summary>
        /// Removes and disposes the "errorIcon{actNum}" picture from that header panel, if both
        /// exist.
        /// </summary>
        protected void RemoveErrorIcon(uint actNum)
        {
            var control = this.actuatorPanel.Controls.Find(string.Format("act{0}", actNum), true).FirstOrDefault();
            if (control != null && control.Controls != null)
            {
                var pictureBox = control.Controls.Find(string.Format("errorIcon{0}", actNum), true).FirstOrDefault();
                if (pictureBox != null)
                {
                    control.Controls.Remove(pictureBox);
                    pictureBox.Dispose();
                }
            }
        }
        /// <summary>
        /// Writes values into actuator actNum's boxes with the same "N/A" rule as UpdateData, but
        /// leaves tooltips, read-only state and error providers untouched.
        /// </summary>
        public virtual void UpdateErrors(uint actNum, Dictionary<DataValueType, double> values)
        {
            bool isError = false;
            foreach (DataValueType type in values.Keys)
            {
                var name = string.Format(TextBoxNameFormat, type.ToString(), actNum);
                if (this.tablePanel.Controls.Find(name, true).FirstOrDefault() is System.Windows.Forms.TextBox textBox)
                {
                    textBox.Font = GlobalUI.FontsManager.Lato9;
                    textBox.Text = values[type] != uint.MaxValue ? values[type].ToString() : "N/A";
                }
                isError |= values[type] > 0;
            }
        }
        /// <summary>
        /// Logs and then rethrows any failure, so callers still see the exception.
        /// </summary>
        public virtual void UpdateErrorsStatus(uint actNum, bool showErrorIcon)
        {
            try
            {
                if (showErrorIcon)
                    this.AddErrorIcon(actNum);
                else
                    this.RemoveErrorIcon(actNum);
            }
            catch (System.Exception ex)
            {
                SDTLogger.Debug($"Exception occured on UpdateErrorsStatus: {ex.Message} {ex.InnerException}");
                throw;
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Iterates over a ToList snapshot, because disposing a child removes it from
                    // its parent's Controls collection while the loop runs. Handlers are detached
                    // from text boxes before each child is disposed.
                    foreach (System.Windows.Forms.Control control in this.actuatorPanel.Controls.Cast<System.Windows.Forms.Control>().ToList())
                    {
                        Control c = control as System.Windows.Forms.Control;
                        if (c is System.Windows.Forms.TextBox)
                        {
                            (c as System.Windows.Forms.TextBox).KeyPress -= textBox_KeyPressed;
                            (c as System.Windows.Forms.TextBox).Validating -= TextBox_Validating;
                        }
                        c.Dispose();
                        c = null;
                    }
                    this.actuatorPanel.Controls.Clear();
                    this.Controls.Clear();
                }
            }
            catch (Exception) { }
            // This is the generated dispose section. You should add required actions
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ActuatorDataTable
            // 
            this.Name = "ActuatorDataTable";
            this.Size = new System.Drawing.Size(144, 124);
            this.ResumeLayout(false);
        }
    }
    /// <summary>
    /// Position and span of a cell; the constructor always sets Width to 0.
    /// </summary>
    public struct TableParams
    {
        public int ColumnPosition;
        public int RowPosition;
        public int RowSpan;
        public int ColumnSpan;
        public int Width;
        public TableParams(int column, int row, int columnSpan, int rowSpan)
        {
            this.RowPosition = row;
            this.ColumnPosition = column;
            this.RowSpan = rowSpan;
            this.ColumnSpan = columnSpan;
            this.Width = 0;
        }
    }
    /// <summary>
    /// Cell placement for an icon image. AddIcons uses ColumnPosition, RowPosition, RowSpan and
    /// IconName, and the constructor sets Width to 0.
    /// </summary>
    public struct IconTableParams
    {
        public int ColumnPosition;
        public int RowPosition;
        public int RowSpan;
        public int ColumnSpan;
        public int Width;
        public string IconName;
        public IconTableParams(int column, int row, int columnSpan, int rowSpan, string iconName)
        {
            this.RowPosition = row;
            this.ColumnPosition = column;
            this.RowSpan = rowSpan;
            this.ColumnSpan = columnSpan;
            this.Width = 0;
            this.IconName = iconName;
        }
    }
}
