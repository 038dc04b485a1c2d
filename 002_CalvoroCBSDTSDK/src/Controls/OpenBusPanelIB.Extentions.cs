using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls;

public partial class OpenBusPanelIB : UserControl
{
    private bool showPowerRequest;

    private LedControl powerRequestLed = null!;
    private FramesControl bCode = null!;
    private FramesControl iCode = null!;

    private const int PowerRequestXLocation = 630;

    #region Ctor

    public OpenBusPanelIB(bool powerRequest)
    {
        showPowerRequest = powerRequest;
        InitializeComponent();
    }
    #endregion

    private void ControlsView_Load(object sender, EventArgs e)
    {
        int gap = ControlConstants.GapBetweenControls;

        // The power request row takes the top slot, so the grids below start one extra gap lower.
        if (showPowerRequest == true)
        {
            powerRequestLed = new LedControl();
            powerRequestLed.Status = LedStatus.Normal;
            powerRequestLed.Location = new Point(PowerRequestXLocation, gap);
            Controls.Add(powerRequestLed);

            Label powerRequestLabel = new Label();
            powerRequestLabel.AutoSize = true;
            powerRequestLabel.Text = "Power request";
            powerRequestLabel.Font = FontsManager.Lato10;
            powerRequestLabel.Location = new Point(PowerRequestXLocation + 20, gap + 2);
            Controls.Add(powerRequestLabel);

            gap += ControlConstants.GapBetweenControls;
        }

        bCode = new FramesControl(FrameControlType.BCode);
        bCode.Location = new Point(ControlConstants.LeftControlsGap, gap);
        Controls.Add(bCode);
        gap += bCode.Height + ControlConstants.GapBetweenControls;

        iCode = new FramesControl(FrameControlType.ICode);
        iCode.Location = new Point(ControlConstants.LeftControlsGap, gap);
        Controls.Add(iCode);

        this.Size = new Size(ControlConstants.LeftControlsGap + iCode.Width + ControlConstants.GapBetweenControls, iCode.Location.Y + iCode.Height + ControlConstants.GapBetweenControls);
    }

    public void UpdateData(Frames frame, uint value)
    {

        switch (frame)
        {
            case Frames.PowerRequest:
                // Null when the panel was built without a power request or before Load; any
                // nonzero value lights it.
                if (powerRequestLed != null)  
                    powerRequestLed.Status = value == 0 ? LedStatus.Normal : LedStatus.Active;
                break;

            case Frames.ICodes:
                iCode?.UpdateIndicators(value);
                break;

            case Frames.BCodes:
                bCode?.UpdateIndicators(value);
                break;
            default:
                break;
        }

    }
}
