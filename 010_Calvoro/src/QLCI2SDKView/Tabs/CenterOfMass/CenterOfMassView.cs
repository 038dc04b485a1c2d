/*
 * Shows a center-of-mass bed control with coordinate labels at its four corners and a Y-axis
 * label, all placed relative to the designer-created title. A timer handler steps through a fixed
 * array of nine points and passes each one through UpdatePointLocation to the bed. The index
 * shared between calls wraps back to zero after the last point.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.MVP;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;

namespace QLCI2SDKView.Tabs.CenterOfMass
{
    public partial class CenterOfMassView : SDTView
    {
        private CenterOfMassBed _centerOfMassBed;

        private Label _labelTopLeft;
        private Label _labelTopRight;
        private Label _labelBottomLeft;
        private Label _labelBottomRight;
        private Label _labelX;
        private Label _labelY;
        private System.Timers.Timer timer;

        /// <summary>
        /// Index of the next point to show; it stays within 0 to points.Length - 1.
        /// </summary>
        private int ind = 0 ;
        /// <summary>
        /// Elements start as Point(0, 0) until they are assigned.
        /// </summary>
        Point[] points = new Point[9];

        public CenterOfMassView()
        {
            // Must run before InitControls, which reads _titleLabel's Top and Height to place the
            // bed and labels.
            InitializeComponent();
            InitControls();

            AutoScrollMinSize = new Size(20, _labelNote.Height);

            // With major 1 and minor 2, the title becomes "Center of mass View v1.2".
            _titleLabel.Text = _titleLabel.Text + " v" + SDTGlobal.VersionMajor + "." + SDTGlobal.VersionMinor;
        }

        private void InitControls()
        {
            _centerOfMassBed = new CenterOfMassBed(300, 600);
            // The bed's top sits 40 px below the bottom of the title.
            _centerOfMassBed.Location = new Point(200, _titleLabel.Top + _titleLabel.Height + 40);
            Controls.Add(_centerOfMassBed);

            // Add Corrdinates to bed
            _labelTopLeft = new Label();
            _labelTopLeft.Font = GlobalUI.FontsManager.Lato12;
            _labelTopLeft.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            _labelTopLeft.Text = "-100, 100";
            // The top labels sit 20 px below the title, so they end 20 px above the bed. Each is
            // shifted 30 px left of the bed edge it marks.
            _labelTopLeft.Location = new Point(_centerOfMassBed.Left - 30, _titleLabel.Top + _titleLabel.Height + 20);
            Controls.Add(_labelTopLeft);

            _labelTopRight = new Label();
            _labelTopRight.Font = GlobalUI.FontsManager.Lato12;
            _labelTopRight.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            _labelTopRight.Text = "100, 100";
            _labelTopRight.Location = new Point(_centerOfMassBed.Left + _centerOfMassBed.Width - 30, _titleLabel.Top + _titleLabel.Height + 20);
            Controls.Add(_labelTopRight);

            _labelBottomLeft = new Label();
            _labelBottomLeft.Font = GlobalUI.FontsManager.Lato12;
            _labelBottomLeft.Text = "-100, -100";
            _labelBottomLeft.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            // The bottom labels sit 5 px below the bed's bottom edge.
            _labelBottomLeft.Location = new Point(_centerOfMassBed.Left - 30, _centerOfMassBed.Top + _centerOfMassBed.Height + 5);
            Controls.Add(_labelBottomLeft);

            _labelBottomRight = new Label();
            _labelBottomRight.Font = GlobalUI.FontsManager.Lato12;
            _labelBottomRight.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            _labelBottomRight.Text = "100, -100";
            _labelBottomRight.Location = new Point(_centerOfMassBed.Left + _centerOfMassBed.Width - 30, _centerOfMassBed.Top + _centerOfMassBed.Height + 5);
            Controls.Add(_labelBottomRight);

            _labelY = new Label();
            _labelY.Font = GlobalUI.FontsManager.Lato12;
            _labelY.ForeColor = GlobalUI.ControlConstants.LabelTextColor;
            _labelY.Text = "Y";
            // Placed 15 px left of the bed, halfway down its height.
            _labelY.Location = new Point(_centerOfMassBed.Left-15, _centerOfMassBed.Top + _centerOfMassBed.Height/2);
            Controls.Add(_labelY);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdatePointLocation(points[ind]);
            // With nine points, the handler shows points[8] when ind is 8, then resets ind to 0 so
            // the next call starts over.
            if (ind<points.Length-1) ind++;
            else ind = 0;
        }
        public void UpdatePointLocation(Point point)
        {
            _centerOfMassBed.UpdateCenterOfMassPoint(point);
        }
    }
}
