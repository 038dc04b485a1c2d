using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Controls;
using GlobalUI;
using Calvoro.CB.SDT.Business;
using ICSharpCode.SharpZipLib.Core;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Table control that is used in Device configurations for Program and Max/Min parameters
    /// and in System settings for LED Color configuration.
    /// </summary>
    /// <typeparam name="DataValueType"></typeparam>
    public class DataTable<DataValueType> : UserControl
    {
        /// <summary>
        /// Image column width.
        /// </summary>
        protected const int IconColumnWidth = 60;

        /// <summary>
        /// 20 width for Icon column that have arrows.
        /// </summary>
        protected const int ArrowColumnWidth = 20;

        /// <summary>
        /// Height of each row in the table.
        /// </summary>
        protected const int RowHeight = 40;

        /// <summary>
        /// Fixed width of the table data column.
        /// </summary>
        protected const int DataWidth = 100;

        /// <summary>
        /// Panel that keeps the headers list, icons set and scrollable data set.
        /// </summary>
        protected FrameLayoutPanel tablePanel;

        /// <summary>
        /// Panel that contains data only. Located on right side of table control.
        /// </summary>
        protected TableLayoutPanel dataPanel;

        /// <summary>
        /// List of data types for Keys in data set.
        /// </summary>
        protected List<DataValueType> valueTypeList;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Flags if the data in the table is not editable.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Path to folder with icons, used in the table.
        /// </summary>
        protected string IconPath { get; set; }

        /// <summary>
        /// Private constructor that only inits the UI, used by the public constructor.
        /// </summary>
        /// <param name="iconPath"></param>
        private DataTable(string iconPath)
        {
            // InitializeComponent runs first so the control exists before the icon path is stored;
            // it sets a default size that InitTablePanel later replaces.
            InitializeComponent();
            IconPath = iconPath;
        }

        /// <summary>
        /// Default constructor for generic data table.
        /// </summary>
        /// <param name="textList"></param>
        /// <param name="tableIcons"></param>
        /// <param name="values"></param>
        /// <param name="iconPath"></param>
        public DataTable(List<string> textList, List<IconTableParams> tableIcons,
            List<DataValueType> values, string iconPath) : this(iconPath)
        {
            // The values list must be stored before Initialize, because each row looks up its key
            // by index. It needs at least as many entries as textList, or the row loop throws.
            valueTypeList = values;
            Initialize(textList, tableIcons);
        }

        /// <summary>
        /// Updates data in data table from device.
        /// </summary>
        /// <param name="values"></param>
        public void UpdateData(Dictionary<DataValueType, double> values)
        {
            // Only keys that have a text box are written. Other keys are skipped silently, so a
            // partial dictionary updates only its own rows.
            foreach (DataValueType dataType in values.Keys)
            {
                string tag = dataType.ToString();

                // Boxes are found by Name, which AddTextBoxesRow sets to the key's ToString(). Two
                // keys with the same string form would share the first box found.
                if (tablePanel.Controls.Find(tag, true).FirstOrDefault() is TextBox dataBox)
                {
                    // The read-only flag is saved and put back so that a refresh from the device
                    // keeps the user's lock state.
                    bool isDataReadOnly = dataBox.ReadOnly;
                    dataBox.ReadOnly = false;
                    dataBox.Font = FontsManager.Lato9;
                    dataBox.Text = values[dataType].ToString();
                    dataBox.ReadOnly = isDataReadOnly;
                }
            }
        }

        /// <summary>
        /// Checks if all values are filled in the table. Every input textBox has some text.
        /// </summary>
        /// <returns>True if all fields are filled, false otherwise</returns>
        public bool CheckFilledData()
        {
            bool ret = true;
            // This looks only at text boxes that sit directly in the first TableLayoutPanel child,
            // which should be dataPanel. Boxes nested deeper are not counted, and an empty table
            // returns true.
            TableLayoutPanel imgPanel = tablePanel.Controls.OfType<TableLayoutPanel>().FirstOrDefault();
            if (imgPanel != null)
            {
                List<TextBox> dataBoxes = imgPanel.Controls.OfType<TextBox>().ToList();
                foreach (TextBox tb in dataBoxes)
                {
                    // Only a truly empty string counts as missing. Whitespace or non-numeric text
                    // passes here, but GetData later drops it.
                    if (tb.Text == string.Empty) { ret = false; break;  }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get current data of the table control.
        /// </summary>
        /// <returns>Dictionary of all data in the table, Key - DataType, Value - number</returns>
        public Dictionary<DataValueType, double> GetData()
        {
            Dictionary<DataValueType, double> dataToSend = new Dictionary<DataValueType, double>();

            // Keys come from valueTypeList, so the result follows table order. A key whose text
            // does not parse as a double is left out, not sent as zero.
            foreach (DataValueType dataType in valueTypeList)
            {
                // This must give the same string as the text box Name set in AddTextBoxesRow.
                string tag = string.Format($"{dataType}");

                if (tablePanel.Controls.Find(tag, true).FirstOrDefault() is TextBox dataBox)
                {
                    // TryParse uses the current culture, so the decimal separator depends on the
                    // machine's regional settings.
                    if(double.TryParse(dataBox.Text, out double value))
                    {
                        dataToSend.Add(dataType, value);
                    }
                }
            }

            return dataToSend;
        }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        /// <param name="textList"></param>
        /// <param name="tableIcons"></param>
        protected virtual void Initialize(List<string> textList, List<IconTableParams> tableIcons)
        {
            // The header width is about 8 pixels per character of the longest label. For example,
            // 15 characters gives 120 pixels. Max throws if textList is empty.
            int textHeaderWidth = textList.Select(text => text.Length).Max() * 8;

            tablePanel = InitTablePanel(textHeaderWidth, textList.Count, tableIcons != null);
            // The table panel has to exist first, because the scrollable data panel is added into
            // its column 2, row 0.
            dataPanel = AddScrollableTable(textList.Count, tablePanel);

            int row = 0;
            foreach (string text in textList)
            {
                AddLabel(row, text);
                // Row i of the labels is paired with valueTypeList[i], so the two lists must keep
                // the same order.
                AddTextBoxesRow(row, valueTypeList[row]);
                row++;
            }

            if (tableIcons != null)
            {
                AddIcons(tableIcons);
                // When icons are present, one extra row is added and a 1x1 placeholder fills it.
                // This appears to keep the spanned icons' last row from collapsing.
                tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, RowHeight));
                tablePanel.Controls.Add(new PictureBox() { Size = new Size(1, 1) }, 1, row + 1);
                tablePanel.SetColumnSpan(dataPanel, 1);
            }

            // The data panel spans every label row plus one, so it scrolls as a single block
            // beside all the labels.
            tablePanel.SetRowSpan(dataPanel, textList.Count + 1);

            Controls.Add(tablePanel);
        }

        /// <summary>
        /// Layout for data table view.
        /// </summary>
        /// <param name="rowsCount"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        protected virtual TableLayoutPanel AddScrollableTable(int rowsCount, FrameLayoutPanel parent)
        {
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
            int width = DataWidth;
            // The extra 17 pixels leave room for a horizontal scrollbar under the rows. For
            // example, 5 rows gives 5 * 40 + 17 = 217.
            int height = rowsCount * RowHeight + 17;
            tableLayoutPanel.Padding = new Padding(0);
            tableLayoutPanel.Margin = new Padding(1);
            tableLayoutPanel.RowCount = rowsCount + 1;
            parent.Controls.Add(tableLayoutPanel, 2, 0);
            tableLayoutPanel.AutoScroll = true;

            tableLayoutPanel.Size = new Size(width, height);
            // MaximumSize equals Size, so the panel never grows with its content and scrolls
            // instead.
            tableLayoutPanel.MaximumSize = new Size(width, height);
            return tableLayoutPanel;
        }

        /// <summary>
        /// Layout for headers and icons column.
        /// </summary>
        /// <param name="headerWidth"></param>
        /// <param name="rowsCount"></param>
        /// <param name="hasIcons"></param>
        /// <returns></returns>
        protected virtual FrameLayoutPanel InitTablePanel(int headerWidth, int rowsCount, bool hasIcons)
        {
            FrameLayoutPanel tableLayoutPanel = new FrameLayoutPanel();
            // The width is headers plus data, plus 60 + 20 when there are icons. For example,
            // headers of 120 with icons give 300.
            int width = headerWidth + DataWidth;
            if (hasIcons)
            {
                width += IconColumnWidth + ArrowColumnWidth;
            }
            int height = rowsCount * RowHeight;

            // The frame is drawn 10 pixels narrower than the header and 15 wider and 25 taller
            // than the content, so the border fits around the padding.
            tableLayoutPanel.DrawBackgraundFrame(TableStyle.VerticalHead, headerWidth - 10, width + 15, height + 25);

            tableLayoutPanel.Padding = new Padding(5, 5, 10, 5);
            tableLayoutPanel.Margin = new Padding(5);
            // This sets the size of the whole user control, not the panel. It adds 21 to the width
            // and 17 + 12 to the height for the scrollbar and the frame margins.
            Size = new Size(width + 21, height + 17 + 12);
            tableLayoutPanel.RowCount = rowsCount + 1;
            tableLayoutPanel.Dock = DockStyle.Fill;
            // Percent styles here use pixel numbers as weights, so the columns share the space in
            // proportion to those widths.
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, headerWidth));
            if (hasIcons)
            {
                tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, IconColumnWidth));
                tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, ArrowColumnWidth));
            }

            return tableLayoutPanel;
        }

        /// <summary>
        /// Add single label to the left table.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="text"></param>
        protected virtual void AddLabel(int row, string text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Font = FontsManager.LatoBold10;
            label.UseCompatibleTextRendering = true;
            label.ForeColor = ControlConstants.ButtonTextColor;
            label.BackColor = ControlConstants.PanelsColor;
            label.Margin = new Padding(2, 10, 5, 10);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            tablePanel.Controls.Add(label, 0, row);
            // Both panels get a matching row style for each label so the label rows and data rows
            // line up.
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, RowHeight));
            dataPanel.RowStyles.Add(new RowStyle(SizeType.Percent, RowHeight));
        }

        /// <summary>
        /// Add single row to the right table with data.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="dataType"></param>
        protected virtual void AddTextBoxesRow(int row, DataValueType dataType)
        {
            TextBox textBox = new TextBox();
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Margin = new Padding(5, 10, 15, 10);
            textBox.TextAlign = HorizontalAlignment.Center;
            textBox.Font = FontsManager.Lato9;
            // The Name is the lookup key that UpdateData, GetData and ReadOnlyValues search for.
            textBox.Name = dataType.ToString();
            textBox.Width = DataWidth - 20;
            textBox.Tag = dataType;

            dataPanel.Controls.Add(textBox, 0, row);
        }

        /// <summary>
        /// Method to add Icons defined by user.
        /// </summary>
        /// <param name="icons"></param>
        protected virtual void AddIcons(List<IconTableParams> icons)
        {
            foreach (IconTableParams p in icons)
            {
                PictureBox pic = new PictureBox();
                // IconPath is joined to the file name as plain text, so it must end with a
                // separator.
                if (File.Exists(IconPath + p.IconName))
                {
                    // Image.FromFile keeps the file locked while the image is in use.
                    pic.Image = Image.FromFile(IconPath + p.IconName);
                    pic.AutoSize = true;
                    pic.Anchor = AnchorStyles.None;
                    pic.Margin = new Padding(10, 0, 0, 0);
                }
                else Trace.WriteLine("File not found " + p.IconName);
                tablePanel.Controls.Add(pic, p.ColumnPosition, p.RowPosition);
                tablePanel.SetRowSpan(pic, p.RowSpan);
            }
        }

        /// <summary>
        /// Sets read only mode for defined values in the table or set all values editable.
        /// </summary>
        /// <param name="types">Array of data types to set.</param>
        /// <param name="readOnly">Flag is the data types must be set to Read-only mode or editable mode.</param>
        public void ReadOnlyValues(DataValueType[] types, bool readOnly)
        {
            // Keys that have no text box are ignored.
            foreach (DataValueType dataType in types)
            {
                string tag = dataType.ToString();

                if (tablePanel.Controls.Find(tag, true).FirstOrDefault() is TextBox dataBox)
                {
                    dataBox.ReadOnly = readOnly;
                }
            }
        }

        #region Hide

        protected override void Dispose(bool disposing)
        {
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
        #endregion

        #endregion
    }
}
