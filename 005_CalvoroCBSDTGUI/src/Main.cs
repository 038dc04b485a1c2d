using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GlobalCommunication;
using LCICommunicationInterface.Authorization;

namespace Calvoro.CB.SDT.GUI
{
    /// <summary>
    /// The main window: the menu strip, the side menu with one item per configured device, the
    /// tabs of the selected device and the status line of the link. Context raises its events on
    /// the link's threads, so they are handled here through BeginInvoke.
    /// </summary>
    public partial class Main : Form
    {
        private const string LauncherFileName = "Calvoro.CB.SDT.AppLauncher.exe";

        private readonly Context _context = Context.Instance;
        private readonly string[] _args;

        public Main(string[] args)
        {
            InitializeComponent();
            _args = args;
            menu.TabControl = tabMenu;
        }

        private string OneConnectEnvironment => _context.Options.OneConnectEnvironment?.Value;

        /// <summary>
        /// ApplicationPath comes first, since every other path is derived from it. Context keeps
        /// the link state and the status text only while someone listens, so both events are
        /// subscribed before the link starts.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            _context.ApplicationPath = Application.StartupPath;

            // An archive handed over by the launcher is unpacked before anything is read from the
            // application folder.
            string unzip = _args.FirstOrDefault(a => a.StartsWith("/unzip=", StringComparison.OrdinalIgnoreCase));
            if (unzip != null)
            {
                try
                {
                    ZipHelper.ImportCalvoroSDTZipArchive(unzip.Substring("/unzip=".Length).Trim('"'), _context.ApplicationPath);
                }
                catch (Exception ex)
                {
                    ShowError("Import zip archive", ex);
                }
            }

            if (File.Exists(_context.OptionsFilename))
            {
                _context.Options = Options.LoadFromXmlDocument(_context.OptionsFilename);
            }
            _context.GetOptions();
            _context.WorkOffline = _context.Options.WorkOffline.Value;

            _context.ConnectionStateChanged += Context_ConnectionStateChanged;
            _context.StatusMsgChanged += Context_StatusMsgChanged;
            menu.Context = _context;
            _context.StartCommunication();

            string configuration = _context.Options.Configuration.Value;
            if (_context.Options.LoadConfigurationAtStartup.Value && !string.IsNullOrEmpty(configuration))
            {
                try
                {
                    _context.Configuration = Configuration.LoadFromXmlDocument(Path.Combine(_context.ConfigurationPath, configuration), _context.DevicePath);
                }
                catch (Exception ex)
                {
                    ShowError("Open configuration", ex);
                }
            }

            ShowStatus();

            if (_context.CommunicationType == CommunicationTypeEnum.BLE)
            {
                // The device list opens once the window is shown.
                BeginInvoke(new MethodInvoker(ShowBLEDevices));
            }
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            _context.ConnectionStateChanged -= Context_ConnectionStateChanged;
            _context.StatusMsgChanged -= Context_StatusMsgChanged;

            if (_context.Options.IsDirty)
            {
                Options.SaveToXmlDocument(_context.Options, _context.OptionsFilename);
            }

            menu.ClearConfiguration();
            _context.DisposeAsync();
        }

        #region Link state

