/*
 * Parses /name=value or -name=value arguments for a process id, extra arguments and an unzip path,
 * then waits up to ten seconds for that process to exit and kills it if it is still running. It
 * then starts the GUI executable next to this program with the collected arguments. Failures to
 * find or kill the process are ignored, so the launch still happens.
 */
using System.Diagnostics;

namespace Calvoro.CB.SDT.AppLauncher;

internal class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        int processId = 0;
        bool hasProcessId = false;
        string launchArguments = string.Empty;
        string unzipPath = string.Empty;
        foreach (string argument in args)
        {
            // Skips arguments with no prefix, no '=', or an empty value after '='.
            if ((!argument.StartsWith("/") && !argument.StartsWith("-")) || argument.IndexOf('=') < 0 || argument.Length == argument.IndexOf('=') + 1)
            {
                continue;
            }
            // The length passed is the index of '=', so the key keeps its '=': "/pid=42" has '='
            // at 4, giving "pid=".
            switch (argument.Substring(1, argument.IndexOf('=')).ToLower())
            {
                case "pid=":
                    // A value that is not an int leaves hasProcessId false, and a later pid
                    // argument overrides an earlier one.
                    hasProcessId = int.TryParse(argument.Substring(argument.IndexOf('=') + 1), out processId);
                    break;
                case "args=":
                    launchArguments = argument.Substring(argument.IndexOf('=') + 1);
                    break;
                case "unzip=":
                    unzipPath = argument.Substring(argument.IndexOf('=') + 1);
                    break;
            }
        }
        if (!string.IsNullOrEmpty(unzipPath))
        {
            launchArguments = $"{launchArguments} /unzip=\"{unzipPath}\"";
        }
        if (hasProcessId)
        {
            try
            {
                // Throws if no such process is running; that is caught below.
                Process processById = Process.GetProcessById(processId);
                if (!WaitForExit(processById, 10000))
                {
                    processById.Kill();
                }
            }
            catch (SystemException)
            {
            }
        }
        string fileName = Path.Combine(AppContext.BaseDirectory, "Calvoro.CB.SDT.GUI.exe");
        if (File.Exists(fileName))
        {
            Process.Start(fileName, launchArguments);
        }
    }

    /// <summary>
    /// Process.WaitForExit(ms) under Mono returns false at once for a process this one did not
    /// start, so HasExited is polled instead.
    /// </summary>
    private static bool WaitForExit(Process process, int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Polls every 100 ms until the process exits or the time limit passes.
        while (!process.HasExited && watch.ElapsedMilliseconds < milliseconds)
        {
            Thread.Sleep(100);
        }
        return process.HasExited;
    }
}
