using System;
using PribeVel;
using PribeVel.Connection;
using PribeVel.Programming;
using Calvoro.CBIB.Public.Data;

namespace Calvoro.CBIB.Public
{
    public static class CalvoroProgInterface
    {
        #region Programming status

        /// <summary>
        /// The numbers are set explicitly, so reordering or inserting members does not change the
        /// value of an existing status.
        /// </summary>
        public enum ProgramStatus
        {
            SerialConnectionMissing = 0,
            PowerMissing = 1,
            /// <summary>
            /// Programming been started for the current Target
            /// </summary>
            ProgrammingStarted = 2,

            /// <summary>
            /// ReadBack been started for the current Target
            /// </summary>
            ReadBackStarted = 3,

            /// <summary>
            /// Device been found
            /// </summary>
            DeviceFound = 4,
            /// <summary>
            /// No Programming Algorithm was found
            /// </summary>
            NoMatchingProgrammingAlg = 5,

            /// <summary>
            /// Programming has failed, and the progress is stopped.
            /// </summary>
            ProgrammingFailed = 6,
            /// <summary>
            /// Programming successfully ended
            /// </summary>
            ProgrammingOK = 7,
        }

        /// <summary>
        /// Triggered the progmming Status queue
        /// </summary>
        public delegate void ProgrammingStatusChanged(ProgramStatus status);

        /// <summary>
        /// Updates
        /// </summary>
        public delegate void ProgrammingProgressChanged(int progress);

        /// <summary>
        /// triggered off the status of Programming
        /// </summary>
        public static event ProgrammingStatusChanged ProgrammingStatusEvent;
        /// <summary>
        /// triggered off the progress of Programming
        /// </summary>
        public static event ProgrammingProgressChanged ProgrammingProgressEvent;

        #endregion

        /// <summary>
        /// These fields hold the state of the current session and are replaced each time
        /// ProgramFile or ReadFileFromDevice starts a new one.
        /// </summary>
        static ProgStatusEventQueue _progStatusQueue;
        static string _progFileName;
        static bool _progSaveServiceData;
        static ProgProgressEventQueue _progProgressQueue;

        #region Programming

        /// <summary>
        ///Actually send a Command to the Device 
        /// </summary>
        /// <param name="target">The target Type</param>
        /// <param name="fileName">The file that should be programmed to the device</param>
        /// <param name="saveServiceData">If to be safe the serial data from the device</param>
        /// <returns></returns>
        public static bool ProgramFile(TargetTypes target, string fileName, bool saveServiceData)
        {
            _progFileName = fileName;
            _progSaveServiceData = saveServiceData;
            // Each session gets fresh queues, so queued status and progress from an earlier
            // session are not carried into this one.
            _progStatusQueue = new ProgStatusEventQueue();
            _progProgressQueue = new ProgProgressEventQueue();

            // Call Programming handler
            PribeVel.Programming.ProgrammingHandler.ProgramFile(target, fileName);

            // Make sure to clear since it could be set by previous programming session.
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.DeviceEvent -= ProgDeviceEvent;
            // Removing before adding keeps exactly one subscription per handler when the same
            // algorithm object is reused across sessions. Removing a handler that was never
            // attached does nothing, so the first session is handled too.
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.DeviceEvent += ProgDeviceEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ResponseEvent -= ProgResponseEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ResponseEvent += ProgResponseEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ProgressEvent -= ProgProgressEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ProgressEvent += ProgProgressEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.userMessageEvent -= UserMessageEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.userMessageEvent += UserMessageEvent;

            // The result is true whenever the method returns, so callers must follow
            // ProgrammingStatusEvent to see how programming ends.
            return true;
        }

        /// <summary>
        ///Revieve a File from the Device to Selcted OutPutPath
        /// </summary>
        /// <param name="target">The target Type</param>
        /// <param name="outputFile">The Path to where the dump file will be saved.</param>
        /// <param name="offset">Offset in the file where we should start to copy data</param>
        /// <param name="range">range of data to be copted</param>
        /// <returns></returns>
        public static bool ReadFileFromDevice(TargetTypes target, string outputFile, uint offset, uint range)
        {
            // This is a precondition: without an open serial connection the read is refused before
            // any session state is touched.
            if (CalvoroAsyncConnectionInterface.ConnState != GlobalCommunication.ConnectionStatus.connected)
            {
                (_progStatusQueue ??= new ProgStatusEventQueue()).Push(ProgramStatus.SerialConnectionMissing);
                return false;
            }
            // A missing 8V supply is checked only after the connection, so a disconnected device
            // always reports SerialConnectionMissing first.
            if (CalvoroAsyncConnectionInterface.OpenbusConnState == OpenbusConnectionState.Supply8VMissing)
            {
                (_progStatusQueue ??= new ProgStatusEventQueue()).Push(ProgramStatus.PowerMissing);
                return false;
            }

            _progFileName = outputFile;

            // The queues are replaced only after both checks pass. A refused call keeps the
            // previous session's queues and adds its failure status to them.
            _progStatusQueue = new ProgStatusEventQueue();
            _progProgressQueue = new ProgProgressEventQueue();

            // This uses the same remove-then-add pattern as ProgramFile, so each handler is
            // attached once.
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.DeviceEvent -= ProgDeviceEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.DeviceEvent += ProgDeviceEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ResponseEvent -= ProgResponseEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ResponseEvent += ProgResponseEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ProgressEvent -= ProgProgressEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.ProgressEvent += ProgProgressEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.userMessageEvent -= UserMessageEvent;
            PribeVel.Programming.ProgrammingHandler.CurrentProrammingAlg.userMessageEvent += UserMessageEvent;

            return true;
        }
        #endregion