        private void Context_ConnectionStateChanged()
        {
            // The state is read on the raising thread, since a later change replaces
            // ConnectionInfo before the UI thread gets to it.
            ConnectionStatus? status = _context.ConnectionInfo?.Status;
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new Action<ConnectionStatus?>(OnConnectionStateChanged), status);
            }
        }

        private void Context_StatusMsgChanged()
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(ShowStatus));
            }
        }

        /// <summary>
        /// An LCI link (cable, BLE) that is up is authorized as the options say; remote access,
        /// once it reaches the cloud, only through OneConnect. Once authorized (OpenBus: connected;
        /// remote access: logged in), the configuration is set again: its views are made anew (a menu
        /// rebuild disposes the view shown, also the one Context raises when OpenBus connects), the
        /// menu is rebuilt, loads the register maps into this link and reads the vitals.
        /// </summary>
        private async void OnConnectionStateChanged(ConnectionStatus? status)
        {
            ShowStatus();

            switch (status)
            {
                case ConnectionStatus.CommunicationOk:
                    await Authorize();
                    break;

                case ConnectionStatus.ConnectingToCoCloud:
                    await SignInOneConnect();
                    break;

                case ConnectionStatus.Connected:
                case ConnectionStatus.CommutationRefreshAuthorization:
                case ConnectionStatus.WaitingForAccesLevel2:
                case ConnectionStatus.Logged_In:
                    if (_context.Configuration != null)
                    {
                        _context.Configuration = _context.Configuration;
                    }
                    break;
            }
        }

        private async Task Authorize()
        {
            if (_context.IsLocalAuthorization)
            {
                _context.AuthorizeLocal();
                return;
            }

            await SignInOneConnect();
        }

        private void ShowStatus()
        {
            tsslStatus.Text = $"{_context.CommunicationType}: {_context.ConnectionInfo?.Status} {_context.StatusMsg}";
        }

        #endregion

        #region OneConnect

        /// <summary>
        /// Local authorization needs no OneConnect account, so it counts as signed in.
        /// </summary>
        public async Task<bool> IsOneConnectSignedIn()
        {
            if (_context.IsLocalAuthorization)
            {
                return true;
            }

            try
            {
                return await OneConnectAuthorizationService.IsSignInAsync(OneConnectEnvironment);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Signs in to OneConnect and hands the id token to the link.
        /// </summary>
        public async Task SignInOneConnect()
        {
            try
            {
                string idToken = await OneConnectAuthorizationService.SignInAsync(OneConnectEnvironment);
                Context.UserEmail = await OneConnectAuthorizationService.GetAuthorizedUser();
                await _context.AuthorizeOneConnect(idToken);
            }
            catch (Exception ex)
            {
                ShowError("OneConnect sign-in", ex);
            }
        }

        #endregion

        #region Communication

        /// <summary>
        /// Also called by the side menu when the selected view needs the other link.
        /// </summary>
        public void ChangeCommunicationType(CommunicationTypeEnum type, bool isLocalAuthorization, bool allFTDICables)
        {
            _context.IsLocalAuthorization = _context.Options.IsLocalAuthorization.Value = isLocalAuthorization;
            _context.AllFTDICables = _context.Options.AllFTDICables.Value = allFTDICables;
            _context.ChangeCommunicationType(type);
            ShowStatus();

            if (type == CommunicationTypeEnum.BLE)
            {
                ShowBLEDevices();
            }
        }

        private void ShowBLEDevices()
        {
            using (var form = new BLEDevicesForm(_context, this))
            {
                _context.BLEScanDevices();
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Stores the settings of the local authorization dialog, switches to local authorization
        /// and authorizes the link with them.
        /// </summary>
        internal void AuthorizeLocal(string pemFileName, uint keyNumber, byte accessLevel)
        {
            _context.Options.FullPEMFileName.Value = pemFileName;
            _context.Options.LocalAuthorizationKeyNumber.Value = keyNumber.ToString();
            _context.Options.LocalAuthorizationAccessLevel.Value = accessLevel.ToString();
            _context.Options.IsLocalAuthorization.Value = true;
            _context.Options.IsDirty = true;
            _context.GetOptions();
            _context.AuthorizeLocal();
        }

        private void tsmiCommunication_DropDownOpening(object sender, EventArgs e)
        {
            foreach (var item in new[] { tsmiOpenBus, tsmiCable, tsmiBLE, tsmiRemoteAccess })
            {
                item.Checked = (CommunicationTypeEnum)item.Tag == _context.CommunicationType;
            }
            tsmiAutoDetect.Checked = _context.AutoDetect;
            tsmiWorkOffline.Checked = _context.WorkOffline;
            tsmiBLEDevices.Enabled = _context.CommunicationType == CommunicationTypeEnum.BLE;
            tsmiRemoteAccessCode.Enabled = _context.CommunicationType == CommunicationTypeEnum.RemoteAccess;
            FillPorts();
        }

        private void tsmiCommunicationType_Click(object sender, EventArgs e)
        {
            ChangeCommunicationType((CommunicationTypeEnum)((ToolStripMenuItem)sender).Tag, _context.IsLocalAuthorization, _context.AllFTDICables);
        }

        /// <summary>
        /// The ports the link found (OpenBus, cable); choosing one connects it, e.g. when several
        /// cables answered.
        /// </summary>
        private void FillPorts()
        {
            tsmiPort.DropDownItems.Clear();
            foreach (var port in _context.GetPortnameList())
            {
                var item = new ToolStripMenuItem($"{port.Key} ({port.Value})") { Tag = port.Key, Checked = port.Key == _context.ConnectionInfo?.Port };
                item.Click += (s, a) => _context.SelectPort((string)((ToolStripMenuItem)s).Tag);
                tsmiPort.DropDownItems.Add(item);
            }
        }

        private void tsmiAutoDetect_Click(object sender, EventArgs e)
        {
            _context.AutoDetect = tsmiAutoDetect.Checked;
        }

        private void tsmiWorkOffline_Click(object sender, EventArgs e)
        {
            _context.WorkOffline = tsmiWorkOffline.Checked;
        }

        private void tsmiLocalAuthorization_Click(object sender, EventArgs e)
        {
            using (var form = new LocalAuthSettingsForm())
            {
                form.InitValues(_context.FullPEMFileName, _context.LocalAuthorizationKeyNumber, _context.LocalAuthorizationAccessLevel);
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    AuthorizeLocal(form.PEMFileName, form.KeyNumber, form.AccessLevel);
                }
            }
        }

        private void tsmiBLEDevices_Click(object sender, EventArgs e)
        {
            ShowBLEDevices();
        }

        /// <summary>
        /// The code is read to the partner, who enters it in the app; the link is then connected.
        /// </summary>
        private async void tsmiRemoteAccessCode_Click(object sender, EventArgs e)
        {
            RemoteAccessInfo info = await _context.GenerateRemoteAccessCode();
            if (info == null || string.IsNullOrEmpty(info.AccessCode))
            {
                MessageBox.Show(this, "No access code was received. Sign in to OneConnect first.", "Remote access", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (MessageBox.Show(this, $"Access code: {info.AccessCode}\n\nConnect to the remote device?", "Remote access", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
            {
                _context.ConnectToRemoteDevice();
            }
        }

        #endregion

        #region File

        /// <summary>
        /// The file name is kept in the options, so the configuration is loaded again at the next
        /// start.
        /// </summary>
        internal void OpenConfiguration(string fileName)
        {
            _context.Configuration = Configuration.LoadFromXmlDocument(fileName, _context.DevicePath);
            _context.Options.Configuration.Value = Path.GetFileName(fileName);
            _context.Options.IsDirty = true;
        }

        internal void ExportZip(string fileName)
        {
            ZipHelper.ExportCalvoroSDTZipArvhive(fileName, _context.Configuration, _context.ConfigurationPath, _context.DevicePath);
        }

        private void tsmiOpenConfiguration_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { InitialDirectory = _context.ConfigurationPath, Filter = "Configurations (*.xml)|*.xml" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    OpenConfiguration(dialog.FileName);
                }
                catch (Exception ex)
                {
                    ShowError("Open configuration", ex);
                }
            }
        }

        private void tsmiSaveConfiguration_Click(object sender, EventArgs e)
        {
            if (_context.Configuration == null)
            {
                return;
            }
            using (var dialog = new SaveFileDialog { InitialDirectory = _context.ConfigurationPath, FileName = _context.Configuration.Name + ".xml", Filter = "Configurations (*.xml)|*.xml" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Configuration.SaveToXmlDocument(_context.Configuration, dialog.FileName);
                }
            }
        }

        /// <summary>
        /// The archive is unpacked by the next instance before it loads anything: the launcher
        /// waits for this one to end and starts the program again with /unzip=.
        /// </summary>
        private void tsmiImportZip_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = ZipHelper.Filter, DefaultExt = ZipHelper.DefaultExtension })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                Process.Start(Path.Combine(Application.StartupPath, LauncherFileName), $"/pid={Process.GetCurrentProcess().Id} /unzip=\"{dialog.FileName}\"");
                Close();
            }
        }

        private void tsmiExportZip_Click(object sender, EventArgs e)
        {
            if (_context.Configuration == null)
            {
                return;
            }
            using (var dialog = new SaveFileDialog { Filter = ZipHelper.Filter, DefaultExt = ZipHelper.DefaultExtension, FileName = _context.Configuration.Name + "." + ZipHelper.DefaultExtension })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    ExportZip(dialog.FileName);
                }
                catch (Exception ex)
                {
                    ShowError("Export zip archive", ex);
                }
            }
        }

        private void tsmiPdfReport_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Filter = PdfHelper.Filter, DefaultExt = PdfHelper.DefaultExtension })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK && !PdfHelper.GenerateReport(dialog.FileName, _context.ActiveTabPage, string.Empty))
                {
                    MessageBox.Show(this, "No report was written. Select a view and a file that is not in use.", "PDF report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        #endregion

        private void tsmiHelp_Click(object sender, EventArgs e)
        {
            try
            {
                _context.ActiveTabPage?.ShowHelp();
            }
            catch (Exception ex)
            {
                ShowError("Help", ex);
            }
        }

        private void ShowError(string caption, Exception ex)
        {
            MessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
