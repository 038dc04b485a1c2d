/*
 * The entry point: runs the WinForms message loop with a TestForm as the main window until that
 * window closes.
 */
using GlobalUI;
using System.ComponentModel.Design.Serialization;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;

namespace CustomControls
{
    public sealed class Program
    {
        public static void Main()
        {
            Application.Run( new TestForm());
        }
    }
}
