/*
 * Passes error messages to the handlers attached to the static TraceWrite event, with a
 * TraceLevel, class name, function name and text. With no handler attached the calls do nothing.
 * An exception from a handler is caught and dropped, and it also stops the handlers after it from
 * running.
 */
using System.Diagnostics;

namespace Calvoro.CB.SDT.Utils;
public static class Trace
{
    public delegate void TraceEventHandler(TraceLevel trclevel, string className, string functionName, string text);
    public static event TraceEventHandler? TraceWrite;

    public static void WriteException(string errorMessage)
    {
        try
        {
            TraceWrite?.Invoke(TraceLevel.Error, "Exception", "Exception caught", errorMessage);
        }
        catch
        {
        }
    }

    public static void WriteError(string className, string functionName, string errorMessage)
    {
        try
        {
            TraceWrite?.Invoke(TraceLevel.Error, className, functionName, errorMessage);
        }
        catch
        {
        }
    }

    public static void WriteInfo(string className, string functionName)
    {
    }

    public static void WriteVerbose(string className, string functionName, string message)
    {
    }
}
