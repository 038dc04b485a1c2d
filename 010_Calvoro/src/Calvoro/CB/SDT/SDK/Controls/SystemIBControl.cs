/*
 * Builds a panel for composing and sending a system control message when it loads. The panel has
 * two power-request LED toggles with labels, a BCode and an ICode bit-frame editor, a repeat count
 * and a Send/Stop button. Send packs the active bits of both editors into integers and raises
 * SendSystemControl with an IBControlParameter. It then turns the button into Stop and locks the
 * inputs. Stop raises StopSystemControl and unlocks them again. UpdateData lets incoming
 * PowerRequest frames drive the hardware LED. All child controls are created in the Load handler,
 * so the fields stay null until the control has loaded.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using GlobalCommunication;
using GlobalUI;
using LCICommunicationInterface;

namespace Calvoro.CB.SDT.SDK.Controls;

public class SystemIBControl : UserControl
{
    public event EventHandler<CustomEventArgs<IBControlParameter>> SendSystemControl;

    public event EventHandler<CustomEventArgs<IBControlParameter>> ParamsUpdated;

    public event EventHandler StopSystemControl;

    private FramesControl bCode;

    private FramesControl iCode;

    private LedControl hwPowerRequestLed;

    private LedControl powerRequestLed;

    private RoundedButton sendButton;

    private Label repeatsLabel;

    private NumericUpDown repeatsValue;

    /// <summary>
    /// Horizontal offset used both for the first LED and as the gap between each LED and its label.
    /// </summary>
    private const int PowerRequestXLocation = 20;

    private Label hwPowerRequestLabel;

    private Label powerRequestLabel;

    private System.ComponentModel.IContainer components = null;

    public SystemIBControl()
    {
        InitializeComponent();
    }
    private void ControlsView_Load(object sender, EventArgs e)
    {
        // Running y-coordinate; each row adds its height plus the standard gap, so later rows
        // stack under earlier ones.
        int num = ControlConstants.GapBetweenControls;

        hwPowerRequestLed = new LedControl();
        hwPowerRequestLed.Status = LedStatus.Normal;
        hwPowerRequestLed.Location = new System.Drawing.Point(PowerRequestXLocation, num);
        hwPowerRequestLed.Click += new EventHandler(HwPowerRequestLed_Click);
        Controls.Add(hwPowerRequestLed);

        hwPowerRequestLabel = new Label();
        hwPowerRequestLabel.AutoSize = true;
        hwPowerRequestLabel.Text = "HW Power request active";
        hwPowerRequestLabel.Font = FontsManager.Lato10;
        // Labels sit 2 pixels lower than their LED so the text lines up with it visually.
        hwPowerRequestLabel.Location = new System.Drawing.Point(40, num + 2);
        Controls.Add(hwPowerRequestLabel);

        // Enable the HW power request only for non-remote communication
        if (SDTGlobal.CommunicationType == CommunicationTypeEnum.RemoteCommunication)
        {
            hwPowerRequestLed.Enabled = false;
            hwPowerRequestLabel.Enabled = false;
        }
        else
        {
            hwPowerRequestLed.Enabled = true;
            hwPowerRequestLabel.Enabled = true;
        }

        powerRequestLed = new LedControl();
        powerRequestLed.Status = LedStatus.Normal;
        // The second LED is placed after the first label's measured AutoSize width, so this only
        // works because that label was added and sized first.
        powerRequestLed.Location = new System.Drawing.Point(40 + hwPowerRequestLabel.Width + PowerRequestXLocation, num);
        powerRequestLed.Click += new EventHandler(PowerRequestLed_Click);
        Controls.Add(powerRequestLed);

        powerRequestLabel = new Label();
        powerRequestLabel.AutoSize = true;
        powerRequestLabel.Text = "Power request active";
        powerRequestLabel.Font = FontsManager.Lato10;
        powerRequestLabel.Location = new System.Drawing.Point(powerRequestLed.Location.X + PowerRequestXLocation, num + 2);
        Controls.Add(powerRequestLabel);

        // Adjust the starting y-coordinate for bCode and iCode below the power request controls
        num += ControlConstants.GapBetweenControls + 30;

        // bCode FrameControl
        bCode = new FramesControl(FrameControlType.BCode);
        bCode.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, num);
        Controls.Add(bCode);
        num += bCode.Height + ControlConstants.GapBetweenControls;

        iCode = new FramesControl(FrameControlType.ICode);
        iCode.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, num);
        Controls.Add(iCode);
        num += iCode.Height + ControlConstants.GapBetweenControls;

        sendButton = new RoundedButton("Send", FontsManager.Lato10, 30, 60);
        // Right-aligns Send with the BCode editor and lifts it 5 pixels so it sits on the same row
        // as the repeats spinner.
        sendButton.Location = new System.Drawing.Point(bCode.Location.X + bCode.Width - sendButton.Width, num - 5);
        sendButton.Click += new EventHandler(sendButton_Click);
        Controls.Add(sendButton);

        repeatsLabel = new Label();
        repeatsLabel.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap, num);
        repeatsLabel.Text = "Repeats:";
        repeatsLabel.AutoSize = true;
        Controls.Add(repeatsLabel);

        repeatsValue = new NumericUpDown();
        // The spinner starts right after the label's measured width and is raised 3 pixels to
        // align with the label text.
        repeatsValue.Location = new System.Drawing.Point(ControlConstants.LeftControlsGap + repeatsLabel.Width, num - 3);
        repeatsValue.Size = new System.Drawing.Size(60, 100);
        // Each decimal is built from its four-int bit form (low, mid, high, flags), which here
        // gives step 10, maximum 1000 and start value 200. The minimum stays at the NumericUpDown
        // default.
        repeatsValue.Increment = new decimal(new int[] { 10, 0, 0, 0 });
        repeatsValue.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
        repeatsValue.Value = new decimal(new int[] { 200, 0, 0, 0 });

        Controls.Add(repeatsValue);

        // The panel is sized to the right edge of the BCode editor and the bottom of the Send
        // button, each plus one gap.
        Size = new System.Drawing.Size(bCode.Left + bCode.Width + ControlConstants.GapBetweenControls,
                                        sendButton.Top + sendButton.Height + ControlConstants.GapBetweenControls);
    }

    private void HwPowerRequestLed_Click(object sender, EventArgs e)
    {
        // Only toggles the LED's state; the state is read later when Send builds the parameter.
        if (hwPowerRequestLed.Status == LedStatus.Active)
            hwPowerRequestLed.Status = LedStatus.Normal;
        else
            hwPowerRequestLed.Status = LedStatus.Active;

        // no event is triggered.
    }

    private void PowerRequestLed_Click(object sender, EventArgs e)
    {
        if (powerRequestLed.Status == LedStatus.Active)
            powerRequestLed.Status = LedStatus.Normal;
        else
            powerRequestLed.Status = LedStatus.Active;

        // no event is triggered.
    }

    public (int iCodes, int bCodes) GetIBCodes()
    {
        int i = 0;
        int b = 0;
        // Bit n of each result is set when bit n is active in the matching editor. For example,
        // bits 0 and 3 give 9, and bit 31 sets the sign bit, making the value negative.
        for (int bitNumber = 0; bitNumber < 32; bitNumber++)
        {
            if (iCode.IsBitActive(bitNumber))
            {
                i |= 1 << bitNumber;
            }

            if (bCode.IsBitActive(bitNumber))
            {
                b |= 1 << bitNumber;
            }
        }

        return (i, b);
    }

    private void sendButton_Click(object sender, EventArgs e)
    {
        var (iCodes, bCodes) = GetIBCodes();
        // Both packed values are traced on every click, in Send and in Stop mode.
        Trace.WriteLine($"iCodes={iCodes} bCodes={bCodes}");
        // The button's own text is the send/stop state, so renaming the "Send" label would change
        // which branch runs.
        if (sendButton.Text.Equals("Send", StringComparison.InvariantCultureIgnoreCase))
        {
            if (SendSystemControl != null)
            {
                IBControlParameter ibControl = new IBControlParameter(iCodes, bCodes, (int)repeatsValue.Value, hwPowerRequestLed.Status == LedStatus.Active, powerRequestLed.Status == LedStatus.Active);
                SendSystemControl(this, new CustomEventArgs<IBControlParameter>(ibControl));
            }
            // The switch to Stop and the locking happen even when nobody handles
            // SendSystemControl.
            sendButton.Text = "Stop";

            // Disable the controls while sending is active.
            powerRequestLabel.Enabled = false;
            hwPowerRequestLabel.Enabled = false;
            hwPowerRequestLed.Enabled = false;
            powerRequestLed.Enabled = false;
            iCode.Enabled = false;
            bCode.Enabled = false;
            repeatsValue.Enabled = false;
        }
        else
        {
            if (StopSystemControl != null)
                StopSystemControl(this, null);
            sendButton.Text = "Send";

            // Reenable the controls after sending has stopped.
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.LocalCommunication)
            {
                hwPowerRequestLed.Enabled = true;
                hwPowerRequestLabel.Enabled = true;
            }
            powerRequestLed.Enabled = true;
            powerRequestLabel.Enabled = true;
            repeatsValue.Enabled = true;
            iCode.Enabled = true;
            bCode.Enabled = true;
        }
    }

    /// <summary>
    /// Because data from this module can only be updated via PowerRequest message
    /// So we will use this method to update the HW PowerRequest LED control.
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="value"></param>
    public void UpdateData(Frames frame, UInt32 value)
    {
        switch (frame)
        {
            case Frames.PowerRequest:
                // Any nonzero value lights the HW LED and zero clears it. Unlike a click on the
                // LED, this path does not depend on the LED being enabled.
                hwPowerRequestLed.Status = value == 0 ? LedStatus.Normal : LedStatus.Active;
                break;
            // Heartbeat and ACP frames are accepted but change nothing on this panel.
            case Frames.FrameHB:
                break;
            case Frames.FrameACP:
                break;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Name = "SystemIBControl";
        Load += new EventHandler(ControlsView_Load);
        ResumeLayout(false);
    }
}
