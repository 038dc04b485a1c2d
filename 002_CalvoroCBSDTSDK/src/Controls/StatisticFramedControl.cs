/*
 * Builds a framed table with one row for each string given: an LED in the narrow left column and
 * the string as a label on the right. The constructor sizes the control at 28 pixels per item. It
 * then gets the panel from InitializePanel, fills it with CreateLabelsAndLeds and adds it. Both
 * steps are virtual, so a subclass can replace either one.
 */
using GlobalUI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Class for control box control section
    /// </summary>
    public class StatisticFramedControl : UserControl
    {
        /// <summary>
        /// Width of table
        /// </summary>
        private const int TableWidth = 200;

        /// <summary>
        /// represents table row count
        /// </summary>
        private const int RowsCount = 5;

        /// <summary>
        /// Component collection
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Statistics control
        /// </summary>
        /// <param name="textList">list of text which will be named for constants in table</param>
        public StatisticFramedControl(List<string> textList)
        {
            InitializeComponent();

            // For 5 items the control is 200 + 22 = 222 wide and 5 * 28 + 12 = 152 high; a null
            // list throws at textList.Count.
            Size = new Size(TableWidth + 22, textList.Count * 28 + 12);
            // Only the row area is passed here; InitializePanel adds the same 22 and 12 so the
            // panel matches the control.
            FrameLayoutPanel tableLayoutPanel = InitializePanel(TableWidth, textList.Count * 28);

            CreateLabelsAndLeds(textList, tableLayoutPanel);
            Controls.Add(tableLayoutPanel);
        }

        /// <summary>
        /// initializing Panel with styles
        /// </summary>
        public virtual FrameLayoutPanel InitializePanel(int width, int height)
        {
            var tableLayoutPanel = new FrameLayoutPanel
            {
                CellBorderStyle = TableLayoutPanelCellBorderStyle.Single,
                Padding = new Padding(5),
                Margin = new Padding(5, 20, 5, 5),
                Size = new Size(width + 22, height + 12),
                ColumnCount = 2,
                RowCount = RowsCount + 1,
                Dock = DockStyle.Fill
            };

            // The first column is 32 pixels for the LED; the second gets the rest, 200 - 32 = 168.
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - 32));
            return tableLayoutPanel;
        }

        /// <summary>
        /// creating labels and leds
        /// </summary>
        public virtual void CreateLabelsAndLeds(List<string> textList, FrameLayoutPanel parent)
        {
            // rowIndex sets both the cell row and the name suffix, so the third item becomes
            // Label2 and Led2 in row 2.
            int rowIndex = 0;

            foreach (var item in textList)
            {
                // One 28-pixel row is added per item, which matches the 28 pixels per row used in
                // the constructor.
                parent.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));

                var label = new Label
                {
                    Padding = new Padding(2, 5, 0, 0),
                    AutoSize = true,
                    Name = string.Format("Label{0}", rowIndex),
                    Text = item,
                    Font = FontsManager.Lato11
                };

                parent.Controls.Add(label, 1, rowIndex);

                // Each LED starts in Normal status, in the same row as its label.
                var led = new LedControl()
                {
                    ActiveOnly = false,
                    Margin = new Padding(5, 3, 0, 0),
                    Name = string.Format("Led{0}", rowIndex),
                    Size = new Size(20, 20),
                    Status = LedStatus.Normal
                };

                parent.Controls.Add(led, 0, rowIndex);
                rowIndex++;
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The constructor then replaces this designer size with one computed from the list.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "ControlBoxStatisticsControl";
            Size = new Size(198, 172);
            ResumeLayout(false);
        }
    }
}
