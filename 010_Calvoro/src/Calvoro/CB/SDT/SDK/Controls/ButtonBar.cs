/*
 * Shows a horizontal strip of image buttons, each keyed by a unique string, and lets exactly one
 * of them be selected at a time. AddButton stores the button's on/off image names and creates a
 * PictureBox named after the key. Clicks and SelectButton go through SelectBtn, which swaps the
 * images and raises ButtonSelected. Mouse hover sets a flag in the box's Tag that Button_Paint
 * reads to draw a ring. When the control loads, the first visible button becomes the selection.
 * ShowHideButton re-lays the buttons out, raises ButtonVisibilityChanged and resizes the bar
 * through UpdateSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Control container to represent buttons container.
    /// </summary>
    public class ButtonBar : UserControl
    {
        public event EventHandler<CustomEventArgs<string>> ButtonSelected;
        public event EventHandler<CustomEventArgs<KeyValuePair<string, bool>>> ButtonVisibilityChanged;

        /// <summary>
        /// Cell size of each button; with the paddings below, the drawable area is 102-20 by 92-10
        /// pixels.
        /// </summary>
        private const Int32 ButtonWidth = 102;
        private const Int32 ButtonHeight = 92;
        private const Int32 LeftPaddind = 20;         //Btn image: 62px, binding size max: 102
        private const Int32 UpPaddind = 10;           //Btn image: 72px, binding size max: 92

        /// <summary>
        /// Number of visible buttons, used to place new buttons and to size the bar;
        /// RelocateButtons recounts it from the actual Visible flags.
        /// </summary>
        private Byte _visibleButtonCount;

        /// <summary>
        /// Maps each button key (also the PictureBox Name) to its on/off image file names;
        /// ActivateBtn looks images up here by Name.
        /// </summary>
        private Dictionary<string, BtnImages> btnImages = new Dictionary<string, BtnImages>();
        /// <summary>
        /// TabIndex of the selected button; Clear sets it to -1 so that no TabIndex matches.
        /// </summary>
        private Int32 selButtonIndex;
        private PictureBox? selectedButton;
        private IContainer components = null;
        /// <summary>
        /// This constructor is used in Visual Studio Designer.
        /// </summary>
        public ButtonBar()
        {
            InitializeComponent();
            BackColor = ControlConstants.ButtonBarColor;
        }

        /// <summary>
        /// First parameter is required. It must be unique for each button in this control. Used to differentiate buttons.
        /// </summary>
        public virtual void AddButton(String buttonType, BtnImages images, Boolean visible)
        {
            // Dictionary.Add throws on a duplicate key, so each button type can only be added once
            // until Clear.
            btnImages.Add(buttonType, images);

            if (visible) _visibleButtonCount++;

            // TabIndex is taken from the child count before the add, so it is the button's
            // position in adding order and serves as its selection identity.
            var counter = Controls.Count;
            PictureBox btn = new PictureBox();
            btn.BackColor = Color.Transparent;
            // A hidden button does not advance the count, so it shares the slot of the last
            // visible one; for the third visible button X = 102*(3-1)+50 = 254.
            btn.Location = new Point(ButtonWidth * (_visibleButtonCount - 1) + 50, 0);
            btn.Padding = new Padding(LeftPaddind, UpPaddind, 0, 0);
            btn.Size = new Size(ButtonWidth, ButtonHeight);
            btn.TabIndex = counter;
            btn.Name = buttonType.ToString();
            btn.Visible = visible;

            // Loads the off image right away, so ImagePath must already be set when buttons are
            // added.
            ActivateBtn(btn, false);

            btn.Click += new EventHandler(Button_Click);
            btn.MouseHover += new EventHandler(Button_MouseHover);
            btn.MouseLeave += new EventHandler(Button_MouseLeave);
            btn.Paint += new PaintEventHandler(Button_Paint);

            Controls.Add(btn);
        }

        private void Button_Paint(object sender, PaintEventArgs e)
        {
            // Tag holds the hover flag that Button_MouseHover and Button_MouseLeave set; any
            // non-bool Tag counts as not hovered.
            PictureBox btn = sender as PictureBox;

            // Draw a hover circle around the button
            if (((btn.Tag is bool) ? (bool)btn.Tag : false) && !(selButtonIndex == btn.TabIndex))
            {
                using (var pen = new Pen(ControlConstants.ButtonTextColor, 3))
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // The ring starts at the padding offset (20,10) and measures 102-20-2 = 80 by
                    // 92-10-2 = 80 pixels, so it fits the button cell. It is not drawn on the
                    // selected button.
                    e.Graphics.DrawEllipse(pen, LeftPaddind, UpPaddind, btn.Width - LeftPaddind - 2, btn.Height - UpPaddind - 2);
                }
            }
        }

        private void Button_MouseLeave(object sender, EventArgs e)
        {
            PictureBox btn = sender as PictureBox;
            if (null != btn)
            {
                btn.Tag = false;
                // Invalidate forces a repaint so Button_Paint drops the ring.
                btn.Invalidate();
            }
        }

        private void Button_MouseHover(object sender, EventArgs e)
        {
            PictureBox btn = sender as PictureBox;
            if (null != btn)
            {
                btn.Tag = true;
                btn.Invalidate();
            }
        }

        public virtual void SelectButton(String type)
        {
            // The key is looked up by control Name, which AddButton sets to the key.
            PictureBox btn = Controls.Find(type.ToString(), true)[0] as PictureBox;

            if (null != btn)
            {
                SelectBtn(btn);
            }
        }

        public virtual void ShowHideButton(String type, Boolean show)
        {
            PictureBox btn = Controls.Find(type.ToString(), true)[0] as PictureBox;

            if (null != btn)
            {
                btn.Visible = show;
                // The event reports the Visible value actually read back from the box after it is
                // set.
                RaiseButtonVisibilityChangedEvent(type, btn.Visible);
                RelocateButtons();
            }
            // Runs after RelocateButtons, which has just recounted _visibleButtonCount.
            UpdateSize();
        }

        private void RelocateButtons()
        {
            byte index = 0;
            // The index is advanced before the position is set, so the first visible button lands
            // at X = 102 and a hidden one takes the X of the visible button before it.
            foreach (var item in Controls)
            {
                PictureBox btn = item as PictureBox;

                if (btn.Visible)
                    index += 1;
                if (null != btn)
                {
                    btn.Location = new Point(ButtonWidth * (index), 0);
                }
            }

            _visibleButtonCount = index;
        }

        public void UpdateSize()
        {
            // Adjust the size of the ButtonBar to fit the buttons
            Size = new Size(50 + (_visibleButtonCount * (ButtonWidth + Padding.Left)), ButtonHeight + Padding.Top + Padding.Bottom);
            // Setting the minimum to the current size keeps the layout from shrinking the bar
            // below the buttons.
            this.MinimumSize = this.Size;
        }

        public void Clear()
        {
            var removed = new List<Control>();
            // References are copied first because Controls.Clear only detaches the children and
            // does not dispose them.
            foreach (Control ctrl in Controls) removed.Add(ctrl);
            Controls.Clear();
            foreach (var ctrl in removed) ctrl.Dispose();
            btnImages.Clear();
            _visibleButtonCount = 0;
            selButtonIndex = -1;
            selectedButton = null;
        }

        private void SelectBtn(PictureBox button)
        {
            // Selecting the button that is already selected does nothing, so re-clicks raise no
            // event.
            if (!(selButtonIndex == button.TabIndex))
            {
                if (selectedButton != null) ActivateBtn(selectedButton, false);
                selButtonIndex = button.TabIndex;
                selectedButton = button;
                ActivateBtn(button, true);
                RaiseButtonSelectedEvent(button.Name);
            }
        }

        /// <summary>
        /// This method sets the on or off image of the button.
        /// </summary>
        /// <param name="button"></param>
        /// <param name="activate"></param>
        private void ActivateBtn(PictureBox button, Boolean activate)
        {
            BtnImages images = null;
            // Buttons with no image entry keep their current image.
            btnImages.TryGetValue(button.Name, out images);

            if (null != images)
            {
                String imageName = images.ImageOff;

                if (activate)
                {
                    imageName = images.ImageOn;
                }
                // Every call reads a new Image from disk, at ImagePath joined with the on or off
                // file name.
                button.Image = Image.FromFile(Path.Combine(ImagePath, imageName));
            }
        }

        private void RaiseButtonSelectedEvent(string selTabType)
        {
            // The handler is copied to a local so the null check and the call use the same
            // delegate.
            var handler = ButtonSelected;
            if (handler != null)
            {
                CustomEventArgs<string> args = new CustomEventArgs<string>(selTabType);
                handler(this, args);
            }
        }

        public String ImagePath { get; set; }

        private void RaiseButtonVisibilityChangedEvent(string selTabType, Boolean visible)
        {
            if (ButtonVisibilityChanged != null)
            {
                CustomEventArgs<KeyValuePair<string, bool>> args = new CustomEventArgs<KeyValuePair<string, bool>>(new KeyValuePair<string, bool>(selTabType, visible));
                ButtonVisibilityChanged(this, args);
            }
        }

        private void Button_Click(object sender, EventArgs e)
        {
            PictureBox btn = sender as PictureBox;

            if (null != btn)
            {
                SelectBtn(btn);
            }
        }

        private void ButtonBar_Load(object sender, EventArgs e)
        {
            if (Controls.Count > 0)
            {
                for (int i = 0; i < Controls.Count; i++)
                {
                    // On load the first visible child becomes the selection. It is set directly
                    // rather than through SelectBtn, so the event fires even when its TabIndex
                    // equals the current selButtonIndex.
                    PictureBox btn = Controls[i] as PictureBox;
                    if (null != btn && btn.Visible)
                    {
                        ActivateBtn(btn, true);
                        selButtonIndex = btn.TabIndex;
                        selectedButton = btn;
                        RaiseButtonSelectedEvent(btn.Name);
                        RaiseButtonVisibilityChangedEvent(btn.Name, btn.Visible);
                        break;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The Load subscription from InitializeComponent is removed first so disposal cannot
            // trigger selection.
            Load -= new EventHandler(ButtonBar_Load);
            // Any exception while detaching and disposing the buttons is swallowed, so components
            // and the base class are still disposed.
            try
            {
                if (disposing)
                {
                    // remove the event handler first.
                    foreach (var item in Controls)
                    {
                        Control ctrl = item as Control;
                        if (ctrl is PictureBox)
                        {
                            (ctrl as PictureBox).Click -= new EventHandler(Button_Click);
                        }	// if						
                        ctrl.Dispose();
                    }	// foreach
                    Controls.Clear();
                }	// if
            }
            catch { }	// try

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// This method is required for Visual Studio Designer.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            BackColor = ControlConstants.ButtonBarColor;
            this.Margin = new Padding(0);
            Name = "ButtonBar";
            Padding = new Padding(LeftPaddind, 5, LeftPaddind, 5);
            Size = new Size(250, 83);
            Load += new EventHandler(ButtonBar_Load);
            ResumeLayout(false);
        }

        #endregion
    }
}
