/*
 * Shows one Bluetooth device as a list row with its name, SW number, MAC address, signal-strength
 * icon and status icons. Each property setter updates its label, icon or button at once. The
 * Connect button calls the delegate given to the constructor with this row's DeviceId, so the
 * owner must set DeviceId before the user can connect.
 */
using LCICommunicationInterface;

namespace Calvoro.CB.SDT.GUI
{
    public partial class BLEDeviceItem : UserControl
    {
        ulong _deviceId = 0;
        int _oemId = 0;
        BLEDevicesForm.ConnectDevice? _connectDevice;
        string? _swNumber;
        SystemStatusFlags _systemStatus;
        string? _macAddress;
        bool _isConnectable;
        readonly string[] Strength = { "Strong", "Good", "Fair", "Week", "Very Week" };
        readonly string[] Status = { "Ready", "System Error", "OnMains" };
        public BLEDeviceItem(BLEDevicesForm.ConnectDevice connectDevice)
        {
            InitializeComponent();
            _connectDevice = connectDevice;
        }
        public ulong DeviceId { get => _deviceId; set => _deviceId = value; }
        public string DeviceName { get => labelName.Text; set => labelName.Text = value; }
        public short SignalStrength
        {
            set
            {
                // Picks one of five icons by threshold, checked from strongest down; for example
                // -80 fails -65 and -75 but passes -85, so signal_strangth3 is shown.
                if (value >= -65)
                    signalBox.Image = Properties.Resources.signal_strangth5;
                else if (value >= -75)
                    signalBox.Image = Properties.Resources.signal_strangth4;
                else if (value >= -85)
                    signalBox.Image = Properties.Resources.signal_strangth3;
                else if (value >= -99)
                    signalBox.Image = Properties.Resources.signal_strangth2;
                else
                    signalBox.Image = Properties.Resources.signal_strangth1;
            }
        }

        public SystemStatusFlags SystemStatus
        {
            set
            {
                // An unchanged value skips the redraw. Because _systemStatus starts at its
                // default, assigning that same default as the first value leaves all four boxes
                // without images.
                if (_systemStatus == value)
                    return;
                _systemStatus = value;
                // All boxes are cleared first so icons from the previous flags don't stay on
                // screen.
                statusBox1.Image = null;
                statusBox2.Image = null;
                statusBox3.Image = null;
                statusBox4.Image = null;
                // When ONMAINS is set, the error, service and cleaning icons are not shown, and
                // statusBox2 shows the OK icon in the slot the service icon would use.
                if ((value & SystemStatusFlags.ONMAINS) == SystemStatusFlags.ONMAINS)
                {
                    statusBox2.Image = Properties.Resources.ic_status_ok;
                }
                else
                {
                    if ((value & SystemStatusFlags.BLE_SYSTEM_ERROR) == SystemStatusFlags.BLE_SYSTEM_ERROR)
                        statusBox1.Image = Properties.Resources.ic_status_system_error;
                    if ((value & SystemStatusFlags.SERVICE_MODE) == SystemStatusFlags.SERVICE_MODE)
                        statusBox2.Image = Properties.Resources.ic_status_service;
                    if ((value & SystemStatusFlags.CLEAN_MODE) == SystemStatusFlags.CLEAN_MODE)
                        statusBox3.Image = Properties.Resources.ic_status_cleaning;
                }
                // statusBox4 is decided apart from the other flags and always gets one of these
                // two images.
                if ((value & SystemStatusFlags.MODE_CHARGING) == SystemStatusFlags.MODE_CHARGING)
                {
                    statusBox4.Image = Properties.Resources.ic_status_on_mains;

                }
                else
                {
                    statusBox4.Image = Properties.Resources.ic_status_on_battery;
                }
            }
        }
        public int OemId { get => _oemId; set => _oemId = value; }

        public string? SWNumber { get => _swNumber; set { _swNumber = value; labelInfo.Text = "SW no.: " + value; } }
        public string? MacAddress { get => _macAddress; set { _macAddress = value; labelInfo2.Text = "Mac address: " + value; } }
        /// <summary>
        /// The Connect button's enabled state follows this flag.
        /// </summary>
        public bool IsConnectable { get => _isConnectable; set { _isConnectable = value; buttonConnect.Enabled = value; } }
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            _connectDevice?.Invoke(DeviceId);
        }
    }
}
