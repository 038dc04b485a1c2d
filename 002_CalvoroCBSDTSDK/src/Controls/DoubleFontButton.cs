using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Button control with some text, that can be drawn in ORIGINAL size and in DOUBLE size.
    /// </summary>
    public class DoubleFontButton : Button
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Text to draw in double size.
        /// </summary>
        public string ExtraText { get; set; }

        /// <summary>
        /// Font to draw extra text.
        /// </summary>
        public Font ExtraFont { get; set; }

        /// <summary>
        /// Location of extra text in the control.
        /// </summary>
        public Point ExtraTextLocation { get; set; }

        /// <summary>
        /// Button with some text, that can be drawn in ORIGINAL size and in DOUBLE size.
        /// </summary>
        public DoubleFontButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Override of Control class main event Paint.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(ExtraText))
            {
                Graphics graphics = e.Graphics;
                using (SolidBrush drawBrush = new SolidBrush(SystemColors.ControlText))
                {
                    // StringFormat is IDisposable, but it is not disposed here, so one is created
                    // on every paint.
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;

                    // The text box is inset by X on both sides and by Y only at the top. If X is
                    // more than half the width, the width becomes negative.
                    RectangleF rect = new RectangleF(ExtraTextLocation.X, ExtraTextLocation.Y, this.Width - ExtraTextLocation.X*2, this.Height - ExtraTextLocation.Y);

                    // ExtraFont must be set whenever ExtraText is set, because DrawString needs a
                    // font.
                    graphics.DrawString(ExtraText, ExtraFont, drawBrush, rect, format);
                }
            }
        }

        #region Hide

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
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
