using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The BLE link to a control box, in place of the cable for LCIService: the host writes the LCI
    /// frames to the box's receive characteristic, and the box's answers come back as
    /// notifications, each carrying a piece of a frame. LCIService reads them byte by byte, as from
    /// the serial port.
    /// </summary>
    internal class BLELinkService : LCICabelService
    {
        private readonly BlockingCollection<byte> _received = new BlockingCollection<byte>();
        private IBLEConnection _device;

        /// <summary>
        /// Connects (and pairs) the box; throws IOException when it cannot be reached.
        /// </summary>
        internal async Task ConnectDeviceAsync(IBLERadio radio, ulong deviceId)
        {
            await DisconnectDeviceAsync(false).ConfigureAwait(false);
            IBLEConnection device = await radio.ConnectAsync(deviceId).ConfigureAwait(false);
            device.Notified += OnNotified;
            _device = device;
        }

        /// <summary>
        /// Closes the link; with unpair the pairing is dropped too, so the next connect pairs again.
        /// </summary>
        internal async Task DisconnectDeviceAsync(bool unpair)
        {
            IBLEConnection device = _device;
            _device = null;
            if (device == null)
            {
                return;
            }
            device.Notified -= OnNotified;
            if (unpair)
            {
                await device.UnpairAsync().ConfigureAwait(false);
            }
            device.Dispose();
        }

        internal override bool IsOpen => _device != null;

        /// <summary>
        /// Drops what is still waiting (a late answer to an earlier request), then writes.
        /// </summary>
        internal override void Write(byte[] data)
        {
            while (_received.TryTake(out _))
            {
            }
            IBLEConnection device = _device;
            if (device == null)
            {
                throw new InvalidOperationException("BLE device not connected");
            }
            device.Write(data);
        }

        internal override int ReadByte(int timeoutMs)
        {
            return _received.TryTake(out byte b, Math.Max(1, timeoutMs)) ? b : -1;
        }

        private void OnNotified(byte[] data)
        {
            foreach (byte b in data)
            {
                _received.Add(b);
            }
        }
    }
}
