/*
 * Describes one PJ2 value to read: a numeric ID, a display name and a size in bytes. ReadData
 * passes the size to the OpenBus read, while the LCI read uses only the ID.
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
            return $"ID:{this.ID}; Description:{this.Name}; size:{this.Size}bytes";
        }
    }
}
