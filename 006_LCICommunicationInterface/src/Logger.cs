using Calvoro.CB.SDT.Utils;

namespace LCICommunicationInterface
{
    /// <summary>
    /// The library's debug log; hands on to the shared SDT log.
    /// </summary>
    internal static class Logger
    {
        internal static void Debug(string message)
        {
            SDTLoggerBase.Debug(message);
        }
    }
}
