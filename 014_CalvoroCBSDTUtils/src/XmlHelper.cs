using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Calvoro.CB.SDT.Utils.Properties;

namespace Calvoro.CB.SDT.Utils
{
    /// <summary>
    /// Xml helper.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The devices names
        /// </summary>
        private static Dictionary<string, string> _devicesNames;

        /// <summary>
        /// validates form XML document.
        /// </summary>
        /// <typeparam name="T">The type of the parameter.</typeparam>
        /// <param name="filename">The filename.</param>
        /// <param name="xmlSchema">The Schema for the XML document.</param>
        /// <returns>The T object loaded from the xml document.</returns>
        public static T ValidateAndLoadFromXmlDocument<T>(string filename, string xmlSchema)
        {
            try
            {
                T type = default(T);
                XmlReaderSettings settings = new XmlReaderSettings();
                using (StringReader sr = new StringReader(xmlSchema))
                using (XmlReader schemaReader = XmlReader.Create(sr))
                {
                    // The schema is registered for the empty target namespace, so it applies only
                    // to documents whose elements carry no namespace.
                    settings.Schemas.Add(string.Empty, schemaReader);
                }

                settings.ValidationType = ValidationType.Schema;
                if (filename != null)
                {
                    //// validate
                    XmlDocument config = new XmlDocument();
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    using (XmlReader validator = XmlReader.Create(fileStream, settings))
                    {
                        // Loading through the validating reader raises an
                        // XmlSchemaValidationException on the first schema error, with no event
                        // handler set.
                        config.Load(validator);    
                    }
                    
                    // With a null handler any error found in the loaded document is thrown as an
                    // exception rather than reported.
                    config.Validate(null);
                    //// and load
                    if (config.DocumentElement != null)
                    {
                        // Deserializes from the already validated in-memory nodes, so the file is
                        // read only once.
                        using (XmlNodeReader reader = new XmlNodeReader(config.DocumentElement))
                        {
                            XmlSerializer xs = new XmlSerializer(typeof(T));
                            type = (T)xs.Deserialize(reader);
                        }
                    }
                }

                return type;
            }
            catch (Exception ex)
            {
                SDTLoggerBase.Error("Exception while load from Xml document " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Saves to XML document.
        /// </summary>
        /// <typeparam name="T">The type of the parameter.</typeparam>
        /// <param name="type">Object of type T.</param>
        /// <param name="filename">The filename.</param>
        public static void SaveToXmlDocument<T>(T type, string filename)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            // FileMode.Create truncates an existing file, so its old content is lost even if
            // serialization then fails.
            using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                xs.Serialize(fileStream, type);
            }
        }

        /// <summary>
        /// get the name of the device from the CB ds file.
        /// </summary>
        /// <param name="deviceNumber">Device Number</param>
        /// <returns>Device Name</returns>
        public static string GetDeviceName(string deviceNumber)
        {
            // The bundled list is parsed once on first call and cached for later calls.
            if (_devicesNames == null)
            {
                XElement root = XElement.Parse(Resources.CBNamesAndNumbers);
                _devicesNames = new Dictionary<string, string>();

                foreach (XElement deviceElement in root.Elements("Device").ToList())
                {
                    // Add throws on a duplicate device number, and the attribute access throws
                    // when "number" or "name" is missing.
                    _devicesNames.Add(deviceElement.Attribute("number").Value, deviceElement.Attribute("name").Value);
                }
            }

            // Unknown device numbers yield null instead of throwing.
            if (!_devicesNames.ContainsKey(deviceNumber))
            {
                return null;
            }

            return _devicesNames[deviceNumber];
        }
    }
}
