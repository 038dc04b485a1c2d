/*
 * Draws an actuator's state as an actuator picture, a direction arrow and a position readout in
 * millimetres. Setting State picks the arrow image and, through ShowPosition, whether the position
 * marker and value label are visible. Position and PositionError only rewrite the label text, so a
 * value written while State hides the label stays hidden until a state that shows it is set.
 */
using Calvoro.CB.SDT.SDK.Properties;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public partial class ActuatorStatusControl : UserControl
    {
        /// <summary>
        /// Holds the state as the setter stores it, which can differ from the value that was
        /// assigned.
        /// </summary>
        private DirectionStatus actuatorState;

        public DirectionStatus State
        {
            get
            {
                return actuatorState;
            }
            set
            {
                // States named NoData or PositionLost hide the position readout and the others
                // show it. The arrow shows IN or UP images for plain directions, EOS images for
                // end-of-stroke states, and no arrow when there is no direction. A value with no
                // matching case changes nothing on screen but is still stored.
                switch (value)
                {
                    case DirectionStatus.NoData:
                        ShowPosition(false);
                        arrowBox.Hide();
                        break;

                    case DirectionStatus.NoDataIn:
                        ShowPosition(false);
                        arrowBox.Image = Resources.Position_IN_ON;
                        arrowBox.Show();

                        // NoDataIn and NoDataOut are stored as In and Out, so the getter returns
                        // the plain direction; ActuatorTableInfo reads State back and builds its
                        // IN/OUT text from that name.
                        value = DirectionStatus.In;
                        break;

                    case DirectionStatus.NoDataOut:
                        ShowPosition(false);
                        arrowBox.Image = Resources.Position_UP_ON;
                        arrowBox.Show();

                        value = DirectionStatus.Out;
                        break;

                    case DirectionStatus.None:
                        ShowPosition(true);
                        arrowBox.Hide();
                        break;

                    case DirectionStatus.In:
                        ShowPosition(true);
                        arrowBox.Image = Resources.Position_IN_ON;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.Out:
                        ShowPosition(true);
                        arrowBox.Image = Resources.Position_UP_ON;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.InEos:
                        ShowPosition(true);
                        arrowBox.Image = Resources.EOSIN;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.OutEos:
                        ShowPosition(true);
                        arrowBox.Image = Resources.EOSOUT;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.PositionLost:
                        ShowPosition(false);
                        arrowBox.Hide();
                        break;

                    case DirectionStatus.PositionLostIn:
                        ShowPosition(false);
                        arrowBox.Image = Resources.Position_IN_ON;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.PositionLostOut:
                        ShowPosition(false);
                        arrowBox.Image = Resources.Position_UP_ON;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.PositionLostEOSIn:
                        ShowPosition(false);
                        arrowBox.Image = Resources.EOSIN;
                        arrowBox.Show();
                        break;

                    case DirectionStatus.PositionLostEOSOut:
                        ShowPosition(false);
                        arrowBox.Image = Resources.EOSOUT;
                        arrowBox.Show();
                        break;
                }

                this.actuatorState = value;
            }
        }

        public double Position
        {
            set
            {
                string format = "{0:0.0} mm";
                // Whole numbers drop the decimal: 12.0 gives "12 mm", while 12.46 keeps one place
                // and gives "12.5 mm".
                if (value - (int)value == 0)
                    format = "{0:0} mm";

                valueLabel.Text = string.Format(format, value);
            }
        }

        public string PositionError
        {
            set
            {
                // The assigned text is ignored; the label always reads N/A.
                valueLabel.Text = "N/A";
            }
        }

        private void ShowPosition(bool show)
        {
            if (show)
            {
                if (!positionBox.Visible)
                    positionBox.Show();
                if (!valueLabel.Visible)
                    valueLabel.Show();
            }
            else
            {
                positionBox.Hide();
                valueLabel.Hide();
            }

        }

        public ActuatorStatusControl()
        {
            InitializeComponent();
            // Starting in NoData hides the sample "123 mm" text, the marker and the arrow until
            // real data arrives.
            State = DirectionStatus.NoData;
            valueLabel.Font = GlobalUI.FontsManager.Lato10;
        }
    }
}
