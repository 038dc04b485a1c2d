/*
 * Runs one programming session per call on a background thread and reports its course only through
 * the algorithm's events. ProgramFile passes the target and file to the one shared
 * ProgrammingAlgorithm. Its thread converts the file to an image, sends start, sends the chunks
 * the box asks for, then sends test, and maps each outcome to a ProgrammingResponse. Box answers
 * reach the session through HandleLine, which queues "<Prog" lines only while _active is set; the
 * session takes them with a five-second wait for each. The _busy flag keeps a second session from
 * running while one is in progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Calvoro.CBIB.Public.Data;
using Calvoro.CBIB.Public.Enums;
using PribeVel.Connection;
using log4net;

namespace PribeVel.Programming
{
    /// <summary>
    /// A session ends with PROG_OK, PROG_FAILED, PROG_TIMEOUT or PROG_MODE_FAILED; PROG_MODE_OK
    /// comes between when the start answer is Ok.
    /// </summary>
    internal enum ProgrammingResponse
    {
        PROG_MODE_OK,
        PROG_MODE_FAILED,
        PROG_TIMEOUT,
        PROG_OK,
        PROG_FAILED,
        PROG_STOPPING,
        PROG_STOPPED,
        PROG_PROGRESS
    }

    internal static class ProgrammingHandler
    {
        /// <summary>
        /// One algorithm object for every session, so listeners attached once stay attached.
        /// </summary>
        public static ProgrammingAlgorithm CurrentProrammingAlg { get; } = new ProgrammingAlgorithm();

        /// <summary>
        /// Starts programming the file into the target in the background; the algorithm's events
        /// tell how it goes.
        /// </summary>
        public static void ProgramFile(TargetTypes target, string fileName)
        {
            CurrentProrammingAlg.Start(target, fileName);
        }
    }

    /// <summary>
    /// Programs an image through the IB box (see README, IB line protocol): start, then the chunks
    /// the box asks for, each a &lt;Prog cmd="bin"/&gt; line with its CRC-32 followed by the raw
    /// bytes, then test. The image comes from ProgUtils with the service-data area kept.
    /// </summary>
    internal class ProgrammingAlgorithm
    {
        /// <summary>
        /// The interface attaches its listeners after ProgramFile returns, so a session waits this
        /// long before its first event.
        /// </summary>
        private const int SettleTime = 200;
        /// <summary>
        /// This is the longest wait for any single answer, not for the whole session: each line
        /// taken starts the wait again.
        /// </summary>
        private const int AnswerTimeout = 5000;
        /// <summary>
        /// Resends are counted over the whole transfer, not per chunk, so the fourth CRC failure in
        /// a session ends it with PROG_FAILED.
        /// </summary>
        private const int MaxResends = 3;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ProgrammingAlgorithm));

        /// <summary>
        /// A new queue is made at the start of each session, so answers left over from an earlier
        /// one are never read.
        /// </summary>
        private BlockingCollection<string> _answers = new BlockingCollection<string>();
        /// <summary>
        /// HandleLine reads this flag and the session thread writes it; it is volatile so the
        /// change is seen without a lock.
        /// </summary>
        private volatile bool _active;
        /// <summary>
        /// This is 1 while a session runs. Interlocked claims it, so two sessions can never proceed
        /// together.
        /// </summary>
        private int _busy;

        public event Action<string> DeviceEvent;
        public event Action<ProgrammingResponse> ResponseEvent;
        public event Action<int> ProgressEvent;
        public event Action<string> userMessageEvent;

        internal void Start(TargetTypes target, string fileName)
        {
            // Returns at once; the session and every one of its events run on this thread.
            new System.Threading.Thread(() => Run(target, fileName)) { IsBackground = true, Name = "IB programming" }.Start();
        }

        /// <summary>
        /// Takes the box's programming answers while a session runs.
        /// </summary>
        internal bool HandleLine(string line)
        {
            if (!_active || !line.StartsWith("<Prog")) return false;
            _answers.Add(line);
            return true;
        }

        private void Run(TargetTypes target, string fileName)
        {
            System.Threading.Thread.Sleep(SettleTime);
            // A start that arrives while a session runs gets only a message, with no
            // ProgrammingResponse.
            if (System.Threading.Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
            {
                Message("Programming is already running");
                return;
            }
            try
            {
                Program(target, fileName);
            }
            finally
            {
                _busy = 0;
            }
        }

        private void Program(TargetTypes target, string fileName)
        {
            ConnectionFactory factory = ConnectionFactory.Instance;
            List<byte> image = new List<byte>();
            int length;
            try
            {
                // length is the byte count sent in start and test and the base of the progress. A
                // conversion exception ends the session with PROG_FAILED before anything is sent.
                length = ProgUtils.ConvertToBin(fileName, true, ref image);
            }
            catch (Exception e)
            {
                Message("Cannot read " + fileName + ": " + e.Message);
                Respond(ProgrammingResponse.PROG_FAILED);
                return;
            }
            if (!factory.IsConnected)
            {
                Message("No IB box connected");
                Respond(ProgrammingResponse.PROG_FAILED);
                return;
            }
            // The target's enum value is the processor number in the start and test commands.
            uint processor = (uint)target;
            _answers = new BlockingCollection<string>();
            _active = true;
            // The finally below resets this and _active on every exit, early returns included.
            factory.SetProgramming(true);
            try
            {
                factory.WriteSerialPortDataReq(ProgrammingCommands.start(processor, 0, (uint)length));
                ProgStatusCode? mode = WaitStatus();
                if (mode != ProgStatusCode.Ok)
                {
                    // If no status comes within the timeout the result is PROG_TIMEOUT; any status
                    // other than Ok gives PROG_MODE_FAILED.
                    Respond(mode == null ? ProgrammingResponse.PROG_TIMEOUT : ProgrammingResponse.PROG_MODE_FAILED);
                    return;
                }
                if (DeviceEvent != null) DeviceEvent(target.ToString());
                Respond(ProgrammingResponse.PROG_MODE_OK);
                ProgrammingResponse? sent = Send(factory, image, length);
                if (sent != null)
                {
                    Respond(sent.Value);
                    return;
                }
                factory.WriteSerialPortDataReq(ProgrammingCommands.test(processor, 0, (uint)length));
                ProgStatusCode? test = WaitStatus();
                Respond(test == ProgStatusCode.Ok ? ProgrammingResponse.PROG_OK : test == null ? ProgrammingResponse.PROG_TIMEOUT : ProgrammingResponse.PROG_FAILED);
            }
            finally
            {
                _active = false;
                factory.SetProgramming(false);
            }
        }

        /// <summary>
        /// Sends the chunks the box asks for until it reports the image received; null then, else
        /// the response that ends the session.
        /// </summary>
        private ProgrammingResponse? Send(ConnectionFactory factory, List<byte> image, int length)
        {
            // offset is where the current chunk starts. It moves past the previous chunk only when
            // the next request arrives, so a CRC resend still has the same chunk. Example: length
            // 1000 with requests of 256 gives chunks at 0, 256, 512 and 768, of 256, 256, 256 and
            // 232 bytes, and progress 25, 51, 76 and 100.
            int offset = 0, resends = 0;
            uint count = 0;
            byte[] chunk = new byte[0];
            while (true)
            {
                string answer = Next();
                if (answer == null) return ProgrammingResponse.PROG_TIMEOUT;
                if (ProgrammingCommands.dataRequest_TryParse(answer, out uint wanted) == ProgrammingCommands.ParseResult.Found)
                {
                    offset += chunk.Length;
                    chunk = image.GetRange(offset, (int)Math.Min(wanted, (uint)(length - offset))).ToArray();
                    // Chunks are numbered from 0. After the increment, count - 1 is the number of
                    // the chunk just sent, which a resend reuses.
                    SendChunk(factory, chunk, count++);
                    if (ProgressEvent != null) ProgressEvent((offset + chunk.Length) * 100 / length);
                }
                else if (ProgrammingCommands.crcFail_TryParse(answer, out uint act, out uint calc) == ProgrammingCommands.ParseResult.Found)
                {
                    Message(string.Format("Chunk {0} arrived damaged (CRC {1:X8}, box {2:X8})", count - 1, act, calc));
                    if (++resends > MaxResends) return ProgrammingResponse.PROG_FAILED;
                    SendChunk(factory, chunk, count - 1);
                }
                else if (ProgrammingCommands.status_TryParse(answer, out uint processor, out uint response) == ProgrammingCommands.ParseResult.Found)
                {
                    // An Ok status means the image arrived, and null lets Program go on to test;
                    // any other status ends the session. Lines that match none of the three forms
                    // are skipped.
                    if (response == (uint)ProgStatusCode.Ok) return null;
                    Message("The box stopped programming: " + (ProgStatusCode)response);
                    return ProgrammingResponse.PROG_FAILED;
                }
            }
        }

        private static void SendChunk(ConnectionFactory factory, byte[] chunk, uint count)
        {
            // The header line with CRC, number and size goes before the raw bytes it describes.
            factory.WriteSerialPortDataReq(ProgrammingCommands.binaryData(Crc32(chunk), count, (uint)chunk.Length));
            factory.WriteSerialPortData(chunk);
        }

        private ProgStatusCode? WaitStatus()
        {
            // Non-status answers are skipped, and each Next waits the full timeout again; null
            // means one wait ran out.
            for (string answer = Next(); answer != null; answer = Next())
            {
                if (ProgrammingCommands.status_TryParse(answer, out uint processor, out uint response) == ProgrammingCommands.ParseResult.Found)
                {
                    if (response != (uint)ProgStatusCode.Ok) Message("The box answered " + (ProgStatusCode)response);
                    return (ProgStatusCode)response;
                }
            }
            return null;
        }

        private string Next()
        {
            return _answers.TryTake(out string answer, AnswerTimeout) ? answer : null;
        }

        private void Respond(ProgrammingResponse response)
        {
            Log.Info("Programming: " + response);
            if (ResponseEvent != null) ResponseEvent(response);
        }

        private void Message(string message)
        {
            Log.Info(message);
            if (userMessageEvent != null) userMessageEvent(message);
        }

        /// <summary>
        /// CRC-32 as in IEEE 802.3 and zip (reflected polynomial 0xEDB88320, start and final XOR
        /// 0xFFFFFFFF).
        /// </summary>
        internal static uint Crc32(byte[] data)
        {
            // Each byte is shifted through bit by bit, and a set low bit XORs in the polynomial.
            // For example, the ASCII bytes "123456789" give 0xCBF43926.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
