/*
 * Reads and writes objects of any type as XML files through XmlSerializer. The file is closed in a
 * finally block, so it is released even when serialization throws; errors are not caught and reach
 * the caller.
 */
using System.IO;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK
{
    public static class XmlHelper
    {
        public static T Deserialize<T>(string path)
        {
            T data = default(T);
            StreamReader reader = null;
            try
            {
                var ser = new XmlSerializer(typeof(T));
                reader = new StreamReader(path);
                // The cast relies on the file's root element matching T; a mismatch makes
                // Deserialize throw.
                data = (T)ser.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return data;
        }

        public static void Serialize<T>(T data, string path)
        {
            StreamWriter writer = null;
            try
            {
                var ser = new XmlSerializer(typeof(T));
                // Creates the file at path or overwrites it.
                writer = new StreamWriter(path);
                ser.Serialize(writer, data);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }
    }
}
