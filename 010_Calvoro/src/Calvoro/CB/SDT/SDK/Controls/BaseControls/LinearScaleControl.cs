/*
 * Shows an integer value on a vertical 70-pixel bar made of red, yellow and green bands, with an
 * arrow marker and a label at the current value. The constructor turns the band percentages and
 * the min/max range into pixel lengths and a value-to-percent factor. UpdateState maps a value
 * onto the bar, moves the current-value label and repaints. OnPaint draws the bands, the border
 * and the marker from those stored pixel values. Disabling the control swaps the band colors for
 * grays and hides the marker. The min and max labels get text only if the control is enabled when
 * it loads.
 */
using GlobalUI;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls.BaseControls
{
    public class LinearScaleControl : UserControl
    {
        #region Public Properties
        public Label CurrentValueLabel { get; private set; }

        public Label MinValueLabel { get; private set; }

        public Label MaxValueLabel { get; private set; }
        #endregion

        #region
        private const int BarWidth = 30;
        private const int BarHeight = 70;
        private int _minValue;
        private int _maxValue;
        private int _currentStateValue;
        private int _greenAreaLength;
        private int _yellowAreaLength;
        private int _redAreaLength;
        private bool _showMinValue;
        private double _percentCoeff;
        private double _barValCoeff;
        private Color _topColor;
        private Color _middleColor;
        private Color _bottomColor;
        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// Band percentages are scaled by 0.7 so that 100 percent fills the 70-pixel bar: 50/30/20
        /// gives bands of 35, 21 and 14 pixels. maxValue must differ from minValue, because the
        /// range divides 100 to give the percent factor.
        /// </summary>
        public LinearScaleControl(int minValue, int maxValue, int greenPercent, int yellowPercent, int redPercent, bool showMinValue)
        {
            this._minValue = minValue;
            this._maxValue = maxValue;
            this._percentCoeff = 100d / (maxValue - minValue);
            this._barValCoeff = 0.7;
            this._topColor = System.Drawing.Color.Red;
            this._middleColor = System.Drawing.Color.Yellow;
            this._bottomColor = System.Drawing.Color.LimeGreen;

            this._greenAreaLength = (int)Math.Round(greenPercent * this._barValCoeff);
            this._yellowAreaLength = (int)Math.Round(yellowPercent * this._barValCoeff);
            this._redAreaLength = (int)Math.Round(redPercent * this._barValCoeff);

            this._showMinValue = showMinValue;

            InitializeComponent();
        }

        private void LinearScaleControl_Load(object sender, EventArgs e)
        {
            if (this._showMinValue && this.Enabled)
            {
                this.MinValueLabel.Text = this._minValue.ToString();
                // Both labels are centered over the 30-pixel bar: the minimum just under it at y =
                // 86, the maximum at y = 0.
                this.MinValueLabel.Location = new Point((BarWidth - this.MinValueLabel.Width) / 2, BarHeight + 16);
            }

            if (this.Enabled)
            {
                this.MaxValueLabel.Text = this._maxValue.ToString();
                this.MaxValueLabel.Location = new Point((BarWidth - this.MaxValueLabel.Width) / 2, 0);
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush br = new SolidBrush(System.Drawing.Color.LimeGreen))
            {
                // draw top area: red
                br.Color = this._topColor;
                // Bands stack down from y = 14, red first. Green gets one extra pixel, so when the
                // lengths sum to 70 the fill ends at y = 85, the bottom of the border.
                e.Graphics.FillRectangle(br, new Rectangle(2, 14, BarWidth, this._redAreaLength));
                // draw middle area: yellow
                br.Color = this._middleColor;
                e.Graphics.FillRectangle(br, new Rectangle(2, this._redAreaLength + 14, BarWidth, this._yellowAreaLength));
                // draw bottom area : green
                br.Color = this._bottomColor;
                e.Graphics.FillRectangle(br, new Rectangle(2, this._redAreaLength + this._yellowAreaLength + 14, BarWidth, this._greenAreaLength + 1));
            }

            using (Pen pen = new Pen(System.Drawing.Color.Black, 2))
            {
                if(!this.Enabled) pen.Color = Color.Gray;

                // draw bar border
                e.Graphics.DrawRectangle(pen, new Rectangle(1, 15, BarWidth + 1, BarHeight));

                // draw state line
                if (this.Enabled)
                {
                    // An offset outside 0..70 still leaves the bands and border drawn, but no
                    // marker.
                    if (this._currentStateValue < 0 || this._currentStateValue > BarHeight) return;

                    pen.Width = 1;
                    e.Graphics.DrawLine(pen, BarWidth + 1, this._currentStateValue + 15, 1, this._currentStateValue + 15);

                    pen.Width = 4;
                    pen.EndCap = LineCap.ArrowAnchor;
                    // A thick line from x = 39 to x = 33 with an arrow cap at its end, pointing
                    // left at the thin line across the bar.
                    e.Graphics.DrawLine(pen, BarWidth + 9, this._currentStateValue + 15, BarWidth + 3, this._currentStateValue + 15);
                }
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            if (this.Enabled)
            {
                this._topColor = System.Drawing.Color.Red;
                this._middleColor = System.Drawing.Color.Yellow;
                this._bottomColor = System.Drawing.Color.LimeGreen;
            }
            else
            {
                this._topColor = System.Drawing.Color.FromArgb(130, 130, 130);
                this._middleColor = System.Drawing.Color.FromArgb(220, 220, 220);
                this._bottomColor = System.Drawing.Color.FromArgb(180, 180, 180);
            }

            this.Refresh();
        }

        /// <summary>
        /// Values below the minimum are clamped for both the marker and the label. Values above the
        /// maximum clamp only the marker, so the label still shows the real number. With range
        /// 0..200, a value of 100 gives 100 × 0.5 × 0.7 = 35 pixels, which inverts to offset 35,
        /// putting the marker at y = 50 and the label at (39, 44). A value of 250 puts the marker
        /// at the top, labelled 250.
        /// </summary>
        public void UpdateState(int currentValue)
        {
            int xAxisValue = currentValue;
            if (currentValue < this._minValue)
            {
                currentValue = this._minValue;
                xAxisValue = this._minValue;
            }
            else if (currentValue > this._maxValue)
                xAxisValue = this._maxValue;

            this._currentStateValue = (int)Math.Round((xAxisValue - this._minValue) * this._percentCoeff * this._barValCoeff); // fix when current value is outside scale

            // Offsets count down from the bar top, so larger values sit higher.
            this._currentStateValue = BarHeight - this._currentStateValue;
            this.CurrentValueLabel.Text = currentValue.ToString();
            this.CurrentValueLabel.Location = new Point(BarWidth + 9 , this._currentStateValue + 9);

            this.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            base.Load -= new System.EventHandler(this.LinearScaleControl_Load);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the three labels, so the public label properties stay null until the constructor
        /// has run this. It also hooks the Load handler that places the min and max labels.
        /// </summary>
        private void InitializeComponent()
        {
            this.CurrentValueLabel = new System.Windows.Forms.Label();
            this.MinValueLabel = new System.Windows.Forms.Label();
            this.MaxValueLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // CurrentValueLabel
            // 
            this.CurrentValueLabel.AutoSize = true;
            this.CurrentValueLabel.ForeColor = ControlConstants.LabelTextColor;
            this.CurrentValueLabel.Location = new System.Drawing.Point(0, 120);
            this.CurrentValueLabel.Name = "CurrentValueLabel";
            this.CurrentValueLabel.TabIndex = 1;
            //
            // MinValueLabel
            //
            this.MinValueLabel.AutoSize = true;
            this.MinValueLabel.Location = new System.Drawing.Point(27, BarHeight + 16);
            this.MinValueLabel.ForeColor = ControlConstants.LabelTextColor;
            this.MinValueLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.MinValueLabel.Name = "MinValueLabel";
            this.MinValueLabel.TabIndex = 1;
            // 
            // MaxValueLabel
            // 
            this.MaxValueLabel.AutoSize = true;
            this.MaxValueLabel.Location = new System.Drawing.Point(27, 0);
            this.MaxValueLabel.ForeColor = ControlConstants.LabelTextColor;
            this.MaxValueLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.MaxValueLabel.Name = "MaxValueLabel";
            this.MaxValueLabel.TabIndex = 1;
            this.components = new System.ComponentModel.Container();
            // 
            // LinearScaleControl
            // 
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.Name = "LinearScaleControl";
            this.Padding = new System.Windows.Forms.Padding(0, 5, 2, 0);
            this.Size = new System.Drawing.Size(100, 100);
            this.Controls.Add(this.MinValueLabel);
            this.Controls.Add(this.MaxValueLabel);
            this.Controls.Add(this.CurrentValueLabel);
            this.Load += new System.EventHandler(this.LinearScaleControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