        #region DequeBuildInEvents
        /// <summary>
        /// This raises the public event with a status taken from the queue. If there are no
        /// subscribers, the status is dropped.
        /// </summary>
        internal static void DequeProgStatusEvent(ProgramStatus status)
        {
            if (ProgrammingStatusEvent != null) ProgrammingStatusEvent(status);
        }

        /// <summary>
        /// This raises the public progress event. If there are no subscribers, the value is
        /// dropped.
        /// </summary>
        internal static void DequeProgProgressEvent(int progress)
        {
            if (ProgrammingProgressEvent != null) ProgrammingProgressEvent(progress);
        }
        #endregion


        #region Programming Handler, are triggred dirrectly from the Programming alrg.

        /// <summary>
        /// Triggered from the programming algorithem when the status of the program has changed
        /// </summary>
        /// <param name="status"></param>
        static private void ProgResponseEvent(ProgrammingResponse status)
        {
            // PROG_PROGRESS leaves this empty, so the status line becomes just "status: ".
            string msg = "";
            switch (status)
            {
                case ProgrammingResponse.PROG_MODE_OK:
                    msg = "Programming mode entered";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingStarted);
                    break;
                case ProgrammingResponse.PROG_MODE_FAILED:
                    msg = "Failed to set Target in programming mode";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingFailed);
                    break;
                case ProgrammingResponse.PROG_TIMEOUT:
                    msg = "Timeout on response from target has timed out";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingFailed);
                    break;
                case ProgrammingResponse.PROG_OK:
                    msg = "Programmming Succeded";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingOK);
                    break;
                case ProgrammingResponse.PROG_FAILED:
                    msg = "An error occured during programming";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingFailed);
                    break;
                case ProgrammingResponse.PROG_STOPPING:
                    msg = "Stopping programming, the device might be corrupted";
                    break;
                case ProgrammingResponse.PROG_STOPPED:
                    msg = "Programming succesfully stopped";
                    _progStatusQueue.Push(ProgramStatus.ProgrammingFailed);
                    break;
                case ProgrammingResponse.PROG_PROGRESS:
                    break;
                default:
                    // Any response value not listed here throws inside the algorithm's event call
                    // instead of being ignored.
                    throw new ArgumentOutOfRangeException("status");
            }
            ConnectionFactory.Instance.UpdateStatus("status: " + msg);
        }

        /// <summary>
        /// Triggered off the progress from the Programming Algorithm.
        /// </summary>
        /// <param name="progress">a value in %</param>
        static private void ProgProgressEvent(int progress)
        {
            // Progress that arrives before any session has created the queue is dropped.
            if (_progProgressQueue != null)
                _progProgressQueue.Push(progress);
        }


        /// <summary>
        /// This is subscribed so device notifications are accepted, but it takes no action.
        /// </summary>
        static void ProgDeviceEvent(string device)
        {
        }

        /// <summary>
        /// The User message event is used to debug what programming is doing during the flow.
        /// </summary>
        /// <param name="msg"></param>
        static private void UserMessageEvent(string msg)
        {
            //Add prefix to message to see where message is coming from.
            ConnectionFactory.Instance.UpdateStatus("status: " + msg);
        }
        #endregion
    }
}

namespace Calvoro.CBIB.Public.Data
{
    #region Progging Data

    /// <summary>
    /// Only this assembly can create instances or change their values, so callers receive these
    /// objects read-only.
    /// </summary>
    public class OpenbusConnectionInfo
    {
        public OpenbusConnectionStatus State { get; internal set; }
        public float Supply8VLevel { get; internal set; }
        public float SupplyVPermanentLevel { get; internal set; }

        internal OpenbusConnectionInfo()
        {
        }
    }

    /// <summary>
    /// The File, Offset and Range values describe a block of service data. Type tells what the
    /// status means.
    /// </summary>
    public class ServiceDataStatus : GlobalCommunication.ResponseType
    {
        public ServiceDataStatusType Type { get; set; }
        public uint File { get; set; }
        public uint Offset { get; set; }
        public uint Range { get; set; }
    }

    public class ExtendedOpenbusStatus : GlobalCommunication.ResponseType
    {
        public ExtendedOpenbusStatusType Type { get; set; }
        public uint Device { get; set; }
        public uint Register { get; set; }
        public uint Value { get; set; }
    }

    public class ExtendedOpenbusAlarm : GlobalCommunication.ResponseType
    {
        public ExtendedOpenbusAlarmType Type { get; set; }
        public uint Device { get; set; }
        public uint AlarmType { get; set; }
        public uint AlarmAcklowledge { get; set; }
    }

    #endregion

}
