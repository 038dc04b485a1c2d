/*
 * Checks the LCI frame code offline. UdsResponse turns received byte frames into a status, a
 * parameter id and a value, and LCIDataWriter turns a named parameter and a value into a request
 * frame. That frame is compared with one built by LCIProtocol.Frame. The writer reads its
 * parameter definitions from Box.xml and sends through an LCIService over RecordingCable.
 * RecordingCable keeps the last frame written and queues a matching write acknowledgement for the
 * service to read back.
 */
using LCICommunicationInterface;

namespace Calvoro.Tests
{
    /// <summary>UdsResponse decoding and LCIDataWriter encoding, without a box.</summary>
    public class LciFrameTests
    {
        /// <summary>
        /// Byte 4 is the UDS positive read response 0x62 and byte 6 the parameter id. The value
        /// bytes after it read big-endian: 1, 2 gives 258, and AB CD EF gives 0xABCDEF.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 1, 6, 0x20, 5, 0x62, 0, 1, 7 }, LCIService.UDSDataType.UINT_8, 7UL)]
        [InlineData(new byte[] { 1, 7, 0x20, 5, 0x62, 0, 2, 1, 2 }, LCIService.UDSDataType.UINT_16, 258UL)]
        [InlineData(new byte[] { 1, 9, 0x20, 5, 0x62, 0, 3, 0x12, 0x34, 0x56, 0x78 }, LCIService.UDSDataType.UINT_32, 0x12345678UL)]
        [InlineData(new byte[] { 1, 8, 0x20, 5, 0x62, 0, 4, 0xAB, 0xCD, 0xEF }, LCIService.UDSDataType.BYTE_ARRAY_8, 0xABCDEFUL)]
        public void UdsResponse_DecodesReads(byte[] frame, LCIService.UDSDataType type, ulong value)
        {
            var response = new UdsResponse(frame.ToList());
            Assert.True(response.Ok);
            Assert.Equal(type, response.Type);
            Assert.Equal(value, response.Value);
            Assert.Equal((uint)frame[6], response.ParamId);
        }

        [Fact]
        public void UdsResponse_DecodesWriteAckAndNegativeResponse()
        {
            // 0x6E is the UDS positive response to a write, which IsWriteResponse recognizes.
            var ack = new UdsResponse(new List<byte> { 1, 5, 0x20, 5, 0x6E, 0, 1 });
            Assert.True(ack.Ok && ack.IsWriteResponse());

            // 0x7F marks a negative response, followed by the refused service 0x22 and the code
            // 0x31, whose text is "Request out of range".
            var refused = new UdsResponse(new List<byte> { 1, 5, 0x20, 5, 0x7F, 0x22, 0x31 });
            Assert.False(refused.Ok);
            Assert.Equal(0x31, refused.ErrorCode);
            Assert.Contains("Request out of range", refused.ErrorText);
        }

        /// <summary>
        /// Each expected request is a header from the definition in Box.xml, the write service
        /// 0x2E, a two-byte id and then a value field whose width comes from the parameter.
        /// "0x1234" into Speed keeps only 0x34, 255 fills four bytes and 200 fills two (00 C8). Hex
        /// and decimal are both parsed.
        /// </summary>
        [Theory]
        [InlineData("Setting.Speed", "0x1234", new byte[] { 0x20, 5, 0x2E, 0, 6, 0x34 })]
        [InlineData("Actuator1.ActivationsOut", "255", new byte[] { 0x20, 5, 0x2E, 0, 3, 0, 0, 0, 0xFF })]
        [InlineData("Actuator1.Position_mm_x10", "200", new byte[] { 0x20, 5, 0x2E, 0, 2, 0, 0xC8 })]
        [InlineData("PJ2.Battery.Voltage", "0x10", new byte[] { 34, 2, 0x2E, 0, 10, 0, 0, 0, 0x10 })]
        public async Task LCIDataWriter_EncodesWrites(string name, string value, byte[] request)
        {
            var cable = new RecordingCable();
            var writer = new LCIDataWriter(Path.Combine(SimulatedBox.Root, "tests/LCI/Data/Box.xml"), new LCIService(cable, 0, 0, 0, 0));
            var (ok, _) = await writer.WriteValue(name, value);
            Assert.True(ok);
            // The first three bytes of the expected request go into Frame's separate arguments and
            // the rest become its payload, so Written must be the whole encoded frame.
            Assert.Equal(LCIProtocol.Frame(request[0], request[1], request[2], request.Skip(3)), cable.Written);
        }

        [Fact]
        public async Task LCIDataWriter_EncodesUIntWritesBigEndian()
        {
            var cable = new RecordingCable();
            var writer = new LCIDataWriter(Path.Combine(SimulatedBox.Root, "tests/LCI/Data/Box.xml"), new LCIService(cable, 0, 0, 0, 0));
            // 0x12345 does not fit the two-byte field, so only 23 45 is sent.
            await writer.WriteValue("Actuator1.Position_mm_x10", 0x12345u);
            Assert.Equal(LCIProtocol.Frame(0x20, 5, 0x2E, new byte[] { 0, 2, 0x23, 0x45 }), cable.Written);
        }

        /// <summary>Records the last request frame and acknowledges it as a write.</summary>
        private sealed class RecordingCable : LCICabelService
        {
            /// <summary>
            /// Bytes of the acknowledgement that ReadByte hands out one at a time.
            /// </summary>
            private readonly Queue<byte> _answer = new Queue<byte>();
            public byte[] Written;

            internal override bool IsOpen => true;

            internal override void Write(byte[] data)
            {
                Written = data;
                // The reply copies bytes 2 and 3 and the two id bytes at 5 and 6 from the request,
                // with the write response 0x6E, so the service accepts it as the answer to its own
                // write.
                foreach (byte b in LCIProtocol.Frame(data[2], data[3], 0x6E, new[] { data[5], data[6] })) _answer.Enqueue(b);
            }

            internal override int ReadByte(int timeoutMs)
            {
                // The timeout is ignored. An empty queue gives -1 at once, which reads as no data.
                return _answer.Count > 0 ? _answer.Dequeue() : -1;
            }
        }
    }
}
