// Stand-in for Dotnetrix.Controls.TabControl (third-party, not served by the package registry).
// 005's CustomTabMenu derives from it and uses only what the WinForms TabControl already has:
// TabPages, SelectedIndex/SelectedIndexChanged, the virtual DisplayRectangle and UpdateStyles.
namespace Dotnetrix.Controls
{
    public class TabControl : System.Windows.Forms.TabControl
    {
    }
}
