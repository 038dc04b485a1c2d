/*
 * Keeps a list of Bluetooth LE devices reported by the context and shows it as one item control
 * plus one separator label per device in the flow panel. The context's found, updated and removed
 * events change the list under syncObj. Once the window handle exists, they also queue matching UI
 * changes with BeginInvoke, so control edits run on the form's thread in the order they were
 * queued. Devices reported before the handle exists are only stored, and the Shown handler draws
 * them. Choosing a device signs in through the parent form if needed, connects and closes the
 * form, and closing stops the scan and detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.Properties;
using LCICommunicationInterface;
using Calvoro.CB.SDT.GUI.UserControls;
using Form = System.Windows.Forms.Form;

namespace Calvoro.CB.SDT.GUI
{
    /// <summary>
    /// Form shows found Bluetooth devices.
    /// </summary>
    public partial class BLEDevicesForm : Form
    {
        /// <summary>
        /// A task that runs a BLE connect.
        /// </summary>
        /// <param name="deviceId">BLE device ID to be connected.</param>
        /// <returns>Task object contains the connect operation.</returns>
        public delegate Task ConnectDevice(ulong deviceId);

        private Context _context;
        /// <summary>
        /// Guarded by syncObj: the event handlers read and rewrite it under that lock, and the
        /// queued redraw gets a copy rather than this list.
        /// </summary>
        private List<BLEDeviceInfo> _devices = new();
        private object syncObj = new();
        /// <summary>
        /// Read only when an update re-sorts the list; changing it through the combo box doesn't
        /// reorder what is already shown.
        /// </summary>
        private DeviceSortField _sortBy = DeviceSortField.StrengthSignal;
        private Form _parentForm;
        private bool _needToAutorize;

        /// <summary>
        /// Create a new instance of <see cref="BLEDevicesForm"/>.
        /// </summary>
        /// <param name="context">Application context <see cref="Context"/>.</param>
        /// <param name="parentForm">Parent form to access UI and unified account.</param>
        public BLEDevicesForm(Context context, Form parentForm)
        {
            InitializeComponent();
            _context = context;
            _parentForm = parentForm;
            // Removed again in the FormClosed handler, so the context stops calling into the form
            // after it closes.
            _context.BLEDeviceFound += OnBLEDeviceFound;
            _context.BLEDeviceUpdated += OnBLEDeviceUpdated;
            _context.BLEDeviceRemoved += OnBLEDeviceRemoved;
        }

        private List<BLEDeviceInfo> SortDevicesBySignal()
        {
            // OrderBy is stable, so devices the comparer ranks equal keep their current order and
            // don't by themselves cause a redraw.
            return _devices.OrderBy(d => d, new SignalStrengthComparer()).ToList();
        }

        private List<BLEDeviceInfo> SortDevicesByName()
        {
            return _devices.OrderBy(d => d.Name).ToList();
        }

        private void OnBLEDeviceFound(BLEDeviceInfo bleDeviceInfo)
        {
            lock (syncObj)
            {
                // Duplicates are judged by BLEDeviceInfo's equality, not by DeviceId as in the
                // update and remove handlers.
                if (_devices.Contains(bleDeviceInfo) == true)
                {
                    return;
                }

                _devices.Add(bleDeviceInfo);
                Trace.WriteLine("OnBLEDeviceFound: Add control 'Bluetooth device info'");
                // Before the handle exists BeginInvoke can't be used; the device stays in the list
                // and the Shown handler draws it.
                if (IsHandleCreated == true)
                {
                    BeginInvoke((MethodInvoker)(() => AddControl(bleDeviceInfo)));
                }
            }
        }

        private void OnBLEDeviceUpdated(BLEDeviceInfo bleDeviceInfo)
        {
            lock (syncObj)
            {
                // Matched by DeviceId, so a new info object for a known device replaces the stored
                // one at the same index.
                BLEDeviceInfo updatedDevice = _devices.FirstOrDefault(x => x.DeviceId == bleDeviceInfo.DeviceId);

                if (updatedDevice != null)
                {
                    _devices[_devices.FindIndex(x => x.DeviceId == bleDeviceInfo.DeviceId)] = bleDeviceInfo;
                    // The queued UpdateInfo call captures this variable, so it receives the fresh
                    // info, not the replaced entry.
                    updatedDevice = bleDeviceInfo;
                    if (IsHandleCreated == true)
                    {
                        BeginInvoke((MethodInvoker)(() => UpdateInfo(updatedDevice)));
                    }
                }
                else
                {
                    _devices.Add(bleDeviceInfo);
                    Trace.WriteLine("OnBLEDeviceUpdated: Add control 'Bluetooth device info'");
                    if (IsHandleCreated == true)
                    {
                        BeginInvoke((MethodInvoker)(() => AddControl(bleDeviceInfo)));
                    }
                }

                // Shallow copy of the order before sorting, compared with the sorted list to tell
                // whether the visible order must change.
                List<BLEDeviceInfo> devicesOrig = _devices.Cast<BLEDeviceInfo>().ToList();
                if (_sortBy == DeviceSortField.Name)
                {
                    _devices = SortDevicesByName();
                }
                else 
                {
                    _devices = SortDevicesBySignal();
                }

                // For example, with stored order A, B, if B's new signal makes the comparer rank
                // it before A, sorting gives B, A and this is true; a value change that keeps A, B
                // leaves it false and no redraw is queued.
                bool IsChanged = !devicesOrig.SequenceEqual(_devices);

                if (IsHandleCreated == true && IsChanged)
                {
                    // A copy, so the queued redraw doesn't read _devices while another event
                    // rewrites it. Because it is queued after any AddControl from this same call,
                    // a new device's control already exists when the redraw runs.
                    List<BLEDeviceInfo> devicesSnapshot = _devices.ToList();
                    BeginInvoke((MethodInvoker)(() => RedrawControls(devicesSnapshot)));
                }                
            }
        }
        /// <summary>
        /// Redraw <see cref="BLEDeviceItem"/> controls.
        /// </summary>
        /// <param name="devices">List of <see cref="BLEDeviceInfo"/>.</param>
        private void RedrawControls(List<BLEDeviceInfo> devices)
        {
            // With only one device there is nothing to reorder.
            if (devices.Count() == 1)
            {
                return;
            }

            List<BLEDeviceItem> addedBLEDeviceItemControls = new();
            foreach (var control in flowLayoutPanel.Controls)
            {
                if (control is BLEDeviceItem)
                {
                    addedBLEDeviceItemControls.Add(control as BLEDeviceItem);
                }
            }

            flowLayoutPanel.SuspendLayout();
            // Clearing also drops the old separators; each kept item gets a fresh separator below
            // it, tagged with its DeviceId for RemoveControl.
            flowLayoutPanel.Controls.Clear();

            foreach (var device in devices)
            {
                // Devices with no control yet are skipped, and controls whose device isn't in the
                // list are not re-added.
                BLEDeviceItem deviceControl = addedBLEDeviceItemControls.OfType<BLEDeviceItem>().FirstOrDefault(x => x.DeviceId == device.DeviceId);
                if (deviceControl != null )
                {
                    flowLayoutPanel.Controls.Add(deviceControl);

                    Label separator = new Label();
                    separator.AutoSize = false;
                    separator.Tag = device.DeviceId;
                    separator.Height = 2;
                    separator.Width = flowLayoutPanel.ClientSize.Width;
                    separator.BorderStyle = BorderStyle.Fixed3D;
                    flowLayoutPanel.Controls.Add(separator);
                }
            }
            flowLayoutPanel.ResumeLayout();
        }

        private void OnBLEDeviceRemoved(BLEDeviceInfo bleDeviceInfo)
        {
            lock (syncObj)
            {
                if (_devices == null || _devices.Count == 0)
                {
                    return;
                }

                BLEDeviceInfo updatedDevice = _devices.FirstOrDefault(x => x.DeviceId == bleDeviceInfo.DeviceId);
                if (updatedDevice != null)
                {
                    if (IsHandleCreated == true)
                    {
                        // Panel removal goes by DeviceId on the UI thread, while the list removal
                        // below uses BLEDeviceInfo equality.
                        BeginInvoke((MethodInvoker)(() => RemoveControl(updatedDevice.DeviceId)));
                    }
                }
                _devices.Remove(bleDeviceInfo);
            }

        }

        /// <summary>
        /// Add a new <see cref="BLEDeviceItem"/> control.
        /// </summary>
        /// <param name="device">Bluetooth device info.</param>
        public void AddControl(BLEDeviceInfo device)
        {
            // Monitor locks are re-entrant, so the Shown handler can call this while it already
            // holds syncObj.
            lock (syncObj)
            {
                // A device found after the handle was created but before the Shown handler ran is
                // drawn by that handler and again by its own queued call.
                if (flowLayoutPanel.Controls.OfType<BLEDeviceItem>().Any(x => x.DeviceId == device.DeviceId))
                {
                    return;
                }

                // ConnectDeviceMethod is handed to each item, which is how choosing a device
                // reaches the connect path.
                BLEDeviceItem bleDeviceItem = new(ConnectDeviceMethod)
                {
                    Name = $"Device{_devices.Count}",
                    DeviceId = device.DeviceId,
                    DeviceName = device.Name,
                    SignalStrength = device.SignalStrength,
                    Width = flowLayoutPanel.ClientSize.Width,
                    SWNumber = device.SWNumber,
                    MacAddress = device.MacAddress,
                    OemId = device.OemId,
                    IsConnectable = device.IsConnectable
                };

                flowLayoutPanel.Controls.Add(bleDeviceItem);

                // RemoveControl finds this separator by its Tag, so the Tag must be the DeviceId.
                Label separator = new Label();
                separator.AutoSize = false;
                separator.Tag = device.DeviceId;
                separator.Height = 2;
                separator.Width = flowLayoutPanel.ClientSize.Width;
                separator.BorderStyle = BorderStyle.Fixed3D;
                flowLayoutPanel.Controls.Add(separator);
            }
        }

        /// <summary>
        /// Remove a <see cref="BLEDeviceItem"/> control.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        public void RemoveControl(ulong deviceId)
        {
            var parent = Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
            var child = parent.Controls.OfType<BLEDeviceItem>().FirstOrDefault(x => x.DeviceId == deviceId);

            if (child != null)
            {
                flowLayoutPanel.Controls.Remove(child);
                // Casting Tag to ulong relies on every Label in the panel being a separator made
                // by AddControl or RedrawControls.
                var separator = parent.Controls.OfType<Label>().FirstOrDefault(x => (ulong)x.Tag == deviceId);
                if (separator != null)
                {
                    flowLayoutPanel.Controls.Remove(separator);
                }
            }
        }

        private void UpdateInfo(BLEDeviceInfo device)
        {
            FlowLayoutPanel parent = Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
            BLEDeviceItem updatedDevice = parent.Controls.OfType<BLEDeviceItem>().FirstOrDefault(x => x.DeviceId == device.DeviceId);

            if (updatedDevice != null)
            {
                updatedDevice.SignalStrength = device.SignalStrength;
                updatedDevice.SWNumber = device.SWNumber;
                updatedDevice.MacAddress = device.MacAddress;
                // SystemStatus is set only here, not at creation, and DeviceName is set only at
                // creation.
                updatedDevice.SystemStatus = device.SystemStatus;
                updatedDevice.OemId = device.OemId;
                updatedDevice.IsConnectable = device.IsConnectable;
            }
            else
            {
                // An update can arrive for a device whose control isn't drawn yet, for example one
                // stored before the Shown handler ran; it is added instead.
                AddControl(device);
            }
        }

        private async Task ConnectDeviceMethod(ulong deviceId)
        {
            // Without a parent form no connection is attempted, but the form still closes.
            if (_parentForm != null)
            {
                // Sign-in is checked only when the parent is the Main form; any other parent
                // connects straight away.
                Main parentForm = _parentForm as Main;

                if (parentForm != null)
                {
                    if (await parentForm.IsOneConnectSignedIn() == false)
                    {
                        await parentForm.SignInOneConnect();
                    }
                }
                await _context.ConnectBLEDevice(deviceId);
            }
            Close();
        }

        private void BLEDevicesForm_Resize(object sender, EventArgs e)
        {
            // Items and separators are sized once at creation, so each one is stretched to the new
            // client width here.
            this.flowLayoutPanel.Width = this.ClientSize.Width;
            foreach (Control control in flowLayoutPanel.Controls)
            {
                control.Width = flowLayoutPanel.ClientSize.Width;
            }
        }

        private void BLEDevicesForm_Shown(object sender, EventArgs e)
        {
            lock (syncObj)
            {
                // Draws only when the panel is empty, so devices already added by queued calls
                // aren't drawn twice; this first pass sorts by signal strength whatever _sortBy
                // holds.
                if (flowLayoutPanel.Controls.Count == 0 && _devices.Count > 0)
                {
                    flowLayoutPanel.Controls.Clear();
                    List<BLEDeviceInfo> sortedList = SortDevicesBySignal();
                    foreach (BLEDeviceInfo device in sortedList) 
                    {
                        AddControl(device);
                    }
                    return; 
                }
            }
        }

        private void BLEDevicesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the scan and detaches from the context's events so no further device events
            // reach the closed form.
            _context.BLEStopScan();
            _context.BLEDeviceFound -= OnBLEDeviceFound;
            _context.BLEDeviceUpdated -= OnBLEDeviceUpdated;
            _context.BLEDeviceRemoved -= OnBLEDeviceRemoved;
            _devices.Clear();
        }

        private void comboBox1_SelectedValueChanged(object sender, EventArgs e)
        {
            // Any text other than Name, including a null result when the sender isn't a
            // BorderFlatComboBox, selects signal strength.
            string selectedValue = (sender as BorderFlatComboBox)?.Text;
            if (selectedValue == "Name")
            {
                _sortBy = DeviceSortField.Name;
                return;
            }
            _sortBy = DeviceSortField.StrengthSignal;
        }
    }
}
