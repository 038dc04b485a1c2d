/*
 * Shows two linear scales, for days and cycles, under a framed " Service counters" header. The
 * constructor builds only the frame and header. InitScaleControls must run before UpdateValues has
 * any effect, and it rebuilds both scales whenever either limit changes. A limit of zero or less
 * leaves that scale disabled with a greyed caption, and UpdateValues then skips it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls.BaseControls;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ServiceCounterControl : UserControl
    {
        private FrameLayoutPanel panel;
        private Label header;
        
        private const int RowCount = 2;
        /// <summary>
        /// Panel row heights are header 25, spacer 10, scales 105 and captions 18, which add to
        /// 158. With 5 px top and 2 px bottom padding, they fill the 148 + 17 = 165 px panel
        /// height.
        /// </summary>
        private const int HeaderHeight = 25;
        private const int LabelHeight = 18;
        
        private const int BordersSize = 17;
        private const int PanelWidth = 180;
        private const int ScaleControlHeight = 105;
        
        /// <summary>
        /// These three percents are passed to each LinearScaleControl. The first is also reused as
        /// the width percent of column 0.
        /// </summary>
        private const int TopPartPercent = 10;
        private const int MiddlePartPercent = 15;
        private const int BottomPartPercent = 75;

        private LinearScaleControl daysScaleControl;
        private LinearScaleControl cyclesScaleControl;

        private int _maxCycles;
        private int _maxDays;

        public ServiceCounterControl()
        {
            InitializeComponent();
            // The panel is 197x165 (180 and 148 plus the 17 px borders), and InitPanel sizes this
            // control to match.
            panel = InitPanel(PanelWidth, 148);
            header = CreateHeader(" Service counters");
            panel.Controls.Add(header, 0, 0);
            panel.SetColumnSpan(header, 3);
        }

		private void InitializeComponent()
		{
			this.SuspendLayout();
            // 
			// ServiceCounterControl
			// 
			this.Name = "ServiceCounterControl";
            this.Size = new System.Drawing.Size(320, 150);
			this.ResumeLayout(false);
		}

        private Label CleateLabel(string text, bool enabled)
        {
            Label label = new Label();
            label.Text = text;
            label.ForeColor = enabled ? ControlConstants.LabelTextColor : ControlConstants.LabelDisabledTextColor;
            label.AutoSize = true;
            return label;
        }

        public void InitScaleControls(int maxDays, int maxCycles)
        {
            // With the same limits and scales already built, there is nothing to redo. The null
            // check makes the first call build even for limits of 0 and 0.
            if (maxDays == _maxDays && maxCycles == _maxCycles && daysScaleControl != null) return;

            _maxDays = maxDays;
            _maxCycles = maxCycles;

            Label daysLable;
            Label cyclesLable;

            foreach (var c in panel.Controls)
            {
                var control = c as LinearScaleControl;
                control?.Dispose();
            }

            // Clear also removes the header, so it is added back with its three-column span.
            panel.Controls.Clear();
            panel.Controls.Add(header, 0, 0);
            panel.SetColumnSpan(header, 3);

            daysScaleControl = new LinearScaleControl(0, maxDays, BottomPartPercent, MiddlePartPercent,
                TopPartPercent);
            cyclesScaleControl = new LinearScaleControl(0, maxCycles, BottomPartPercent, MiddlePartPercent,
                TopPartPercent);

            // A limit of 0 or less disables the scale, and UpdateValues then skips it.
            daysScaleControl.Enabled = maxDays > 0;
            cyclesScaleControl.Enabled = maxCycles > 0;

            // Scales sit in row 2 of columns 1 and 2, with captions right below in row 3. Column 0
            // holds no control and acts as a margin.
            panel.Controls.Add((daysScaleControl), 1, 2);
            panel.SetRowSpan((daysScaleControl), 1);
            panel.Controls.Add((cyclesScaleControl), 2, 2);
            panel.SetRowSpan((cyclesScaleControl), 1);

            daysLable = CleateLabel("DAYS", maxDays > 0);
            panel.Controls.Add((daysLable), 1, 3);
            cyclesLable = CleateLabel("CYCLES", maxCycles > 0);
            panel.Controls.Add((cyclesLable), 2, 3);
        }

        public void UpdateValues(int days, int cycles)
        {
            // Does nothing before InitScaleControls has built the scales.
            if(daysScaleControl != null && daysScaleControl.Enabled)
                daysScaleControl.UpdateState(days);
            if(cyclesScaleControl != null && cyclesScaleControl.Enabled)
                cyclesScaleControl.UpdateState(cycles);
        }

        protected virtual FrameLayoutPanel InitPanel(int width, int height)
        {
            FrameLayoutPanel panel = new FrameLayoutPanel();
            // The frame is drawn 2 px smaller than the panel, inside the border allowance.
            panel.Size = new Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2,
                height + BordersSize - 2);
            panel.Padding = new Padding(5, 5, 5, 2);
            panel.Location = new Point(0, 30);
            // The UserControl takes the panel's size.
            Size = new Size(panel.Size.Width, panel.Size.Height);
            panel.ColumnCount = 4;
            panel.RowCount = 2;
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, ScaleControlHeight));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, LabelHeight));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, TopPartPercent));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            Controls.Add(panel);
            return panel;
        }

        protected virtual Label CreateHeader(string text)
        {
            Label header = new Label();
            header.ForeColor = ControlConstants.ButtonTextColor;
            header.Text = text;
            header.BackColor = Color.Transparent;
            header.Anchor = AnchorStyles.Left;
            header.Font = FontsManager.LatoBold11;
            header.Margin = new Padding(0);
            header.Padding = new Padding(2, 2, 0, 0);
            header.AutoSize = true;
            header.UseCompatibleTextRendering = true;
            return header;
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

    }
}
