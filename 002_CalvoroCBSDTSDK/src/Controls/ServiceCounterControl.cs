/*
 * Shows two linear gauges, one for days and one for cycles, each with a caption, inside a framed
 * panel under a header. The constructor builds only the panel and the header. InitScaleControls
 * then creates or rebuilds the two gauges for given maxima, and it must run before UpdateValues
 * does anything. UpdateValues passes the current readings to whichever gauges are enabled. The
 * panel, header, gauges and cached maxima are fields shared by these methods.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls.BaseControls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ServiceCounterControl : UserControl
    {
        // Константы для размеров и процентов
        private const int RowCount = 2;
        private const int HeaderHeight = 25;
        private const int LabelHeight = 18;
        /// <summary>
        /// Added to both panel dimensions: 180 + 17 = 197 wide, and (25 + 105 + 18) + 17 = 165
        /// high.
        /// </summary>
        private const int BordersSize = 17;
        private const int PanelWidth = 180;
        private const int ScaleControlHeight = 105;
        /// <summary>
        /// These three percentages go to each LinearScaleControl as its bottom, middle and top part
        /// values, and they sum to 100.
        /// </summary>
        private const int TopPartPercent = 10;
        private const int MiddlePartPercent = 15;
        private const int BottomPartPercent = 75;

        private FrameLayoutPanel panel;
        private Label header;
        private LinearScaleControl daysScaleControl;
        private LinearScaleControl cyclesScaleControl;
        /// <summary>
        /// These cached maxima let InitScaleControls skip a rebuild when it is called again with
        /// the same limits.
        /// </summary>
        private int _maxCycles;
        private int _maxDays;
        private IContainer components;

        public ServiceCounterControl()
        {
            InitializeComponent();

            //Init Panel
            panel = InitPanel(PanelWidth, HeaderHeight + ScaleControlHeight + LabelHeight);
            //Init Hedear
            header = CreateHeader(" Service counters");
            // The header sits in row 0 and spans three columns, so it lies above both gauge
            // columns.
            panel.Controls.Add(header, 0, 0);
            panel.SetColumnSpan(header, 3);
          
        }

        private Label CleateLabel(string text, bool enabled)
        {
            return new Label
            {
                Text = text,
                ForeColor = enabled ? global::GlobalUI.ControlConstants.LabelTextColor : global::GlobalUI.ControlConstants.LabelDisabledTextColor,
                AutoSize = true
            };
        }

        // ========== Public Methods ==========
        /// <summary>
        /// initialize control
        /// </summary>
        public void InitScaleControls(int maxDays, int maxCycles)
        {
            // The null check makes the first call build the gauges even for (0, 0), which equals
            // the default field values.
            if (maxDays == _maxDays && maxCycles == _maxCycles && daysScaleControl !=null)
                return;

            _maxDays = maxDays;
            _maxCycles = maxCycles;
            //Dispose
            foreach(var item in new System.Collections.ArrayList(panel.Controls))
            {
                (item as LinearScaleControl)?.Dispose();
            }
            // Clear also removes the header, which is why it is added back at once.
            panel.Controls.Clear();
            panel.Controls.Add(header, 0, 0);
            panel.SetColumnSpan(header, 3);

            //create LineScaleControls
            daysScaleControl = new LinearScaleControl(0, maxDays, BottomPartPercent, MiddlePartPercent, TopPartPercent, false);
            cyclesScaleControl = new LinearScaleControl(0, maxCycles, BottomPartPercent, MiddlePartPercent, TopPartPercent, false);
            // A maximum of zero or less disables its gauge; UpdateValues then leaves that gauge
            // unchanged.
            daysScaleControl.Enabled = maxDays > 0;
            cyclesScaleControl.Enabled = maxCycles > 0;

           //Add Controls to Panel
            panel.Controls.Add(daysScaleControl, 1, 2);
            panel.SetRowSpan(daysScaleControl, 1);

            panel.Controls.Add(cyclesScaleControl, 2, 2);
            panel.SetRowSpan(cyclesScaleControl, 1);

            // The caption colour follows the same maxDays > 0 test as the gauge's Enabled state.
            Label label1 = CleateLabel("DAYS", maxDays > 0);
            panel.Controls.Add(label1, 1, 3);
           
            Label label2 = CleateLabel("CYCLES", maxCycles > 0);
            panel.Controls.Add(label2, 2, 3);
          
        }


        /// <summary>
        /// Before InitScaleControls has run, both gauges are null and this does nothing.
        /// </summary>
        public void UpdateValues(int days, int cycles)
        {
            if (daysScaleControl != null && daysScaleControl.Enabled)
            {
                daysScaleControl.UpdateState(days);
            }
            if (cyclesScaleControl != null && cyclesScaleControl.Enabled)
            {
                cyclesScaleControl.UpdateState(cycles);
            }
        }


        /// <summary>
        /// Create panel
        /// </summary>
        protected virtual FrameLayoutPanel InitPanel(int width, int height)
        {
            var tableLayoutPanel = new FrameLayoutPanel
            {
                Size = new Size(width + BordersSize, height + BordersSize)

            };
            // The frame is drawn 2 pixels smaller than the panel in each direction.
            tableLayoutPanel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            tableLayoutPanel.Padding = new Padding(5, 5, 5, 2);
            tableLayoutPanel.Location = new Point(0, 30);
            // Setting this control's size to the panel size replaces the 320x150 set in
            // InitializeComponent.
            Size = new Size(tableLayoutPanel.Size.Width, tableLayoutPanel.Size.Height);
            tableLayoutPanel.ColumnCount = 4;
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.Dock = DockStyle.Bottom;
            // The row heights 25, 10, 105 and 18 hold the header, a spacer, the gauges and the
            // captions.
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, ScaleControlHeight));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 18));

            // Column 0 is a narrow gutter; columns 1 and 2 hold the days and cycles gauges.
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            Controls.Add(tableLayoutPanel);
            return tableLayoutPanel;
        }

        /// <summary>
        /// This method is virtual so a subclass can change the header style.
        /// </summary>
        protected virtual Label CreateHeader(string text)
        {
            return new Label()
            {
                ForeColor = ControlConstants.ButtonTextColor,
                Text = text,
                BackColor = Color.Transparent,
                UseCompatibleTextRendering = true,
                Anchor = AnchorStyles.Left,
                Font = FontsManager.LatoBold11,
                Margin = new Padding(0),
                Padding = new Padding(2, 2, 0, 0),
                AutoSize = true
            };

        }

        /// <summary>
        /// Only the components container is disposed here; base.Dispose handles the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "ServiceCounterControl";
            Size = new Size(320, 150);
            ResumeLayout(false);
        }
    }
}
