/*
 * Shows one SDTView at a time, filling the main panel, while a ButtonBar in the bottom panel
 * chooses among views keyed by name. SetTabs loads the views and button images. A button press
 * goes through SelectTab, which swaps the main panel's contents, raises TabChanged and records the
 * active name on InfoPanel. When the bar is wider than the bottom panel, two arrow picture boxes
 * scroll it sideways. Its position is recomputed when the bottom panel resizes or a button's
 * visibility changes. InfoPanel must be set before any tab is selected, since SelectTab writes to
 * it.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.SDK.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class TabsPanel : UserControl
    {
        /// <summary>
        /// Pixels the button bar moves per arrow click.
        /// </summary>
        private const int ButtonBarStep = 50;
        /// <summary>
        /// Arrows appear only when the bar is more than this many pixels wider than the panel, and
        /// right scrolling stops within this margin of the bar's end.
        /// </summary>
        private const int NotScrollingZone = 20; // zona lotmeasca in care nu mai scrolam
        protected Panel mainPanel;
        protected Panel bottomPanel;
        private PictureBox arrowRight;
        private PictureBox arrowLeft;
        private System.ComponentModel.IContainer components = null;

        public ButtonBar ButtonBar { get; private set; }


        public event EventHandler<CustomEventArgs<SDTView>> TabChanged;

        internal InfoPanel InfoPanel { get; set; }
        public SDTView CurrentTab { get; private set; }

        #region CTOR

        /// <summary>
        /// Initialize is virtual and runs from this constructor, so an override executes before any
        /// derived constructor body.
        /// </summary>
        public TabsPanel(string btnImagePath)
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();

            Initialize(btnImagePath);
        }

        #endregion

        #region CTOR FUCTIONS

        protected virtual void Initialize(string btnImagePath)
        {
            ButtonBar = new ButtonBar();
            ButtonBar.ImagePath = btnImagePath;
            bottomPanel.BackColor = ControlConstants.ButtonBarColor;
            bottomPanel.Controls.Add(ButtonBar);

            ButtonBar.ButtonSelected += new EventHandler<CustomEventArgs<string>>(ButtonBar_OnButtonSelected);
            ButtonBar.ButtonVisibilityChanged += new EventHandler<CustomEventArgs<KeyValuePair<string, bool>>>(ButtonBar_OnButtonVisibilityChanged);
            bottomPanel.SizeChanged += new EventHandler(bottomPanel_OnSizeChanged);
        }
        protected Dictionary<string, SDTView> tabControls = new Dictionary<string, SDTView>();
        /// <summary>
        /// Both collections are rebuilt from scratch. A view without an entry in btnImages gets a
        /// null image set. Setting the bottom panel's size raises SizeChanged when the size
        /// differs, which repositions the bar.
        /// </summary>
        public virtual void SetTabs(Dictionary<string, SDTView> controls, Dictionary<string, BtnImages> btnImages)
        {
            tabControls.Clear();
            ButtonBar.Clear();

            foreach (KeyValuePair<string, SDTView> c in controls)
            {
               BtnImages btns = null;
                btnImages.TryGetValue(c.Key, out btns);
                ButtonBar.AddButton(c.Key, btns, c.Value.IsVisibleInButtonBar);
                tabControls.Add(c.Key, c.Value);
            }

            ButtonBar.UpdateSize();
            bottomPanel.Size = ButtonBar.Size;
        }

        #endregion

        #region EVENTS

        private void ButtonBar_OnButtonSelected(object sender, CustomEventArgs<string> e)
        {
            SelectTab(e.Paremeter);
        }

        private void ButtonBar_OnButtonVisibilityChanged(object sender, CustomEventArgs<KeyValuePair<string, bool>> e)
        {
            // Test null because the CurrentTab can be null when the application starts.
            if (this.CurrentTab == null) return;

            // Keys are compared against the view's full runtime type name. If the shown tab's
            // button was just hidden, the first visible entry the dictionary enumerates is
            // selected instead. First throws if no view is visible.
            if (CurrentTab.GetType().ToString() == e.Paremeter.Key && e.Paremeter.Value == false)
            {
                var firstTab = tabControls.First(i => i.Value.IsVisibleInButtonBar == true);
                SelectTab(firstTab.Key);
                // Selecting the tab does not highlight its button, so the bar is told separately.
                this.ButtonBar.SelectButton(firstTab.Key);
            }

            ButtonBar.UpdateSize();

            UpdateButtonBarLocation();
        }

        private void bottomPanel_OnSizeChanged(object sender, EventArgs e)
        {
            UpdateButtonBarLocation();
        }

        /// <summary>
        /// Positions the buttons on the screen and shows or hides the arrows.
        /// </summary>
        private void UpdateButtonBarLocation()
        {
            // mutarea buttonBar in centru
            int botPanelecenter = bottomPanel.Width - ButtonBar.Width;
            // A bar narrower than the panel is centered; otherwise it is pinned at x = 0. A
            // 400-pixel bar in a 531-pixel panel gets x = 131 / 2 = 65.
            int bnrLocX = 0;
            if (botPanelecenter > 0)
            {
                bnrLocX = (int)Math.Round((double)(botPanelecenter / 2));
            }
            ButtonBar.Location = new Point(bnrLocX, 0);

            // determin extremitatile + afisarea sagetilor
            if (bottomPanel.Width < (ButtonBar.Width - NotScrollingZone))
            {
                ShowArrows(true);
            }
            else ShowArrows(false);
        }

        private void ShowArrows(bool show)
        {
            // The left arrow shows only while the bar is scrolled left; the right arrow simply
            // follows show.
            if (ButtonBar.Location.X < 0 & show)
                arrowLeft.Visible = true;
            else
                arrowLeft.Visible = false;

            arrowRight.Visible = show;
        }

        #endregion

        #region VIEW LAYOUT + EVENT

        /// <summary>
        /// Controls.Clear detaches the previous view without disposing it, so the views in
        /// tabControls can be shown again. An unknown name throws KeyNotFoundException. CurrentTab
        /// is set before TabChanged fires, so handlers already see the new view.
        /// </summary>
        protected virtual void SelectTab(string newTabName)
        {
            SuspendLayout();
            mainPanel.Controls.Clear();

            SDTView view = tabControls[newTabName];

            view.Dock = DockStyle.Fill;

            CurrentTab = view;
            mainPanel.Controls.Add(view);
            OnTabChanged(view);
            // Save in InfoPanel the current tab view.
            InfoPanel.ActiveTab = newTabName;
            ResumeLayout();
        }

        protected void OnTabChanged(SDTView newTab)
        {
            if (TabChanged != null)
            {
                CustomEventArgs<SDTView> e = new CustomEventArgs<SDTView>(newTab);
                TabChanged(this, e);
                // The trouble icon is reset only when TabChanged has subscribers.
                this.InfoPanel.TroubleIconReset();
            }

        }

        #endregion

        #region ARROW ACTIONS

        /// <summary>
        /// Each click moves the bar 50 pixels right until its left edge reaches 0. From x = -120,
        /// clicks give -70, then -20, then 30, which is clamped to 0 and hides the left arrow.
        /// </summary>
        private void arrowLeft_Click(object sender, EventArgs e)
        {
            if (ButtonBar.Location.X < 0)
            {
                ButtonBar.Location = new Point(ButtonBar.Location.X + ButtonBarStep, ButtonBar.Location.Y);

                if (arrowRight.Visible == false)
                    arrowRight.Visible = true;

                if (ButtonBar.Location.X >= 0)  //max is 0
                {
                    arrowLeft.Visible = false;
                    ButtonBar.Location = new Point(0, ButtonBar.Location.Y);
                }
            }
        }

        /// <summary>
        /// The limit is panelWidth - barWidth + 20. With a 531-pixel panel and a 700-pixel bar the
        /// limit is -149: clicks go 0 to -50, -100, -150. The last click passes the limit, so the
        /// bar snaps to -169 (its end flush with the panel) and the right arrow hides.
        /// </summary>
        private void arrowRight_Click(object sender, EventArgs e)
        {
            if ((bottomPanel.Width - ButtonBar.Width + NotScrollingZone) < ButtonBar.Location.X)
            {
                arrowRight.BorderStyle = BorderStyle.Fixed3D;
                ButtonBar.Location = new Point(ButtonBar.Location.X - ButtonBarStep, ButtonBar.Location.Y);

                if (arrowLeft.Visible == false)
                    arrowLeft.Visible = true;

                if ((bottomPanel.Width - ButtonBar.Width + NotScrollingZone) >= ButtonBar.Location.X)
                {
                    arrowRight.Visible = false;
                    ButtonBar.Location = new Point(bottomPanel.Width - ButtonBar.Width, ButtonBar.Location.Y);
                }

                arrowRight.BorderStyle = BorderStyle.FixedSingle;
            }
        }

        private void arrowLeft_MouseDown(object sender, MouseEventArgs e)
        {
            arrowLeft.BorderStyle = BorderStyle.Fixed3D;
        }

        private void arrowRight_MouseDown(object sender, MouseEventArgs e)
        {
            arrowRight.BorderStyle = BorderStyle.Fixed3D;
        }

        /// <summary>
        /// MouseUp is also wired to this handler, so releasing the button restores the flat look
        /// set on MouseDown.
        /// </summary>
        private void arrowRight_MouseLeave(object sender, EventArgs e)
        {
            arrowRight.BorderStyle = BorderStyle.None;
        }

        private void arrowLeft_MouseLeave(object sender, EventArgs e)
        {
            arrowLeft.BorderStyle = BorderStyle.None;
        }

        #endregion


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                arrowRight.MouseLeave -= new System.EventHandler(this.arrowRight_MouseLeave);
                arrowRight.Click -= new System.EventHandler(this.arrowRight_Click);
                arrowRight.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseDown);
                arrowRight.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseLeave);
                arrowLeft.MouseLeave -= new System.EventHandler(this.arrowLeft_MouseLeave);
                arrowLeft.Click -= new System.EventHandler(this.arrowLeft_Click);
                arrowLeft.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseDown);
                arrowLeft.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseLeave);
                bottomPanel.SizeChanged -= new EventHandler(bottomPanel_OnSizeChanged);

                // The loop works on a copied list, because disposing a child removes it from
                // Controls during enumeration.
                foreach (Control c in base.Controls.Cast<Control>().ToList())
                {
                    if (c as ButtonBar != null)
                    {
                        (c as ButtonBar).ButtonSelected -= new EventHandler<CustomEventArgs<string>>(ButtonBar_OnButtonSelected);
                        (c as ButtonBar).ButtonVisibilityChanged -= new EventHandler<CustomEventArgs<KeyValuePair<string, bool>>>(ButtonBar_OnButtonVisibilityChanged);
                    }
                    c.Dispose();
                }

                base.Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The arrows are anchored to the bottom corners of the bottom panel, so they follow its
        /// resizing.
        /// </summary>
        private void InitializeComponent()
        {
            mainPanel = new Panel();
            bottomPanel = new Panel();
            arrowRight = new PictureBox();
            arrowLeft = new PictureBox();
            bottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(arrowRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(arrowLeft)).BeginInit();
            SuspendLayout();
            // 
            // mainPanel
            // 
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new Point(0, 0);
            mainPanel.Name = "mainPanel";
            mainPanel.Size = new Size(531, 333);
            mainPanel.TabIndex = 0;
            // 
            // bottomPanel
            // 
            bottomPanel.Controls.Add(arrowRight);
            bottomPanel.Controls.Add(arrowLeft);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 33);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(531, 100);
            bottomPanel.TabIndex = 1;
            // 
            // arrowRight
            // 
            arrowRight.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            arrowRight.BackColor = Color.Transparent;
            arrowRight.Image = Resources.right_black_arrow;
            arrowRight.Location = new Point(505, 74);
            arrowRight.Margin = new Padding(7);
            arrowRight.Name = "arrowRight";
            arrowRight.Padding = new Padding(2);
            arrowRight.Size = new Size(26, 26);
            arrowRight.SizeMode = PictureBoxSizeMode.Zoom;
            arrowRight.TabIndex = 3;
            arrowRight.TabStop = false;
            arrowRight.MouseLeave += new System.EventHandler(this.arrowRight_MouseLeave);
            arrowRight.Click += new System.EventHandler(this.arrowRight_Click);
            arrowRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseDown);
            arrowRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseLeave);
            // 
            // arrowLeft
            // 
            arrowLeft.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            arrowLeft.BackColor = Color.Transparent;
            arrowLeft.Image = Resources.left_black_arrow;
            arrowLeft.Location = new Point(0, 74);
            arrowLeft.Margin = new Padding(7);
            arrowLeft.Name = "arrowLeft";
            arrowLeft.Padding = new Padding(2);
            arrowLeft.Size = new Size(26, 26);
            arrowLeft.SizeMode = PictureBoxSizeMode.Zoom;
            arrowLeft.TabIndex = 2;
            arrowLeft.TabStop = false;
            arrowLeft.MouseLeave += new System.EventHandler(this.arrowLeft_MouseLeave);
            arrowLeft.Click += new System.EventHandler(this.arrowLeft_Click);
            arrowLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseDown);
            arrowLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseLeave);
            // 
            // TabsPanel
            // 
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(mainPanel);
            Controls.Add(bottomPanel);
            Name = "TabsPanel";
            Size = new Size(531, 433);
            bottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(arrowRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(arrowLeft)).EndInit();
            ResumeLayout(false);
        }
    }
}
