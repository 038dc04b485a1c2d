/*
 * Exercises the SDK's command protocol in COWriteService against CommandBox, an IDataProvider that
 * records writes and answers as a device would. CommandBoxes.Start builds the register map from
 * MELVALIN.xml and wires a CommandBox and a NoServices locator into a COWriteService, which it
 * optionally starts. SendCommandToDevice writes registers through SetParameter and then subscribes
 * to Commands.ResponseCommand. The box then checks the CRC of what was written and raises
 * DataReady 50 ms later on a pool thread. The tests set the box's public fields to force refused,
 * unsupported, failed-write and silent cases.
 */
extern alias renvinix;
using System.Threading;
using GlobalCommunication;
using renvinix::Calvoro.CB.SDT.SDK;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Core;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using renvinix::Calvoro.CB.SDT.SDK.Communication.Xml;

namespace Calvoro.Tests
{
    /// <summary>The command protocol's counterpart in CommandProtocolTests (kept out of the test class, which names no view type).</summary>
    internal static class CommandBoxes
    {
        /// <summary>A data provider answering like the box: ResponseCommand = state &lt;&lt; 14 | command once the CRC is written.</summary>
        internal sealed class CommandBox : IDataProvider
        {
            private readonly XmlRegistersList _map;
            /// <summary>
            /// Keyed by register id, not by parameter name; Value maps names to ids through the
            /// map.
            /// </summary>
            public readonly Dictionary<string, uint> Written = new Dictionary<string, uint>();
            /// <summary>
            /// The state reported when the CRC matches: 1 is read as Done, 2 as Rejected and 3 as
            /// Usupported.
            /// </summary>
            public uint AnswerState = 1;
            public bool Answer = true;
            public bool WritesFail;

            public CommandBox(XmlRegistersList map)
            {
                _map = map;
            }

            public DataType ParameterDataType { get; set; }
            public SubscribtionMode? SubscriptionMode { get; set; }
            public string[] SubscriptionParameters { get; set; }
            public event Action<Dictionary<string, ulong>> DataReady;

            /// <summary>
            /// Rebuilds a parameter from one or two register ids, with the first id as the low half
            /// and the second shifted left by 16. For example, 0x0201 and 0x0B03 give 0x0B030201.
            /// Ids never written count as 0.
            /// </summary>
            public uint Value(string name)
            {
                string[] ids = _map.NameToIdDictionaty[name];
                uint value = Written.TryGetValue(ids[0], out uint lsb) ? lsb : 0;
                if (ids.Length > 1 && Written.TryGetValue(ids[1], out uint msb)) value |= msb << 16;
                return value;
            }

            public bool SetParameter(string parameter, uint value)
            {
                // A failing write records nothing, which is why Written stays empty in the
                // failed-write test.
                if (WritesFail) return false;
                Written[parameter] = value;
                return true;
            }

            public void StartSubscription(object sender, EventArgs e)
            {
                string response = _map.NameToIdDictionaty["Commands.ResponseCommand"][0];
                // Answers only when Answer is set and the service subscribed to the response
                // register; otherwise the service is left waiting.
                if (!Answer || SubscriptionParameters == null || !SubscriptionParameters.Contains(response)) return;
                uint command = Value("Commands.RequestCommand");
                uint crc = Value("Commands.RequestCRC");
                // A CRC that does not match what was written answers state 2 whatever AnswerState
                // holds.
                uint state = crc == CrcCalculator.CalculateExtendedCrc2((ushort)command, Value("Commands.RequestArgument1"), Value("Commands.RequestArgument2")) ? AnswerState : 2;
                // The answer is raised on another thread after a delay, outside the
                // StartSubscription call, as a device answer would arrive.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Thread.Sleep(50);
                    // The state goes in bits 14-15 above the command. For example, state 1 and
                    // command 0x0102 give 0x4000 | 0x0102 = 0x4102.
                    DataReady?.Invoke(new Dictionary<string, ulong> { [response] = state << 14 | command });
                });
            }

