using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The platform's Bluetooth LE radio, as the BLE link uses it: it hears advertisements while
    /// scanning and connects a device, whose receive characteristic takes the link's bytes and
    /// whose notifications bring the answers. The radio comes from the assembly BleRadio beside
    /// the program (BLERadio.Load).
    /// </summary>
    public interface IBLERadio
    {
        event Action<BLEAdvertisement> AdvertisementReceived;

        void StartScan();

        void StopScan();

        /// <summary>
        /// Connects (and pairs) the device; throws IOException when it cannot be reached.
        /// </summary>
        Task<IBLEConnection> ConnectAsync(ulong address);
    }

    /// <summary>
    /// A connected device.
    /// </summary>
    public interface IBLEConnection : IDisposable
    {
        event Action<byte[]> Notified;

        void Write(byte[] data);

        /// <summary>
        /// Drops the pairing, so the next connect pairs again.
        /// </summary>
        Task UnpairAsync();
    }

    /// <summary>
    /// One advertisement the radio heard.
    /// </summary>
    public class BLEAdvertisement
    {
        public ulong Address { get; set; }
        public short Rssi { get; set; }
        public bool IsConnectable { get; set; }
        public string LocalName { get; set; }
        public ushort CompanyId { get; set; }
        public byte[] ManufacturerData { get; set; }
    }

    internal static class BLERadio
    {
        private const string RadioAssembly = "BleRadio";

        /// <summary>
        /// The first IBLERadio of the radio assembly; null when there is none.
        /// </summary>
        internal static IBLERadio Load()
        {
            try
            {
                Type type = Assembly.Load(RadioAssembly).GetTypes()
                    .FirstOrDefault(t => typeof(IBLERadio).IsAssignableFrom(t) && !t.IsAbstract);
                return type == null ? null : (IBLERadio)Activator.CreateInstance(type);
            }
            catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException || e is ReflectionTypeLoadException)
            {
                Calvoro.CB.SDT.Utils.SDTLoggerBase.Error("BLE: no radio", e);
                return null;
            }
        }
    }
}
