using System.Globalization;
using System.IO.Ports;
using GlobalCommunication;

namespace LCICommunicationInterface
{
    public static partial class LCIConnectionInterface
    {
        private const int ProbeTimeout = 300;

        /// <summary>
        /// Fills _availablePorts with the serial ports whose device answers the LCI version
        /// request. With allFtdi every listed port is offered, answering or not.
        /// </summary>
        private static void DiscoverPorts(bool allFtdi)
        {
            _availablePorts.Clear();
            foreach (string port in SerialPort.GetPortNames().Distinct().OrderBy(p => p))
            {
                string version = ProbePort(port);
                if (version != null || allFtdi)
                {
                    _availablePorts[port] = new PortInfo { Port = port, Id = version != null ? "LCI " + version : port };
                }
            }
        }

        /// <summary>
        /// The version a port's device answers, or null.
        /// </summary>
        private static string ProbePort(string port)
        {
            var cabel = new LCICabelService();
            try
            {
                cabel.ConnectPort(port, ChipsetType.Antarus);
                string version = new LCIService(cabel, LCIProtocol.GATEWAY_NID, LCIProtocol.GATEWAY_NAD, ProbeTimeout, 0).ReadVersion().Result;
                return double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number >= 0 ? version : null;
            }
            finally
            {
                cabel.DisconnectPort();
            }
        }
    }
}
