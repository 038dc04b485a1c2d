namespace Calvoro.CB.SDT.SDK.Controls
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using GlobalUI;

    /// <summary>
    /// Info framed panel.
    /// </summary>
    public class InfoFramedPanel : UserControl
    {
        private const int HeaderHeight = 25;
        private const int BordersSize = 17;
        private const int InfoHeight = 18;
        private const int IndicatorWidth = 65;
        private FrameLayoutPanel panel;
        private Label header;
        private Dictionary<int, Control[]> labelsInfoList = new Dictionary<int, Control[]>();

        private Control _indicator;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoFramedPanel"/> class.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="rowCount">Row count.</param>
        /// <param name="headerText">Header text.</param>
        /// <param name="firstColumnSize">First column size.</param>
        public InfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize)
        {
            this.InitializeComponent();

            this.panel = this.InitPanel(width, height, rowCount + 1, firstColumnSize);
            this.Controls.Add(this.panel);

            this.header = this.CreateHeader(headerText);
            this.panel.Controls.Add(this.header, 0, 0);
            this.panel.SetColumnSpan(this.header, 2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoFramedPanel"/> class.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="rowCount">Row count.</param>
        /// <param name="headerText">Header text.</param>
        /// <param name="firstColumnSize">First column size.</param>
        /// <param name="withIndicatorState">If set to <c>true</c> with indicator state.</param>
        public InfoFramedPanel(int width, int height, int rowCount, string headerText, int firstColumnSize, bool withIndicatorState)
        {
            this.InitializeComponent();

            this.panel = this.InitPanel(width, height, rowCount + 1, firstColumnSize, withIndicatorState);
            this.Controls.Add(this.panel);

            this.header = this.CreateHeader(headerText);
            this.panel.Controls.Add(this.header, 0, 0);
            this.panel.SetColumnSpan(this.header, 2);

            this.AddIndicator(2, IndicatorWidth, IndicatorWidth, Color.Transparent);
        }

        /// <summary>
        /// Adds the indicator.
        /// </summary>
        /// <param name="column">Column.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="fillColor">Fill color.</param>
        public void AddIndicator(int column, int width, int height, Color fillColor)
        {
            if (this._indicator != null)
            {
                if (this._indicator.ForeColor != fillColor)
                {
                    this._indicator.ForeColor = fillColor;
                    Bitmap bitmap = new Bitmap(width, height);
                    this._indicator.BackgroundImage = bitmap;
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        using (Pen pen = new Pen(fillColor, 1))
                        {
                            DrawHelper.DrawIndicator(graphics, pen, 0, 0, width, height, 12, fillColor);
                        }
                    }
                }
            }
            else
            {
                this._indicator = new Control()
                {
                    Width = width,
                    Height = height,
                    ForeColor = fillColor,
                };

                Bitmap bitmap = new Bitmap(width, height);
                this._indicator.BackgroundImage = bitmap;
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    using (Pen pen = new Pen(fillColor, 1))
                    {
                        DrawHelper.DrawIndicator(graphics, pen, 0, 0, width, height, 12, fillColor);
                    }
                }

                this._indicator.Anchor = AnchorStyles.None;
                this._indicator.Dock = DockStyle.None;
                this.panel.Controls.Add(this._indicator, column, 1);
                this.panel.SetRowSpan(this._indicator, this.panel.RowCount - 1);
            }
        }

        /// <summary>
        /// Adds the info.
        /// </summary>
        /// <param name="infoText">Info text.</param>
        /// <param name="valueFormatWithUnits">Value format with units.</param>
        /// <param name="value">Value.</param>
        /// <param name="row">Row.</param>
        /// <param name="font">Font.</param>
        /// <param name="isError">If set to <c>true</c> is error.</param>
        public void AddInfo(string infoText, string valueFormatWithUnits, string value, int row, Font font, bool isError = false)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                labelsInfoList[row][0].Text = infoText;
                labelsInfoList[row][1].Text = string.Format(valueFormatWithUnits, value);

                if (isError)
                {
                    labelsInfoList[row][0].ForeColor = Color.Red;
                }
                else
                {
                    labelsInfoList[row][0].ForeColor = ControlConstants.LabelTextColor;
                }
                
                labelsInfoList[row][0].Show();
                labelsInfoList[row][1].Show();

                return;
            }

            this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));
            Label infoLabel = new Label()
            {
                Text = infoText,
                AutoSize = true,
                Font = font,
            };

            this.panel.Controls.Add(infoLabel, 0, row);

            Label valueLabel = new Label()
            {
                Text = string.Format(valueFormatWithUnits, value),
                AutoSize = true,
                Tag = row,
                Font = font,
            };

            if (isError)
            {
                infoLabel.ForeColor = Color.Red;
            }

            this.panel.Controls.Add(valueLabel, 1, row);

            this.labelsInfoList.Add(row, new Control[] { infoLabel, valueLabel });
        }

        /// <summary>
        /// Adds the led info.
        /// </summary>
        /// <param name="infoText">Info text.</param>
        /// <param name="value">Value.</param>
        /// <param name="row">Row.</param>
        /// <param name="font">Font.</param>
        public void AddLedInfo(string infoText, LedStatus value, int row, Font font)
        {
            if (labelsInfoList.ContainsKey(row))
            {
               
                if (labelsInfoList[row][0] is LedControl led)
                {
                    led.Status = value;
                }

                labelsInfoList[row][1].Text = infoText;

                labelsInfoList[row][0].Show();
                labelsInfoList[row][1].Show();

                return;
            }

            this.panel.RowStyles.Add(new RowStyle(SizeType.AutoSize, InfoHeight));
            LedControl led1 = new LedControl(Color.Red);
            led1.Status = value;
            Label infoLabel = new Label()
            {
                Text = infoText,
                AutoSize = true,
                Font = font,
            };

            this.panel.Controls.Add(led1, 0, row);
            this.panel.Controls.Add(infoLabel, 1, row);

            this.labelsInfoList.Add(row, new Control[] { led1, infoLabel });
        }

        /// <summary>
        /// Hides the info in row.
        /// </summary>
        /// <param name="row">Row.</param>
        public void HideInfoInRow(int row)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                foreach (Control control in labelsInfoList[row])
                {
                    control.Hide();
                }
            }
        }

        /// <summary>
        /// Adds the label.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="row">Row.</param>
        /// <param name="font">Font.</param>
        /// <param name="alignment">Alignment.</param>
        public void AddLabel(string text, int row, Font font, ContentAlignment alignment = ContentAlignment.TopLeft)
        {
            if (labelsInfoList.ContainsKey(row))
            {
                labelsInfoList[row][0].Text = text;
                labelsInfoList[row][0].Show();

                return;
            }

            this.panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            Label infoLabel = new Label()
            {
                Text = text,
                AutoSize = true,
                Font = font,
                TextAlign = alignment,
            };

            if (alignment == ContentAlignment.MiddleCenter)
            {
                infoLabel.AutoSize = false;
                infoLabel.Dock = DockStyle.Fill;
            }

            this.panel.Controls.Add(infoLabel, 0, row);
            this.panel.SetColumnSpan(infoLabel, 2);

            this.labelsInfoList.Add(row, new Control[] { infoLabel });
        }

        /// <summary>
        /// Adds the control.
        /// </summary>
        /// <param name="control">Control.</param>
        /// <param name="row">Row.</param>
        public void AddControl(UserControl control, int row)
        {
            this.panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            control.Location = new Point(this.Width / 2 - control.Width / 2, this.Height / 2 - control.Height / 2);
            control.Anchor = AnchorStyles.None;
            this.panel.Controls.Add(control, 0, row);
            this.panel.SetColumnSpan(control, 2);
        }

        private FrameLayoutPanel InitPanel(int width, int height, int rowCount, int firstColumnSize, bool withIndicator = false)
        {
            FrameLayoutPanel info = new FrameLayoutPanel();
            info.Size = new Size(width + BordersSize, height + BordersSize);
            info.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, width + BordersSize - 2, height + BordersSize - 2);
            info.Padding = new Padding(5, 5, 5, 5);
            info.Location = new Point(1, 1);
            this.Size = new Size(info.Size.Width, info.Size.Height);
            info.RowCount = rowCount;
            info.Dock = DockStyle.Fill;
            info.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));

            info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, firstColumnSize));
            if (withIndicator)
            {
                info.ColumnCount = 3;
                info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, width - firstColumnSize - IndicatorWidth - 40));
                info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 95));
            }
            else
            {
                info.ColumnCount = 2;
                info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, width - firstColumnSize - 10));
            }

            return info;
        }

        private Label CreateHeader(string text)
        {
            Padding headerMargin = new Padding();
            headerMargin.Bottom = 0;
            headerMargin.Left = 0;
            headerMargin.Right = 0;
            headerMargin.Top = 0;

            return new Label()
            {
                ForeColor = ControlConstants.ButtonTextColor,
                Text = text,
                BackColor = Color.Transparent,
                Anchor = AnchorStyles.Left,
                Font = FontsManager.LatoBold12,
                Margin = headerMargin,
                Padding = new Padding(2, 2, 0, 0),
                AutoSize = true,
                UseCompatibleTextRendering = true,
            };
        }

        /// <summary>
        /// Updates the status indicator.
        /// </summary>
        /// <param name="statusColor">Status color.</param>
        public void UpdateStatusIndicator(Color statusColor)
        {
            AddIndicator(2, IndicatorWidth, IndicatorWidth, statusColor);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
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
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
