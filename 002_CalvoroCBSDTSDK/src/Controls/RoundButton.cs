/*
 * Draws a small round icon button on top of RoundedButton. The enum value picks an icon from the
 * project resources, and the control is sized to the icon plus an 11 px margin. Painting fills a
 * 24x24 circle in the current colour and outlines it in black.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class RoundButton : RoundedButton
    {
        private System.ComponentModel.IContainer components;

        public enum Type
        {
            AdvancedSettings,
            Replace,
            Refresh
        }
        
        public RoundButton(Type type)
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();

            // Refresh, and any other value, returns no image, so the size is then left as it is.
            iconBox.Image = GetImageByType(type);

            if (iconBox.Image != null)
            {
                // For example, a 16x16 icon gives a 27x27 control, with the icon placed at (5, 5).
                Width = iconBox.Image.Width + 11;
                Height = iconBox.Image.Height + 11;
            }

            iconBox.Location = new Point(5, 5);

        }

        private static Image GetImageByType(Type type)
        {
            Image image = null;
            switch (type)
            {
                case Type.AdvancedSettings:
                    image = Resources.Advanced_Settings;
                    break;
                case Type.Replace:
                    image = Resources.ReplaceWhite;
                    break;
                case Type.Refresh:
                default:
                    break;
            }

            return image;
        }


        /// <summary>
        /// base.OnPaint is not called, so only the circle is drawn here. The fill uses currentColor
        /// from RoundedButton.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Clear the background first
            this.BackColor = Color.Transparent;

            using (SolidBrush brush = new SolidBrush(currentColor))
            {
                e.Graphics.FillEllipse(brush, 0, 0, 24, 24);

            }
            using (Pen p = new Pen(Color.Black, 1))
            {
                e.Graphics.DrawEllipse(p, 0, 0, 24, 24);
            }

        }
        protected override void Dispose(bool disposing)
        {
            // Unhooks the Button_MouseDown and Button_MouseUp handlers whether or not disposing is
            // true, before base disposal runs.
            MouseDown -= Button_MouseDown;
            MouseUp -= Button_MouseUp;

            //Clean up any components being used.
            if ((disposing) && (components != null))
            {
                components.Dispose();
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
            this.SuspendLayout();
            // 
            // RoundButton
            // 
            this.Name = "RoundButton";
            this.Size = new System.Drawing.Size(115, 77);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
