using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Calvoro.CB.SDT.SDK.Logging
{
    /// <summary>
    /// Central sdt logger utilities
    /// </summary>
    public static class SDTLogger
    {
        private const string CONFIG_FILE_NAME = "Calvoro.CB.SDT.SDK.log4net.config";

        private static readonly ILog _log;
        private static string _dllName;

        /// <summary>
        /// log4net is configured before the logger is fetched, so the first use of this class sets
        /// up logging.
        /// </summary>
        static SDTLogger()
        {
            _initializeLog4Net();
            _log = LogManager.GetLogger(typeof(SDTLogger));
        }

        private static void _initializeLog4Net()
        {
            try
            {
                Assembly thisExecutingAssembly = Assembly.GetExecutingAssembly();
                _dllName = System.IO.Path.GetFileName(thisExecutingAssembly.Location);
                // Configuration is read from an embedded resource. Any failure here falls back to
                // log4net's basic console configuration.
                using (System.IO.Stream configStream = thisExecutingAssembly.GetManifestResourceStream(CONFIG_FILE_NAME))
                {
                    log4net.Config.XmlConfigurator.Configure(configStream);
                }
            }
            catch
            {
                //Fall back to the basic log4Net configuration if configuration file was not found
                log4net.Config.BasicConfigurator.Configure();
            }
        }

        /// <summary>
        /// Log message to debug
        /// </summary>
        public static void Debug(object message)
        {
            // Each message is prefixed with the assembly's file name to show which assembly wrote
            // it.
            _log.Debug(string.Format("[{0}] {1}", _dllName, message));
        }

        /// <summary>
        /// Log message and exception to debug
        /// </summary>
        public static void Debug(object message, Exception exception)
        {
            _log.Debug(string.Format("[{0}] {1}", _dllName, message), exception);
        }
    }
}
