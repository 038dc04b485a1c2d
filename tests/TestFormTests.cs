/*
 * Opens the demo TestForm and drives its trackbars, list box and check box through their
 * properties. It checks that the linked labels, gauges and actuator control follow each change. At
 * the end it renders the form to a bitmap, which runs its painting code.
 */
using System.Drawing;
using System.Windows.Forms;
using CustomControls;

namespace Calvoro.Tests
{
    public class TestFormTests
    {
        /// <summary>
        /// The search includes nested controls, and Single fails the test if the name is missing or
        /// found twice.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void DemoFormControlsFollowTrackbarsListboxAndCheckbox()
        {
            // Checks that the shared bold font has a usable height before the form is built.
            Assert.True(GlobalUI.FontsManager.LatoBold9.Height > 0);
            using var form = new TestForm();
            form.Show();
            // Lets pending window messages run, so the form's handles and layout exist before any
            // value changes.
            Application.DoEvents();

            var position = Find<TrackBar>(form, "trackBar1");
            position.Value = 4;
            Assert.Equal("4", Find<Label>(form, "label5").Text);
            // The trackbar value also sets a state text: 4 shows MovingOut and 0 shows EosIn.
            Assert.Equal("MovingOut", Find<Label>(form, "label6").Text);
            position.Value = 0;
            Assert.Equal("EosIn", Find<Label>(form, "label6").Text);

            var gauge = Find<GaugeBarControl>(form, "gaugeBarControl1");
            Find<TrackBar>(form, "trackBar3").Value = 6;
            Assert.Equal(34f, gauge.Pointer.Value, 3);

            Find<ListBox>(form, "listBox1").SelectedIndex = 2;
            var batteryBar = Find<PowerControl>(form, "batteryControl1").Controls.OfType<GaugeBarControl>().Single();
            Assert.Equal(6f, batteryBar.Pointer);

            var enable = Find<CheckBox>(form, "checkBox4");
            var actuator = Find<ActuatorControl>(form, "actuatorControl1");
            enable.Checked = true;
            // Turning the check box on and back off must leave the actuator inactive.
            enable.Checked = false;
            Assert.False(actuator.IsActive);

            Application.DoEvents();
            using var shot = new Bitmap(form.Width, form.Height);
            form.DrawToBitmap(shot, new Rectangle(Point.Empty, form.Size));
            form.Close();
        }
    }
}
