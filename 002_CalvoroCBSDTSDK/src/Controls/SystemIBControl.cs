/*
 * Provides a WinForms panel for composing and sending an I/B code control command. The panel holds
 * two power-request LEDs with labels, a B-code and an I-code frame selector, a repeat count and a
 * Send/Stop button. All child controls are created in the Load handler rather than in
 * InitializeComponent, so their fields stay null until Load has run, and GetIBCodes, the button
 * handler and UpdateData all rely on them. Pressing Send packs both 32-bit masks, the repeat count
 * and the two LED states into an IBControlParameter raised through SendSystemControl, then locks
 * the inputs. Pressing Stop raises StopSystemControl and unlocks them.
 */
using Calvoro.CB.SDT.Business;

namespace Calvoro.CB.SDT.SDK.Controls
{
    using GlobalUI;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class SystemIBControl : UserControl
    {
        /// <summary>
        /// B-code selector; GetIBCodes reads its bits 0 to 31 into the second mask of the result.
        /// </summary>
        private FramesControl bCode;

        private FramesControl iCode;

        /// <summary>
        /// Hardware power-request LED, toggled by clicks and also driven from outside by
        /// UpdateData; it is disabled while the communication type is LcbLinBus.
        /// </summary>
        private LedControl hwPowerRequestLed;

        private LedControl powerRequestLed;

        private RoundedButton sendButton;

        private Label repeatsLabel;

        /// <summary>
        /// Repeat count passed to the command, ranging from 0 to 1000 in steps of 10 and starting
        /// at 200.
        /// </summary>
        private NumericUpDown repeatsValue;

        /// <summary>
        /// Used both as the x of the first LED and as the offset from each LED to its label.
        /// </summary>
        private const int PowerRequestXLocation = 20;
        private Label hwPowerRequestLabel;
        private Label powerRequestLabel;

        private IContainer components;

        /// <summary>
        /// Raised on Send, and only when a handler is attached.
        /// </summary>
        public event EventHandler<CustomEventArgs<LCICommunicationInterface.IBControlParameter>> SendSystemControl;

        public event EventHandler<CustomEventArgs<LCICommunicationInterface.IBControlParameter>> ParamsUpdated;

        /// <summary>
        /// Raised on Stop with null event arguments.
        /// </summary>
        public event EventHandler StopSystemControl;

        public SystemIBControl()
        {
            // Only the Load hookup happens here; the visible layout is built later in
            // ControlsView_Load.
            InitializeComponent();
        }

        private void ControlsView_Load(object sender, EventArgs e)
        {
            // topPosition walks downward, and each row advances it by its own height plus the
            // standard gap.
            var topPosition = ControlConstants.GapBetweenControls;
            hwPowerRequestLed = new LedControl();
            hwPowerRequestLed.Status = LedStatus.Normal;
            hwPowerRequestLed.Location = new Point(PowerRequestXLocation, topPosition);
            hwPowerRequestLed.Click += HwPowerRequestLed_Click;
            this.Controls.Add(hwPowerRequestLed);

            hwPowerRequestLabel = new Label();
            hwPowerRequestLabel.AutoSize = true;
            hwPowerRequestLabel.Text = @"HW Power request active";
            hwPowerRequestLabel.Font = FontsManager.Lato10;
            hwPowerRequestLabel.Location = new Point(40, topPosition + 2);
            this.Controls.Add(hwPowerRequestLabel);

            // On the LIN bus the hardware LED and its label start disabled; every other
            // communication type enables them.
            if (SDTGlobal.CommunicationType == (GlobalCommunication.CommunicationTypeEnum)GlobalCommunication.CommunicationTypeEnum.LcbLinBus)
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
            // The second LED is placed after the first label, so its x depends on that label's
            // measured width.
            powerRequestLed.Location = new Point(40 + hwPowerRequestLabel.Width + PowerRequestXLocation, topPosition);
            powerRequestLed.Click += PowerRequestLed_Click;
            this.Controls.Add(powerRequestLed);

            powerRequestLabel = new Label();
            powerRequestLabel.AutoSize = true;
            powerRequestLabel.Text = @"Power request active";
            powerRequestLabel.Font = FontsManager.Lato10;
            powerRequestLabel.Location = new Point(powerRequestLed.Location.X + PowerRequestXLocation, topPosition + 2);
            this.Controls.Add(powerRequestLabel);

            // Treats the LED row as 30 px tall before starting the frame selectors.
            topPosition += ControlConstants.GapBetweenControls + 30;
            bCode = new FramesControl(FrameControlType.BCode);
            bCode.Location = new Point(ControlConstants.LeftControlsGap, topPosition);
            this.Controls.Add(bCode);
            topPosition += bCode.Height + ControlConstants.GapBetweenControls;

            iCode = new FramesControl(FrameControlType.ICode);
            iCode.Location = new Point(ControlConstants.LeftControlsGap, topPosition);
            this.Controls.Add(iCode);
            topPosition += iCode.Height + ControlConstants.GapBetweenControls;

            sendButton = new RoundedButton("Send", FontsManager.Lato10, 30, 60);
            // Right-aligns the button with the right edge of bCode and raises it 5 px to line up
            // with the repeats label.
            sendButton.Location = new Point(bCode.Location.X + bCode.Width - sendButton.Width, topPosition - 5);
            sendButton.Click += sendButton_Click;
            this.Controls.Add(sendButton);

            this.repeatsLabel = new Label();
            this.repeatsLabel.Location = new Point(ControlConstants.LeftControlsGap, topPosition);
            this.repeatsLabel.Text = $"Repeats:";
            this.repeatsLabel.AutoSize = true;
            this.Controls.Add(repeatsLabel);

            this.repeatsValue = new NumericUpDown();
            // Places the numeric box directly after the label's width on the same row.
            this.repeatsValue.Location = new Point(ControlConstants.LeftControlsGap + this.repeatsLabel.Width, topPosition - 3);
            this.repeatsValue.Size = new Size(60, 100);
            this.repeatsValue.Increment = 10;
            this.repeatsValue.Maximum = 1000;
            this.repeatsValue.Value = 200;
            this.Controls.Add(this.repeatsValue);

            // Sizes the control to the B-code selector's right edge plus a gap, and to below the
            // button plus a gap.
            this.Size = new Size(bCode.Left + bCode.Width + ControlConstants.GapBetweenControls, sendButton.Top + sendButton.Height + ControlConstants.GapBetweenControls);
        }

        /// <summary>
        /// Toggles the LED so that Active becomes Normal and any other status becomes Active.
        /// </summary>
        private void HwPowerRequestLed_Click(object sender, EventArgs e)
        {
            if (hwPowerRequestLed.Status == LedStatus.Active)
            {
                hwPowerRequestLed.Status = LedStatus.Normal;
                return;
            }
            hwPowerRequestLed.Status = LedStatus.Active;
        }

        private void PowerRequestLed_Click(object sender, EventArgs e)
        {
            if (powerRequestLed.Status == LedStatus.Active)
            {
                powerRequestLed.Status = LedStatus.Normal;
                return;
            }
            powerRequestLed.Status = LedStatus.Active;
        }

        /// <summary>
        /// Builds two masks in which bit i is set when bit i of the selector is active. For
        /// example, I-code bits 0 and 3 give iCodes = 9. Bit 31 lands in the sign bit, which makes
        /// the mask negative.
        /// </summary>
        public (int iCodes, int bCodes) GetIBCodes()
        {
            int iCodes = 0;
            int bCodes = 0;

            for (int i = 0; i < 32; i++)
            {
                if (iCode.IsBitActive(i))
                {
                    iCodes |= 1 << i;
                }

                if (bCode.IsBitActive(i))
                {
                    bCodes |= 1 << i;
                }

            }

            return (iCodes, bCodes);
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            (int iCodes, int bCodes) = GetIBCodes();
            System.Diagnostics.Trace.WriteLine($@"iCodes={iCodes} bCodes={bCodes}");
            // The button text serves as the run state: "Send" means idle and anything else means
            // running.
            if (sendButton.Text.Equals("Send", StringComparison.InvariantCultureIgnoreCase))
            {
                // The parameter is only built when a subscriber exists, but the UI switches to the
                // running state either way.
                if (SendSystemControl != null)
                {
                    LCICommunicationInterface.IBControlParameter ibParam = new LCICommunicationInterface.IBControlParameter(iCodes, bCodes, (int)repeatsValue.Value, hwPowerRequestLed.Status == LedStatus.Active, powerRequestLed.Status == LedStatus.Active);
                    SendSystemControl(this, new CustomEventArgs<LCICommunicationInterface.IBControlParameter>(ibParam));
                }

                // Locks every input so the running command cannot be edited until Stop is pressed.
                sendButton.Text = @"Stop";
                powerRequestLabel.Enabled = false;
                hwPowerRequestLabel.Enabled = false;
                hwPowerRequestLed.Enabled = false;
                powerRequestLed.Enabled = false;
                iCode.Enabled = false;
                bCode.Enabled = false;
                repeatsValue.Enabled = false;
                return;
            }

            if (StopSystemControl != null)
            {
                StopSystemControl(this, null);
            }

            sendButton.Text = @"Send";
            // Re-enables the hardware LED under the same LIN bus rule that Load applies, while the
            // other inputs are always re-enabled.
            if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.LcbLinBus)
            {
                hwPowerRequestLed.Enabled = true;
                hwPowerRequestLabel.Enabled = true;
            }

            powerRequestLed.Enabled = true;
            powerRequestLabel.Enabled = true;
            this.repeatsValue.Enabled = true;
            iCode.Enabled = true;
            bCode.Enabled = true;
        }

        /// <summary>
        /// Only PowerRequest frames have an effect, where any nonzero value sets the hardware LED
        /// Active and zero sets it Normal. Other frames are ignored. The update runs whether or not
        /// a command is in progress.
        /// </summary>
        public void UpdateData(Frames frame, uint value)
        {
            switch (frame)
            {
                case Frames.PowerRequest:
                    hwPowerRequestLed.Status = value == 0 ? LedStatus.Normal : LedStatus.Active;
                    break;
                case Frames.FrameHB:
                    break;
                case Frames.FrameACP:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, then lets the base
            // class release the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SystemIBControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "SystemIBControl";
            this.Load += new System.EventHandler(this.ControlsView_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
