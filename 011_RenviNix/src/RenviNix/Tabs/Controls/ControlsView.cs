/*
 * Builds the controls page: a title carrying the version number, a tab control of bus panels, and
 * a note label, all laid out by InitializeComponent. Tab leave and tab change events are re-raised
 * as StopReadData and UpdateReadData, which carries the selected index. UpdateView routes incoming
 * values to the panels by key. The IB panel exists only when the communication type is not FDCAN,
 * so calls to it use null-conditional access while the other panels are asserted non-null.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.Controls;

/// <summary>
/// ControlsView is a user control that contains OpenBusPanelIB, OpenBusPanelOthers, OpenBusPanelHA.
/// </summary>
public class ControlsView : SDTView
{
    /// <summary>
    /// Shown on the "ID1-ID2" tab.
    /// </summary>
    private OpenBusPanelHA? openBusPanel1;
    /// <summary>
    /// Shown on the "ID3-ID7" tab.
    /// </summary>
    private OpenBusPanelOthers? openBusPanel2;
    /// <summary>
    /// Stays null when communication is FDCAN.
    /// </summary>
    private OpenBusPanelIB? openBusPanel3;
    private CalvoroTabControl? tabControl;

    /// <summary>
    /// Occurs when the active tab changes.
    /// </summary>
    public event EventHandler<uint>? UpdateReadData;
    /// <summary>
    /// Raised with null event arguments when the tab control leaves its active tab.
    /// </summary>
    public event EventHandler? StopReadData;

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlsView"/> class.
    /// </summary>
    public ControlsView()
    {
        InitializeComponent();

        // Replaces the designer font after InitializeComponent and appends the version. With major
        // 2 and minor 5, the title gains " v2.5".
        titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
        titleLabel.UseCompatibleTextRendering = true;
        titleLabel.Text = $"{titleLabel.Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";

        labelNote.Font = GlobalUI.FontsManager.Lato9;
        labelNote.UseCompatibleTextRendering = true;

        tabControl = new CalvoroTabControl();
        tabControl.LeaveActiveTab += LeaveActiveTabHandler;
        tabControl.ActiveTabChanged += ActiveTabChangedHandler;
        // Must follow the version suffix so the tab control's title includes it.
        tabControl.Title = this.titleLabel.Text;

        openBusPanel1 = new OpenBusPanelHA(true);
        openBusPanel2 = new OpenBusPanelOthers(true);

        // Tabs are added in this order: HA, Others, then IB when present. UpdateReadData
        // subscribers receive the selected tab index.
        tabControl.AddTab("ID1-ID2", openBusPanel1);

        tabControl.AddTab("ID3-ID7", openBusPanel2);
        if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.FDCAN)
        {
            openBusPanel3 = new OpenBusPanelIB(true);
            tabControl.AddTab("IB Codes", openBusPanel3);
        }

        // Fills mainPanel, whose 20/10 padding leaves a margin around the tabs.
        mainPanel.Controls.Add(tabControl);
        tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
    }

    private void LeaveActiveTabHandler(object? sender, EventArgs e)
    {
        if (StopReadData != null)
        {
            this.StopReadData(this, null);
        }
    }

    private void ActiveTabChangedHandler(object? sender, EventArgs e)
    {
        if (UpdateReadData != null)
        {
            // The index is read only when a subscriber exists.
            uint index = (uint)tabControl!.SelectedTabIndex;
            this.UpdateReadData?.Invoke(this, index);
        }
    }

    /// <summary>
    /// Updates the bus panels with the received values.
    /// </summary>
    public void UpdateView(Dictionary<MELVALINDataValueType, uint> values)
    {
        // Keys with no case are ignored. PowerRequest goes to every panel, and ICode and BCode
        // values are dropped when no IB panel exists.
        foreach (KeyValuePair<MELVALINDataValueType, uint> item in values)
        {
            switch (item.Key)
            {
                case MELVALINDataValueType.FrameHB:
                    this.openBusPanel1!.UpdateData(Frames.FrameHB, item.Value);
                    break;
                case MELVALINDataValueType.FrameACP:
                    this.openBusPanel1!.UpdateData(Frames.FrameACP, item.Value);
                    break;
                case MELVALINDataValueType.PowerRequest:
                    this.openBusPanel1!.UpdateData(Frames.PowerRequest, item.Value);
                    this.openBusPanel2!.UpdateData(Frames.PowerRequest, item.Value);
                    this.openBusPanel3?.UpdateData(Frames.PowerRequest, item.Value);
                    break;
                case MELVALINDataValueType.FrameService:
                    this.openBusPanel2!.UpdateData(Frames.FrameService, item.Value);
                    break;
                case MELVALINDataValueType.FrameExBits:
                    this.openBusPanel2!.UpdateData(Frames.FrameExBits, item.Value);
                    break;
                case MELVALINDataValueType.FrameRes:
                    this.openBusPanel2!.UpdateData(Frames.FrameRes, item.Value);
                    break;
                case MELVALINDataValueType.FrameScale:
                    this.openBusPanel2!.UpdateData(Frames.FrameScale, item.Value);
                    break;
                case MELVALINDataValueType.FrameData:
                    this.openBusPanel2!.UpdateData(Frames.FrameData, item.Value);
                    break;

                case MELVALINDataValueType.ICodeStatus:
                    this.openBusPanel3?.UpdateData(Frames.ICodes, item.Value);
                    break;

                case MELVALINDataValueType.BCodeStatus:
                    this.openBusPanel3?.UpdateData(Frames.BCodes, item.Value);
                    break;
            }
        }
    }



    #region Component Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer? components = null;

    /// <summary>
    /// Declared null! because the constructor assigns them first, through InitializeComponent.
    /// </summary>
    private System.Windows.Forms.Panel topPanel = null!;
    private System.Windows.Forms.Label titleLabel = null!;
    private System.Windows.Forms.Panel mainPanel = null!;
    private System.Windows.Forms.Panel bottomPanel = null!;
    private System.Windows.Forms.Label labelNote = null!;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // Disposes the designer container only on explicit disposal, then lets the base release
        // the controls.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.topPanel = new System.Windows.Forms.Panel();
        this.titleLabel = new System.Windows.Forms.Label();
        this.mainPanel = new System.Windows.Forms.Panel();
        this.bottomPanel = new System.Windows.Forms.Panel();
        this.labelNote = new System.Windows.Forms.Label();
        this.topPanel.SuspendLayout();
        this.bottomPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // topPanel
        // 
        this.topPanel.Controls.Add(this.titleLabel);
        this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.topPanel.Location = new System.Drawing.Point(0, 0);
        this.topPanel.Name = "topPanel";
        this.topPanel.Size = new System.Drawing.Size(645, 51);
        this.topPanel.TabIndex = 8;
        // 
        // titleLabel
        // 
        this.titleLabel.AutoSize = true;
        this.titleLabel.Font = new System.Drawing.Font("Lato", 18F, System.Drawing.FontStyle.Bold);
        this.titleLabel.Location = new System.Drawing.Point(22, 17);
        this.titleLabel.Name = "titleLabel";
        this.titleLabel.Size = new System.Drawing.Size(424, 35);
        this.titleLabel.TabIndex = 2;
        this.titleLabel.Text = "Contoso Controls Input-Output";
        // 
        // mainPanel
        // 
        this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mainPanel.Location = new System.Drawing.Point(0, 51);
        this.mainPanel.Name = "mainPanel";
        this.mainPanel.Padding = new System.Windows.Forms.Padding(20, 10, 20, 10);
        this.mainPanel.Size = new System.Drawing.Size(645, 211);
        this.mainPanel.TabIndex = 5;
        // 
        // bottomPanel
        // 
        this.bottomPanel.Controls.Add(this.labelNote);
        this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.bottomPanel.Location = new System.Drawing.Point(0, 262);
        this.bottomPanel.Name = "bottomPanel";
        this.bottomPanel.Size = new System.Drawing.Size(645, 23);
        this.bottomPanel.TabIndex = 9;
        // 
        // labelNote
        // 
        this.labelNote.AutoSize = true;
        this.labelNote.Location = new System.Drawing.Point(25, 7);
        this.labelNote.Name = "labelNote";
        this.labelNote.Size = new System.Drawing.Size(581, 20);
        this.labelNote.TabIndex = 6;
        this.labelNote.Text = "Contoso is not liable for any damage or accidents caused by misuse of Service Data " +
    "Tool";
        // 
        // ControlsView
        // 
        this.Controls.Add(this.mainPanel);
        this.Controls.Add(this.bottomPanel);
        this.Controls.Add(this.topPanel);
        this.Name = "ControlsView";
        this.Size = new System.Drawing.Size(645, 285);
        this.topPanel.ResumeLayout(false);
        this.topPanel.PerformLayout();
        this.bottomPanel.ResumeLayout(false);
        this.bottomPanel.PerformLayout();
        this.ResumeLayout(false);
    }
    #endregion

}
