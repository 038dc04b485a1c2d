/*
 * Lists the given texts in a framed two-column table, each next to an LED in the left column set
 * to normal status. The size grows with the list at 28 px per row, so three texts give a 222x96
 * control.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;
using GlobalUI.NotifiedProperty;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class StatisticFramedControl : UserControl
    {
        private const int TableWidth = 200;
        private const int RowsCount = 5;

        public StatisticFramedControl(List<string> textList)
        {
            InitializeComponent();
            Size = new Size(TableWidth + 22, textList.Count * 28 + 12);
            // The panel is docked to fill, so once added it takes its size from this control.
            FrameLayoutPanel panel = InitializePanel(TableWidth, textList.Count * 28);
            CreateLabelsAndLeds(textList, panel);
            Controls.Add(panel);
        }

        public virtual FrameLayoutPanel InitializePanel(int width, int height)
        {

            FrameLayoutPanel panel = new FrameLayoutPanel();
            panel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            panel.Padding = new Padding(5);
            panel.Margin = new Padding(5, 20, 5, 5);
            panel.Size = new Size(width + 22, height + RowsCount + 7);
            panel.ColumnCount = 2;
            panel.RowCount = 6;
            panel.Dock = DockStyle.Fill;
            // A 32 px LED column, with the remaining 168 px of the 200 px width for the text.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - 32));
            return panel;
        }

        public virtual void CreateLabelsAndLeds(List<string> textList, FrameLayoutPanel parent)
        {
            int i = 0;
            foreach (string text in textList)
            {
                // Each text gets one fixed 28 px row, matching the height given to the control.
                parent.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
                Label label = new Label();
                label.Padding = new Padding(2, 5, 0, 0);
                label.AutoSize = true;
                // Names follow list position (Label0 and Led0, then Label1 and Led1), so a row's
                // controls can be found by name.
                label.Name = string.Format("Label{0}", i);
                label.Text = text;
                label.Font = FontsManager.Lato11;
                parent.Controls.Add(label, 1, i);
                var ledControl = new LedControl();
                ledControl.ActiveOnly = false;
                ledControl.Margin = new Padding(5, 3, 0, 0);
                ledControl.Name = string.Format("Led{0}", i);
                ledControl.Size = new Size(20, 20);
                ledControl.Status = LedStatus.Normal;
                parent.Controls.Add(ledControl, 0, i);
                ++i;
            }
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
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
            // ControlBoxStatisticsControl
            // 
            this.Name = "ControlBoxStatisticsControl";
            this.Size = new System.Drawing.Size(198, 172);
            this.ResumeLayout(false);
        }
    }
}
