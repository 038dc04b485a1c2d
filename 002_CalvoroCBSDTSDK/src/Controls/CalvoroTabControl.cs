/*
 * Lays out a row of tab buttons across the top of the control and shows the page for the selected
 * one inside MainPanel, below a painted border. AddTab creates a button, stores the page against
 * that button in Tabs and the name against its insertion index in tabNames, and selects the page
 * if no tab is active yet. A button click raises LeaveActiveTab and hides and detaches the current
 * page. SelectTab then attaches and shows the clicked page and raises ActiveTabChanged. activeBtn
 * and CurrentTab are shared by these methods and are set from the first AddTab onwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class CalvoroTabControl : UserControl
    {
        /// <summary>
        /// These are public delegate fields, not events. Both are invoked with null EventArgs:
        /// LeaveActiveTab before the old page is hidden, and ActiveTabChanged after the new page is
        /// shown.
        /// </summary>
        public EventHandler ActiveTabChanged;
        public EventHandler LeaveActiveTab;
        private RoundedButton activeBtn;
        private const int TabButtonHeight = 30;
        private const int BorderSize = 5;
        private const int PanelGap = 10;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Panel MainPanel;

        public Control CurrentTab { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Holds a boxed uint, the tabNames index of the selected tab, and stays null until the
        /// first tab is added.
        /// </summary>
        public Object SelectedTabIndex { get; private set; }

        protected Dictionary<RoundedButton, Control> Tabs = new Dictionary<RoundedButton, Control>();
        /// <summary>
        /// Keys run 0, 1, 2 in the order tabs are added, because each key is the count before
        /// insertion.
        /// </summary>
        private Dictionary<uint, string> tabNames = new Dictionary<uint, string>();

        public CalvoroTabControl()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.UpdateStyles();

            MainPanel.Location = new System.Drawing.Point(PanelGap, TabButtonHeight + PanelGap);
            MainPanel.Size = new System.Drawing.Size(this.Width - PanelGap - 10, this.Height - TabButtonHeight - PanelGap - 40);
            SizeChanged += CalvoroTabControl_SizeChanged;
        }

        public virtual void AddTab(string name, Control tab)
        {
            RoundedButton newButton = CreateTabButton(name);
            tabNames.Add((uint)tabNames.Count, name);
            newButton.Click += OnTabBtnClick;
            tab.Visible = false;
            Tabs.Add(newButton, tab);
            this.MainPanel.Controls.Add(tab);
            // Only the first added tab is selected automatically, and later pages stay hidden
            // until their button is clicked.
            if (activeBtn == null)
            {
                SelectedTabIndex = (uint)(tabNames.Count - 1);
                SelectTab(newButton, tab);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen borderPen = new Pen(new SolidBrush(ControlConstants.PanelsColor), BorderSize))
            {
                // Compute the width and height including padding
                int totalWidth = this.Width - PanelGap;
                // At the designer size of 447x339 this draws a rectangle at (5, 30) sized 437x304,
                // framing the area under the buttons.
                int totalHeight = this.Height - TabButtonHeight - BorderSize;

                // Adjust rectangle position and size dynamically
                e.Graphics.DrawRectangle(borderPen, BorderSize, TabButtonHeight, totalWidth, totalHeight);
            }

            base.OnPaint(e);
        }

        private void CalvoroTabControl_SizeChanged(object sender, EventArgs e)
        {
            // For example, a 447x339 control gives a 427x289 panel at (10, 40).
            MainPanel.Size = new System.Drawing.Size(this.Width - PanelGap - 10, this.Height - TabButtonHeight - PanelGap - 10);
        }

        protected virtual RoundedButton CreateTabButton(string name)
        {
            RoundedButton newButton = new RoundedButton(name, FontsManager.Lato11)
            {
                IndependSelection = false,
            };
            this.Controls.Add(newButton);
            int newButtonLocationX = 0;
            // This runs before AddTab puts the new button into Tabs, so only earlier buttons
            // count. Each adds its width minus 2, so neighbours overlap by 2 px, and two 80 px
            // buttons place the third at x = 156.
            foreach (var btn in Tabs.Keys)
            {
                newButtonLocationX += btn.Width - 2;
            }
            newButton.Location = new Point(newButtonLocationX, 1);
            newButton.UnselectedColor = ControlConstants.TabButtonUnselectedColor;
            newButton.SelectedColor = ControlConstants.TabButtonSelectedColor;
            newButton.MouseHoverColor = ControlConstants.TabButtonMouseOverColor;
            return newButton;


        }

        private void OnTabBtnClick(object sender, EventArgs e)
        {
            if (LeaveActiveTab != null)
            {
                LeaveActiveTab(this, null);
            }

            SuspendLayout();
            // activeBtn and CurrentTab are not null here, because a button only exists after
            // AddTab, which selects the first page.
            activeBtn.Select(false);
            CurrentTab.Visible = false;
            this.MainPanel.Controls.Remove(CurrentTab);

            activeBtn = (RoundedButton)sender;
            Control tab = null;
            Tabs.TryGetValue(activeBtn, out tab);


            if (tab != null)
            {
                // The index is found by matching the button text to the stored names, so with
                // duplicate names the first tab of that name wins. If nothing matches,
                // SelectedTabIndex keeps its old value.
                var result = tabNames.FirstOrDefault(x => x.Value == activeBtn.Text);
                if (!result.Equals(default(KeyValuePair<uint, string>)))
                {
                    SelectedTabIndex = result.Key;
                }
                SelectTab((RoundedButton)sender, tab);
            }

            ResumeLayout();
            Invalidate();
        }

        private void SelectTab(RoundedButton btn, Control tab)
        {
            activeBtn = btn;
            activeBtn.Select(true);
            CurrentTab = tab;
            this.MainPanel.Controls.Add(tab);
            tab.Visible = true;

            if (ActiveTabChanged != null)
            {
                ActiveTabChanged(this, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SizeChanged -= CalvoroTabControl_SizeChanged;
                // The loop runs over a copy because disposing a child removes it from Controls.
                // Tab buttons are unhooked from OnTabBtnClick before they are disposed.
                foreach (var element in new System.Collections.ArrayList(this.Controls))
                {
                    Control c = element as Control;
                    if (c is RoundedButton)
                        ((c as RoundedButton)).Click -= OnTabBtnClick;
                    c.Dispose();
                }
                this.Controls.Clear();
            }

            if (disposing && (components != null))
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
            // 
            // CalvoroTabControl
            // 
            this.Name = "CalvoroTabControl";
            this.Size = new System.Drawing.Size(447, 339);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
