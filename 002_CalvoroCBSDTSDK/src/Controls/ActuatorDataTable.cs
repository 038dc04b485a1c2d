using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Table for inputing actuators parameters type specified data.
    /// </summary>
    public class ActuatorDataTable<DataValueType> : UserControl
    {
        #region Constants
        /// <summary>
        /// Width of the column with icons.
        /// </summary>
        protected const int IconColumnWidth = 60;

        /// <summary>
        /// Width of the column between icon column and actuator panel.
        /// </summary>
        protected const int ArrowColumnWidth = 20;

        /// <summary>
        /// Actuators in one page
        /// </summary>
        protected const int MaxShownActuators = 8;

        /// <summary>
        /// Represents constant row height.
        /// </summary>
        protected const int RowHeight = 40;

        /// <summary>
        /// Represents constant column width for actuator column.
        /// </summary>
        protected const int ColActrWidth = 100;

        /// <summary>
        /// Represents constant first row height.
        /// </summary>
        protected const int FirstRowHeight = 50;

        /// <summary>
        /// Represents constant value for the start actuator column number.
        /// </summary>
        protected const int StartActuatorColumn = 3; //[0 - col, 1 - col, 2 - col with icons and arrow, 3 - actuators...] 

        /// <summary>
        /// Format of the text box names: value type followed by the actuator number.
        /// </summary>
        protected const string TextBoxNameFormat = "{0}Act{1}";
        #endregion Constants

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Represents read-only status of dialog and individuals columns if needed
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Primary control for the dialog.
        /// </summary>
        protected FrameLayoutPanel tablePanel;

        /// <summary>
        /// Represents path to the icons of the actuators.
        /// </summary>
        protected string? IconPath { get; set; }

        /// <summary>
        /// Nested panel for actuators values inputting.
        /// </summary>
        protected TableLayoutPanel actuatorPanel;

        /// <summary>
        /// List of dialog value types.
        /// </summary>
        protected List<DataValueType>? valueTypeList;
        /// <summary>
        /// Tooltip for <seealso cref="actuatorPanel"/>
        /// </summary>
        private ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Number of actuators counted.
        /// </summary>
        protected int actuatorCount;

        /// <summary>
        /// Contains specified actuators. 
        /// </summary>
        protected bool[]? activeActuators;

        /// <summary>
        /// Contains a mapping between controls (textbox panels) and error providers
        /// </summary>
        protected readonly Dictionary<string, ErrorProvider> errorProviders = new Dictionary<string, ErrorProvider>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorDataTable{DataValueType}"/> class for default table configuration.
        /// </summary>
        /// <param name="iconPath">Path to the icons of the actuators.</param>
        private ActuatorDataTable(string iconPath)
        {
            InitializeComponent();
            IconPath = iconPath;
        }

      

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorDataTable{DataValueType}"/> control class.
        /// </summary>
        /// <param name="actuators">An array of specified actuators. </param>
        /// <param name="textList"> List of row lines.</param>
        /// <param name="tableIcons"> List of icons.</param>
        /// <param name="values">Array of actuator data value types of dialog.</param>
        /// <param name="iconPath">Path to the icons of the actuators.</param>
        public ActuatorDataTable(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath):
            this(iconPath)
        {
            activeActuators = actuators;
            valueTypeList = values;

            // Only entries set to true count, so the array may be longer than the number of
            // columns shown; for example {true,false,true} gives 2 columns.
            actuatorCount = activeActuators.Where(a => a).Count();

            if (actuatorCount == 0)
            {
                // Checked only after the fields are assigned, because zero active actuators would
                // give a table with no actuator columns.
                throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            }

            // No row in this overload holds a total, so every row gets one text box per active
            // actuator.
            bool[] defaultArr = new bool[textList.Count];
            defaultArr = Enumerable.Repeat(false, textList.Count).ToArray();
            // The full array is passed on, so text box names keep the actuator's index in the full
            // array, not its column.
            Initialize(actuators, textList, tableIcons, defaultArr);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorDataTable{DataValueType}"/> control class.
        /// </summary>
        /// <param name="actuators">Number of actuators. </param>
        /// <param name="textList">List of row lines. </param>
        /// <param name="tableIcons"> List of icons.</param>
        /// <param name="values">Array of actuator data value types of dialog.</param>
        /// <param name="iconPath">Path to the icons of the actuators.</param>
        public ActuatorDataTable(int actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath):
            this(iconPath)
        {
            valueTypeList = values;
            actuatorCount = actuators;

            if (actuatorCount == 0)
            {
                throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            }

            // Every actuator from 1 to the given number is active, so column positions match
            // actuator numbers.
            activeActuators = new bool[actuators];
            activeActuators = Enumerable.Repeat(true, actuators).ToArray();

            bool[] array = new bool[textList.Count];
            // No row in this overload holds a total.
            array = Enumerable.Repeat(false, textList.Count).ToArray();
            Initialize(activeActuators, textList, tableIcons, array);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorDataTable{DataValueType}"/> control class.
        /// </summary>
        /// <param name="actuators">Number of actuators. </param>
        /// <param name="textList">List of row lines. </param>
        /// <param name="tableIcons">List of icons.</param>
        /// <param name="values">Array of actuator data value types of dialog.</param>
        /// <param name="iconPath">Path to the icons of the actuators.</param>
        /// <param name="valueIsSum">Indicates for each row whether it holds the total value of all actuators.</param>
        public ActuatorDataTable(int actuators, List<string> textList, List<IconTableParams> tableIcons,
            List<DataValueType> values, string iconPath, bool[] valueIsSum):
            this(iconPath)
        {
            valueTypeList = values;
            actuatorCount = actuators;

            if (actuatorCount == 0)
            {
                throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            }

            activeActuators = new bool[actuators];
            activeActuators = Enumerable.Repeat(true, actuators).ToArray();

            // valueIsSum is read by row index, so it must have at least as many entries as
            // textList.
            Initialize(activeActuators, textList, tableIcons, valueIsSum);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorDataTable{DataValueType}"/> control class.
        /// </summary>
        /// <param name="actuators">Array of actuators.</param>
        /// <param name="textList">List of row lines.</param>
        /// <param name="tableIcons">List of icons.</param>
        /// <param name="values">Array of actuator data value types of dialog.</param>
        /// <param name="iconPath">Path to the icons of the actuators.</param>
        /// <param name="valueIsSum">Indicates for each row whether it holds the total value of all actuators.</param>
        public ActuatorDataTable(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, List<DataValueType> values,
            string iconPath, bool[] valueIsSum) :
            this(iconPath)
        {
            activeActuators = actuators;
            valueTypeList = values;
            actuatorCount = activeActuators.Where(a => a).Count();

            if (actuatorCount == 0)
            {
                throw new ArgumentOutOfRangeException("0 Actuators table is not supported");
            }

            // valueIsSum is read by row index, so it must have at least as many entries as
            // textList.
            Initialize(actuators, textList, tableIcons, valueIsSum);
        }

        // ==========================================================================================
        #region Internal methods

        /// <summary>
        /// Applies read-only settings to corresponding column type
        /// </summary>
        /// <param name="types">Value types whose text boxes are affected.</param>
        /// <param name="readOnly">Read-only state to apply.</param>
        public void ReadOnlyValues(DataValueType[] types, bool readOnly)

        {
            // Each type maps to one row; a type that has no row finds no text boxes and is
            // skipped.
            foreach (DataValueType type in types)
            {
                for (int actNum = 0; actNum < activeActuators.Count(); actNum++)
                {
                    if (activeActuators[actNum])
                    {
                        // Names use the 1-based index in the full actuator array, matching the
                        // names set in AddTextBoxesRow.
                        string name = string.Format(TextBoxNameFormat, type.ToString(), actNum + 1);
                        TextBox textBox = actuatorPanel.Controls.Find(name, false).FirstOrDefault() as TextBox;

                        // Rows that hold a total have only one text box, so the other actuators
                        // find nothing here.
                        if (textBox != null)
                        {
                            textBox.ReadOnly = readOnly;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets read-only property for all values in the specified column.
        /// </summary>
        /// <param name="readonlyActuators">Specified actuators row</param>
        public void SetReadOnlyActuators(bool[] readonlyActuators)
        {
            // actNum is 1-based and reads readonlyActuators[actNum - 1]; the array is matched
            // against the name suffix, not against active flags.
            for (int actNum = 1; actNum <= readonlyActuators.Length; actNum++)
            {
                string name = String.Format("Act{0}", actNum);

                List<TextBox> controls = actuatorPanel.Controls.OfType<TextBox>()
                                         .Where(t => t.Name.EndsWith(name))
                                         .ToList();

                if (controls != null)
                {
                    // Inactive actuators have no text boxes, so their entries have no effect.
                    controls.ForEach(t => t.ReadOnly = readonlyActuators[actNum - 1]);
                }
            }
        }
        /// <summary>
        /// Return data value.
        /// </summary>
        /// <param name="actuatorNum">Actuator number.</param>
        /// <param name="row">Row number.</param>
        /// <returns>Returns saved dialog data value.</returns>
        public string GetValue(int actuatorNum, int row)
        {
            string result = string.Empty;

            // actuatorNum is 1-based in the full actuator array; a value outside 1..Length throws.
            if (activeActuators[actuatorNum - 1])
            {
                // The count of active actuators up to and including actuatorNum, minus one, gives
                // the 0-based panel column.
                int actuatorPositionX = GetActuatorPositionX(actuatorNum) - 1;

                // Cenerate 1 row step  
                if (actuatorPanel.GetControlFromPosition(actuatorPositionX, row + 1) is TextBox t)
                {
                    result = t.Text;
                }
            }

            return result;
        }

        /// <summary>
        /// Get x position of the actuator column 
        /// </summary>
        /// <param name="actuatorNum">Actuator count></param>
        /// <returns>Position of the specified actuator</returns>
        private int GetActuatorPositionX(int actuatorNum)
        {
            int x = 0;

            // Counts active entries among the first actuatorNum. For example, {true,false,true}
            // with actuatorNum 3 gives 2.
            for (int i = 0; i < activeActuators.Length && i < actuatorNum; i++)
            {
                if (activeActuators[i])
                {
                    x++;
                }
            }

            return x;
        }

        /// <summary>
        /// Update data value and its width.
        /// </summary>
        /// <param name="actNum">Actuator number.</param>
        /// <param name="values">New data values</param>
        public void UpdateData(uint actNum, Dictionary<DataValueType, double> values)
        {
            foreach (DataValueType id in values.Keys)
            {
                string name = string.Format(TextBoxNameFormat, id.ToString(), actNum);
                // The text boxes sit in the nested actuator panel, so the search must include
                // child controls.
                if (tablePanel.Controls.Find(name, true).FirstOrDefault() is TextBox t)
                {
                    toolTip.SetToolTip(t, "");
                    // ReadOnly is lifted while the text is set and then put back, so a read-only
                    // box stays read-only.
                    var readOnly = t.ReadOnly;
                    t.ReadOnly = false;
                    // The regular font replaces the bold one set while typing, so values written
                    // here no longer look like user edits.
                    t.Font = GlobalUI.FontsManager.Lato9;
                    // A value equal to 0xFFFFFFFF is shown as N/A instead of a number.
                    if ((values[id] != 0xFFFFFFFF))
                        t.Text = values[id].ToString();
                    else
                        t.Text = "N/A";
                    t.ReadOnly = readOnly;
                    // Each text box has an error provider from AddTextBoxesRow, stored under its
                    // name, so the lookup matches any box found here.
                    errorProviders[t.Name].Clear(); // no errors if writing succeeded.
                }
            }
        }

        /// <summary>
        /// Update data textbox values with 
        ///  corresponding string value.
        /// </summary>
        /// <param name="actNum">Actuator number</param>
        /// <param name="values">New data values</param>
        public void UpdateData(uint actNum, Dictionary<DataValueType, string> values)
        {
            foreach (DataValueType id in values.Keys)
            {
                string name = string.Format(TextBoxNameFormat, id.ToString(), actNum);
                if (tablePanel.Controls.Find(name, true).FirstOrDefault() is TextBox t)
                {
                    toolTip.SetToolTip(t, "");
                    var readOnly = t.ReadOnly;
                    t.ReadOnly = false;
                    t.Font = GlobalUI.FontsManager.Lato9;
                    t.Text = values[id];
                    t.ReadOnly = readOnly;
                    errorProviders[t.Name].Clear(); // no errors if writing succeeded.
                }
            }
        }

        /// <summary>
        /// Shows N/A with the error text as a tooltip and makes the box read-only; UpdateData later
        /// restores this read-only state, so the box stays locked.
        /// </summary>
        public void UpdateDataWithError(uint actNum, Dictionary<DataValueType, string> errors)
        {
            foreach (DataValueType id in errors.Keys)
            {
                string name = string.Format(TextBoxNameFormat, id.ToString(), actNum);
                if (tablePanel.Controls.Find(name, true).FirstOrDefault() is TextBox t)
                {
                    t.Text = "N/A";
                    toolTip.SetToolTip(t, errors[id]);
                    t.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Returns not empty text box.
        /// </summary>
        /// <param name="actNum">Actuator number.</param>
        /// <returns>Returns dictionary: key - <see cref="DataValueType"/>, value - is data.</returns>
        public Dictionary<DataValueType, double> GetData(int actNum)
        {
            Dictionary<DataValueType, double> dataList = new Dictionary<DataValueType, double>();
            // actNum uses the same 1-based full-array numbering as the text box names.
            foreach (DataValueType type in valueTypeList)
            {
                string name = string.Format(TextBoxNameFormat, type.ToString(), actNum);
                if (tablePanel.Controls.Find(name, true).FirstOrDefault() is TextBox t)
                {
                    // Text that does not parse, such as an empty box or N/A, is left out, so the
                    // result may hold fewer entries than there are rows.
                    if (double.TryParse(t.Text, out double result))
                    {
                        dataList.Add(type, result);
                    }
                }
            }
            return dataList;
        }

        /// <summary>
        /// Checks whether data in tables is filled.
        /// </summary>
        /// <returns>Returns true if data was specified. Otherwise false.</returns>
        public bool CheckFilledData()
        {
            bool r = true;
            // Only the first nested panel is checked; with no panel or no text boxes the result is
            // true.
            TableLayoutPanel t = tablePanel.Controls.OfType<TableLayoutPanel>().FirstOrDefault();
            if (t != null)
            {
                List<TextBox> tb = t.Controls.OfType<TextBox>().ToList();
                foreach (TextBox textBox in tb)
                {
                    if (textBox.Text == string.Empty)
                    {
                        r = false;
                        break;
                    }
                }
            }
            return r;
        }
        #endregion Internal methods

        #region Start initialization

        /// <summary>
        /// Initialize the Actuator Data Table dialog with the specified parameters including icons.
        /// </summary>
        /// <param name="actuators">Array of actuators.</param>
        /// <param name="textList">List of row lines.</param>
        /// <param name="tableIcons">List of icons.</param>
        /// <param name="valueActuatorsSum">Indicates for each row whether it holds the total value of all actuators.</param>
        protected virtual void Initialize(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, bool[] valueActuatorsSum)
        {
            // Get the number of characters in a string with biggest text 
            int textWidth = textList.Select(text => text.Length).Max() * 8;
            // Must run before AddScrollableTable, which adds the actuator panel to this panel.
            tablePanel = InitTablePanel(textWidth, textList.Count);

            // Create panel for actuators with a scroll bar
            actuatorPanel = AddScrollableTable(textList.Count, tablePanel);

            // Row of actuator images overlaps the text
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, textWidth));

            // Draw row of actuators image.
            AddActuatorsImages(actuators);

            // Draw left column with text and rows with text boxes for actuators.
            int i = 0;
            foreach (string text in textList)
            {
                AddLabel(i + 1, text);
                // valueTypeList and valueActuatorsSum are read by row index, so both need at least
                // textList.Count entries.
                AddTextBoxesRow(actuators, i + 1, valueTypeList[i], valueActuatorsSum[i]);
                i++;
            }

            // Draw the icons column.
            AddIcons(tableIcons);

            // Empty pixel box for the actuators panel height
            tablePanel.Controls.Add(new PictureBox() { Size = new Size(1, 1) }, 1, i + 1);

            if (actuatorCount == 0)
            {
                actuatorCount = 1;
            }

            // Add Controls and set their sizes
            tablePanel.SetColumnSpan(actuatorPanel, actuatorCount);
            tablePanel.SetRowSpan(actuatorPanel, textList.Count + 2);
            Controls.Add(tablePanel);
        }

        /// <summary>
        /// Add Scrollable Table
        /// </summary>
        /// <param name="rowsCount">Amount of rows that need to add</param>
        /// <param name="parent">Parent panel for main actuatior panel</param>
        /// <returns></returns>
        protected virtual TableLayoutPanel AddScrollableTable(int rowsCount, FrameLayoutPanel parent)
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.VerticalScroll.Enabled = false;

            // At most 8 columns are visible at once; more actuators scroll horizontally. For
            // example, 10 actuators give a width of 800.
            int shownActuators = actuatorCount < MaxShownActuators ? actuatorCount : MaxShownActuators;
            int width = ColActrWidth * shownActuators;

            // For example, 3 rows give 50 + 120 + 17 = 187.
            int height = FirstRowHeight + rowsCount * RowHeight + 17;

            panel.Padding = new Padding(0);
            panel.Margin = new Padding(1);

            panel.ColumnCount = actuatorCount;
            // Row 0 holds the actuator images, and each parameter row follows.
            panel.RowCount = rowsCount + 1;
            // Column 3 is StartActuatorColumn, after the text, icon and arrow columns.
            parent.Controls.Add(panel, 3, 0);
            panel.AutoScroll = true;
            panel.Size = new Size(width, height);
            panel.MaximumSize = new Size(width, height);
            // Mono keeps the bounds each layout gives the panel as its size: the layouts before its row span is set would
            // leave it the height of row 0.
            panel.MinimumSize = new Size(width, height);

            return panel;
        }

        /// <summary>
        /// Initialize panel with calculated parameters
        /// </summary>
        /// <param name="headerWidth">Size of header column with calculated the biggest string on it</param>
        /// <param name="rowsCount">Count of the rows</param>
        /// <returns></returns>
        protected virtual FrameLayoutPanel InitTablePanel(int headerWidth, int rowsCount)
        {
            FrameLayoutPanel panel = new FrameLayoutPanel();

            //Min(maxColumns,actuatorCount)
            int visibleColumCount = actuatorCount < MaxShownActuators ? actuatorCount : MaxShownActuators;

            // For example, headerWidth 160 with 3 actuators gives 160 + 60 + 20 + 300 = 540.
            int tableWidth = headerWidth + IconColumnWidth + ArrowColumnWidth + ColActrWidth * visibleColumCount;
            int tableHeight = FirstRowHeight + (rowsCount * RowHeight);

            //List of Controls of ActuatorDataTable
            panel.DrawBackgraundFrame(TableStyle.VerticalHead, headerWidth, tableWidth + ArrowColumnWidth, tableHeight + 25);
            panel.Padding = new Padding(5, 5, 10, 5);
            panel.Margin = new Padding(5);

            //Size of ActuatorDataTable object
            Size = new Size(tableWidth + 21, tableHeight + 17 + 12);  //21 = padding.right + borders; 29 = padding.bottom + header + borders

            //Initialize visible panel
            panel.ColumnCount = actuatorCount + StartActuatorColumn;
            panel.RowCount = rowsCount + 1;
            panel.Dock = DockStyle.Fill;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, FirstRowHeight));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, headerWidth));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, IconColumnWidth));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ArrowColumnWidth));
            return panel;
        }

        /// <summary>
        /// Add images of the actuator to the table panel header.
        /// </summary>
        /// <param name="actuators">Array of actuators.</param>
        protected virtual void AddActuatorsImages(bool[] actuators)
        {
            // This must be added before AddLabel adds the row styles, so the image row is row 0.
            actuatorPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, FirstRowHeight));

            int actuatorPanelColumnNum = 0;
            for (int i = 0; i < actuators.Length; i++)
            {
                if (actuators[i])
                {
                    actuatorPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ColActrWidth));

                    Panel pn = new Panel();
                    PictureBox image = new PictureBox();

                    // The panel column is the count of active actuators so far, not the index in
                    // the array.
                    actuatorPanel.Controls.Add(pn, actuatorPanelColumnNum, 0);
                    image.Image = Resources.Actuator;

                    pn.Size = new Size(30 + image.Image.Width + 15, image.Image.Height + 5);
                    pn.Controls.Add(image);
                    pn.Margin = new Padding(1, 1, 0, 0);
                    // The name uses the 1-based panel column, which AddErrorIcon and
                    // RemoveErrorIcon look up; the label below shows the array index instead.
                    pn.Name = string.Format("act{0}", actuatorPanelColumnNum + 1);

                    image.Size = new Size(image.Image.Width, image.Image.Height);
                    image.Location = new Point(28, 5);

                    Label l = new Label();
                    // The label shows the actuator's number in the full array, so gaps stay
                    // visible when some actuators are inactive.
                    l.Text = (i + 1).ToString();
                    l.Location =
                        new Point(28 + image.Image.Width + 2, image.Height / 2);
                    pn.Controls.Add(l);
                    actuatorPanelColumnNum++;
                }
            }
        }

        /// <summary>
        /// Add label with the specified label to the table panel.
        /// </summary>
        /// <param name="row">Row on which should be placed a label.</param>
        /// <param name="text">Label text.</param>
        protected virtual void AddLabel(int row, string text)
        {
            Label l = new Label();
            l.Text = text;
            l.AutoSize = true;
            l.Font = GlobalUI.FontsManager.LatoBold10;
            l.UseCompatibleTextRendering = true;
            l.ForeColor = GlobalUI.ControlConstants.ButtonTextColor;
            l.BackColor = GlobalUI.ControlConstants.PanelsColor;
            l.Margin = new Padding(2, 10, 0, 10);
            l.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // Column 0 is the text column; row is 1-based because row 0 is the header.
            tablePanel.Controls.Add(l, 0, row);

            // Both panels get the same row height so labels line up with their text boxes.
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
            actuatorPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, RowHeight));
        }

        /// <summary>
        /// Add row of text boxes with the specified value to the table panel.
        /// </summary>
        /// <param name="actuators">>Array of actuators.</param>
        /// <param name="row">Row on which should be added row of text boxes.</param>
        /// <param name="dataType">Text box data type.</param>
        /// <param name="isSum">Indicates that its total actuator values for the column.</param>
        protected virtual void AddTextBoxesRow(bool[] actuators, int row, DataValueType dataType, bool isSum)
        {
            int actuatorCount = 0;
            for (int i = 0; i < actuators.Length; i++)
            {
                // In a total row, once the first active actuator has its box, the rest of the row
                // becomes one label and the method returns. For example, with 4 active actuators
                // the box is in column 0 and the label spans columns 1 to 3.
                if (isSum && actuatorCount == 1 && actuators[i]) //Add lable that have a "detailed general value of all actuators"
                {
                    // Spans every active column except the one holding the single text box.
                    int colSpan = actuators.Count(x => x) - 1;

                    Label label = new Label();
                    label.Text = "the total value of all actuators";
                    label.AutoSize = true;
                    label.Margin = new Padding(5, 10, 15, 10);
                    label.Font = GlobalUI.FontsManager.Lato8;
                    actuatorPanel.Controls.Add(label, actuatorCount, row);
                    actuatorPanel.SetColumnSpan(label, colSpan);

                    return;
                }

                if (actuators[i])
                {
                    TextBox t = new TextBox();
                    t.BorderStyle = BorderStyle.FixedSingle;
                    t.Margin = new Padding(5, 10, 15, 10);
                    t.TextAlign = HorizontalAlignment.Center;
                    t.Font = GlobalUI.FontsManager.Lato9;
                    // The name uses the full-array index i + 1, while the cell uses the panel
                    // column; every lookup by name depends on this format.
                    t.Name = string.Format(TextBoxNameFormat, dataType.ToString(), i + 1);
                    // Holds the row's value type with the box.
                    t.Tag = dataType;
                    t.KeyPress += new KeyPressEventHandler(textBox_KeyPressed);
                    t.Validating += new CancelEventHandler(this.TextBox_Validating);
                    actuatorPanel.Controls.Add(t, actuatorCount, row);

                    ErrorProvider errorProvider = new ErrorProvider();
                    errorProvider.SetIconAlignment(t, ErrorIconAlignment.TopLeft);
                    errorProvider.SetIconPadding(t, 2);
                    errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;

                    // Add throws on a duplicate name, so each value type may appear in only one
                    // row.
                    errorProviders.Add(t.Name, errorProvider);
                    actuatorCount++;
                }
            }
        }

        #endregion Start initialization

        // =================================================================================================
        #region Common method Test

        /// <summary>
        /// Check validation.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Param value</param>
        protected void TextBox_Validating(object sender, CancelEventArgs e)

        {
            // Nothing is checked while the whole table or this box is read-only, so boxes showing
            // N/A are not flagged.
            if (ReadOnly) return;

            TextBox tb = (TextBox)sender;

            if (tb.ReadOnly) return;

            // Only an unsigned integer passes; empty text fails, and Cancel keeps focus in the box
            // until it is corrected.
            if (!uint.TryParse(tb.Text, out uint result))
            {
                e.Cancel = true;
                tb.SelectAll();
                errorProviders[tb.Name].SetError(tb, "The value is invalid");
            }
            else
            {
                // An empty message clears the icon shown for this box.
                errorProviders[tb.Name].SetError(tb, string.Empty);
            }
        }

        /// <summary>
        /// Checking key input with restrictions on data input (only digits and backspace).
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Param arg</param>
        protected void textBox_KeyPressed(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace (char 8) get through; every other key press is swallowed.
            bool checkInput = Char.IsDigit(e.KeyChar) || e.KeyChar.Equals((char)8);

            var textBox = sender as TextBox;
            if (checkInput && !ReadOnly && !textBox.ReadOnly)
            {
                // Bold marks a box the user has typed into; UpdateData and UpdateErrors reset it
                // to the regular font.
                textBox.Font = GlobalUI.FontsManager.LatoBold9;
            }

            // When the whole table is read-only, every key is swallowed, digits included.
            e.Handled = ReadOnly ||
                        !checkInput;
        }
        #endregion Common method Test

        // =================================================================================================
        #region Additional design elements

        /// <summary>
        /// Add icon columns to the table panel.
        /// </summary>
        /// <param name="icons">IconTableParams list of params for creating image icons.</param>
        protected virtual void AddIcons(List<IconTableParams> icons)
        {
            foreach (IconTableParams icon in icons)
            {
                PictureBox picture = new PictureBox();
                // IconPath and the name are joined as plain strings, so IconPath must end with a
                // path separator.
                if (System.IO.File.Exists(IconPath + icon.IconName))
                {
                    picture.Image = Image.FromFile(IconPath + icon.IconName);
                    picture.AutoSize = true;
                    picture.Anchor = AnchorStyles.None;
                    picture.Margin = new Padding(10, 0, 0, 0);
                }
                else
                {
                    // A missing file still adds an empty PictureBox, so the grid cell stays
                    // filled.
                    Trace.WriteLine("File not found " + icon.IconName);
                }

                // Positions are cells of the outer table panel, not of the actuator panel.
                tablePanel.Controls.Add(picture, icon.ColumnPosition, icon.RowPosition);
                tablePanel.SetRowSpan(picture, icon.RowSpan);
            }
        }

        /// <summary>
        /// Add error icon indicating that table fill-in with errors
        /// </summary>
        /// <param name="actNum">Actuator number in the actuators control panel. Affect collection number with icon and input row</param>
        protected void AddErrorIcon(uint actNum)
        {
            // actNum is the 1-based panel column, matching the header panel names, not the index
            // in the full array.
            var controls = actuatorPanel.Controls.Find(string.Format("act{0}", actNum), true);
            var panel = controls.FirstOrDefault();
            if (panel != null)
            {
                PictureBox errorIcon = new PictureBox();
                errorIcon.Image = Resources.TroubleshootIcon_ON;
                errorIcon.Size = new Size(errorIcon.Image.Width, errorIcon.Image.Height);
                errorIcon.Margin = new Padding(0, 0, 0, 0);
                errorIcon.Location = new Point(0, 0);
                // The name lets RemoveErrorIcon find this icon again.
                errorIcon.Name = string.Format("errorIcon{0}", actNum);
                panel.Controls.Add(errorIcon);
            }
        }

        /// <summary>
        /// Removes error icon from actuators panel
        /// </summary>
        /// <param name="actNum">Actuator number in the actuators control panel. Affect collection number with icon and input row</param>
        protected void RemoveErrorIcon(uint actNum)
        {
            var controls = actuatorPanel.Controls.Find(string.Format("act{0}", actNum), true);
            var panel = controls.FirstOrDefault();
            if (panel != null)
            {
                if (panel.Controls != null)
                {
                    // Only the first icon with this name is removed.
                    var pictureBoxes = panel.Controls.Find(string.Format("errorIcon{0}", actNum), true);
                    var pictureBox = pictureBoxes.FirstOrDefault();
                    if (pictureBox != null)
                    {
                        panel.Controls.Remove(pictureBox);
                        // The icon is disposed after removal so its image handle is released.
                        pictureBox.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Updates text boxes and their values from the data gotten from the actuator
        /// </summary>
        /// <param name="actNum">Actuator number on the actuators control panel. Affect collection number with icon and also text inputs row</param>
        /// <param name="values">Collection of the data gotten from actuator in dictionary. DataValueType key as asociated with actuator item</param>
        public virtual void UpdateErrors(uint actNum, Dictionary<DataValueType, double> values)
        {
            bool isError = false;
            foreach (DataValueType id in values.Keys)
            {
                string name = string.Format(TextBoxNameFormat, id.ToString(), actNum);
                if (tablePanel.Controls.Find(name, true).FirstOrDefault() is TextBox t)
                {
                    t.Font = GlobalUI.FontsManager.Lato9;
                    // A value equal to 0xFFFFFFFF is shown as N/A.
                    if ((values[id] != 0xFFFFFFFF))
                        t.Text = values[id].ToString();
                    else
                        t.Text = "N/A";
                }
                isError |= values[id] > 0;
            }
        }

        /// <summary>
        /// Updates panel with error icon 
        /// </summary>
        /// <param name="actNum">Actuator number on the actuators control panel. Affect collection number with icon and also text inputs row</param>
        /// <param name="showErrorIcon">Flag which indicate should be error icon placed or not</param>
        public virtual void UpdateErrorsStatus(uint actNum, bool showErrorIcon)
        {
            try
            {
                if (showErrorIcon)
                {
                    AddErrorIcon(actNum);
                }
                else
                {
                    RemoveErrorIcon(actNum);
                }
            }
            catch (Exception ex)
            {
                SDTLogger.Debug($"Exception occured on UpdateErrorsStatus: {ex.Message} {ex.InnerException}");
                // The exception is logged and then thrown again, so callers still see it.
                throw;
            }
        }

        #endregion Additional design elements

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {

            try
            {

                if (disposing)
                {
                    // A copy is iterated because disposing a control removes it from the
                    // collection.
                    foreach (Control control in actuatorPanel.Controls.Cast<Control>().ToList())
                    {
                        Control ctrl = control as Control;

                        // Unhook any event handlers.
                        if (ctrl is TextBox)
                        {
                            (ctrl as TextBox).KeyPress -= new KeyPressEventHandler(this.textBox_KeyPressed);
                            (ctrl as TextBox).Validating -= new CancelEventHandler(this.TextBox_Validating);
                        }

                        // Dispose
                        ctrl.Dispose();
                        ctrl = null;
                    }

                    // Remove any dynamically created controls.
                    actuatorPanel.Controls.Clear();

                    this.Controls.Clear();



                }
            }
            catch (Exception)
            {

            }

            // Runs even when the loop above throws, so the base class is always disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }

        #region Component Designer generated code


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
        #endregion Component Designer generated code
    }
}
