/*
 * Draws a vertical 70-pixel gauge with red, yellow and green bands, a max label above it, a min
 * label below it, and an arrow with a label marking the current value. The constructor turns band
 * percentages and the value range into pixel lengths. UpdateState turns a value into a pixel
 * offset from the top of the bar and repaints, and OnPaint reads that offset. When disabled, the
 * bands turn gray and the marker line and arrow are not drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Calvoro.CB.SDT.SDK.Controls.BaseControls
{
    public class LinearScaleControl : UserControl
    {
        private const Int32 BarWidth  = 30;
        private const Int32 BarHeight = 70;

        private Int32 _minValue;
        private Int32 _maxValue;
        /// <summary>
        /// Pixel offset of the marker from the top of the bar: 0 at the maximum, 70 at the minimum.
        /// It stays 0 until UpdateState is first called.
        /// </summary>
        private Int32 _currentStateValue;

        private Int32 _greenAreaLength;
        private Int32 _yellowAreaLength;
        private Int32 _redAreaLength;

        private Boolean _showMinValue;
        private Double _percentCoeff;
        private Double _barValCoeff;

        private Color _topColor;
        private Color _middleColor;
        private Color _bottomColor;

        private IContainer components;

        public LinearScaleControl( Int32 minValue, Int32 maxValue, Int32 greenPercent, Int32 yellowPercent, Int32 redPercent, Boolean showMinValue )
        {
            _minValue  = minValue;
            _maxValue  = maxValue;
            // Turns a distance from minValue into a percentage of the range, so maxValue is
            // expected to be greater than minValue.
            _percentCoeff = 100D / ( maxValue - minValue );
            // 0.7 maps 100 percent onto the 70-pixel BarHeight.
            _barValCoeff  = 0.7;

            _topColor    = Color.Red;
            _middleColor = Color.Yellow;
            _bottomColor = Color.LimeGreen;

            // Band lengths are percentages of the bar: 50, 30 and 20 percent give 35, 21 and 14
            // pixels, filling 70. Each band is rounded on its own, so the sum can differ from 70
            // by a pixel.
            _greenAreaLength   = (Int32)Math.Round( greenPercent  * _barValCoeff );
            _yellowAreaLength = (Int32)Math.Round( yellowPercent * _barValCoeff );
            _redAreaLength     = (Int32)Math.Round( redPercent    * _barValCoeff );

            _showMinValue = showMinValue;
            
            InitializeComponent();
        }
           
        private void LinearScaleControl_Load( Object sender, EventArgs e )
        {
            if( _showMinValue && this.Enabled )
            {
                MinValueLabel.Text = _minValue.ToString();
                // Both labels are centered over the 30-pixel bar using their current width. y = 86
                // puts the min label just below the bar's bottom edge at 15 + 70 = 85.
                MinValueLabel.Location = new System.Drawing.Point( ( BarWidth - (Int32)MinValueLabel.Width ) / 2, 86 );
            }

            if( this.Enabled )
            {
                MaxValueLabel.Text     = _maxValue.ToString();
                MaxValueLabel.Location = new System.Drawing.Point( ( BarWidth - (Int32)MaxValueLabel.Width ) / 2, 0 );
            }
        }
     
        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint( e );

            // The bands are stacked from y = 14 in red, yellow, green order, and the green band
            // gets one extra pixel.
            using( SolidBrush progressBrush = new SolidBrush( Color.LimeGreen ) )
            {
                progressBrush.Color = _topColor;
                e.Graphics.FillRectangle( progressBrush, new Rectangle( 2, 14, BarWidth, _redAreaLength ) );
                progressBrush.Color = _middleColor;
                e.Graphics.FillRectangle( progressBrush, new Rectangle( 2, _redAreaLength + 14, BarWidth, _yellowAreaLength ) );
                progressBrush.Color = _bottomColor;
                e.Graphics.FillRectangle( progressBrush, new Rectangle( 2, _redAreaLength + _yellowAreaLength + 14, BarWidth, _greenAreaLength + 1 ) );
            }

            using( Pen borderPen = new Pen( Color.Black, 2 ) )
            {
                if( !this.Enabled )
                {
                    borderPen.Color = Color.Gray;
                }
                // The border spans y = 15 to 85, the same 70-pixel scale the marker offset is
                // measured on.
                e.Graphics.DrawRectangle( borderPen, new Rectangle( 1, 15, 31, BarHeight ) );

                if( this.Enabled )
                {
                    // For an offset outside 0..BarHeight, no marker is drawn at all.
                    if( _currentStateValue < 0 || _currentStateValue > BarHeight )
                    {
                        return;
                    }

                    borderPen.Width = 1F;
                    e.Graphics.DrawLine( borderPen, 31, _currentStateValue + 15, 1, _currentStateValue + 15 );

                    borderPen.Width = 4F;
                    borderPen.EndCap= System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                    // The arrow runs from x = 39 to 33 with its head at the end point, so it
                    // points left and touches the bar's right edge.
                    e.Graphics.DrawLine( borderPen, 39, _currentStateValue + 15, 33, _currentStateValue + 15 );
                }
            }
        }
        
        protected override void OnEnabledChanged( EventArgs e )
        {
            if( this.Enabled )
            {
                _topColor    = Color.Red;
                _middleColor = Color.Yellow;
                _bottomColor = Color.LimeGreen;
            }
            else
            {
                _topColor    = Color.FromArgb( 130, 130, 130 );
                _middleColor = Color.FromArgb( 220, 220, 220 );
                _bottomColor = Color.FromArgb( 180, 180, 180 );
            }

            Refresh();
        }

        public void UpdateState( Int32 currentValue )
        {
            Int32 realCurValue = currentValue;
            // A value below the minimum is clamped for both the position and the label. A value
            // above the maximum is clamped only for the position, so the label still shows the raw
            // value.
            if( currentValue < _minValue )
            {
                currentValue = _minValue;
                realCurValue = _minValue;
            }
            else if( currentValue > _maxValue)
            {
                realCurValue = _maxValue;
            }

            // The position scales the value minus the minimum. Range 0..200 with
            // value 100 gives round(100 * 0.5 * 0.7) = 35.
            _currentStateValue = (Int32)Math.Round( ( realCurValue - _minValue ) * _percentCoeff * _barValCoeff );
            // Screen y grows downward, so the offset is flipped: value 200 in range 0..200 gives
            // 70 - 70 = 0, the top of the bar.
            _currentStateValue = BarHeight - _currentStateValue;
            CurrentValueLabel.Text     = currentValue.ToString();
            // The label sits 6 pixels above the marker line at offset + 15, starting at the arrow
            // tail x = 39.
            CurrentValueLabel.Location = new System.Drawing.Point( 39, _currentStateValue + 9 );

            Refresh();
        }

        #region Properties

        public Label CurrentValueLabel { get; private set; }
        public Label MinValueLabel { get; private set; }
        public Label MaxValueLabel { get; private set; }

        #endregion //Properties

        protected override void Dispose( bool disposing )
        {
            Load -= new EventHandler( LinearScaleControl_Load );
            if( disposing && components != null )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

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
            this.CurrentValueLabel.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            this.CurrentValueLabel.Location = new System.Drawing.Point( 0, 120 );
            this.CurrentValueLabel.Name = "CurrentValueLabel";            
            this.CurrentValueLabel.TabIndex = 1;
            // 
            // MinValueLabel
            // 
            this.MinValueLabel.AutoSize = true;
            this.MinValueLabel.Location = new System.Drawing.Point( 27, 86 );
            this.MinValueLabel.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            this.MinValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.MinValueLabel.Name = "MinValueLabel";            
            this.MinValueLabel.TabIndex = 1;           
            // 
            // MaxValueLabel
            //             
            this.MaxValueLabel.AutoSize = true;
            this.MaxValueLabel.Location = new System.Drawing.Point( 27, 0 );
            this.MaxValueLabel.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            this.MaxValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.MaxValueLabel.Name = "MaxValueLabel";           
            this.MaxValueLabel.TabIndex = 1;
            // 
            // LinearScaleControl
            //             
            this.components = new System.ComponentModel.Container();
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.Name = "LinearScaleControl";
            this.Padding = new System.Windows.Forms.Padding( 0, 5, 2, 0 );
            this.Size = new System.Drawing.Size( 100, 100 );
            this.Controls.Add( this.MinValueLabel );
            this.Controls.Add( this.MaxValueLabel );
            this.Controls.Add( this.CurrentValueLabel );
            this.Load += new System.EventHandler( this.LinearScaleControl_Load );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
