/*
 * Finds the nearest ancestor whose type is exactly T, searching at most searchDepth parents up,
 * and returns null when there is none.
 */
using System;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.Utils;

public static class UserControlExtensions
{
    public static T GetParentControl<T>(this Control control, int searchDepth) where T : Control
    {
        do
        {
            control = control.Parent;
            // Depth 1 checks only the direct parent, and depth 0 or less returns null at once.
            // Subclasses of T don't match because the type test is exact.
            if (control == null || !(searchDepth-- > 0))
            {
                return null;
            }
        } while (control.GetType() != typeof(T));

        return (T)Convert.ChangeType(control, typeof(T));
    }
}
