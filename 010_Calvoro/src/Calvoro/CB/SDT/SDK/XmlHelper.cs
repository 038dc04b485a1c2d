using System.IO;
using System.Xml.Serialization;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Thin wrappers that read or write a whole file of type T with XmlSerializer.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Deserializes an XML file to the specified type.
        /// https://www.codeguru.com/cs/net/net_framework/article.php/c10283/XML-Serialization-and-Deserialization-using-NET.htm
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string path)
        {
            T deserializedObject;

            // Write the code to deserialize the object
            XmlSerializer ser = new XmlSerializer(typeof(T));

            StreamReader textReader = null;

            // The reader is closed even when deserialization fails, and the exception still
            // reaches the caller.
            try
            {
                textReader = new StreamReader(path);
                // XmlSerializer throws InvalidOperationException when the XML is malformed or its
                // root element does not match T.
                deserializedObject = (T)ser.Deserialize(textReader);
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Close();
                    textReader.Dispose();
                }
            }

            return deserializedObject;
        }

        /// <summary>
        /// Serializes an object of type T to an XML file.
        /// https://www.codeguru.com/cs/net/net_framework/article.php/c10283/XML-Serialization-and-Deserialization-using-NET.htm
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="path"></param>
        public static void Serialize<T>(T data, string path)
        {

            StreamWriter textWriter = null;

            try
            {
                // Write the code to serialize the object
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // Overwrites any existing file at path.
                textWriter = new StreamWriter(path);
                ser.Serialize(textWriter, data);
            }
            finally
            {
                // Closing flushes the written text to disk, even after Serialize has thrown.
                if (textWriter != null)
                {
                    textWriter.Close();
                    textWriter.Dispose();
                }
            }
        }

    }
}
