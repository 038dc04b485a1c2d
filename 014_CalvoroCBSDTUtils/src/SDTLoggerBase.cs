/*
 * Static log4net wrapper: the static constructor configures log4net once, before the first Debug
 * or Error call, and then gets a logger named after this class. Every message is prefixed with
 * this assembly's file name in square brackets.
 */
using System;
using System.IO;
using System.Reflection;

using log4net;
using log4net.Config;

namespace Calvoro.CB.SDT.Utils;

//[USAGE]
// SDTLoggerBase.Debug("message");

public static class SDTLoggerBase
{
    private const string CONFIG_FILE_NAME = "Calvoro.CB.SDT.Utils.Resources.log4net.config";

    private static readonly ILog _log;
    private static string? _dllName;
    private static void _initializeLog4Net()
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            _dllName = Path.GetFileName(assembly.Location);
            using (Stream? configStream = assembly.GetManifestResourceStream(CONFIG_FILE_NAME))
            {
                // When the embedded configuration resource is missing, neither branch configures
                // log4net and no exception is raised.
                if (configStream != null)
                {
                    XmlConfigurator.Configure(configStream);
                }
            }
        }
        catch
        {
            // Any failure while reading the embedded configuration falls back to log4net's basic
            // console setup.
            BasicConfigurator.Configure();
        }
    } 

    static SDTLoggerBase()
    {
        _initializeLog4Net();
        _log = LogManager.GetLogger(typeof(SDTLoggerBase));
    }

    public static void Debug(object message)
    {
        _log.Debug($"[{_dllName}] {message}");
    }

    public static void Error(object message, Exception exception)
    {
        _log.Error($"[{_dllName}] {message}", exception: exception);
    }
}
