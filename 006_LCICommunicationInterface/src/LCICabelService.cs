using System;
using System.IO;
using System.IO.Ports;
using Calvoro.CB.SDT.Utils;

namespace LCICommunicationInterface
{
    public enum ChipsetType
    {
        Antarus
    }

    /// <summary>
    /// The serial link of the LCI cable (8N1 at the LCIBaudrate setting, no handshake). The byte
    /// members are virtual so another link can carry the same frames.
    /// </summary>
    public class LCICabelService
    {
        private SerialPort _port;

        /// <summary>
        /// Opens the port. A port that cannot be opened is logged and left closed, so the next
        /// request gets no answer instead of an exception.
        /// </summary>
        public void ConnectPort(string portName, ChipsetType chipset)
        {
            DisconnectPort();
            var port = new SerialPort(portName, Properties.Settings.Default.LCIBaudrate, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None,
                WriteTimeout = 1000
            };
            try
            {
                port.Open();
                _port = port;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                SDTLoggerBase.Error($"LCICabelService: cannot open {portName} ({chipset})", e);
            }
        }

        public void DisconnectPort()
        {
            if (_port != null)
            {
                try
                {
                    _port.Close();
                }
                catch (IOException)
                {
                }
                _port = null;
            }
        }

        internal virtual bool IsOpen => _port != null && _port.IsOpen;

        /// <summary>
        /// The open port. Disconnect may close it from another thread while a request (the refresh
        /// timer's) is under way; a closed port throws InvalidOperationException, as SerialPort does.
        /// </summary>
        private SerialPort Port => _port ?? throw new InvalidOperationException("The LCI port is closed.");

        /// <summary>
        /// Drops whatever is still waiting (a late answer to an earlier request), then writes.
        /// </summary>
        internal virtual void Write(byte[] data)
        {
            SerialPort port = Port;
            port.DiscardInBuffer();
            port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Returns the next byte, or -1 when none arrives within timeoutMs.
        /// </summary>
        internal virtual int ReadByte(int timeoutMs)
        {
            SerialPort port = Port;
            port.ReadTimeout = Math.Max(1, timeoutMs);
            try
            {
                return port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }
    }
}
