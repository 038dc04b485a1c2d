/*
 * Closes a top-level window found by its exact title by sending it WM_CLOSE through user32. When
 * no window has that title, a line goes to System.Diagnostics.Trace instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Calvoro.CB.SDT.Utils;
public class WindowHandler
{
    const uint WM_CLOSE = 16;
    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    [DllImport("user32.dll", SetLastError = true)]
    static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam,
    IntPtr lParam);

    public static void CloseWindow(string windowName)
    {
        // A null class name matches windows of any class. FindWindow returns a single window, so
        // each call closes at most one.
        var windowPtr = FindWindow(null, windowName);
        if (windowPtr != IntPtr.Zero)
        {
            // SendMessage waits until the window has handled the message, and its result is
            // ignored.
            SendMessage(windowPtr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        else
        {
            // Fully qualified because this namespace declares its own Trace class.
            System.Diagnostics.Trace.WriteLine("Window not found!");
        }
    }
}
