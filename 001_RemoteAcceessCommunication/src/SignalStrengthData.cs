/*
 * Pairs a signal strength reading with a session start DateTime and a TimeSpan, which is an
 * elapsed interval rather than a point in time.
 */
namespace RemoteAcceessCommunication
{
    using System;

    internal class SignalStrengthData
    {
        public SignalStrengthData(DateTime sessionStartTime, uint signalStrength, TimeSpan timeStamp)
        {
            this.sessionStartTime = sessionStartTime;
            this.signalStrength = signalStrength;
            this.timeStamp = timeStamp;
        }

        public DateTime sessionStartTime { get; set; }

        public uint signalStrength { get; set; }

        public TimeSpan timeStamp { get; set; }
    }
}