            public void StopSubscribtion() { }
            public void BreakReadData() { }
            public bool LCIWriteData(string name, Dictionary<string, uint> data) => false;
            public void SetPowerRequest(bool powerRequest) { }
        }

        internal sealed class NoServices : IServiceLocator
        {
            /// <summary>
            /// Any call for a service throws, so a path that needs one fails instead of passing
            /// unnoticed.
            /// </summary>
            public T GetService<T>() where T : Service => throw new NotSupportedException();
        }

        /// <summary>A started (or not) COWriteService on the shipped register map and a CommandBox.</summary>
        public static (COWriteService, CommandBox) Start(bool start = true)
        {
            var map = new XmlRegistersList(Path.Combine(RenviNixSdkTests.DeviceDir, "MELVALIN.xml"));
            var box = new CommandBox(map);
            var writer = new COWriteService();
            // Initialize must come before Start. With start false, the service stays initialized
            // but not started, and every send returns SetFailed.
            writer.Initialize(new NoServices(), box, map);
            if (start) writer.Start();
            return (writer, box);
        }

    }

    /// <summary>
    /// The SDK's command protocol (COWriteService) on the shipped register map: a command is written as
    /// command, argument 1, argument 2 (16-bit halves) and CRC, then Commands.ResponseCommand is watched for the state in
    /// bits 14-15. Done, refused and unsupported answers, a failed write, a stopped service, no answer and a link
    /// without the protocol.
    /// </summary>
    public class CommandProtocolTests
    {
        public CommandProtocolTests()
        {
            RenviNixView.Load();
        }

        [Fact]
        public void Command_IsWrittenWithCrcAndAnsweredDone()
        {
            var (writer, box) = CommandBoxes.Start();
            Assert.Equal(SendCommandResponse.Done, writer.SendCommandToDevice(0x0102, 0x0B030201, uint.MaxValue, false));
            Assert.Equal(0x0102u, box.Value("Commands.RequestCommand"));
            Assert.Equal(0x0B030201u, box.Value("Commands.RequestArgument1"));
            Assert.Equal(uint.MaxValue, box.Value("Commands.RequestArgument2"));
            Assert.Equal(CrcCalculator.CalculateExtendedCrc2(0x0102, 0x0B030201, uint.MaxValue), box.Value("Commands.RequestCRC"));
        }

        [Fact]
        public void RefusedAndUnsupportedAnswers_AreReported()
        {
            var (writer, box) = CommandBoxes.Start();
            box.AnswerState = 2;
            Assert.Equal(SendCommandResponse.Rejected, writer.SendCommandToDevice(0x0100, 1, 0, false));
            box.AnswerState = 3;
            Assert.Equal(SendCommandResponse.Usupported, writer.SendCommandToDevice(0x0100, 1, 0, false));
        }

        [Fact]
        public void FailedWrite_StoppedService_AndOtherLinks_AreNotDone()
        {
            var (writer, box) = CommandBoxes.Start();
            box.WritesFail = true;
            Assert.Equal(SendCommandResponse.SetFailed, writer.SendCommandToDevice(0x0100, 1, 0, false));
            Assert.Empty(box.Written);

            var (stopped, _) = CommandBoxes.Start(start: false);
            Assert.Equal(SendCommandResponse.SetFailed, stopped.SendCommandToDevice(0x0100, 1, 0, false));

            // CommunicationType is a static global, restored in finally so that later tests do not
            // see RemoteAccess.
            var saved = SDTGlobal.CommunicationType;
            try
            {
                // Remote access has no write (Context.LCIWriteData).
                SDTGlobal.CommunicationType = CommunicationTypeEnum.RemoteAccess;
                Assert.Equal(SendCommandResponse.Usupported, writer.SendCommandToDevice(0x0100, 1, 0, "ReplaceActuator"));
            }
            finally
            {
                SDTGlobal.CommunicationType = saved;
            }
        }

        [Fact]
        public void NoAnswer_EndsAfterTheWaitWithoutDone()
        {
            var (writer, box) = CommandBoxes.Start();
            box.Answer = false;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // With no answer, the result is the enum's zero value rather than Done, and it comes
            // only after the wait, between 4 and 15 s.
            Assert.Equal((SendCommandResponse)0, writer.SendCommandToDevice(0x0100, 1, 0, false));
            Assert.InRange(watch.ElapsedMilliseconds, 4000, 15000);
        }
    }
}
