/*
 * Builds a tabbed container: each added page gets a RoundedButton in a strip along the top edge,
 * and the pages live inside an auto-scrolling MainPanel below that strip. A button click hides and
 * detaches the current page, looks up the clicked button's page in Tabs, resolves its index by
 * matching the button text against tabNames, and shows the new page through SelectTab.
 * LeaveActiveTab is raised before the switch and ActiveTabChanged after it. The first page added
 * is selected automatically; later pages stay hidden until their button is clicked.
 */
using Calvoro.CB.SDT.SDK.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class CalvoroTabControl : UserControl
    {
        /// <summary>
        /// These are public delegate fields rather than events, and both are invoked with this
        /// control as sender and null event args.
        /// </summary>
        public EventHandler ActiveTabChanged;
        public EventHandler LeaveActiveTab;

        /// <summary>
        /// Button of the visible page. It stays null until the first AddTab, which is how AddTab
        /// decides whether to auto-select.
        /// </summary>
        private RoundedButton activeBtn;
        private const int TabButtonHeight = 30;
        private const int BorderSize = 5;
        private const int PanelGap = 10;

        /// <summary>
        /// Maps each strip button to the page it shows; the clicked button is the lookup key.
        /// </summary>
        protected Dictionary<RoundedButton, Control> Tabs = new Dictionary<RoundedButton, Control>();
        
        /// <summary>
        /// Maps insertion index to tab name, with keys 0, 1, 2... taken from the count at add time;
        /// names are not checked for uniqueness.
        /// </summary>
        private Dictionary<uint, string> tabNames = new Dictionary<uint, string>();

        protected Panel MainPanel;

        public Control CurrentTab { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Holds a boxed uint taken from the tabNames keys, so callers must unbox it to uint.
        /// </summary>
        public object SelectedTabIndex { get; private set; }

        private IContainer components = null;

        public CalvoroTabControl()
        {
            InitializeComponent();
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            // Places the panel 10 px from the left and 40 px from the top, just below the 30 px
            // button strip; with the designer size 447x339 the panel becomes 427x259.
            MainPanel.Location = new Point(PanelGap, TabButtonHeight + PanelGap);
            MainPanel.Size = new Size(Width - (PanelGap * 2), Height - TabButtonHeight - (TabButtonHeight + PanelGap * 2));

            SizeChanged += CalvoroTabControl_SizeChanged;
        }                  

        /// <summary>
        /// The page is hidden and parented to MainPanel at once. Only when no page is active yet
        /// does it become the selection, with SelectedTabIndex set to its new index (0 for the
        /// first page).
        /// </summary>
        public virtual void AddTab(string name, Control tab)
        {
            RoundedButton button = CreateTabButton(name);
            tabNames.Add((uint)tabNames.Count, name);
            button.Click += OnTabBtnClick;
            tab.Visible = false;

            Tabs.Add(button, tab);
            MainPanel.Controls.Add(tab);
            if (activeBtn == null)
            {
                SelectedTabIndex = (uint)(tabNames.Count - 1);
                SelectTab(button, tab);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {

            // Draws a 5 px frame in the panel color starting at (5, 30), directly under the tab
            // strip; for a 447x339 control the rectangle is 437 wide and 304 tall.
            using (Pen borderPen = new Pen(new SolidBrush(GlobalUI.ControlConstants.PanelsColor), BorderSize))
            {
                e.Graphics.DrawRectangle(borderPen, BorderSize, TabButtonHeight, Width - PanelGap, Height - TabButtonHeight - BorderSize);
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Keeps MainPanel's location and sizes it to the control minus 20 px horizontally and 50
        /// px vertically, e.g. 500x400 gives 480x350.
        /// </summary>
        private void CalvoroTabControl_SizeChanged(object sender, EventArgs e)
        {
            MainPanel.Size = new Size(Width - (PanelGap * 2), Height - TabButtonHeight - (PanelGap * 2));
        }

        /// <summary>
        /// Buttons are parented to this control itself, not to MainPanel, so they sit outside the
        /// page area.
        /// </summary>
        protected virtual RoundedButton CreateTabButton(string name)
        {
            RoundedButton button = new RoundedButton(name, GlobalUI.FontsManager.Lato11);
            button.IndependSelection = false;
            Controls.Add(button);

            // Each new button starts where the earlier ones end, less 2 px per button, so
            // neighbours overlap by 2 px: two existing 100 px buttons put the third at x = 196.
            int width = 0;
            foreach (RoundedButton btn in Tabs.Keys)
            {
                width += btn.Width - 2;
            }
            button.Location = new Point(width, 1);
            button.UnselectedColor = GlobalUI.ControlConstants.TabButtonUnselectedColor;
            button.SelectedColor = GlobalUI.ControlConstants.TabButtonSelectedColor;
            button.MouseHoverColor = GlobalUI.ControlConstants.TabButtonMouseOverColor;
            return button;
        }

        private void OnTabBtnClick(object sender, EventArgs e)
        {
            // Raised before any state changes, so handlers still see the old CurrentTab and
            // SelectedTabIndex.
            LeaveActiveTab?.Invoke(this, null);

            // Layout is suspended while the old page is deselected, hidden and detached; SelectTab
            // re-adds the chosen page, even when the same button is clicked again.
            SuspendLayout();
            activeBtn.Select(false);
            CurrentTab.Visible = false;
            MainPanel.Controls.Remove(CurrentTab);

            activeBtn = sender as RoundedButton;
            Control tab = null;
            Tabs.TryGetValue(activeBtn, out tab);

            if (tab != null)
            {
                // The index is found by button text, so with duplicate names the first matching
                // index wins; a default pair means no match and leaves SelectedTabIndex unchanged.
                var elem = tabNames.FirstOrDefault(x => x.Value == activeBtn.Text);
                if (!elem.Equals(default(KeyValuePair<uint, string>)))
                    SelectedTabIndex = elem.Key;
                SelectTab(sender as RoundedButton, tab);
            }
            ResumeLayout();
            Invalidate();
        }

        /// <summary>
        /// Updates the button, CurrentTab and MainPanel first and only then raises
        /// ActiveTabChanged, so handlers see the new page.
        /// </summary>
        private void SelectTab(RoundedButton btn, Control tab)
        {
            activeBtn = btn;
            activeBtn.Select(true);
            CurrentTab = tab;
            MainPanel.Controls.Add(tab);
            tab.Visible = true;
            ActiveTabChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Detaches the size and click handlers, then disposes every direct child, which includes
        /// MainPanel and the tab buttons.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SizeChanged -= CalvoroTabControl_SizeChanged;
                foreach (Control control in Controls)
                {
                    Control cnt = control as Control;
                    if (cnt is RoundedButton)
                    {
                        (cnt as RoundedButton).Click -= OnTabBtnClick;
                    }
                    cnt.Dispose();
                }
                Controls.Clear();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.MainPanel.AutoScroll = true;
            this.MainPanel.Location = new System.Drawing.Point(14, 20);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(408, 283);
            this.MainPanel.TabIndex = 1;
            this.Controls.Add(this.MainPanel);
            this.Name = "CalvoroTabControl";
            this.Size = new System.Drawing.Size(447, 339);
            this.ResumeLayout(false);
        }
    }
}
