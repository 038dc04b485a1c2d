/*
 * Demo form that drives the custom controls from standard inputs. The constructor wires trackbar
 * events and sets up the meter and gauge after the designer has built the controls. Handlers then
 * forward trackbar positions, list selections and checkbox states to the actuator, power, meter
 * and gauge controls. Actuator status is derived by comparing each trackBar1 value with the
 * previous one kept in a field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    public partial class TestForm : Form
    {
        /// <summary>
        /// Last trackBar1 value seen by TrackBar_ValueChanged, starting at 0; compared with the new
        /// value to tell moving out from moving in.
        /// </summary>
        private int trackbar_position;
        public TestForm()
        {
            // Must run first, because every control field used below is created here.
            InitializeComponent();
            trackBar1.ValueChanged += TrackBar_ValueChanged;
            trackBar2.ValueChanged += TrackBar2_ValueChanged;
            meterControl1.Width = 100;
            meterControl1.Height = 100;
            meterControl1.Initialize(0, 10, "A");

            gaugeBarControl1.MainRange = new GaugeBarControl.Range<float>(-10, 100, Color.Red);
            gaugeBarControl1.AddRange(new GaugeBarControl.Range<float>(-10, 50, Color.Green));
            // Starts outside the main range of -10 to 100 until trackBar3 first changes.
            gaugeBarControl1.Pointer = 200;
            gaugeBarControl1.GaugeBarSize = new Size(170, 30);
            gaugeBarControl1.MeasurmentUnits = "A";
            gaugeBarControl1.EnablePointerText = true;
            gaugeBarControl1.EnableRangeText = true;
            gaugeBarControl1.EnableBoundariesText = true;
            trackBar3.ValueChanged += (o, e) =>
            {
                // Maps trackBar3 linearly onto the main range: with Maximum 15, value 6 gives 6 /
                // 15 * 110 - 10 = 34. Value 0 lands on Lower and Maximum on Upper only while
                // Minimum is 0.
                gaugeBarControl1.Pointer = (float)trackBar3.Value / (float)(trackBar3.Maximum - trackBar3.Minimum) * (gaugeBarControl1.MainRange.Upper - gaugeBarControl1.MainRange.Lower) + gaugeBarControl1.MainRange.Lower;
            };
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected index is cast directly, so list order decides which Level is sent; no
            // selection gives -1.
            batteryControl1.OnLevelChanged((PowerControl.Level)listBox1.SelectedIndex);
        }

        void TrackBar_ValueChanged(object sender, EventArgs e)
        {
            actuatorControl1.OnPositionChanged(trackBar1.Value);
            label5.Text = trackBar1.Value.ToString();
            // Ends of travel take priority: 0 and 10 report EosIn and EosOut whatever the
            // direction; other values compare with the previous one, so 4 to 5 reports MovingOut
            // and 5 to 4 MovingIn.
            if (trackBar1.Value == 0)
            {
                actuatorControl1.OnStatusChanged(ActuatorControl.Status.EosIn);
                label6.Text = ActuatorControl.Status.EosIn.ToString();
            }
            else if (trackBar1.Value == 10)
            {
                actuatorControl1.OnStatusChanged(ActuatorControl.Status.EosOut);
                label6.Text = ActuatorControl.Status.EosOut.ToString();
            }
            else if (trackBar1.Value > trackbar_position)
            {
                actuatorControl1.OnStatusChanged(ActuatorControl.Status.MovingOut);
                label6.Text = ActuatorControl.Status.MovingOut.ToString();
            }
            else
            {
                actuatorControl1.OnStatusChanged(ActuatorControl.Status.MovingIn);
                label6.Text = ActuatorControl.Status.MovingIn.ToString();
            }
            // Stored only after the comparison, so the next change is judged against this value.
            trackbar_position = trackBar1.Value;
            label2.Text = trackBar1.Value.ToString();
        }

        private void TrackBar2_ValueChanged(object sender, EventArgs e)
        {
            meterControl1.OnValueChanged(trackBar2.Value);
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            actuatorControl1.OnOverloaded(checkBox1.Checked);
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            actuatorControl1.OnBalanceError(checkBox2.Checked);
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            // Reports PositionLost both when checking and when unchecking, since Checked is not
            // read.
            actuatorControl1.OnStatusChanged(ActuatorControl.Status.PositionLost);
        }

        private void trackBar4_Scroll(object sender, EventArgs e)
        {
            // Builds a new Font on each scroll, sized 1 to 15 points by trackBar4's range.
            gaugeBarControl1.Font = new Font("Arial", trackBar4.Value);
        }
    }
}
