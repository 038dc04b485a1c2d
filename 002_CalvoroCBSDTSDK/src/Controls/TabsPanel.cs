/*
 * Shows a set of views as tabs. A ButtonBar in the bottom panel has one button per view, and the
 * main panel shows the view whose button is selected. SetTabs loads the views and button images,
 * keyed by name. A ButtonSelected event from the bar calls SelectTab, which swaps the view in,
 * raises TabChanged and updates InfoPanel. When the bar overflows the bottom panel, two arrow
 * boxes scroll it in 50-pixel steps. The XML classes at the end describe a tab collection whose
 * class names key both the tab info and the button images.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using Calvoro.CB.SDT.SDK.MVP;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class TabsPanel : UserControl
    {        
        /// <summary>
        /// ButtonBarStep is the distance the bar moves per arrow click. NotScrollingZone is how far
        /// the bar may overflow before the arrows appear.
        /// </summary>
        private const int ButtonBarStep = 50;
        private const int NotScrollingZone = 20;

        private IContainer components;
        protected Panel mainPanel;
        protected Panel bottomPanel;
        private PictureBox arrowRight;
        private PictureBox arrowLeft;

        public ButtonBar ButtonBar { get; private set; }
        public event EventHandler<CustomEventArgs<SDTView>> TabChanged;

        #region Properties
        /// <summary>
        /// Must be assigned before any tab is selected, because SelectTab and OnTabChanged use it
        /// without a null check.
        /// </summary>
        internal InfoPanel InfoPanel { get; set; }
        public SDTView CurrentTab { get; private set; }
        #endregion Properties

        /// <summary>
        /// Views are keyed by the same names as the bar's buttons, and SelectTab looks names up
        /// here.
        /// </summary>
        protected Dictionary<string, SDTView> tabControls = new Dictionary<string, SDTView>();

        #region MethodBlock
        #region Constructor
        public TabsPanel(string btnImagePath)
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            
            // InitializeComponent runs first because Initialize adds the bar to bottomPanel and
            // hooks bottomPanel's SizeChanged.
            InitializeComponent();
            Initialize(btnImagePath);
        }

        protected virtual void Initialize(string btnImagePath)
        {      
            this.ButtonBar = new ButtonBar();

            this.ButtonBar.ImagePath = btnImagePath;

            this.bottomPanel.BackColor = GlobalUI.ControlConstants.ButtonBarColor;
            this.bottomPanel.Controls.Add(this.ButtonBar);
            this.ButtonBar.ButtonSelected += new EventHandler<CustomEventArgs<string>>(ButtonBar_OnButtonSelected);
            this.ButtonBar.ButtonVisibilityChanged += new EventHandler<CustomEventArgs<KeyValuePair<string, bool>>>(ButtonBar_OnButtonVisibilityChanged);
            this.bottomPanel.SizeChanged += new EventHandler(bottomPanel_OnSizeChanged);
        }
        #endregion Constructor

        #region Gui management
        public virtual void SetTabs(Dictionary<string, SDTView> controls, Dictionary<string, BtnImages> btnImages)
        {
            // Both the view map and the bar are cleared first, so each call replaces the whole tab
            // set. A name with no entry in btnImages gets a null image set.
            tabControls.Clear();
            this.ButtonBar.Clear();

            foreach (var control in controls)
            {
                BtnImages images = null;
                btnImages.TryGetValue(control.Key, out images);
                this.ButtonBar.AddButton(control.Key, images, control.Value.IsVisibleInButtonBar);

                tabControls.Add(control.Key, control.Value);
            }

            this.ButtonBar.UpdateSize();
            
            // bottomPanel is docked to the bottom, so the parent keeps setting its width and this
            // in effect only takes the bar's height. Any size change here repositions the bar
            // through bottomPanel_OnSizeChanged.
            this.bottomPanel.Size = this.ButtonBar.Size;
        }
        #endregion Gui management

        #region Bars management
        private void ButtonBar_OnButtonSelected(object sender, CustomEventArgs<string> e)
        {
            SelectTab(e.Paremeter);
        }

        private void ButtonBar_OnButtonVisibilityChanged(object sender, CustomEventArgs<KeyValuePair<string, bool>> e)
        {
            if (CurrentTab is null)
            {
                return;
            }

            // The key is compared with the full type name of the current view, so this only
            // matches when tabs are keyed by type name. Hiding the shown tab moves the selection
            // to the first visible tab in dictionary order, and First throws if no tab is visible.
            if (CurrentTab.GetType().ToString() == e.Paremeter.Key && e.Paremeter.Value == false)
            {
                var newTab = tabControls.First(i => i.Value.IsVisibleInButtonBar == true );
                SelectTab(newTab.Key);
                this.ButtonBar.SelectButton(newTab.Key);
            }
            // The bar is resized and placed again on every visibility change, not only when the
            // shown tab is hidden.
            this.ButtonBar.UpdateSize();
            UpdateButtonBarLocation();
        }

        private void bottomPanel_OnSizeChanged(object sender, EventArgs e)
        {
            UpdateButtonBarLocation();
        }

        private void UpdateButtonBarLocation()
        {
            int w = this.bottomPanel.Width - this.ButtonBar.Width;

            int startX = 0;
            if(w > 0 )
            {
                // w / 2 is integer division, so an odd remainder is dropped: w = 51 gives startX =
                // 25.
                startX = (int)Math.Round((double)(w / 2));
            }
            // A bar wider than the panel is placed at x = 0, which also undoes any earlier
            // scrolling.
            this.ButtonBar.Location = new System.Drawing.Point(startX, 0);

            // The arrows appear only when the bar overflows by more than 20 pixels. A panel of 500
            // and a bar of 530 give 500 < 510, so they show; with a bar of 515 they stay hidden.
            if (this.bottomPanel.Width < ButtonBar.Width - NotScrollingZone)
            {
                ShowArrows(true);
            }
            else
            {
                ShowArrows(false);
            }
        }

        private void ShowArrows(bool show)
        {
            // The left arrow also needs the bar to be scrolled left already, so right after
            // UpdateButtonBarLocation sets X to 0 only the right arrow shows.
            if (ButtonBar.Location.X < 0 & show)
            {
                arrowLeft.Visible = true;
            }
            else
            {
                arrowLeft.Visible = false;
            }

            arrowRight.Visible = show;
        }
        #endregion Bars management

        #region Tabs management
        protected virtual void SelectTab(string newTabName)
        {
            SuspendLayout();

            // remove the last UserControl from panel
            this.mainPanel.Controls.Clear();

            // assign the new button selected tools and get the new panels
            SDTView newTab = tabControls[newTabName];
            newTab.Dock = DockStyle.Fill;
            CurrentTab = newTab;

            // add the new UserControl in place
            this.mainPanel.Controls.Add(newTab);

            // notify the change
            OnTabChanged(newTab);

            this.InfoPanel.ActiveTab = newTabName;
            ResumeLayout();
        }

        protected void OnTabChanged(SDTView newTab)
        {
            // When TabChanged has no subscribers, the trouble icon is not reset either.
            if (TabChanged != null)
            {
                CustomEventArgs<SDTView> e = new CustomEventArgs<SDTView>(newTab);
                TabChanged(this, e);
                this.InfoPanel.TroubleIconReset();
            }
        }
        #endregion Tabs management
        
        #region Arrows buttons
        private void arrowLeft_Click(object sender, EventArgs e)
        {
            // Each click moves the bar 50 pixels right. Once it reaches or passes x = 0, it is
            // pinned at 0 and the left arrow hides.
            if (ButtonBar.Location.X < 0)
            {
                ButtonBar.Location = new System.Drawing.Point(ButtonBar.Location.X + ButtonBarStep, ButtonBar.Location.Y);
                if (!arrowRight.Visible)
                {
                    arrowRight.Visible = true;
                }
                if (ButtonBar.Location.X >= 0)
                {
                    arrowLeft.Visible = false;
                    ButtonBar.Location = new System.Drawing.Point(0, ButtonBar.Location.Y);
                }
            }
        }

        private void arrowRight_Click(object sender, EventArgs e)
        {
            // The limit is panel width - bar width + 20. A panel of 500 and a bar of 600 give a
            // limit of -80. From 0, one click moves the bar to -50 and the next to -100, which is
            // at or past the limit. The right arrow then hides and the bar is pinned at 500 - 600
            // = -100, its right edge lined up with the panel.
            if ((this.bottomPanel.Width - ButtonBar.Width + NotScrollingZone) < ButtonBar.Location.X)
            {
                arrowRight.BorderStyle = BorderStyle.Fixed3D;
                ButtonBar.Location = new System.Drawing.Point(ButtonBar.Location.X - ButtonBarStep, ButtonBar.Location.Y);
                if (!arrowLeft.Visible)
                {
                    arrowLeft.Visible = true;
                }
                if ((this.bottomPanel.Width - ButtonBar.Width + NotScrollingZone) >= ButtonBar.Location.X)
                {
                    arrowRight.Visible = false;
                    ButtonBar.Location = new System.Drawing.Point((this.bottomPanel.Width - ButtonBar.Width), ButtonBar.Location.Y);

                }
                // The sunken border set for the move goes back to FixedSingle. MouseUp and
                // MouseLeave both clear it to None through arrowRight_MouseLeave.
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

        private void arrowRight_MouseLeave(object sender, EventArgs e)
        {
            arrowRight.BorderStyle = BorderStyle.None;
        }

        private void arrowLeft_MouseLeave(object sender, EventArgs e)
        {
            arrowLeft.BorderStyle = BorderStyle.None;
        }

        #endregion Arrows buttons

        #region Dispose
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                arrowRight.MouseLeave -= arrowRight_MouseLeave;
                arrowRight.Click -= arrowRight_Click;
                arrowRight.MouseDown -= arrowRight_MouseDown;
                // MouseUp was wired to the MouseLeave handler, so that pairing is removed here
                // too.
                arrowRight.MouseUp -= arrowRight_MouseLeave;

                arrowLeft.MouseLeave -= arrowLeft_MouseLeave;
                arrowLeft.Click -= arrowLeft_Click;
                arrowLeft.MouseDown -= arrowLeft_MouseDown;
                arrowLeft.MouseUp -= arrowLeft_MouseLeave;
                bottomPanel.SizeChanged -= bottomPanel_OnSizeChanged;
                // The loop runs over a copy because disposing a child removes it from Controls,
                // which would change the collection during the loop.
                foreach (var control in this.Controls.Cast<Control>().ToList())
                {
                    if (control is ButtonBar) 
                    {
                        (control as ButtonBar).ButtonSelected -= ButtonBar_OnButtonSelected;
                        (control as ButtonBar).ButtonVisibilityChanged -= ButtonBar_OnButtonVisibilityChanged;
                    }

                    (control as Control).Dispose();
                }
                Controls.Clear();                
            }

            if( disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }
        #endregion Dispose

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.Panel();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.arrowRight = new System.Windows.Forms.PictureBox();
            this.arrowLeft = new System.Windows.Forms.PictureBox();
            this.bottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.arrowRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.arrowLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(531, 333);
            this.mainPanel.TabIndex = 0;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.arrowRight);
            this.bottomPanel.Controls.Add(this.arrowLeft);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 33);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(531, 100);
            this.bottomPanel.TabIndex = 1;
            // 
            // arrowRight
            // 
            this.arrowRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.arrowRight.BackColor = System.Drawing.Color.Transparent;
            this.arrowRight.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.right_black_arrow;
            this.arrowRight.Location = new System.Drawing.Point(505, 74);
            this.arrowRight.Margin = new System.Windows.Forms.Padding(7);
            this.arrowRight.Name = "arrowRight";
            this.arrowRight.Padding = new System.Windows.Forms.Padding(2);
            this.arrowRight.Size = new System.Drawing.Size(26, 26);
            this.arrowRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.arrowRight.TabIndex = 3;
            this.arrowRight.TabStop = false;
            this.arrowRight.MouseLeave += new System.EventHandler(this.arrowRight_MouseLeave);
            this.arrowRight.Click += new System.EventHandler(this.arrowRight_Click);
            this.arrowRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseDown);
            this.arrowRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.arrowRight_MouseLeave);
            // 
            // arrowLeft
            // 
            this.arrowLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.arrowLeft.BackColor = System.Drawing.Color.Transparent;
            this.arrowLeft.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.left_black_arrow;
            this.arrowLeft.Location = new System.Drawing.Point(0, 74);
            this.arrowLeft.Margin = new System.Windows.Forms.Padding(7);
            this.arrowLeft.Name = "arrowLeft";
            this.arrowLeft.Padding = new System.Windows.Forms.Padding(2);
            this.arrowLeft.Size = new System.Drawing.Size(26, 26);
            this.arrowLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.arrowLeft.TabIndex = 2;
            this.arrowLeft.TabStop = false;
            this.arrowLeft.MouseLeave += new System.EventHandler(this.arrowLeft_MouseLeave);
            this.arrowLeft.Click += new System.EventHandler(this.arrowLeft_Click);
            this.arrowLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseDown);
            this.arrowLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.arrowLeft_MouseLeave);
            // 
            // TabsPanel
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.bottomPanel);
            this.Name = "TabsPanel";
            this.Size = new System.Drawing.Size(531, 433);
            this.bottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.arrowRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.arrowLeft)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion Component Designer generated code
        #endregion MethodBlock
    }

    #region Serialize Tabs
    [Serializable]
    [XmlRoot("TabCollection")]
    public class XmlTabCollection
    {
        [XmlArray("tabs"), XmlArrayItem("tab", typeof(Tab))]
        public List<Tab> Tabs { get; set; }

        [XmlElement("info")]
        public InfoImages InfoPanelImages { get; set; }

        public Dictionary<string, TabInfo> GetTabsInfo()
        {
            Dictionary<string, TabInfo> result = new Dictionary<string, TabInfo>();
            foreach (Tab tab in Tabs)
            {
                // Keys are tab class names; a duplicate ClassName makes Dictionary.Add throw
                // ArgumentException.
                result.Add(tab.ClassName, tab.Info);
            }

            return result;
        }

        public Dictionary<string, BtnImages> GetTabsBtnImages()
        {
            Dictionary<string, BtnImages> result = new Dictionary<string, BtnImages>();
            foreach (Tab tab in Tabs)
            {
                // Builds the map SetTabs takes as btnImages, keyed the same way as GetTabsInfo.
                result.Add(tab.ClassName, tab.Images);
            }

            return result;
        }

    }

    [Serializable]
    public class InfoImages
    {
        [XmlAttribute("appPicture")]
        public string AppPicture { get; set; }

        [XmlAttribute("logoPicture")]
        public string LogoPicture { get; set; }

        [XmlAttribute("deviceName")]
        public string DeviceName { get; set; }

        [XmlAttribute("devicePicture")]
        public string DevicePicture { get; set; }
    }

    [Serializable]
    public class Tab
    {
        [XmlAttribute("className")]
        public string ClassName { get; set; }

        [XmlElement("images")]
        public BtnImages Images { get; set; }

        [XmlElement("info")]
        public TabInfo Info { get; set; }
    }

    [Serializable]
    public class BtnImages
    {
        [XmlAttribute("btn")]
        public string ImageOff { get; set; }

        [XmlAttribute("activeBtn")]
        public string ImageOn { get; set; }
    }

    [Serializable]
    public class TabInfo
    {
        [XmlAttribute("troubleshootFile")]
        public string TroubleshootFile { get; set; }

        [XmlAttribute("helpFile")]
        public string HelpFileName { get; set; }

        [XmlAttribute("infoFile")]
        public string InfoFileName { get; set; }
    }
    #endregion Serialize Tabs
}
