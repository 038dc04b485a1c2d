/*
 * Shows one framed info panel for each PJ2 box, with up to four stacked vertically under a title.
 * AddPJ2Info creates the panels; the presenter's update methods then rewrite numbered rows in the
 * panel for a given box. The row layout is 1 header or error, 2 blank, 3 software number, 4
 * version, 5 production week/year, 6 PO and serial number. Every update method ignores a box that
 * has no panel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using Logger = Calvoro.CB.SDT.SDK.Logging.SDTLogger;
using GlobalCommunication;

namespace RenviNix.Tabs.PJ2
{
    public partial class Pj2View : SDTView
    {
        /// <summary>
        /// Title prefixes that UpdateLabel chooses between.
        /// </summary>
        private const string Pj2Text = "CALVORO Port Junction Box";
        private const string LA42Text = "LA42 actuator";

        /// <summary>
        /// Indexed by box number 0-3, matching the presenter's pj2Num; a slot stays null when its
        /// box is not supported or has LA42 defined.
        /// </summary>
        private InfoFramedPanel[] _infoControls = new InfoFramedPanel[4];

        public Pj2View()
        {
            InitializeComponent();
            _titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            _titleLabel.UseCompatibleTextRendering = true;
            // The designer text ends with a space, so the result reads "CALVORO Port Junction Box
            // vX.Y".
            _titleLabel.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
        }

        public void AddPJ2Info()
        {
            // Panels start at y=75 below the title, and each new panel moves the next one down by
            // 150. Slots keep fixed indices, so if only the second box is shown it sits at y=75
            // but is still index 1.
            var pos = 75;
            if (SDTGlobal.PJ2DefinedAndSupported && !SDTGlobal.LA42Defined)
            {
                _infoControls[0] = AddPj2InfoControl("PJ2 CH5 and CH6", new Point(35, pos));
                pos += 150;
            }
            if (SDTGlobal.PJ2SecondDefinedAndSupported && !SDTGlobal.LA42SecondDefined)
            {
                _infoControls[1] = AddPj2InfoControl("PJ2 CH7 and CH8", new Point(35, pos));
                pos += 150;
            }
            if (SDTGlobal.PJ2ThirdDefinedAndSupported && !SDTGlobal.LA42ThirdDefined)
            {
                _infoControls[2] = AddPj2InfoControl("PJ2 CH9 and CH10", new Point(35, pos));
                pos += 150;
            }
            if (SDTGlobal.PJ2ForthDefinedAndSupported && !SDTGlobal.LA42ForthDefined)
            {
                _infoControls[3] = AddPj2InfoControl("PJ2 CH11 and CH12", new Point(35, pos));
            }
        }

        private InfoFramedPanel AddPj2InfoControl(string headerText, Point location)
        {
            var pj2Panel = new InfoFramedPanel(400, 125, 6, headerText, 250);
            pj2Panel.Location = location;
            this.Controls.Add(pj2Panel);

            // Rows 3-6 show the placeholder "xx" until data arrives; RemoveError restores this
            // same layout.
            pj2Panel.AddInfo("Relevant info from PJ2:", "", "", 1, GlobalUI.FontsManager.Lato11, false);
            pj2Panel.AddInfo("", "", "", 2, GlobalUI.FontsManager.Lato11, false);
            pj2Panel.AddInfo("SW no.:", "{0}", "xx", 3, GlobalUI.FontsManager.Lato11, false);
            pj2Panel.AddInfo("Version:", "{0}", "xx", 4, GlobalUI.FontsManager.Lato11, false);
            pj2Panel.AddInfo("Production Week/Year:", "{0}", "xx", 5, GlobalUI.FontsManager.Lato11, false);
            pj2Panel.AddInfo("PO number and series no:", "{0}", "xx", 6, GlobalUI.FontsManager.Lato11, false);

            return pj2Panel;
        }

        /// <summary>
        /// Replaces the whole title, using the LA42 text when LA42Defined is set and the PJ2 text
        /// otherwise.
        /// </summary>
        public void UpdateLabel()
        {
            if (SDTGlobal.LA42Defined)
            {
                _titleLabel.Text = $"{LA42Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            }
            else
            {
                _titleLabel.Text = $"{Pj2Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            }
        }

        public void UpdateSoftwareNumber(uint pj2Num, uint appSoftwareNumber)
        {
            // The presenter can send data for a box whose panel was never created.
            if (_infoControls[pj2Num] == null)
                return;

            _infoControls[pj2Num].AddInfo("SW no.:", "{0:D8}", appSoftwareNumber.ToString(), 3,
                GlobalUI.FontsManager.Lato11, false);
        }

        public void UpdateVersion(uint pj2Num, uint appVersionMajor, uint appVersionMinor)
        {
            if (_infoControls[pj2Num] == null)
                return;

            // Shown as "V<major>-<minor>"; for example, 3 and 12 give "V3-12".
            _infoControls[pj2Num].AddInfo("Version:", "{0}",
                string.Format("V{0}-{1}", appVersionMajor, appVersionMinor), 4, GlobalUI.FontsManager.Lato11, false);
        }

        public void UpdateProdWeekYear(uint pj2Num, uint week, uint year)
        {
            if (_infoControls[pj2Num] == null)
                return;

            // Shown as "week/year"; for example, 5 and 16 give "5/16".
            _infoControls[pj2Num].AddInfo("Production Week/Year:", "{0}",
                string.Format("{0}/{1}", week, year), 5, GlobalUI.FontsManager.Lato11, false);
        }

        public void UpdatePOAndSeriesNumber(uint pj2Num, uint poNum, uint seriesNum)
        {
            if (_infoControls[pj2Num] == null)
                return;

            // Shown as "PO-serial"; for example, 4660 and 3 give "4660-3".
            _infoControls[pj2Num].AddInfo("PO number and series no:", "{0}",
                string.Format("{0}-{1}", poNum, seriesNum), 6, GlobalUI.FontsManager.Lato11, false);
        }

        /// <summary>
        /// Puts error text in header row 1, with the last argument true, and hides value rows 3-6;
        /// row 2 is already blank.
        /// </summary>
        public void ReportError(uint pj2Num)
        {
            if (_infoControls[pj2Num] == null)
                return;

            _infoControls[pj2Num].AddInfo("Error reading PJ2 info!", "", "", 1, GlobalUI.FontsManager.Lato11, true);
            _infoControls[pj2Num].HideInfoInRow(3);
            _infoControls[pj2Num].HideInfoInRow(4);
            _infoControls[pj2Num].HideInfoInRow(5);
            _infoControls[pj2Num].HideInfoInRow(6);
        }

        /// <summary>
        /// Restores the header and resets rows 3-6 to "xx", so values shown before the error are
        /// not kept and return only with new readings.
        /// </summary>
        public void RemoveError(uint pj2Num)
        {
            if (_infoControls[pj2Num] == null)
                return;

            _infoControls[pj2Num].AddInfo("Relevant info from PJ2:", "", "", 1, GlobalUI.FontsManager.Lato11, false);
            _infoControls[pj2Num].AddInfo("SW no.:", "{0}", "xx", 3, GlobalUI.FontsManager.Lato11, false);
            _infoControls[pj2Num].AddInfo("Version:", "{0}", "xx", 4, GlobalUI.FontsManager.Lato11, false);
            _infoControls[pj2Num].AddInfo("Production Week/Year:", "{0}", "xx", 5, GlobalUI.FontsManager.Lato11, false);
            _infoControls[pj2Num].AddInfo("PO number and series no:", "{0}", "xx", 6, GlobalUI.FontsManager.Lato11, false);
        }
    }
}
