using Calvoro.CB.SDT.Business;
using GlobalCommunication;

namespace Calvoro.Tests
{
    /// <summary>
    /// Context.AutoDetect scans the Extended OpenBus id registers that
    /// Devices/AutoScan/ExtendedOpenbusOptions.xml names (UInt8 reads) and merges the Default.xml of what answers into
    /// the configuration. The LCI cable does not read UInt8 registers, so the id register values are handed to
    /// Context as a link hands on its data.
    /// </summary>
    public sealed class AutoDetectTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();
        private readonly Context _context = Context.Instance;

        public void Dispose()
        {
            _context.AutoDetect = false;
            _context.Configuration = null;
            _app.Dispose();
        }

        [Fact]
        public void AutoDetect_MergesTheFoundBoxIntoTheConfiguration()
        {
            _context.ApplicationPath = _app.Dir;
            _context.CommunicationType = CommunicationTypeEnum.Cable;
            _context.Configuration = null;
            Assert.Equal(2, _context.ExtendedOpenbusOptions.Items.Length);

            _context.AutoDetect = true;
            Assert.True(_context.AutoDetect);
            // Device 4 answers 0 (nothing there), device 5 answers its id; a key outside the scan is ignored.
            Context.DataInterface_DataReady(new Dictionary<string, ulong> { ["device#4.register#0"] = 0, ["device#5.register#0"] = 0x42, ["device#9.register#0"] = 7 });
            // The same box again is not added twice.
            Context.DataInterface_DataReady(new Dictionary<string, ulong> { ["device#5.register#0"] = 0x42 });

            var configuration = _context.Configuration;
            Assert.NotNull(configuration);
            Assert.True(configuration.IsDirty);
            Assert.True(configuration.SupportOpenbus);
            var device = Assert.Single(configuration.Devices);
            Assert.Equal("AutoScan", device.Name);
            Assert.Equal("device#5", device.DisplayName);
            Assert.Equal("Default", Assert.Single(device.Views).Name);

            // Stopped, later data changes nothing.
            _context.AutoDetect = false;
            Context.DataInterface_DataReady(new Dictionary<string, ulong> { ["device#6.register#0"] = 0x42 });
            Assert.Single(_context.Configuration.Devices);
        }
    }
}
