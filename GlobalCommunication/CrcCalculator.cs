namespace GlobalCommunication
{
    /// <summary>
    /// The checksum of the control box command protocol (Commands.RequestCRC / OldCommands.RequestCRC),
    /// defined here once for the program and the simulated box: CRC-16/CCITT-FALSE (polynomial 0x1021,
    /// start value 0xFFFF, no reflection, no final XOR) over 10 bytes, the command (2 bytes) followed by
    /// the first and the second argument (4 bytes each), every value most significant byte first.
    /// Example: command 0x0501, arguments 35 and 4 give 0x6E88.
    /// </summary>
    public static class CrcCalculator
    {
        public static uint CalculateExtendedCrc2(ushort command, uint arg1, uint arg2)
        {
            byte[] data =
            {
                (byte)(command >> 8), (byte)command,
                (byte)(arg1 >> 24), (byte)(arg1 >> 16), (byte)(arg1 >> 8), (byte)arg1,
                (byte)(arg2 >> 24), (byte)(arg2 >> 16), (byte)(arg2 >> 8), (byte)arg2
            };

            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
