using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.GUI.BaseTabPage;

public partial class DataLinkedTabPage
{
    private IContainer components;

    private ToolTip toolTipGlobal;
    private ErrorProvider errorProviderDataLinked;

    [DllImport("user32.dll")]
    private static extern int SendMessage(nint hWnd, int wMsg, bool wParam, int lParam);

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();

        toolTipGlobal = new ToolTip(components);
        errorProviderDataLinked = new ErrorProvider(components);

        ((ISupportInitialize)errorProviderDataLinked).BeginInit();

        SuspendLayout();

        // 
        // errorProviderDataLinked
        // 
        errorProviderDataLinked.ContainerControl = this;

        // 
        // DataLinkedTabPage
        // 
        Name = "DataLinkedTabPage";
        Size = new System.Drawing.Size(1060, 576);
        ((ISupportInitialize)(errorProviderDataLinked)).EndInit();

        ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Releases all resources used by this <see cref="T:System.Windows.Forms.Control" />.
    /// </summary>
    /// <param name="disposing">
    /// Allows explicitly managed and unmanaged resources to be released
    /// </param>
    /// <filterpriority>2</filterpriority>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
}
