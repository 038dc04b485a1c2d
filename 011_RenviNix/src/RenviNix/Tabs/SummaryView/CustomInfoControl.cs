using Calvoro.CB.SDT.SDK.Controls;
using GlobalUI;

namespace RenviNix.Tabs.SummaryView
{
    /// <summary>
    /// The Summary tab's status indicator: one LED for a control box error (error, warning or
    /// forced stop) and one for the duty cycle guard, each lit while its state is set.
    /// </summary>
    public class CustomInfoControl : UserControl
    {
        private const int RowHeight = 24;

        private readonly LedControl _errorLed;
        private readonly LedControl _dcgLed;

        public CustomInfoControl()
        {
            Size = new Size(200, 2 * RowHeight + 6);
            _errorLed = AddRow("Error", 0);
            _dcgLed = AddRow("Duty cycle guard", 1);
        }

        public void UpdateError(bool isError)
        {
            SetLed(_errorLed, isError);
        }

        public void UpdateDCG(bool isActive)
        {
            SetLed(_dcgLed, isActive);
        }

        private void SetLed(LedControl led, bool isSet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetLed(led, isSet)));
                return;
            }
            led.Status = isSet ? LedStatus.Error : LedStatus.Normal;
        }

        private LedControl AddRow(string text, int row)
        {
            LedControl led = new LedControl(Color.Red);
            led.Size = new Size(21, 21);
            led.Location = new Point(0, row * RowHeight);
            Controls.Add(led);

            Label label = new Label();
            label.Text = text;
            label.Font = FontsManager.Lato10;
            label.AutoSize = true;
            label.Location = new Point(led.Right + 5, row * RowHeight + 3);
            Controls.Add(label);
            return led;
        }
    }
}
