/*
 * Builds a status panel with one row for each error type passed to the constructor: each row gets
 * a caption label and an LED, and the two temperature errors also get a count text box.
 * UpdateStatus reads the given ErrorState as bit flags. A nonzero value shows the troubleshoot
 * icon and lights the LED of each set flag that has a row. Zero hides the icon and returns every
 * LED to Normal. The overload with counts also writes the two counters when their boxes exist. A
 * click on the icon is passed on as TroubleshootClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Properties;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public partial class ErrorStatusControl : UserControl
    {
        /// <summary>
        /// Caption text for each supported error. Initialize indexes this table directly, so any
        /// ErrorState passed to the constructor that is not one of these four keys throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ErrorState, string> ErrLabelText =
            new Dictionary<ErrorState, string>
            {
                {ErrorState.HbridgeError, "H-Bridge"},
                {ErrorState.TempErrorAmbient, "Temp Error Ambient"},
                {ErrorState.TempFETs, "Temp FETs"},
                {ErrorState.PowerRequestError, "Power Request Error"},
            };

        public event EventHandler TroubleshootClick;

        /// <summary>
        /// InitializeComponent must run first, because Initialize styles title and hooks
        /// troubleShootIcon, which it creates.
        /// </summary>
        public ErrorStatusControl(List<ErrorState> errors)
        {
            InitializeComponent();
            this.Initialize(errors);
        }
        
        protected virtual void Initialize(List<ErrorState> errors)
        {
            // Fixed layout: LEDs at x=33, captions at x=56, the first row at y=29.
            int XPos = 33;
            int textPos = 56;
            int yPos = 29;

            // List order sets row order, and each entry adds a row. For example, the third entry
            // gets its LED at y=29+2*22=73 and its caption at y=77.
            foreach (ErrorState e in errors)
            {
                string ename = e.ToString();
                // The caption sits 4 px below the row top so that it lines up with the LED.
                this.CreateErrorLabel(textPos, yPos + 4, "label" + ename, ErrLabelText[e]);
                switch (e)
                {
                    case ErrorState.HbridgeError:
                        // Only listed errors get an LED field; unlisted ones stay null, and
                        // UpdateErrorState skips null LEDs.
                        this.ledHBridge = this.CreateLed(XPos, yPos, "led" + ename);
                        break;
                    case ErrorState.TempFETs:
                        this.ledTempFets = this.CreateLed(XPos, yPos, "led" + ename);
                        // Count boxes go at x=197 on the same row. They are created only for the
                        // two temperature errors, so the counters in UpdateStatus are written only
                        // when these are listed.
                        this.textBoxFets = this.CreateErrorCountTextBox(197, yPos, "textBox" + ename);
                        break;
                    case ErrorState.TempErrorAmbient:
                        this.ledTempError = this.CreateLed(XPos, yPos, "led" + ename);
                        this.textBoxErrorAmbient = this.CreateErrorCountTextBox(197, yPos, "textBox" + ename);
                        break;
                    case ErrorState.PowerRequestError:
                        this.ledPowerRequest = this.CreateLed(XPos, yPos, "led" + ename);
                        break;
                }
                // Each row is 22 px below the previous one.
                yPos += 22;
            }

            this.title.UseCompatibleTextRendering = true;
            this.title.Font = FontsManager.LatoBold14;
            
            this.troubleShootIcon.Click += new System.EventHandler(this.troubleshootIcon_Click);
            // The icon stays hidden until an UpdateStatus call reports a nonzero state.
            this.troubleShootIcon.Visible = false;
        }
        
        /// <summary>
        /// This mehod update status LEDs and errors counters if it is present
        /// </summary>
        /// <param name="errorStatus">Error status</param>
        /// <param name="errorAmbientCount">Ambient Temperature error count</param>
        /// <param name="errorFetsCount">Fets Temperature error count</param>
        public virtual void UpdateStatus(ErrorState errorStatus, uint errorAmbientCount, uint errorFetsCount)
        {
            this.UpdateStatus(errorStatus);
            if (this.textBoxErrorAmbient != null)
            {
                this.textBoxErrorAmbient.Text = errorAmbientCount.ToString();
            }

            if (this.textBoxFets != null)
            {
                this.textBoxFets.Text = errorFetsCount.ToString();
            }
        }
        
        /// <summary>
        /// Method for update status LED's only
        /// </summary>
        /// <param name="errorStatus">Error status</param>
        public virtual void UpdateStatus(ErrorState errorStatus)
        {
            // Zero means no flag is set. Any set bit, even one with no row, shows the icon.
            if ((uint)errorStatus != 0)
            {
                this.troubleShootIcon.Visible = true;

                // UpdateErrorState resets all LEDs before lighting the set flags, so a flag that
                // was cleared since the last call goes back to Normal.
                this.UpdateErrorState(errorStatus);
            }
            else
            {
                this.troubleShootIcon.Visible = false;

                this.ResetLeds();
            }
        }
        
        protected virtual LedControl CreateLed(int posX, int posY, string name)
        {
            LedControl led = new LedControl();
            // With ActiveOnly false, a Normal LED is drawn as a white circle with an outline
            // instead of being transparent.
            led.ActiveOnly = false;
            led.Location = new System.Drawing.Point(posX, posY);
            led.Margin = new System.Windows.Forms.Padding(0);
            led.Name = name;
            led.Size = new System.Drawing.Size(25, 23);
            led.Status = LedStatus.Normal;
            this.Controls.Add(led);
            return led;
        }

        protected virtual void CreateErrorLabel(int posX, int posY, string name, string text)
        {
            System.Windows.Forms.Label l = new System.Windows.Forms.Label();
            l.AutoSize = true;
            l.Location = new System.Drawing.Point(posX, posY);
            l.Name = name;
            // Every caption gets the same TabIndex.
            l.TabIndex = 2;
            l.Text = text;
            
            l.UseCompatibleTextRendering = true;
            l.Font = FontsManager.Lato9;
            
            this.Controls.Add(l);
        }
        
        protected virtual TextBox CreateErrorCountTextBox(int posX, int posY, string name)
        {
            TextBox textBox = new TextBox();
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Location = new System.Drawing.Point(posX, posY);
            textBox.Name = name;
            textBox.Size = new System.Drawing.Size(24, 20);
            // "X" is shown until the first UpdateStatus call that passes counts.
            textBox.Text = "X";
            textBox.TextAlign = HorizontalAlignment.Center;
            this.Controls.Add(textBox);
            return textBox;
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before the base disposal runs.
            this.troubleShootIcon.Click -= new
            System.EventHandler(this.troubleshootIcon_Click);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void troubleshootIcon_Click(object sender, EventArgs e)
        {
            // The null-conditional call does nothing when there are no subscribers. The sender
            // passed on is this control, not the picture box.
            this.TroubleshootClick?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void UpdateErrorState(ErrorState status)
        {
            ResetLeds();
            // A flag lights its LED only if it is set in status and its row was created; both
            // conditions are checked for each of the four flags in turn.
            if ((status & ErrorState.HbridgeError) == ErrorState.HbridgeError && ledHBridge != null)
            {
                ledHBridge.Status = LedStatus.Error;
            }

            if ((status & ErrorState.TempErrorAmbient) == ErrorState.TempErrorAmbient && ledTempError != null)
            {
                ledTempError.Status = LedStatus.Error;
            }

            if ((status & ErrorState.TempFETs) == ErrorState.TempFETs && ledTempFets != null)
            {
                ledTempFets.Status = LedStatus.Error;
            }

            if ((status & ErrorState.PowerRequestError) == ErrorState.PowerRequestError && ledPowerRequest != null)
            {
                ledPowerRequest.Status = LedStatus.Error;
            }
        }
        
        protected virtual void ResetLeds()
        {
            // Resets every LedControl that is a direct child. These are exactly the LEDs created
            // by CreateLed.
            foreach (var led in this.Controls.OfType<LedControl>())
            {
                led.Status = LedStatus.Normal;
            }
        }
    }
}
