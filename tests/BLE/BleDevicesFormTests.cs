/*
 * Drives the BLE device list window against a simulated box advertising over BLE, through the
 * shared Context switched to BLE for each test and back to OpenBus afterwards. Connection status
 * changes are queued by the event handler, so the connect step can still be checked after the
 * window has closed. The window's private controls are reached by reflection, so renaming
 * comboBox1, comboBox, flowLayoutPanel or buttonConnect breaks these tests. A separate test checks
 * the signal comparer on its own.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI;
using GlobalCommunication;
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>
    /// The BLE device list (005 BLEDevicesForm) on Context's BLE link to the
    /// simulated boxes: it fills from the scan, sorts by signal or by name, and Connect connects the
    /// chosen box and closes the list. Also the sort itself (SignalStrengthComparer).
    /// </summary>
    public sealed class BleDevicesFormTests : IDisposable
    {
        /// <summary>
        /// Device ids are the box MAC addresses as 48-bit numbers; Near, 0xC0FFEE002041, is
        /// expected back as the port string C0:FF:EE:00:20:41.
        /// </summary>
        private const ulong Near = 0xC0FFEE002041;
        private const ulong Fading = 0xC0FFEE001187;
        private readonly SimulatedBox _box = new SimulatedBox(Path.Combine(SimulatedBox.Root, "tests/BLE/Data/Box.xml"), Path.Combine(SimulatedBox.Root, "tests/BLE/Data/Box.values"), ble: true);
        private readonly Context _context = Context.Instance;
        private readonly BlockingCollection<ConnectionStatus> _states = new BlockingCollection<ConnectionStatus>();

        public BleDevicesFormTests()
        {
            _context.ConnectionStateChanged += OnState;
            _context.CommunicationType = CommunicationTypeEnum.BLE;
            _context.StartCommunication();
        }

        public void Dispose()
        {
            _context.StopCommunication();
            _context.ConnectionStateChanged -= OnState;
            _context.CommunicationType = CommunicationTypeEnum.OpenBus;
            _box.Dispose();
        }

        /// <summary>
        /// Reads the status at the moment of the event, so a later status change does not alter
        /// what was queued.
        /// </summary>
        private void OnState() => _states.Add(_context.ConnectionInfo.Status);

        [Fact]
        public void SignalStrengthComparer_PutsStrongestFirst()
        {
            var devices = new List<BLEDeviceInfo>
            {
                new BLEDeviceInfo { DeviceId = 1, Name = "B", SignalStrength = -80 },
                new BLEDeviceInfo { DeviceId = 2, Name = "C", SignalStrength = -55 },
                new BLEDeviceInfo { DeviceId = 3, Name = "A", SignalStrength = -70 }
            };
            // Strongest first: -55 (id 2), then -70 (id 3), then -80 (id 1); names play no part in
            // this order.
            Assert.Equal(new ulong[] { 2, 3, 1 }, devices.OrderBy(d => d, new SignalStrengthComparer()).Select(d => d.DeviceId));
            Assert.True(new SignalStrengthComparer().Compare(devices[0], devices[0]) == 0);
        }

        [Fact]
        public void DeviceList_FillsFromScan_SortsBySignalOrName_ConnectClosesList()
        {
            using (var owner = new Form())
            {
                var form = new BLEDevicesForm(_context, owner);
                // The scan is started before the window is shown, and each order check below polls
                // for up to 30 s.
                _context.BLEScanDevices();
                form.Show();

                // Near is the stronger box, Fading the one with the lower name.
                Assert.True(HostApp.Pump(() => Order(form).SequenceEqual(new[] { Near, Fading }), 30000), "sorted by signal");

                // The sort selector is a ComboBox kept in a field of the control held in
                // comboBox1.
                var sortBy = (ComboBox)Field(Field(form, "comboBox1"), "comboBox");
                sortBy.SelectedIndex = sortBy.Items.IndexOf("Name");
                Assert.True(HostApp.Pump(() => Order(form).SequenceEqual(new[] { Fading, Near }), 30000), "sorted by name");

                var item = Items(form).First(i => i.DeviceId == Near);
                ((Button)Field(item, "buttonConnect")).PerformClick();
                Assert.True(HostApp.Pump(() => form.IsDisposed), "closed after connect");
                Assert.True(HostApp.Pump(() => _states.Contains(ConnectionStatus.CommunicationOk)), "connected");
                Assert.Equal("C0:FF:EE:00:20:41", _context.ConnectionInfo.Port);
            }
        }

        private static IEnumerable<BLEDeviceItem> Items(BLEDevicesForm form)
        {
            return ((FlowLayoutPanel)Field(form, "flowLayoutPanel")).Controls.OfType<BLEDeviceItem>();
        }

        private static ulong[] Order(BLEDevicesForm form)
        {
            return Items(form).Select(i => i.DeviceId).ToArray();
        }

        private static object Field(object owner, string name)
        {
            // GetField gives null for a missing name, so a renamed field surfaces here as a
            // NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
