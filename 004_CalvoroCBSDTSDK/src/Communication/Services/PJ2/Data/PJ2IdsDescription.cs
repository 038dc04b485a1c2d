/*
 * Fixed description of one PJ2 register: its ID, display name and size in bytes. The reader passes
 * the ID to every read and the Size to OpenBus reads, and puts the ID and Name into each result.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    public class PJ2IdsDescription
    {
        public uint ID { get; private set; }
        public string Name { get; private set; }
        public byte Size { get; private set; }

        public PJ2IdsDescription(uint id, string name, byte size)
        {
            this.ID = id;
            this.Name = name;
            this.Size = size;
        }

        public override string ToString()
        {
            return string.Format("ID:{0}; Description:{1}; size:{2}bytes", this.ID, this.Name, this.Size);
        }

    }
}
