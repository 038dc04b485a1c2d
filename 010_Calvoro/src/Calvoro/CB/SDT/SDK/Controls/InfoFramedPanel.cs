/*
 * Builds a framed table with a header in row 0 spanning two columns. Content rows below it hold
 * info rows (caption and value), LED rows, full-width labels or hosted controls. An optional third
 * column carries a round colour indicator that spans all content rows. Rows created through
 * AddInfo, AddLedInfo and AddLabel are remembered by row index in labelsInfoList, so calling again
 * with the same row updates and re-shows the existing controls instead of adding new ones. The
 * control sizes itself to the requested width and height plus a border allowance when InitPanel
 * runs in the constructor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class InfoFramedPanel : UserControl
    {
        #region [Private fields]

        /// <summary>
        /// Used both as the height of the header row and as the header size of the drawn frame.
        /// </summary>
        private const int HeaderHeight = 25;
        /// <summary>
        /// Added to both the requested width and the requested height to get the panel size.
        /// </summary>
        private const int BordersSize = 17;
        private const int InfoHeight = 18;
        /// <summary>
        /// Default indicator size. The third column is this width plus 30.
        /// </summary>
        private const int IndicatorWidth = 65;

        private FrameLayoutPanel panel;
        private Label header;
        private Control _indicator;

        /// <summary>
        /// Maps a row index to that row's controls: [caption, value] for AddInfo, [LED, text] for
        /// AddLedInfo, and a single label for AddLabel. A row should be updated with the same Add
        /// method that created it. An AddLabel row holds one control, so updating it through
        /// AddInfo or AddLedInfo would index past the end.
        /// </summary>
        private Dictionary<int, Control[]> labelsInfoList = new Dictionary<int, Control[]>();

        private System.ComponentModel.IContainer components = null;
        #endregion

        #region [Public Methods]
        public InfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize)
        {
            InitializeComponent();

            // One extra row is reserved for the header, so content rows are numbered from 1
            // upward.
            panel = InitPanel(width, height, rowCount + 1, firstColumnSize);

            this.Controls.Add(this.panel);

            header = CreateHeader(headerText);
            panel.Controls.Add(this.header, 0, 0);
            // The header spans the caption and value columns. It does not span the indicator
            // column.
            panel.SetColumnSpan(header, 2);
        }

        public InfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize, bool withIndicatorState)
        {
            InitializeComponent();

            panel = InitPanel(width, height, rowCount + 1, firstColumnSize, withIndicatorState);

            this.Controls.Add(this.panel);

            header = CreateHeader(headerText);
            panel.Controls.Add(this.header, 0, 0);
            panel.SetColumnSpan(header, 2);

            // The indicator starts out transparent. Colour changes go through
            // UpdateStatusIndicator.
            AddIndicator(2, IndicatorWidth, IndicatorWidth, Color.Transparent);
        }

        /// <summary>
        /// The first call creates the indicator in the given column at row 1. Later calls only
        /// redraw it, and only when the colour differs. On those later calls, column is ignored and
        /// width and height set the new bitmap size without resizing the control.
        /// </summary>
        public void AddIndicator(int column, int width, int height, Color fillColor)
        {
            if (this._indicator != null)
            {
                // ForeColor holds the colour last drawn, so repeating the same colour skips
                // allocating and drawing a new bitmap.
                if (this._indicator.ForeColor != fillColor)
                {
                    this._indicator.ForeColor = fillColor;
                    Bitmap bm = new Bitmap(width, height);
                    this._indicator.BackgroundImage = bm;
                    using (Graphics g = Graphics.FromImage(bm))
                    {
                        using (Pen p = new Pen(fillColor, 1))
                        {
                            DrawHelper.DrawIndicator(g, p, 0, 0, width, height, 12, fillColor);
                        }
                    }
                }
            }
            else
            {
                this._indicator = new Control() { Width = width, Height = height, ForeColor = fillColor };
                Bitmap bm = new Bitmap(width, height);
                this._indicator.BackgroundImage = bm;
                using (Graphics g = Graphics.FromImage(bm))
                {
                    using (Pen p = new Pen(fillColor, 1))
                    {
                        DrawHelper.DrawIndicator(g, p, 0, 0, width, height, 12, fillColor);
                    }
                }

                // Anchor 0 leaves the indicator centred in its cell rather than stretched.
                this._indicator.Anchor = 0;
                this._indicator.Dock = DockStyle.None;
                this.panel.Controls.Add(this._indicator, column, 1);
                // The indicator spans every row below the header. For example, rowCount 4 gives
                // RowCount 5, and the span covers rows 1 to 4.
                this.panel.SetRowSpan(this._indicator, this.panel.RowCount - 1);
            }
        }

        /// <summary>
        /// valueFormatWithUnits is a composite format with {0} for value; for example, "{0} V" with
        /// "12" shows "12 V". font is applied only when the row is first created.
        /// </summary>
        public void AddInfo(string infoText, string valueFormatWithUnits, string value, int row, Font font, bool isError = false)
        {
            if (this.labelsInfoList.ContainsKey(row))
            {
                this.labelsInfoList[row][0].Text = infoText;
                this.labelsInfoList[row][1].Text = string.Format(valueFormatWithUnits, value);
                // On update, the caption turns red for an error and otherwise returns to the
                // standard label colour. A new row without an error keeps the default colour.
                if (isError)
                    this.labelsInfoList[row][0].ForeColor = Color.Red;
                else
                    this.labelsInfoList[row][0].ForeColor = ControlConstants.LabelTextColor;
                // Re-shows the row in case HideInfoInRow hid it.
                this.labelsInfoList[row][0].Show();
                this.labelsInfoList[row][1].Show();
            }
            else
            {
                // Each new row appends an AutoSize row style.
                this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));
                Label infoLabel = new Label()
                                  {
                                      Text = infoText,
                                      AutoSize = true,
                                      Font = font
                                  };
                this.panel.Controls.Add(infoLabel, 0, row);
                Label valueLabel = new Label()
                                   {
                                       Text = string.Format(valueFormatWithUnits, value),
                                       AutoSize = true,
                                       Tag = row,
                                       Font = font
                                   };

                if (isError)
                    infoLabel.ForeColor = Color.Red;

                this.panel.Controls.Add(valueLabel, 1, row);

                this.labelsInfoList.Add(row, new Control[] { infoLabel, valueLabel });
            }
        }

        /// <summary>
        /// Places the LED in column 0 and the text in column 1. New LEDs use red as their error
        /// colour, and font is used only on creation.
        /// </summary>
        public void AddLedInfo(string infoText, LedStatus value, int row, Font font)
        {
            if (this.labelsInfoList.ContainsKey(row))
            {
                // The first control of the row is a LedControl only if AddLedInfo created it. For
                // any other row, only the text is changed.
                if (this.labelsInfoList[row][0] as LedControl != null)
                    ((LedControl)this.labelsInfoList[row][0]).Status = value;
                this.labelsInfoList[row][1].Text = infoText;
                this.labelsInfoList[row][0].Show();
                this.labelsInfoList[row][1].Show();
            }
            else
            {
                this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));
                LedControl led = new LedControl(Color.Red);
                led.Status = value;

                Label infoLabel = new Label()
                {
                    Text = infoText,
                    AutoSize = true,
                    Font = font
                };
                this.panel.Controls.Add(led, 0, row);
                this.panel.Controls.Add(infoLabel, 1, row);

                this.labelsInfoList.Add(row, new Control[] { led, infoLabel });
            }
        }

        /// <summary>
        /// Hidden controls stay in the table and in labelsInfoList, so the next Add call for that
        /// row shows them again. An unknown row is ignored.
        /// </summary>
        public void HideInfoInRow(int row)
        {
            if (this.labelsInfoList.ContainsKey(row))
            {
                foreach (Control c in this.labelsInfoList[row])
                    c.Hide();
            }
        }

        public void AddLabel(string text, int row, Font font, ContentAlignment alignment = ContentAlignment.TopLeft)
        {
            if (this.labelsInfoList.ContainsKey(row))
            {
                this.labelsInfoList[row][0].Text = text;
                this.labelsInfoList[row][0].Show();
            }
            else
            {
                // Label rows take a 100% row style, so they share the height left after the fixed
                // and auto-sized rows.
                this.panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                Label label = new Label()
                {
                    Text = text,
                    AutoSize = true,
                    Font = font,
                    TextAlign = alignment
                };
                // For MiddleCenter, the label fills its spanned cell instead of auto-sizing, so
                // the text is centred across both columns.
                if (alignment == ContentAlignment.MiddleCenter)
                {
                    label.AutoSize = false;
                    label.Dock = DockStyle.Fill;
                }
                this.panel.Controls.Add(label, 0, row);
                this.panel.SetColumnSpan(label, 2);
                // A Label[] is stored where Control[] is expected, which array covariance allows.
                this.labelsInfoList.Add(row, new Label[] { label });
            }
        }

        /// <summary>
        /// Hosted controls are not recorded in labelsInfoList, so each call adds a new row style
        /// and control even for a row already in use.
        /// </summary>
        public void AddControl(UserControl control, int row)
        {
            this.panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            control.Location = new Point(this.Width / 2 - control.Width / 2, this.Height / 2 - control.Height / 2);
            // Anchor 0 keeps the control centred in its spanned cell.
            control.Anchor = 0;
            this.panel.Controls.Add(control, 0, row);
            this.panel.SetColumnSpan(control, 2);
        }

        /// <summary>
        /// Always targets column 2 at the default size. Without a third column, this creates the
        /// indicator on the first call.
        /// </summary>
        public void UpdateStatusIndicator(Color statusColor)
        {
            this.AddIndicator(2, IndicatorWidth, IndicatorWidth, statusColor);
        }
        #endregion

        #region [Private Methods]

        /// <summary>
        /// Worked sizes for width 300 and height 200: the panel is 317x217, the frame is drawn at
        /// 315x215, and this control takes the panel size.
        /// </summary>
        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int firstColumnSize, bool withIndicator = false)
        {
            var panel = new FrameLayoutPanel();
            panel.Size = new Size(width + BordersSize, height + BordersSize);
            panel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, panel.Size.Width - 2, panel.Size.Height - 2);
            panel.Padding = new System.Windows.Forms.Padding(5, 5, 5, 5);
            panel.Location = new Point(1, 1);
            this.Size = new Size(panel.Size.Width, panel.Size.Height);
            panel.RowCount = rowCount;
            // Docking the panel to the bottom fills this control, since both are the same size.
            panel.Dock = DockStyle.Bottom;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, firstColumnSize));
            if (withIndicator)
            {
                panel.ColumnCount = 3;
                // Three columns with width 300 and firstColumnSize 120: 120, 300-120-65-40=75 and
                // 95, which totals 290.
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - firstColumnSize - IndicatorWidth - 40));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, IndicatorWidth + 30));
            }
            else
            {
                panel.ColumnCount = 2;
                // Two columns with width 300 and firstColumnSize 120: 120 and 300-120-10=170,
                // which totals 290.
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width - firstColumnSize - 10));
            }

            return panel;
        }

        private Label CreateHeader(string text)
        {
            Label h = new Label();
            h.ForeColor = ControlConstants.ButtonTextColor;
            h.Text = text;
            // A transparent background lets the header area drawn in the frame bitmap show through
            // behind the text.
            h.BackColor = Color.Transparent;
            h.Anchor = AnchorStyles.Left;
            h.Font = FontsManager.LatoBold12;
            h.Margin = new Padding(0);
            h.Padding = new Padding(2, 2, 0, 0);
            h.AutoSize = true;
            h.UseCompatibleTextRendering = true;
            return h;
        }
        #endregion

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
