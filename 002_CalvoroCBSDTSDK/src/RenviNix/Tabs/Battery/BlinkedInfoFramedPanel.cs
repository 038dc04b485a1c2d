/*
 * Draws a framed table with a header row and rows of caption/value labels, LED status lines or
 * arbitrary controls, and makes chosen cells blink. Rows that can later be updated or blinked are
 * kept in labelsInfoList, keyed by row number; a later Add call for a known row rewrites that
 * row's controls instead of creating new ones. A 300 ms timer, started in both constructors, flips
 * the ForeColor of each control in _currentBlinkingControls between the text colour and dark grey.
 * The Start and Stop methods only change that list and reset colours. The second constructor can
 * add a third column holding a status indicator image and its value label.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenviNix.Tabs.Battery
{
    public class BlinkedInfoFramedPanel : UserControl
    {
        /// <summary>
        /// Header row height, passed to the frame drawing and used as the height of the first row
        /// style.
        /// </summary>
        private const int HeaderHeight = 25;

        /// <summary>
        /// Extra pixels added to the requested width and height to size the panel; the frame is
        /// drawn 2 px inside that size.
        /// </summary>
        private const int BordersSize = 17;
        private const int InfoHeight = 18;
        private const int IndicatorWidth = 65;
        private FrameLayoutPanel panel;
        private Label header;
        private Control _indicator;
        private Label _indicatorValueControl;
        private IContainer components;

        /// <summary>
        /// Each entry holds [caption, value] for an info row, only [caption] for a header row, and
        /// [LED, text] for an LED row. The column arguments of the blink methods index these
        /// arrays, not the table's columns.
        /// </summary>
        private Dictionary<int, Control[]> labelsInfoList = new Dictionary<int, Control[]>();
        private Dictionary<int, Control> controlsList = new Dictionary<int, Control>();
        private Timer blinkTimer = new Timer();
        private readonly Color BlinkColor = Color.DarkGray;
        private readonly Color TextColor = ControlConstants.LabelTextColor;
        /// <summary>
        /// Holds the controls toggled on each tick. The Start methods replace its contents and
        /// never add to an existing set.
        /// </summary>
        private List<Control> _currentBlinkingControls = new List<Control>();
        /// <summary>
        /// Guards _currentBlinkingControls between the tick handler and the public blink methods.
        /// </summary>
        private object _lockBlinkLabel = new object();
        private ToolTip toolTip = new ToolTip();
        #region Init

        /// <summary>
        /// The header sits in row 0 and spans both columns, so the table gets rowCount + 1 rows.
        /// For example, rowCount 4 gives rows 0–4, with data expected in rows 1–4.
        /// </summary>
        public BlinkedInfoFramedPanel(int width, int height, int rowCount, string headerText, int textColumnSize)
        {
            //double buffering
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();
            panel = InitPanel(width, height, rowCount + 1, textColumnSize);
            Controls.Add(panel);
            header = CreateHeader(headerText);
            panel.SetColumnSpan(header, 2);
            panel.Controls.Add(header, 0, 0);
            // Start enables the timer right after Enabled is set to false, so ticks run from
            // construction on; while the blinking list is empty, a tick changes nothing.
            blinkTimer.Interval = 300;
            blinkTimer.Enabled = false;
            blinkTimer.Start();
            blinkTimer.Tick += blinkTimer_Tick;
        }

        /// <summary>
        /// With withIndicatorState the panel gets a third column with a square indicator of
        /// IndicatorWidth px and a value label that starts as "xx - xx". For example, rowCount 4
        /// gives RowCount 5: the indicator spans rows 1–3 and the value label sits in row 4.
        /// </summary>
        public BlinkedInfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize, bool withIndicatorState, Font font)
        {
            InitializeComponent();
            panel = InitPanel(width, height, rowCount + 1, firstColumnSize, withIndicatorState);
            Controls.Add(panel);
            header = CreateHeader(headerText);
            panel.Controls.Add(header, 0, 0);
            panel.SetColumnSpan(header, 2);
            if (withIndicatorState)
            {
                AddIndicator(2, IndicatorWidth, IndicatorWidth, Color.Transparent);
                AddIndicatorValue(2, "xx - xx", font);
            }
            blinkTimer.Interval = 300;
            blinkTimer.Enabled = false;
            blinkTimer.Start();
            blinkTimer.Tick += blinkTimer_Tick;
        }

        #endregion Init

        public void AddToolTip(int row, string text)
        {
            // Only rows that have a second element get a tooltip; header rows and unknown rows are
            // ignored. On LED rows, index 1 is the text label.
            if (labelsInfoList.ContainsKey(row) && labelsInfoList[row].Length > 1)
            {
                toolTip.SetToolTip(labelsInfoList[row][1], text);
            }
        }

        /// <summary>
        /// The first call creates the indicator and places it. Later calls ignore the column and
        /// placement and redraw only when fillColor differs from the stored ForeColor, which serves
        /// as the current fill colour.
        /// </summary>
        public void AddIndicator(int column, int width, int height, Color fillColor)
        {
            if (_indicator != null)
            {
                if (_indicator.ForeColor != fillColor)
                {
                    _indicator.ForeColor = fillColor;
                    // A new bitmap replaces the background on each colour change, and DrawHelper
                    // paints the indicator shape into it.
                    Bitmap bmp = new Bitmap(width, height);
                    _indicator.BackgroundImage = bmp;
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        using (Pen brush = new Pen(fillColor, 1f))
                        {
                            DrawHelper.DrawIndicator(g, brush, 0, 0, width, height, 12, fillColor);
                        }
                    }
                }
            }
            else
            {
                _indicator = new Control();
                _indicator.Width = width;
                _indicator.Height = height;
                _indicator.ForeColor = fillColor;
                var bmp = new Bitmap(width, height);
                _indicator.BackgroundImage = bmp;
                using (var g = Graphics.FromImage(bmp))
                {
                    using (var brush = new Pen(fillColor, 1f))
                    {
                        DrawHelper.DrawIndicator(g, brush, 0, 0, width, height, 12, fillColor);
                    }
                }
                _indicator.Anchor = AnchorStyles.None;
                _indicator.Dock = DockStyle.None;
                panel.Controls.Add(_indicator, column, 1);
                // Spans every row except the header and the last row, which holds the indicator
                // value.
                panel.SetRowSpan(_indicator, panel.RowCount - 2);
            }
        }

        /// <summary>
        /// Creates the value label once, in the last table row. Later calls only replace its text,
        /// so column and font take effect on the first call only.
        /// </summary>
        private void AddIndicatorValue(int column, string value, Font font)
        {
            if (_indicatorValueControl is not null)
            {
                _indicatorValueControl.Text = value;
                return;
            }
            Label label = new Label();
            label.Text = value;
            label.AutoSize = true;
            label.Font = font;
            label.Anchor = AnchorStyles.None;
            label.Dock = DockStyle.None;
            this.panel.Controls.Add(label, column, panel.RowCount - 1);
            _indicatorValueControl = label;
        }

        /// <summary>
        /// For a known row this rewrites the caption and, unless isHeader is set, the value's font
        /// and text, and it clears the value's tooltip by setting empty text. For a new row it
        /// appends an 18 px row style and creates the labels.
        /// </summary>
        public void AddInfo(string infoText, string valueFormatWithUnits, string value, int row, Font font, bool isHeader = false)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                labelsInfoList[row][0].Text = infoText;
                if (!isHeader)
                {
                    labelsInfoList[row][1].Font = font;
                    // valueFormatWithUnits is a composite format with {0} for the value; for
                    // example, "{0} V" with "12.5" gives "12.5 V".
                    labelsInfoList[row][1].Text = string.Format(valueFormatWithUnits, value);
                    if (toolTip is not null)
                    {
                        toolTip.SetToolTip(labelsInfoList[row][1], "");
                    }
                }
            }
            else
            {
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 18));
                Label label = new Label();
                label.Text = infoText;
                label.AutoSize = true;
                label.Font = font;
                panel.Controls.Add(label, 0, row);
                if (isHeader)
                {
                    // A header row stores only its caption, spanning both columns, which is why
                    // the blink methods must cope with one-element arrays.
                    labelsInfoList.Add(row, new[] { label });
                    panel.SetColumnSpan(label, 2);
                    return;
                }
                Label labelValue = new Label();
                labelValue.Text = string.Format(valueFormatWithUnits, value);
                labelValue.AutoSize = true;
                labelValue.Tag = row;
                labelValue.Font = font;

                panel.Controls.Add(labelValue, 1, row);
                labelsInfoList.Add(row, new[] { label, labelValue });
            }
        }

        /// <summary>
        /// Each call adds a row style and a label spanning both columns, but the label is not
        /// recorded in labelsInfoList, so it cannot later be updated, given a tooltip or blinked.
        /// </summary>
        public void AddLabel(string text, int row, Font font)
        {
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, 18));

            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Font = font;
            panel.Controls.Add(label, 0, row);
            panel.SetColumnSpan(label, 2);
        }

        /// <summary>
        /// Puts the LED in column 0 and the text in column 1. An update for an existing row sets
        /// the status, replaces the text and shows both controls again.
        /// </summary>
        public void AddLedInfo(string infoText, LedStatus value, int row, Font font)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                // The status is set on creation and updated on later calls for the same row.
                if (labelsInfoList[row][0] is LedControl led)
                {
                    led.Status = value;
                }

                labelsInfoList[row][1].Text = infoText;
                labelsInfoList[row][0].Show();
                labelsInfoList[row][1].Show();
            }
            else
            {
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 18));
                LedControl ledLabel = new LedControl(Color.Red);
                ledLabel.Status = value;
                Label label = new Label();
                label.Text = infoText;
                label.AutoSize = true;
                label.Font = font;

                panel.Controls.Add(ledLabel, 0, row);
                panel.Controls.Add(label, 1, row);
                labelsInfoList.Add(row, new Control[] { ledLabel, label });
            }
        }

        /// <summary>
        /// A control not yet in the panel gets a row style as tall as itself. A control already
        /// there is removed and re-added, so calling again moves it to the given row without adding
        /// another style.
        /// </summary>
        public void AddControl(Control control, int row)
        {
            if (!panel.Controls.Contains(control))
            {
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, control.Size.Height));
            }
            else
            {
                panel.Controls.Remove(control);
            }

            panel.Controls.Add(control, 0, row);
            panel.SetColumnSpan(control, 2);
        }

        #region Private methods
        /// <summary>
        /// Sizes the panel to the requested size plus borders and makes this UserControl the same
        /// size. The column styles are added text column first, then value column.
        /// </summary>
        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int textColumnSize)
        {
            var panel = new FrameLayoutPanel();
            panel.Size = new System.Drawing.Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            panel.Padding = new Padding(5, 5, 5, 2);
            panel.Location = new System.Drawing.Point(0, 30);
            Size = new System.Drawing.Size(panel.Size.Width, panel.Size.Height);
            panel.ColumnCount = 2;
            panel.RowCount = rowCount;
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, 25));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, textColumnSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, width - textColumnSize - 10));
            return panel;
        }

        /// <summary>
        /// With the indicator, the middle column width is width - firstColumnSize - IndicatorWidth
        /// - 40 and the third is 95; for example, 300 - 120 - 65 - 40 gives 75.
        /// </summary>
        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int firstColumnSize, bool withIndicator = false)
        {
            var panel = new FrameLayoutPanel();
            panel.Size = new Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            panel.Padding = new Padding(5, 5, 5, 5);
            panel.Location = new Point(1, 1);
            Size = new Size(panel.Size.Width, panel.Size.Height);
            panel.RowCount = rowCount;
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, 25));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, firstColumnSize));
            if (withIndicator)
            {
                panel.ColumnCount = 3;
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, width - firstColumnSize - IndicatorWidth - 40));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 95));
            }
            else
            {
                panel.ColumnCount = 2;
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, width - firstColumnSize - 10));
            }
            return panel;
        }

        private Label CreateHeader(string text)
        {
            return new Label()
            {
                ForeColor = ControlConstants.ButtonTextColor,
                Text = text,
                BackColor = Color.Transparent,
                Anchor = AnchorStyles.Left,
                Font = FontsManager.LatoBold11,
                Margin = new Padding(0),
                Padding = new Padding(2, 2, 0, 0),
                AutoSize = true,
                UseCompatibleTextRendering = true
            };
        }

        #endregion Private methods

        /// <summary>
        /// Restores the text colour on the previous set, then makes one control the only blinking
        /// one. An unknown row leaves the current blinking untouched.
        /// </summary>
        public void StartBlinkValue(int row, int column)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                lock (_lockBlinkLabel)
                {
                    foreach (var item in _currentBlinkingControls)
                    {
                        item.ForeColor = TextColor;
                    }
                    _currentBlinkingControls.Clear();

                    // A column past the end of the row's array steps back one; for example, column
                    // 1 on a header row blinks its caption.
                    if (labelsInfoList[row].Length <= column && column > 0)
                    {
                        column--;
                    }
                    var control = labelsInfoList[row][column];
                    _currentBlinkingControls.Add(control);
                }
            }
        }

        /// <summary>
        /// Blinks the element at column in every tracked row. For example, column 1 gives every
        /// value label plus the text of LED rows, while header rows are skipped.
        /// </summary>
        public void StartBlinkAllColumn(int column)
        {
            lock (_lockBlinkLabel)
            {
                foreach (var item in _currentBlinkingControls)
                {
                    item.ForeColor = TextColor;
                }
                _currentBlinkingControls.Clear();
                foreach (int key in labelsInfoList.Keys)
                {
                    // Rows without an element at this column, such as header rows, are skipped.
                    if (labelsInfoList[key].Length <= column)
                    {
                        continue;
                    }
                    var control = labelsInfoList[key][column];
                    _currentBlinkingControls.Add(control);
                }
            }
        }

        /// <summary>
        /// Resets the named control. If that control was blinking, the whole set is cleared, so
        /// every other blinking control stops at whatever colour its last tick left.
        /// </summary>
        public void StopBlinkValue(int row, int column)
        {
            lock (_lockBlinkLabel)
            {
                if (labelsInfoList.ContainsKey(row))
                {
                    labelsInfoList[row][column].ForeColor = TextColor;
                    // The inner lock is on the same object and is re-entrant for the thread
                    // already holding it, so it does not block.
                    lock (_lockBlinkLabel)
                    {
                        if (_currentBlinkingControls.Contains(labelsInfoList[row][column]))
                        {
                            _currentBlinkingControls.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles each control between TextColor and BlinkColor. A control with any other
        /// ForeColor becomes TextColor on the first tick.
        /// </summary>
        private void blinkTimer_Tick(object sender, System.EventArgs e)
        {
            lock (_lockBlinkLabel)
            {
                if (_currentBlinkingControls.Count > 0)
                {
                    foreach (var control in _currentBlinkingControls)
                    {
                        control.ForeColor = control.ForeColor == TextColor ? BlinkColor : TextColor;
                        // An LedControl is invalidated so that it repaints after the colour
                        // change.
                        if (control is LedControl)
                        {
                            control.Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the blinking set and resets the indicator value and every tracked control to
        /// TextColor.
        /// </summary>
        public void StopBlinking()
        {
            lock (_lockBlinkLabel)
            {
                this._currentBlinkingControls.Clear();
                if (_indicatorValueControl is not null)
                {
                    this._indicatorValueControl.ForeColor = TextColor;
                }
                foreach (var array in this.labelsInfoList.Values)
                {
                    foreach (var control in array)
                    {
                        control.ForeColor = TextColor;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the indicator only when statusColor differs from the current colour, and always
        /// sets the value text. The font matters only if the value label does not exist yet.
        /// </summary>
        public void UpdateStatusIndicator(Color statusColor, string value, Font font)
        {
            this.AddIndicator(2, IndicatorWidth, IndicatorWidth, statusColor);
            this.AddIndicatorValue(2, value, font);
        }

        /// <summary>
        /// Makes the indicator value label the only blinking control.
        /// </summary>
        public void StartBlinkIndicatorValue()
        {
            lock (_lockBlinkLabel)
            {
                foreach (var item in _currentBlinkingControls)
                {
                    item.ForeColor = TextColor;
                }
                _currentBlinkingControls.Clear();
                _currentBlinkingControls.Add(_indicatorValueControl);
            }
        }

        /// <summary>
        /// Stops and unhooks the timer before disposing it, then disposes the component container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (blinkTimer is not null))
            {
                blinkTimer.Stop();
                blinkTimer.Tick -= blinkTimer_Tick;
                blinkTimer.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
