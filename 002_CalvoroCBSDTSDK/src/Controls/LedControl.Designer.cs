namespace Calvoro.CB.SDT.SDK.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Led control.
    /// </summary>
    public class LedControl : UserControl
    {
        private LedStatus status;
        private Color _errorColor;
        private IContainer components;

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Status"/> is active only.
        /// </summary>
        /// <value><c>true</c> if active only; otherwise, <c>false</c>.</value>
        public bool ActiveOnly { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public LedStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.status != value)
                {
                    this.status = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LedControl"/> class.
        /// </summary>
        public LedControl()
        {
            this.ForeColor = Color.Black;
            this._errorColor = Color.Orange;
            this.InitializeComponent();
            this.Status = LedStatus.Normal;
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor, true);
            this.UpdateStyles();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LedControl"/> class.
        /// </summary>
        /// <param name="errorColor">Error color.</param>
        public LedControl(Color errorColor)
        {
            this.ForeColor = Color.Black;
            this._errorColor = errorColor;
            this.InitializeComponent();
            this.Status = LedStatus.Normal;
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor, true);
            this.UpdateStyles();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (SolidBrush s = new SolidBrush(Color.White))
            {
                switch (this.Status)
                {
                    case LedStatus.Normal:
                        s.Color = Color.White;
                        if (this.ActiveOnly)
                        {
                            s.Color = Color.Transparent;
                        }

                        break;
                    case LedStatus.Error:
                        s.Color = this._errorColor;
                        break;
                    case LedStatus.Active:
                    case LedStatus.On:
                        s.Color = Color.Green;
                        break;
                    case LedStatus.Off:
                        s.Color = Color.Gray;
                        break;
                    case LedStatus.Warning:
                        s.Color = Color.Yellow;
                        break;
                }

                e.Graphics.FillEllipse(s, 3, 3, 15, 15);
            }

            if (!this.ActiveOnly)
            {
                using (Pen p = new Pen(this.ForeColor, 1))
                {
                    e.Graphics.DrawEllipse(p, 3, 3, 15, 15);
                }
            }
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LedControl
            // 
            this.Margin = new Padding(0);
            this.Name = "LedControl";
            this.Size = new Size(20, 20);
            this.ResumeLayout(false);
        }
    }
}
