/*
 * Holds one named value read from a channel, together with its numeric ID and an optional error
 * text. All properties are set only by the constructors, so an instance does not change after
 * creation.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    public class PJ2Data
    {
        public byte Channel { get; private set; }
        public uint ID { get; private set; }
        public string Name { get; private set; }
        public object Value { get; private set; }
        public string Error { get; private set; }

        public PJ2Data(byte channel, uint id, string name, object value)
        {
            Channel = channel;
            ID = id;
            Name = name;
            Value = value;
            Error = null;
        }

        /// <summary>
        /// This constructor runs the four-argument one first, which clears Error, and then stores
        /// the given error text. ToString does not include Error.
        /// </summary>
        public PJ2Data(byte channel, uint id, string name, object value, string error)
            : this(channel, id, name, value)
        {
            Error = error;
        }

        public override string ToString()
        {
            return string.Format("Ch:{0}; Id:{1}; Name:{2}; Value:{3}", Channel, ID, Name, Value);
        }
    }
}
