/*
 * Shows a power-status panel whose layout depends on a PowerControlType: a battery header with a
 * scale, a battery indicator, a mains plug, or battery and mains side by side. CreatePanel builds
 * a three-row FrameLayoutPanel through InitPanel, CreateHeader and CreateIcon, and keeps the parts
 * it made in fields. UpdatePowerState and UpdatePowerStateText rebuild the layout when the
 * requested type differs from the current one, then pass the value to the child built for that
 * type. The control resizes itself to the panel it holds.
 */
using Calvoro.CB.SDT.SDK.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class PowerControl : UserControl
    {
        /// <summary>
        /// The rows are header, icon and scale; their heights of 25 + 35 + 25 add up to the 85
        /// height passed for the battery layouts.
        /// </summary>
        const int RowCount = 3;
        const int BatteryWidth = 150;
        const int PowerWidth = 80;
        const int HeaderHeight = 25;
        const int IconRowHeight = 35;
        const int ScaleHeight = 25;
        const int LabelHeight = 15;
        /// <summary>
        /// Room for the frame around the content; InitPanel adds this plus 5 more to the panel
        /// size.
        /// </summary>
        const int BordersSize = 17;

        FrameLayoutPanel panel;
        Label header;
        PictureBox pict;
        PowerControlType currentType;
        BatteryControl batteryControl;
        DataScale scale;

        /// <summary>
        /// Thresholds in percent, handed to BatteryControl for the percentage and text layouts; the
        /// level layout uses a fixed 20 and 40 instead.
        /// </summary>
        int _orangeLevelPersent;
        int _yellowLevelPersent;

        OnMainsControl onMainsControl;

        private IContainer components = null;

        /// <summary>
        /// The initial layout is built right away, so the control has its final size once it is
        /// constructed.
        /// </summary>
        public PowerControl(PowerControlType type, int orangeLevelPersent = 20, int yellowLevelPersent = 40)
        {
            _orangeLevelPersent = orangeLevelPersent;
            _yellowLevelPersent = yellowLevelPersent;
            InitializeComponent();
            currentType = type;
            CreatePanel(type);
        }

        /// <summary>
        /// The layout is rebuilt only when the type changes, and the old controls are removed
        /// unless the current type is the enum's zero value. The value then goes to the scale for
        /// BatteryScale or to the battery indicator for the three battery types; the text and mains
        /// layouts ignore it.
        /// </summary>
        public void UpdatePowerState(PowerControlType type, uint value)
        {
            if(currentType != type)
            {
                if(currentType != 0)
                {
                    RemoveControls();
                }
                currentType = type;
                CreatePanel(currentType);
            }
            switch (type)
            {
                case PowerControlType.BatteryScale:
                    scale.CurrentValue = value;
                    break;
                case PowerControlType.BatteryPersent:
                case PowerControlType.BatteryLevel:
                case PowerControlType.BatteryAndMainsPower:
                    batteryControl.UpdateBatteryState(value);
                    break;
                case PowerControlType.BatteryText:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Switches to the BatteryText layout, building it if needed, and passes both the value and
        /// the text to its battery indicator.
        /// </summary>
        public void UpdatePowerStateText(uint value, string text)
        {
            if (currentType != PowerControlType.BatteryText)
            {
                if (currentType != 0)
                {
                    RemoveControls();
                }
                currentType = PowerControlType.BatteryText;
                CreatePanel(currentType);
            }
            batteryControl.UpdateBatteryState(value, text);
        }

        /// <summary>
        /// Each layout case puts the header in row 0 and the content in rows 1-2, either as an icon
        /// plus a third-row item or as one control spanning both rows. A type with no case builds
        /// no panel and only sets the size to 167x102.
        /// </summary>
        protected virtual void CreatePanel(PowerControlType type)
        {
            switch (type)
            {
                case PowerControlType.BatteryScale:

                    panel = InitPanel(columnCount: 1, BatteryWidth, 85);

                    header = CreateHeader(" BATTERY");
                    panel.Controls.Add(header, 0, 0);

                    pict = CreateIcon(Resources.Battery_state);
                    panel.Controls.Add(pict, 0, 1);

                    scale = new DataScale(100, 0, true);
                    panel.Controls.Add(scale, 0, 2);

                    break;

                case PowerControlType.BatteryPersent:
                case PowerControlType.BatteryText:
                    panel = InitPanel(columnCount: 1, BatteryWidth, 85);

                    header = CreateHeader(" BATTERY");
                    panel.Controls.Add(header, 0, 0);

                    batteryControl = new BatteryControl(BatteryType.Persent, _orangeLevelPersent, _yellowLevelPersent);
                    panel.Controls.Add(batteryControl, 0, 1);
                    // Spanning rows 1 and 2 gives the indicator the 60 px of the icon and scale
                    // rows combined.
                    panel.SetRowSpan(batteryControl, 2);
                    break;

                case PowerControlType.BatteryLevel:
                    panel = InitPanel(columnCount: 1, BatteryWidth, 85);

                    header = CreateHeader(" BATTERY");
                    panel.Controls.Add(header, 0, 0);

                    batteryControl = new BatteryControl(BatteryType.Level, 20, 40);
                    panel.Controls.Add(batteryControl, 0, 1);
                    panel.SetRowSpan(batteryControl, 2);
                    break;

                case PowerControlType.MainsPower:
                    // A narrower panel. The 75 height is used only for sizing and the frame, while
                    // the three row styles still add up to 85.
                    panel = InitPanel(columnCount: 1, PowerWidth, 75);

                    header = CreateHeader(" POWER");
                    panel.Controls.Add(header, 0, 0);

                    pict = CreateIcon(Resources.Mains_plug);
                    panel.Controls.Add(pict, 0, 1);

                    Label lbl = new Label();
                    lbl.Text = "On Mains";
                    lbl.Font = GlobalUI.FontsManager.Lato9;
                    lbl.AutoSize = true;
                    lbl.UseCompatibleTextRendering = true;
                    panel.Controls.Add(lbl, 0, 2);

                    break;

                case PowerControlType.BatteryAndMainsPower:

                    // Two absolute columns of 160 and 90 px add up to the 250 width. The header
                    // sits only in column 0, and the mains control fills column 1 across rows 1-2.
                    panel = InitPanel(2, 250, 85);
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));

                    header = CreateHeader(" BATTERY");
                    panel.Controls.Add(header, 0, 0);

                    batteryControl = new BatteryControl(BatteryType.Persent, _orangeLevelPersent, _yellowLevelPersent);
                    panel.Controls.Add(batteryControl, 0, 1);
                    panel.SetRowSpan(batteryControl, 2);

                    onMainsControl = new OnMainsControl();
                    panel.Controls.Add(onMainsControl, 1, 1);
                    panel.SetRowSpan(onMainsControl, 2);
                    break;
                default:
                    Size = new Size(167, 102);
                    break;
            }
        }

        /// <summary>
        /// Sizes the panel to width + 22 by height + 22 and this control to match, so 150x85
        /// becomes 172x107, and draws the frame at width + 17 by height + 17 with a 25 px header
        /// band. The panel is added to Controls here, so callers only need to fill its cells.
        /// </summary>
        protected virtual FrameLayoutPanel InitPanel(int columnCount, int width, int height)
        {
            FrameLayoutPanel panel = new FrameLayoutPanel();
            panel.Size = new System.Drawing.Size(width + BordersSize + 5, height + BordersSize + 5);
            Size = new System.Drawing.Size(panel.Size.Width, panel.Size.Height);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize, height + BordersSize);
            panel.Padding = new System.Windows.Forms.Padding(5, 5, 5, 2);
            panel.Location = new System.Drawing.Point(0, 0);

            panel.ColumnCount = columnCount;
            panel.RowCount = RowCount;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, IconRowHeight));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, ScaleHeight));

            Controls.Add(panel);

            return panel;
        }

        protected virtual Label CreateHeader(string text)
        {
            // Anchor None centers the auto-sized label within its table cell.
            Label header = new Label();
            header.ForeColor = GlobalUI.ControlConstants.ButtonTextColor;
            header.Text = text;
            header.BackColor = Color.Transparent;
            header.Anchor = AnchorStyles.None;
            header.Font = GlobalUI.FontsManager.LatoBold11;
            header.Margin = new Padding(0);
            header.Padding = new Padding(2, 2, 0, 0);
            header.AutoSize = true;
            header.UseCompatibleTextRendering = true;            

            return header;
        }

        protected virtual PictureBox CreateIcon(Bitmap img)
        {
            // Auto-sized to the image and centered in its cell by Anchor None.
            PictureBox pict = new PictureBox();
            pict.AutoSize = true;
            pict.Anchor = AnchorStyles.None;
            pict.Margin = new Padding(0);
            pict.Image = img;

            return pict;
        }

        protected virtual void RemoveControls()
        {
            // Clearing Controls detaches the panel before the parts are disposed; pict,
            // batteryControl and scale are null-checked because only some layouts create them.
            Controls.Clear();
            header.Dispose();
            panel.Dispose();
            if (pict != null) pict.Dispose();
            if (batteryControl != null) batteryControl.Dispose();
            if (scale != null) scale.Dispose();
        }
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
            this.components = new System.ComponentModel.Container();
        }
    }
}
