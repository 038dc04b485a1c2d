/*
 * Draws a clickable rounded-rectangle control that acts as a dialog button through IButtonControl,
 * with an optional icon in a child PictureBox. The fill lives in currentColor. The mouse handlers,
 * Select and SetEnabled switch it between the unselected, hover, selected and disabled colors,
 * then repaint. OnPaint fills the shape with it and picks a text color from its brightness. A
 * click on the button or its icon passes a set DialogResult to the form, which closes the form
 * when it is shown modally.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class RoundedButton : UserControl, IButtonControl
    {
        private readonly Color defaultColor = ControlConstants.ButtonColor;
        private readonly Color defaultPressedColor = ControlConstants.ButtonPressedColor;

        private Color unselectColor;
        private Color mouseHoverColor;
        
        /// <summary>
        /// Setting this also makes it the current fill, so a new value shows on the next paint.
        /// </summary>
        public Color UnselectedColor { 
            get => unselectColor;
            set
            {
                unselectColor = value;
                currentColor = unselectColor;
            }
        }

        public Color MouseHoverColor
        {
            get => mouseHoverColor;
            set => mouseHoverColor = value;
        }
        
        public override string Text { get; set; } = string.Empty;
        public bool IndependSelection { get; set; }
        public Color SelectedColor { get; set; }
        public Color DisabledColor { get; set; } 

        private DialogResult dialogResult;
        private bool isDefault = false;
        private Image originalIcon = null;

        //support button text color logic
        private bool _selected;
        /// <summary>
        /// This is the fill used by the next paint. Hover and leave compare it with SelectedColor
        /// so that a pressed button keeps its look.
        /// </summary>
        protected Color currentColor;

        private bool ButtonIsDark
        {
            // A color is dark only when all three channels are below 100: (90, 90, 90) is dark,
            // (90, 90, 120) is not. OnPaint uses this to pick the text color.
            get { return currentColor.R < 100 && currentColor.G < 100 && currentColor.B < 100; }
        }
        
        private IContainer components = null;

        protected PictureBox iconBox;

        public RoundedButton()
        {
            InitializeComponent();
            // Turns on user painting, double buffering and redraw on resize, since OnPaint draws
            // the whole button.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor, true);
            UpdateStyles();
            // On by default, so a plain button shows its pressed color while the mouse is held.
            IndependSelection = true;
            MouseDown += Button_MouseDown;
            MouseUp += Button_MouseUp;
            MouseHover += RoundedButton_MouseHover;
            MouseLeave += RoundedButton_MouseLeave;
            UnselectedColor = defaultColor;
            SelectedColor = defaultPressedColor;
            DisabledColor = ControlConstants.ButtonDisabledColor;
            ForeColor = ControlConstants.ButtonTextColor;
            mouseHoverColor = ControlConstants.ButtonMouseOverColor;
            _selected = false;
        }

        private void RoundedButton_MouseLeave(object sender, EventArgs e)
        {
            // Skipped while the pressed color shows. Otherwise the hover color is replaced by
            // defaultColor when the button is marked selected, and by the unselected color when it
            // is not.
            if (Enabled && currentColor != SelectedColor)
            {
                if (_selected)
                    currentColor = defaultColor;
                else
                    currentColor = unselectColor;
                Invalidate();
            }
        }

        private void RoundedButton_MouseHover(object sender, EventArgs e)
        {
            if (Enabled && currentColor != SelectedColor)
            {
                currentColor = mouseHoverColor;
                Invalidate();
            }
        }

        public RoundedButton(string text, Font font) : this()
        {
            Text = text;
            Font = font;
            // Sizes the button to its text, so Text and Font must be set first. The icon
            // constructor relies on this size.
            UpdateSize();
        }

        public RoundedButton(string text, Font font, Image icon) : this(text, font)
        {
            if (icon != null)
            {
                originalIcon = icon;
                iconBox.Image = icon;
                // The icon box auto-sizes to its image and is placed against the right edge of the
                // text-sized button, centered vertically. The button then widens by the image
                // width plus 20. A 60 px text gives 90 px after UpdateSize, and a 16 px icon then
                // gives 126 px.
                iconBox.Location = new Point(Width - iconBox.Width, Height / 2 - iconBox.Height / 2);
                Width += iconBox.Image.Width + 20;
            }
        }

        public RoundedButton(string text, Font font, int height) : this(text, font)
        {
           Height = height;
        }

        /// <summary>
        /// Sets the size directly without measuring the text.
        /// </summary>
        public RoundedButton(string text, Font font, int height, int width) : this()
        {
            Text = text;
            Font = font;
            Height = height;
            Width = width;
        }

        protected override void WndProc(ref Message m)
        {
            // prevent ugly blue rectangle (focus feedback) on disabled state 
            if (m.Msg == 0x0084 && !this.Enabled)
            {
                // While disabled, this message gets a result of -1 and skips the base handler.
                // Every other message is handled normally.
                m.Result = new IntPtr(-1);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        public void SetEnabled(bool enable)
        {
            Enabled = enable;
            if (enable)
            {
                // Enabling restores the unselected color and the saved original icon, replacing
                // the faded copy made on disable.
                currentColor = UnselectedColor;
                if (originalIcon != null)
                    iconBox.Image = originalIcon;
            }
            else
            {
                currentColor = DisabledColor;
                SetImageDisabled();
            }

            Refresh();
        }

        public void SetText(string text)
        {
            Text = text;
            Refresh();
        }

        /// <summary>
        /// Ignored while disabled, so a disabled button keeps its disabled color.
        /// </summary>
        public void Select(bool select)
        {
            if (!Enabled)
                return;
            
            _selected = select;
            if (select)
            {
                currentColor = SelectedColor;
            }
            else
            {
                currentColor = UnselectedColor;
            }
            
            Refresh();
        }

        private void SetImageDisabled()
        {
            if (iconBox.Image != null)
            {
                // Clearing the top bit of each packed ARGB value halves the alpha range. An opaque
                // pixel with alpha 255 ends with alpha 127, while alpha 100 stays 100.
                long mask = 0x7fffffff;
                Bitmap bitmap = new Bitmap(iconBox.Image);
                bitmap.MakeTransparent();
                for (int y = 0; y < bitmap.Height; ++y)
                {
                    for (int x = 0; x < bitmap.Width; ++x)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        Color newColor = Color.FromArgb((int) (pixel.ToArgb() & mask));
                        bitmap.SetPixel(x, y, newColor);
                    }
                }

                iconBox.Image = bitmap;
            }
        }

        private void UpdateSize()
        {
            SizeF size;
            using (Graphics graphics = Graphics.FromImage(new Bitmap(1, 1)))
            {
                // Text is measured on a throwaway 1x1 bitmap's Graphics. A 60x18 measurement gives
                // a 90x28 button.
                size = graphics.MeasureString(Text, Font);
            }

            Width = (int)size.Width + 30;
            Height = (int)size.Height + 10;
        }

        private void DrawBackground(Graphics gr)
        {
            BackColor = Color.Transparent;
            var buttonPath = DrawHelper.CreateRoundedRectPath(0, 0, Width, Height, 8);
            // The fill and outline use a path inset by one pixel, so the 1 px border stays inside
            // the control.
            var pressedPath = DrawHelper.CreateRoundedRectPath(1, 1, Width - 2, Height - 2, 8);
            using (var brush = new SolidBrush(currentColor))
            {
                gr.FillPath(brush, pressedPath);
            }

            using (var pen = new Pen(Enabled ? Color.Black : Color.Gray, 1))
            {
                gr.DrawPath(pen, pressedPath);
            }

            // The full-size rounded path becomes the window region, so the square corners are cut
            // away and clicks there miss the control. It is rebuilt on every paint, which picks up
            // size changes.
            Region = new Region(buttonPath);
            buttonPath.Dispose();
            pressedPath.Dispose();
            
        }

        //If you need independent button behavior, than use IndependSelection = true on RoundedButton
        //If you switching button state from logic lavel and you need to restore default button behavoir,
        //than you need disabele IndependSelection
        protected void Button_MouseDown(object sender, EventArgs e)
        {
            if (IndependSelection)
            {
                Select(true);
            }
        }

        protected void Button_MouseUp(object sender, EventArgs e)
        {
            if (IndependSelection)
            {
                Select(false);
            }
        }

        protected void iconBox_Click(object sender, EventArgs e)
        {
            // A click on the icon counts as a click on the button, so DialogResult and Click
            // handlers behave the same.
            OnClick(EventArgs.Empty);
        }

        protected void iconBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (IndependSelection)
            {
                Select(true);
            }
        }

        protected void iconBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (IndependSelection)
            {
                Select(false);
            }
        }

        /// <summary>
        ///     Gets or sets a value that is returned to the parent form
        ///     when the button is clicked.
        ///     public property DialogResult
        ///     Remarks:
        ///     The DialogResult is visible when you use ShowDialog on the modal window.
        ///     The user can choose whether this button is a OK or Cancel button.
        ///     If a DialogResult property is not set to None, clicking the button
        ///     will set DialogResult on the form and close the form.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(typeof (DialogResult), "None")]
        [Description("The dialog result produced in a modal form by clicking the button.")]
        public DialogResult DialogResult
        {
            get => dialogResult;
            set
            {
                // Values outside the enum are dropped without notice, and the previous result is
                // kept.
                if (Enum.IsDefined(typeof (DialogResult), value))
                {
                    dialogResult = value;
                }
            }
        }

        /// <summary>
        ///     Sets the control's parent form to the specified button as it's
        ///     AcceptButton or CancelButton
        ///     public method NotifyDefault
        /// </summary>
        /// <param name="value">
        ///     Notifies the control of whether it is the default button so that it can
        ///     adjust its appearance accordingly.
        /// </param>
        public void NotifyDefault(bool value)
        {
            // Records the flag and asks for a repaint.
            if (!(isDefault == value))
            {
                isDefault = value;
            }

            Invalidate();
        }

        /// <summary>
        ///     Creates an event when button clicked
        ///     public method PerformClick
        /// </summary>
        public void PerformClick()
        {
            // Does nothing when the control cannot be selected, such as when it is hidden or
            // disabled.
            if (CanSelect)
            {
                OnClick(EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // As a Button does: a DialogResult other than None is given to the form, which closes
            // a modally shown dialog.
            Form form = FindForm();
            if (form != null && DialogResult != DialogResult.None)
            {
                form.DialogResult = DialogResult;
            }
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawBackground(e.Graphics);

            // Disabled buttons use the disabled label color. Enabled ones take their text color
            // from ButtonIsDark, so custom fills stay readable.
            using (SolidBrush brush = new SolidBrush(Enabled ? 
                (ButtonIsDark ? ControlConstants.ButtonTextColor : ControlConstants.UnSelectedButtonTextColor) :
                ControlConstants.LabelDisabledTextColor ))
            {
                // Text is centered both ways over the whole client rectangle and drawn on top of
                // the fill.
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                RectangleF rectangle = new RectangleF(0, 0, Width, Height);
                e.Graphics.DrawString(Text, Font, brush, rectangle, stringFormat);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handlers wired in InitializeComponent are removed before the base disposes the
            // icon box.
            iconBox.Click -= iconBox_Click;
            iconBox.MouseDown -= iconBox_MouseDown;
            iconBox.MouseUp -= iconBox_MouseUp;
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent()
        {
            this.iconBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize) (this.iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconBox
            // 
            this.iconBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.iconBox.Location = new System.Drawing.Point(88, 73);
            this.iconBox.Name = "iconBox";
            this.iconBox.Size = new System.Drawing.Size(0, 0);
            this.iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.iconBox.TabIndex = 0;
            this.iconBox.TabStop = false;
            this.iconBox.Click += new System.EventHandler(this.iconBox_Click);
            this.iconBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.iconBox_MouseDown);
            this.iconBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.iconBox_MouseUp);

            // 
            // RoundedButton
            // 
            this.Controls.Add(this.iconBox);
            this.Name = "RoundedButton";
            ((System.ComponentModel.ISupportInitialize) (this.iconBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
