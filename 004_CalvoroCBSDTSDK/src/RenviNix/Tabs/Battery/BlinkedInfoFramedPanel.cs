/*
 * A WinForms user control that shows a framed table: a header in row 0, then rows of text and
 * value labels, LED rows, free labels or hosted controls, and optionally a third column with a
 * drawn status indicator and a value label under it. Each constructor builds the table panel
 * through InitPanel before anything is placed in it. Rows are keyed by row index in
 * labelsInfoList, so calling an Add method again for the same row updates it in place instead of
 * adding a new row. A 300 ms WinForms timer flips the text color of the controls in a shared
 * blinking list, and the Start and Stop methods replace or clear that list under a lock.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenviNix.Tabs.Battery
{
    /// <summary>
    /// Simple controls for displaying the property list
    /// </summary>
    public class BlinkedInfoFramedPanel : UserControl
    {
        private const int HeaderHeight = 25;
        /// <summary>
        /// Added to the requested width and height to size the framed panel; for example, width 300
        /// gives a panel 317 wide whose frame is drawn 315 wide.
        /// </summary>
        private const int BordersSize = 17;
        /// <summary>
        /// Constant for info rows
        /// </summary>
        private const int InfoHeight = 18;
        /// <summary>
        /// Used as both the width and the height of the indicator bitmap, and subtracted from the
        /// value column's width in the three-column layout.
        /// </summary>
        private const int IndicatorWidth = 65;

        private FrameLayoutPanel panel;
        /// <summary>
        /// Row index to the row's controls: [text] for header rows, [text, value] for info rows and
        /// [LED, text] for LED rows. Tooltips, blinking and StopBlinking only reach controls stored
        /// here.
        /// </summary>
        private Dictionary<int, Control[]> labelsInfoList = new Dictionary<int, Control[]>();
        private Dictionary<int, Control> controlsList = new Dictionary<int, Control>();

        private Control _indicator;
        private Label _indicatorValueControl;
        private Label header;

        /// <summary>
        /// Blinking compares against TextColor: a control whose ForeColor equals TextColor turns
        /// BlinkColor, and any other color turns TextColor.
        /// </summary>
        private Color BlinkColor = Color.DarkGray;
        private Color TextColor = ControlConstants.LabelTextColor;
        private System.Windows.Forms.Timer blinkTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Shared by the timer tick and the Start/Stop methods, so every read and write takes
        /// _lockBlinkLabel.
        /// </summary>
        private List<Control> _currentBlinkingControls = new List<Control>();
        private readonly object _lockBlinkLabel = new object();

        // ToolTip for show detail information about battery information
        private System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlinkedInfoFramedPanel"/> class.
        /// </summary>
        /// <param name="width">Width of the panel</param>
        /// <param name="height">Height of the panel</param>
        /// <param name="rowCount">Row count</param>
        /// <param name="headerText">Header latin text</param>
        /// <param name="textColumnSize">First (text) column size</param>
        public BlinkedInfoFramedPanel(int width, int height, int rowCount, string headerText, int textColumnSize)
        {
            // Double buffering keeps the periodic color flips from flickering. The indicator
            // overload does not set this style.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            this.InitializeComponent();
            // Initialize panel layout rows
            this.panel = this.InitPanel(width, height, rowCount + 1, textColumnSize);
            this.Controls.Add(this.panel);

            this.header = this.CreateHeader(headerText);
            this.panel.SetColumnSpan(this.header, 2);
            this.panel.Controls.Add(this.header, 0, 0);

            // Start sets Enabled back to true, so the timer runs from construction until Dispose.
            // Ticks with an empty blinking list change nothing.
            this.blinkTimer.Interval = 300;
            this.blinkTimer.Enabled = false;
            this.blinkTimer.Start();
            this.blinkTimer.Tick += blinkTimer_Tick;
        }

        /// <summary>
        /// Builds the three-column layout when withIndicatorState is true. The indicator fills
        /// column 2 from row 1, and its value label sits in the last row.
        /// </summary>
        public BlinkedInfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize, bool withIndicatorState, System.Drawing.Font font)
        {
            this.InitializeComponent();
            // Initialize panel layout rows
            this.panel = this.InitPanel(width, height, rowCount + 1, firstColumnSize, withIndicatorState);
            this.Controls.Add(this.panel);

            this.header = this.CreateHeader(headerText);
            this.panel.Controls.Add(this.header, 0, 0);
            this.panel.SetColumnSpan(this.header, 2);
            if (withIndicatorState)
            {
                // create indicator and value for the last row to show state of battery
                this.AddIndicator(2, IndicatorWidth, IndicatorWidth, Color.Transparent);
                // Placeholder text shown until UpdateStatusIndicator supplies a real value.
                this.AddIndicatorValue(2, "xx - xx", font);
            }

            this.blinkTimer.Interval = 300;
            this.blinkTimer.Enabled = false;
            this.blinkTimer.Start();
            this.blinkTimer.Tick += blinkTimer_Tick;
        }

        /// <summary>
        /// Only rows holding at least two controls get a tooltip, set on element 1: the value label
        /// of an info row or the text label of an LED row. Header rows and unknown rows are
        /// ignored.
        /// </summary>
        public void AddToolTip(int row, string text)
        {
            // Create Tooltip for column 1 please notes this is the value 
            if (this.labelsInfoList.ContainsKey(row) && this.labelsInfoList[row].Length > 1)
            {
                this.toolTip.SetToolTip(this.labelsInfoList[row][1], text);
            }
        }

        /// <summary>
        /// The first call creates, draws and places the indicator. Later calls only redraw, and
        /// only when the color differs, with ForeColor remembering the last color drawn; on those
        /// calls column is ignored.
        /// </summary>
        public void AddIndicator(int column, int width, int height, Color fillColor)
        {
            if (this._indicator != null)
            {
                if (this._indicator.ForeColor != fillColor)
                {
                    this._indicator.ForeColor = fillColor;
                    // A fresh bitmap is drawn for each new color and replaces the previous
                    // background image.
                    var bmp = new Bitmap(width, height);
                    this._indicator.BackgroundImage = bmp;
                    using (var graphics = Graphics.FromImage(bmp))
                    {
                        using (var pen = new Pen(fillColor, 1f))
                        {
                            DrawHelper.DrawIndicator(graphics, pen, 0f, 0f, width, height, 12f, fillColor);
                        }
                    }
                }
            }
            else
            {
                this._indicator = new Control() { Width = width, Height = height, ForeColor = fillColor };
                var bmp = new Bitmap(width, height);
                this._indicator.BackgroundImage = bmp;
                using (var graphics = Graphics.FromImage(bmp))
                {
                    using (var pen = new Pen(fillColor, 1f))
                    {
                        DrawHelper.DrawIndicator(graphics, pen, 0f, 0f, width, height, 12f, fillColor);
                    }
                }
                this._indicator.Anchor = AnchorStyles.None; // Center every row
                this._indicator.Dock = DockStyle.None; // Ensure no docking interferes
                this.panel.Controls.Add(this._indicator, column, 1);
                // Spans every row except the header and the last row, which holds the value label;
                // with rowCount 4 the panel has 5 rows, so the indicator covers rows 1 to 3.
                this.panel.SetRowSpan(this._indicator, this.panel.RowCount - 2);
            }
        }

        /// <summary>
        /// Creates the value label in the last row on the first call and afterwards changes only
        /// its text. The font is applied only at creation.
        /// </summary>
        private void AddIndicatorValue(int column, string value, Font font)
        {
            if (this._indicatorValueControl != null)
            {
                this._indicatorValueControl.Text = value;
            }
            else
            {
                var valueLabel = new Label() { Text = value, AutoSize = true, Font = font };
                valueLabel.Anchor = AnchorStyles.None;
                valueLabel.Dock = DockStyle.None; // Ensure no docking interferes
                this.panel.Controls.Add(valueLabel, column, this.panel.RowCount - 1);
                this._indicatorValueControl = valueLabel;
            }
        }

        /// <summary>
        /// Add info row (text + , value not redrawn)
        /// </summary>
        /// <param name="infoText">Row text</param>
        /// <param name="valueFormatWithUnits">Value format with units</param>
        /// <param name="value">Value</param>
        /// <param name="row">Row index in container</param>
        public void AddInfo(string infoText, string valueFormatWithUnits, 
            string value, int row, Font font, bool isHeader = false)
        {
            // When the row exists, only texts and the value font are updated and no row style is
            // added.
            if (this.labelsInfoList.ContainsKey(row))
            {
                this.labelsInfoList[row][0].Text = infoText;
                if (!isHeader)
                {
                    this.labelsInfoList[row][1].Font = font;
                    // For example, format "{0} V" with value "12.4" gives "12.4 V".
                    this.labelsInfoList[row][1].Text = string.Format(valueFormatWithUnits, value);
                    if (this.toolTip != null)
                    {
                        // Each update clears the value's tooltip, so AddToolTip must be called
                        // again after the update.
                        this.toolTip.SetToolTip(this.labelsInfoList[row][1], "");
                    }
                }
                return;
            }

            // add a new row if required
            this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));

            Label textLabel = new Label() { Text = infoText, AutoSize = true, Font = font};
            this.panel.Controls.Add(textLabel, 0, row); 

            if (isHeader)
            {
                // Header rows keep only their text label, so tooltip and column-1 blinking treat
                // them differently from info rows.
                this.labelsInfoList.Add(row, new Label[] { textLabel });
                this.panel.SetColumnSpan(textLabel, 2);
            }
            else
            {
                var valueLabel = new Label() { Text = string.Format(valueFormatWithUnits, value), AutoSize = true, Tag = row, Font = font};
                this.panel.Controls.Add(valueLabel, 1, row);
                this.labelsInfoList.Add(row, new Label[] { textLabel, valueLabel });
            }
        }

        /// <summary>
        /// Labels added here are not stored in labelsInfoList, so they cannot be updated, blinked
        /// or reset. Each call adds a new label and a fixed-height row style, even for the same
        /// row.
        /// </summary>
        public void AddLabel(string text, int row, Font font)
        {
            // add a new row if required
            this.panel.RowStyles.Add(new RowStyle(SizeType.Absolute, InfoHeight));

            Label textLabel = new Label() { Text = text, AutoSize = true, Font = font};
            this.panel.Controls.Add(textLabel, 0, row);
            this.panel.SetColumnSpan(textLabel, 2);
        }

        public void AddLedInfo(string infoText, LedStatus value, int row, Font font)
        {
            // An existing LED row gets its status and text updated and both controls shown. The
            // font is not reapplied.
            if (this.labelsInfoList.ContainsKey(row))
            {
                if (this.labelsInfoList[row][0] is LedControl led)
                {
                    led.Status = value;
                }

                this.labelsInfoList[row][1].Text = infoText;
                this.labelsInfoList[row][0].Show();
                this.labelsInfoList[row][1].Show();
                return;
            }

            // add a new row if required
            this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));

            var ledControl = new LedControl(Color.Red);
            ledControl.Status = value;

            Label textLabel = new Label() { Text = infoText, AutoSize = true, Font = font};

            this.panel.Controls.Add(ledControl, 0, row);
            this.panel.Controls.Add(textLabel, 1, row);
            this.labelsInfoList.Add(row, new Control[] { ledControl, textLabel });
        }

        /// <summary>
        /// A control already in the panel is removed and re-added at the new row without another
        /// row style. A new control adds a style sized to its current height. Hosted controls are
        /// not tracked for blinking.
        /// </summary>
        public void AddControl(Control control, int row)
        {
            if(!this.panel.Controls.Contains(control))
            {
                this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, control.Size.Height));
            }
            else
            {
                this.panel.Controls.Remove(control);
            }
            this.panel.Controls.Add(control, 0, row);
            this.panel.SetColumnSpan(control, 2);
        }

        /// <summary>
        /// Initializes the panel (draw background rows, columns)
        /// </summary>
        /// <param name="width">Width of the panel</param>
        /// <param name="height">Height of the panel</param>
        /// <param name="rowCount">Row count</param>
        /// <param name="textColumnSize">First (text) column size</param>
        /// <returns>Initialized panel</returns>
        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int textColumnSize)
        {
            var panel = new FrameLayoutPanel();
            panel.Size = new Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            panel.Padding = new Padding(5, 5, 5, 2);

            panel.Location = new Point(0,30);
            // Add more space for the margins
            this.Size = new Size(panel.Size.Width, panel.Size.Height);
            panel.ColumnCount = 2; // label / value
            panel.RowCount = rowCount;
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, textColumnSize));
            // The value column takes the rest of the width minus 10; width 300 with textColumnSize
            // 120 gives 170.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - textColumnSize - 10));
            return panel;
        }

        /// <summary>
        /// The four-integer constructor binds to the overload above, so this overload is used only
        /// by the indicator constructor.
        /// </summary>
        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int firstColumnSize, bool withIndicator = false)
        {
            var panel = new FrameLayoutPanel();
            panel.Size = new Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            panel.Padding = new Padding(5, 5, 5, 5);

            panel.Location = new Point(1,1);
            // Add more space for the margins
            this.Size = new Size(panel.Size.Width, panel.Size.Height);
            panel.RowCount = rowCount;
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, firstColumnSize));
            if (withIndicator)
            {
                panel.ColumnCount = 3; // label / value / indicator
                // With width 400 and firstColumnSize 150 the value column is 400 - 150 - 65 - 40 =
                // 145, and the indicator column is fixed at 95.
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - firstColumnSize - IndicatorWidth - 40));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 95));
            }
            else
            {
                panel.ColumnCount = 2; // label / value
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - firstColumnSize - 10));
            }
            return panel;
        }

        /// <summary>
        /// Create header with latin text
        /// </summary>
        /// <param name="text">Header text</param>
        /// <returns>Label with text</returns>
        private Label CreateHeader(string text)
        {
            Label header = new Label();
            header.ForeColor = ControlConstants.ButtonTextColor;
            header.Text = text;
            header.BackColor = System.Drawing.Color.Transparent;
            header.Anchor = AnchorStyles.Left;
            header.Font = GlobalUI.FontsManager.LatoBold11;
            header.Margin = new Padding(0);
            header.Padding = new Padding(2, 2, 0, 0);
            header.AutoSize = true;
            header.UseCompatibleTextRendering = true;
            return header;
        }

        /// <summary>
        /// Replaces the blinking set with one control, first resetting any previous blinking
        /// controls to TextColor so none is left gray. An unknown row changes nothing, and earlier
        /// blinking goes on.
        /// </summary>
        public void StartBlinkValue(int row, int column)
        {
            if(this.labelsInfoList.ContainsKey(row))
            {
                lock (_lockBlinkLabel)
                {
                    foreach(Control blinkingControl in _currentBlinkingControls)
                        blinkingControl.ForeColor = TextColor;
                    _currentBlinkingControls.Clear();
                    // A column past the row's last control is lowered by one. For example, column
                    // 1 on a one-label header row blinks the header text, and column 2 on a
                    // two-control row blinks element 1.
                    if (this.labelsInfoList[row].Length <= column && column > 0 )
                        column --;
                    Control currentControl = this.labelsInfoList[row][column];
                    _currentBlinkingControls.Add(currentControl);
                }
            }
        }

        /// <summary>
        /// Rows without a control at the given column, such as a header row with only one label,
        /// are skipped.
        /// </summary>
        public void StartBlinkAllColumn(int column)
        {
            lock (_lockBlinkLabel)
            {
                foreach (Control blinkingControl in _currentBlinkingControls)
                    blinkingControl.ForeColor = TextColor;
                _currentBlinkingControls.Clear();

                // Column 0 selects the LEDs of LED rows and the text labels of other rows; column
                // 1 selects values and LED texts.
                foreach (int row in this.labelsInfoList.Keys)
                {
                    if (this.labelsInfoList[row].Length <= column)
                        continue;
                    Control currentControl = this.labelsInfoList[row][column];
                    _currentBlinkingControls.Add(currentControl);
                }
            }
        }

      /// <summary>
      /// Column must index an existing control in the row. That control is reset at once, and the
      /// whole blinking list is cleared only if the control was in it, so stopping one cell after
      /// StartBlinkAllColumn stops every cell.
      /// </summary>
      public void StopBlinkValue(int row, int column)
        {
            lock (_lockBlinkLabel)
            {
                if (this.labelsInfoList.ContainsKey(row))
                {
                    this.labelsInfoList[row][column].ForeColor = TextColor;
                    // Monitor locks are reentrant, so taking the same lock again on this thread
                    // does not block.
                    lock (_lockBlinkLabel)
                    {
                        if (_currentBlinkingControls.Contains(this.labelsInfoList[row][column]))
                        {
                            _currentBlinkingControls.Clear();
                        }
                    }
                }
            }
        }

        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            lock (_lockBlinkLabel)
            {
                if (_currentBlinkingControls.Count > 0)
                {
                    foreach (var control in _currentBlinkingControls)
                    {
                        // Controls start at TextColor after any Start call, so the first tick
                        // turns them BlinkColor and the next turns them back.
                        control.ForeColor = control.ForeColor == TextColor ? BlinkColor : TextColor;
                        // LED controls are invalidated so they redraw at each color flip.
                        if(control is LedControl)
                            control.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Resets every control stored in labelsInfoList and the indicator value to TextColor.
        /// Labels from AddLabel, hosted controls and the frame header are not touched.
        /// </summary>
        public void StopBlinking()
        {
            lock (_lockBlinkLabel)
            {
                _currentBlinkingControls.Clear();
                if (this._indicatorValueControl != null)
                    this._indicatorValueControl.ForeColor = TextColor;

                foreach (Control[] stopControl in this.labelsInfoList.Values)
                {
                    foreach( Control singleControl in stopControl)
                    {
                        singleControl.ForeColor = TextColor;
                    }
                }
            }
        }

        /// <summary>
        /// The indicator is redrawn only when statusColor differs from the last color drawn. The
        /// font takes effect only if the value label is created by this call.
        /// </summary>
        public void UpdateStatusIndicator(Color statusColor, string value, Font font)
        {
            this.AddIndicator(2, IndicatorWidth, IndicatorWidth, statusColor);
            this.AddIndicatorValue(2, value, font);
        }

        /// <summary>
        /// Requires the indicator value label to exist, created by the indicator constructor or by
        /// UpdateStatusIndicator.
        /// </summary>
        public void StartBlinkIndicatorValue()
        {
            lock (_lockBlinkLabel)
            {
                foreach (Control blinkingControl in _currentBlinkingControls)
                    blinkingControl.ForeColor = TextColor;
                _currentBlinkingControls.Clear();
                _currentBlinkingControls.Add(this._indicatorValueControl);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped and its handler detached before disposal, so no tick runs
                // against disposed labels.
                if (this.blinkTimer != null)
                {
                    this.blinkTimer.Stop();
                    this.blinkTimer.Tick -= this.blinkTimer_Tick;
                    this.blinkTimer.Dispose();
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the components container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
