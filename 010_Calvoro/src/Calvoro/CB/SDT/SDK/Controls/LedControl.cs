/*
 * Draws a small round indicator by hand. The fill colour comes from Status: white, or transparent
 * when ActiveOnly is set, for Normal; the error colour for Error; green for Active. The circle is
 * outlined in ForeColor unless ActiveOnly is set. Setting Status repaints only when the value
 * actually changes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class LedControl : UserControl
    {
        #region [Fields]

        private LedStatus status;

        /// <summary>
        /// Orange by default. It can be set only through the constructor.
        /// </summary>
        private Color _errorColor;

        private System.ComponentModel.IContainer components = null;

        // all (other to transparent) if ActiveOnly = true, only active color is usesd
        public bool ActiveOnly { get; set; }

        public LedStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                // Unchanged values skip Invalidate, so repeated updates with the same status cause
                // no repaint.
                if (this.status != value)
                {
                    this.status = value;
                    this.Invalidate();
                }
            }
        }
        #endregion

        public LedControl()
        {
            this.ForeColor = Color.Black;
            this._errorColor = Color.Orange;

            this.InitializeComponent();

            this.Status = LedStatus.Normal;

            // User painting with AllPaintingInWmPaint and double buffering draws the LED without
            // background flicker. SupportsTransparentBackColor allows a transparent BackColor.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                          ControlStyles.SupportsTransparentBackColor |
                          ControlStyles.AllPaintingInWmPaint, true);
            this.UpdateStyles();
        }

        /// <summary>
        /// Same as the default constructor except for the error fill colour.
        /// </summary>
        public LedControl(Color errorColor)
        {
            this.ForeColor = Color.Black;
            this._errorColor = errorColor;
            this.InitializeComponent();

            this.Status = LedStatus.Normal;

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                          ControlStyles.SupportsTransparentBackColor |
                          ControlStyles.AllPaintingInWmPaint, true);
            this.UpdateStyles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (SolidBrush br = new SolidBrush(Color.White))
            {
                switch (this.Status)
                {
                    case LedStatus.Normal:
                        br.Color = Color.White;
                        // With ActiveOnly, a Normal LED is fully transparent, so only Error and
                        // Active are visible.
                        if (this.ActiveOnly)
                        {
                            br.Color = Color.Transparent;
                        }
                        break;
                    case LedStatus.Error:
                        br.Color = _errorColor;
                        break;
                    case LedStatus.Active:
                        br.Color = Color.Green;
                        break;
                }

                // The circle is a fixed 15x15 at (3,3), which fits the default 20x20 size. It does
                // not scale when the control is resized.
                e.Graphics.FillEllipse(br, 3, 3, 15, 15);
            }

            // No outline is drawn in ActiveOnly mode, so a transparent Normal LED leaves nothing
            // visible.
            if (!this.ActiveOnly)
            {
                using (Pen p = new Pen(this.ForeColor, 1))
                {
                    e.Graphics.DrawEllipse(p, 3, 3, 15, 15);
                }
            }
        }


        #region  [Component Designer generated code]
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
            this.Margin = new Padding(0);
            this.Name = "LedControl";
            this.Size = new Size(20, 20);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
