/*
 * Holds one value read from a channel, together with its numeric ID, its name and an optional
 * error text.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    public class PJ2Data
    {
        public byte Channel { get; private set; }
        public uint ID { get; private set; }
        public string Name { get; private set; }
        public object Value { get; private set; }
        public string Error{ get; private set; }

        public PJ2Data(byte channel, uint id, string name, object value)
        {
            Channel = channel;
            ID = id;
            Name = name;
            Value = value;
            Error = null;
        }

        /// <summary>
        /// Runs the four-argument constructor first, which sets Error to null, and then overwrites
        /// Error with the supplied text.
        /// </summary>
        public PJ2Data(byte channel, uint id, string name, object value, string error):this(channel, id, name, value)
        {
            Error = error;
        }

        public override string ToString()
        {
            // Error is not part of this text, so two records that differ only in their error print
            // the same.
            return string.Format("Ch:{0}; Id:{1}; Name:{2}; Value:{3}", Channel, ID, Name, Value);
        }
    }
}
