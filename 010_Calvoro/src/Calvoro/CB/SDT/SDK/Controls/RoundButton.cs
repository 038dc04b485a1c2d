/*
 * A circular icon button built on RoundedButton. The Type picks an image, the control sizes itself
 * to that image plus 11 px, and painting replaces the base look with a 24 px circle filled in the
 * current color and outlined in black. Refresh has no image, so that button keeps the size set in
 * InitializeComponent.
 */
using Calvoro.CB.SDT.SDK.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class RoundButton : RoundedButton
    {
        public enum Type
        {
            AdvancedSettings,
            Replace,
            Refresh
        }

        private IContainer components = null;
        public RoundButton(Type type)
        {            
            InitializeComponent();
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            UpdateStyles();
            iconBox.Image = GetImageByType(type);
            if (iconBox.Image != null)
            {
                // With the icon placed at (5, 5), this leaves 5 px to the left and top and 6 px to
                // the right and bottom.
                Width = iconBox.Image.Width + 11;
                Height = iconBox.Image.Height + 11;
            }
            iconBox.Location = new Point(5, 5);
        }

        private static Image GetImageByType(Type type)
        {
            Image img = null;
            switch (type)
            {
                case Type.AdvancedSettings:
                    img = Resources.Advanced_Settings;
                    break;
                case Type.Refresh:
                    break;
                case Type.Replace:
                    img = Resources.ReplaceWhite;
                    break;
            }
            return img;
        }       

        /// <summary>
        /// base.OnPaint is not called, so only the circle is drawn; BackColor is set to transparent
        /// on every paint so the corners outside the circle show the parent.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {                        
            BackColor = Color.Transparent;
            using (SolidBrush brush = new SolidBrush(currentColor))
            {
                e.Graphics.FillEllipse(brush, 0, 0, 24, 24);
            }
            using (Pen borderPen = new Pen(Color.Black, 1))
            {
                e.Graphics.DrawEllipse(borderPen, 0, 0, 24, 24);
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Detaches the base class's press handlers before the base disposal runs.
            MouseDown -= Button_MouseDown;
            MouseUp -= Button_MouseUp;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "RoundButton";
            this.Size = new System.Drawing.Size(115, 77);
            this.ResumeLayout(false);
        }
    }
}
