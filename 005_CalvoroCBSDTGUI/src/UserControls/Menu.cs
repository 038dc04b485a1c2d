/*
 * Builds the device menu from the business context's configuration and sends the selected device's
 * views into the attached tab control. Setting Context subscribes to configuration and bus-state
 * changes. A configuration change rebuilds one MenuItem per device in tlpMenu. Clicking an item
 * refills TabControl with that device's views and makes the selected page the context's active
 * page. Handlers called off the UI thread are re-posted with BeginInvoke before they touch
 * controls. TabControl must be assigned before a menu item is clicked, because the click and
 * selection handlers use it without a null check.
 */
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Trace = Calvoro.CB.SDT.Utils.Trace;

namespace Calvoro.CB.SDT.GUI.UserControls
{
    public sealed partial class Menu : UserControl
    {
        private MenuItem _selectedMenuItem;
        private Business.Context _context;

        internal string DeviceName { get; set; }

        /// <summary>
        /// The setter rejects null and moves the ConfigurationChanged subscription from the
        /// previous context to the new one, so only the current context drives rebuilds.
        /// </summary>
        public Business.Context Context
        {
            get { return _context; }
            set
            {

                if (value is null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (_context is not null)
                {
                    _context.ConfigurationChanged -= value_ConfigurationChanged;
                }

                _context = value;
                _context.ConfigurationChanged += value_ConfigurationChanged;
                CalvoroAsyncConnectionInterface.OpenbusStateChanged += connectionChanged;
            }
        }

        /// <summary>
        /// These three read through _context, so they throw until Context has been set.
        /// </summary>
        public GlobalCommunication.CommunicationTypeEnum CommunicationType { get { return _context.CommunicationType; } }
        public bool IsLocalAuthorization { get { return _context.IsLocalAuthorization; } }
        public bool AuthorizationNotsupported { get { return _context.AuthorizationNotsupported; } }
        public static string UserName { get; internal set; }

        public Menu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the last bus state seen. A notification whose state equals it is dropped before it
        /// reaches the UI thread.
        /// </summary>
        private OpenbusConnectionInfo currentState = null;

        /// <summary>
        /// Off the UI thread, a change is forwarded only when the state differs and the new state
        /// is BUS_ASSIGNED_POWERED. On the UI thread, every menu item is asked to re-read its
        /// vitals.
        /// </summary>
        private void connectionChanged(OpenbusConnectionInfo info)
        {
            if (InvokeRequired)
            {

                if (!Disposing && (currentState == null || currentState.State != info.State))
                {
                    if (info.State == OpenbusConnectionStatus.BUS_ASSIGNED_POWERED)
                    {
                        BeginInvoke(new ConnectionChangedDelegate(connectionChanged), info);

                    }
                    // The state is recorded even when nothing is posted. A move to another state
                    // and back to BUS_ASSIGNED_POWERED therefore posts again, while a repeated
                    // BUS_ASSIGNED_POWERED does not.
                    currentState = info;
                }
                return;
            }
            // Failures while refreshing are swallowed, and the finally block still records the
            // state, so the next notification is compared against it.
            try
            {
                foreach (Control control in tlpMenu.Controls)
                {
                    if (control is MenuItem item)
                    {
                        item.InvalidateVitals();
                    }
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                currentState = info;
            }
        }

        private delegate void ConfigurationChangedDelegate(Business.ConfigurationEventArgs configurationEventArgs);
        private delegate void ConnectionChangedDelegate(Calvoro.CBIB.Public.Data.OpenbusConnectionInfo info);

        /// <summary>
        /// Runs when the context gets a new configuration. It subscribes to that configuration's
        /// Edited event and rebuilds the menu right away with empty event arguments.
        /// </summary>
        private void value_ConfigurationChanged()
        {
            Trace.WriteInfo(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            _context.Configuration.Edited += Configuration_ConfigurationEdited;
            Configuration_ConfigurationEdited(new Business.ConfigurationEventArgs(null, null, null));
        }

        /// <summary>
        /// Rebuilds the menu on the UI thread by clearing all pages and items, then adding one
        /// MenuItem per configured device. With exactly one device, selected is true and that item
        /// is created preselected; with two or more, none is. An exception stops the rebuild where
        /// it is and is swallowed.
        /// </summary>
        private void Configuration_ConfigurationEdited(Business.ConfigurationEventArgs configurationEventArgs)
        {
            if (InvokeRequired)
            {
                if (!Disposing)
                {
                    BeginInvoke(new ConfigurationChangedDelegate(Configuration_ConfigurationEdited), configurationEventArgs);
                }
                return;
            }

            try
            {
                Trace.WriteInfo(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                Clear();

                bool selected = false;
                if (_context.Configuration != null && _context.Configuration.Devices != null)
                {
                    selected = (_context.Configuration.Devices.Length == 1);
                    Business.Context.ClearConfiguration();
                    foreach (Business.ConfigurationDevice device in _context.Configuration.Devices)
                    {
                        AddMenuItem(new MenuItem(device, true, _context.DevicePath, selected), selected);
                    }
                }
            }
            catch
            {
            }
        }

        public void ClearConfiguration()
        {
            Clear();

            GlobalCommunication.DataCommunication.UpdateStatusMsg("Idle");
        }

        /// <summary>
        /// The active page is released from the context first. Then each page's view is torn down
        /// and the pages are removed. Last, the menu items are unhooked and cleared.
        /// </summary>
        private void Clear()
        {
            if (_activeTabPage is not null)
            {
                _activeTabPage.ActiveView = false;
                _activeTabPage.ViewPrimarySecondaryChanged -= _context.BaseTabPage_PrimarySecondaryChanged;
                _activeTabPage = null;
                _context.ActiveTabPage = _activeTabPage;
            }

            if (TabControl is not null)
            {
                foreach (TabPage item in TabControl.TabPages)
                {
                    // Only the first control of each page is treated as its view, matching
                    // menuItem_MenuItemClicked, which adds one view per page.
                    if (item.Controls.Count > 0)
                    {
                        ((BaseTabPage.BaseTabPage)item.Controls[0]).Teardown();
                    }
                }
                // The selection handler is unhooked before clearing, because it indexes TabPages
                // by SelectedIndex.
                TabControl.SelectedIndexChanged -= TabControl_SelectedIndexChanged;
                TabControl.TabPages.Clear();
            }

            if (tlpMenu is not null)
            {
                // Every control in tlpMenu is expected to be a MenuItem, since AddMenuItem is
                // where items are added.
                foreach (MenuItem item in tlpMenu.Controls)
                {
                    item.MenuItemClicked -= menuItem_MenuItemClicked;
                    item.Clear();
                }

                tlpMenu.Controls.Clear();
            }

            this._selectedMenuItem = null;
        }

        private void AddMenuItem(MenuItem menuItem, bool selected)
        {
            menuItem.MenuItemClicked += menuItem_MenuItemClicked;
            tlpMenu.Controls.Add(menuItem);
        }

        /// <summary>
        /// Clicking a different item deselects the old one and rebuilds the tabs; clicking the
        /// current item again does nothing.
        /// </summary>
        private void menuItem_MenuItemClicked(MenuItem menuItem)
        {
            if (_selectedMenuItem != null && !_selectedMenuItem.Equals(menuItem))
                _selectedMenuItem.Selected = false;

            if (_selectedMenuItem != null && _selectedMenuItem.Equals(menuItem))
                return;

            TabControl.SelectedIndexChanged -= TabControl_SelectedIndexChanged;
            TabControl.TabPages.Clear();

            foreach (ConfigurationDeviceView item in menuItem.ConfigurationDevice.Views)
            {
                string name = item.Name;
                bool hide = false;

                // A device with a single view hides the tab strip. The tab is named after the view
                // when the view name contains CMD; otherwise it takes DeviceName, or the view name
                // when DeviceName is null. For example, one view named Main with DeviceName X
                // gives a hidden tab named X.
                if (menuItem.ConfigurationDevice.Views.Length == 1)
                {
                    if (item.Name.Contains("CMD"))
                    {
                        name = item.Name;
                    }
                    else
                    {
                        name = DeviceName ?? item.Name;
                    }

                    hide = true;
                }

                TabControl.HideTabs = hide;
                // The page's key and text are both set to name, and the page is fetched back by
                // that key, so each view of a device needs a distinct name to get its own page.
                TabControl.TabPages.Add(name, name);
                var page = TabControl.TabPages[name];
                item.Tab.DeviceDisplayName = name;
                page.Controls.Add(item.Tab);
            }

            // _selectedMenuItem is set before the handler call below, so InvalidateVitals reaches
            // the newly selected item. Calling the handler directly activates the first page
            // without waiting for a selection event.
            _selectedMenuItem = menuItem;
            TabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;
            TabControl_SelectedIndexChanged(null, null);

            // When the configuration lacks support for the current transport, the user is offered
            // a switch through the Main form two parents up, and Cancel keeps the current type.
            // Missing LCi support moves to IB30; missing Openbus support moves to LCI, passing on
            // the context's authorization and cable flags.
            if (CommunicationType != GlobalCommunication.CommunicationTypeEnum.IB30 && !_context.Configuration.SupportLCI && MessageBox.Show("Selected view doesn't support LCi™ communication. Communication will be changed to IB30 (Extended Openbus™).", "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
            {
                // Switch to IB30
                (Parent.Parent as Main).ChangeCommunicationType(GlobalCommunication.CommunicationTypeEnum.IB30, false, false);
            }

            if (CommunicationType == GlobalCommunication.CommunicationTypeEnum.IB30 && !_context.Configuration.SupportOpenbus && MessageBox.Show("Selected view doesn't support IB30 (Extended Openbus™) communication. Communication will be changed to Wired LCi™.", "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
            {
                // Switch to LCi
                (Parent.Parent as Main).ChangeCommunicationType(GlobalCommunication.CommunicationTypeEnum.LCI, _context.IsLocalAuthorization, _context.AllFTDICables);
            }
        }

        private BaseTabPage.BaseTabPage _activeTabPage;

        /// <summary>
        /// Hands the active-view role to the selected page. The previous page is deactivated and
        /// unsubscribed, and the new view gets the menu's communication and authorization settings
        /// before ActiveView is set. The context's ActiveTabPage and the primary/secondary
        /// subscription follow it, and a page with no controls leaves no active page.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_activeTabPage is not null)
            {
                _activeTabPage.ActiveView = false;
                _activeTabPage.ViewPrimarySecondaryChanged -= _context.BaseTabPage_PrimarySecondaryChanged;
            }

            if (TabControl.TabPages[TabControl.SelectedIndex].Controls.Count == 0)
            {
                _activeTabPage = null;
            }
            else
            {
                _activeTabPage = (BaseTabPage.BaseTabPage)TabControl.TabPages[TabControl.SelectedIndex].Controls[0];
                _activeTabPage.CommunicationType = CommunicationType;
                _activeTabPage.IsLocalAuthorization = IsLocalAuthorization;
                _activeTabPage.AuthorizationNotSupported = AuthorizationNotsupported;
                _activeTabPage.ActiveView = true;
            }
            _context.ActiveTabPage = _activeTabPage;
            if (_context.ActiveTabPage != null)
            {
                _context.ActiveTabPage.ViewPrimarySecondaryChanged += _context.BaseTabPage_PrimarySecondaryChanged;
            }
            // Vitals reach only the active page, so they are read again for the page just shown.
            _selectedMenuItem?.InvalidateVitals();
        }
    }
}
