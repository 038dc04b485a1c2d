/*
 * Shows one framed info panel per LA42 channel and rewrites its rows when the presenter posts
 * decoded readings. AddInfoControls creates panels only for channels that are defined and stores
 * each at slot 0–7 (channel 5–12). The update methods can therefore be called with any slot and
 * simply return when its panel is absent. Each panel has a title in row 1, a blank row 2, and
 * software number, version, production week/year and PO/series in rows 3–6, each starting at the
 * placeholder xx. A row is changed by calling AddInfo again with the same row number.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.LA42
{
    public class LA42View : SDTView
    {
        private const string LA42Text = "LA42 actuator";
        private Label _titleLabel;
        /// <summary>
        /// Indexed by slot, which is channel minus five; slots for undefined channels stay null.
        /// </summary>
        private InfoFramedPanel[] _infoControls = new InfoFramedPanel[8];
        private System.ComponentModel.IContainer components = null;

        public LA42View()
        {
            this.InitializeComponent();
            this._titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            this._titleLabel.UseCompatibleTextRendering = true;
            // Appends the global version to the designer text, e.g. major 1 and minor 2 give
            // Actuator LA42 v1.2.
            this._titleLabel.Text = $"{_titleLabel.Text} v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
        }

        private InfoFramedPanel AddLA42InfoControl(string headerText, Point location )
        {
            var _infoFramedPanel = new InfoFramedPanel( 400, 125, 6, headerText, 250 );
            _infoFramedPanel.Location = location;
            Controls.Add( _infoFramedPanel );
            _infoFramedPanel.AddInfo("Relevant info from LA42:", "", "", 1, GlobalUI.FontsManager.Lato11);
            _infoFramedPanel.AddInfo("", "", "", 2, GlobalUI.FontsManager.Lato11);

            // Rows 3–6 hold the fields in a fixed order that UpdateSoftwareNumber, UpdateVersion,
            // UpdateProdWeekYear and UpdatePOAndSeriesNumber rely on.
            _infoFramedPanel.AddInfo("SW no.:", "{0}", "xx", 3, GlobalUI.FontsManager.Lato11);
            _infoFramedPanel.AddInfo("Version:", "{0}", "xx", 4, GlobalUI.FontsManager.Lato11);
            _infoFramedPanel.AddInfo("Production Week/Year:", "{0}", "xx", 5, GlobalUI.FontsManager.Lato11);
            _infoFramedPanel.AddInfo("PO number and series no:", "{0}", "xx", 6, GlobalUI.FontsManager.Lato11);

            return _infoFramedPanel;
        }

        public void AddInfoControls()
        {
            var extChannelsDef = SDTGlobal.ExternalChannelDefined;
            // Panels are stacked from y = 75, each 150 below the previous panel that exists, so
            // gaps in defined channels leave no empty space: slots 0 and 3 alone land at 75 and
            // 225.
            int yPos = 75;
            // Each LA42 flag covers two consecutive slots, the same pairing the presenter uses
            // when requesting channels.
            if( extChannelsDef[0] && SDTGlobal.LA42Defined == true )
            {
                _infoControls[0] = AddLA42InfoControl( "LA42 on ch5", new Point( 35, yPos ) );
                yPos += 150;
            }
            if( extChannelsDef[1] && SDTGlobal.LA42Defined == true )
            {
                _infoControls[1] = AddLA42InfoControl( "LA42 on ch6", new Point( 35, yPos ) );
                yPos += 150;
            }
            if( extChannelsDef[2] && SDTGlobal.LA42SecondDefined == true )
            {
                _infoControls[2] = AddLA42InfoControl( "LA42 on ch7", new Point( 35, yPos ) );
                yPos += 150;
            }
            if ( extChannelsDef[3] && SDTGlobal.LA42SecondDefined == true )
            {
                _infoControls[3] = AddLA42InfoControl( "LA42 on ch8", new Point( 35, yPos ) );
                yPos += 150;
            }
            if ( extChannelsDef[4] && SDTGlobal.LA42ThirdDefined == true )
            {
                _infoControls[4] = AddLA42InfoControl( "LA42 on ch9", new Point( 35, yPos ) );
                yPos += 150;
            }
            if ( extChannelsDef[5] && SDTGlobal.LA42ThirdDefined == true )
            {
                _infoControls[5] = AddLA42InfoControl( "LA42 on ch10", new Point( 35, yPos ) );
                yPos += 150;
            }
            if ( extChannelsDef[6] && SDTGlobal.LA42ForthDefined == true )
            {
                _infoControls[6] = AddLA42InfoControl( "LA42 on ch11", new Point( 35, yPos ) );
                yPos += 150;
            }
            if ( extChannelsDef[7] && SDTGlobal.LA42ForthDefined == true )
                _infoControls[7] = AddLA42InfoControl( "LA42 on ch12", new Point( 35, yPos ) );
        }

        public void UpdateSoftwareNumber( uint num, uint appSoftwareNumber)
        {
            // Readings for a slot without a panel are ignored here and in every update method
            // below.
            if( _infoControls[ num ] == null )
                return;
            _infoControls[num].AddInfo("SW no.:",
                "{0:D8}", appSoftwareNumber.ToString(), 3, GlobalUI.FontsManager.Lato11 );
        }

        public void UpdateVersion( uint num, uint appVersionMajor, uint appVersionMinor )
        {
            if( _infoControls[ num ] == null )
                return;
            // Shown as V followed by major and minor, e.g. V3-1.
            _infoControls[num].AddInfo("Version:",
                "{0}", $"V{appVersionMajor}-{appVersionMinor}", 4, GlobalUI.FontsManager.Lato11);
        }

        public void UpdateProdWeekYear( uint num, uint week, uint year )
        {
            if( _infoControls[ num ] == null )
                return;
            // Shown as week/year, e.g. 10/23.
            _infoControls[num].AddInfo("Production Week/Year:",
                 "{0}", $"{week}/{year}", 5, GlobalUI.FontsManager.Lato11);
        }

        public void UpdatePOAndSeriesNumber( uint num, uint poNum, uint seriesNum )
        {
            if( _infoControls[ num ] == null )
                return;
            // Shown as PO and series joined by a hyphen, e.g. 100-3.
            _infoControls[num].AddInfo("PO number and series no:",
                 "{0}", $"{poNum}-{seriesNum}", 6, GlobalUI.FontsManager.Lato11 );
        }

        public void ReportError( uint num )
        {
            if( _infoControls[ num ] == null )
                return;
            // Row 1 turns into the error message and rows 3–6 are hidden; row 2 stays blank.
            _infoControls[num].AddInfo("Error reading LA42 info!", "", "", 1, GlobalUI.FontsManager.Lato11, true);
            _infoControls[num].HideInfoInRow( 3 );
            _infoControls[num].HideInfoInRow( 4 );
            _infoControls[num].HideInfoInRow( 5 );
            _infoControls[num].HideInfoInRow( 6 );
        }

        public void RemoveError( uint num )
        {
            if( _infoControls[ num ] == null )
                return;
            // Restores the title and sets rows 3–6 back to xx, so values shown before the error
            // are not kept until fresh readings refill them.
            _infoControls[num].AddInfo("Relevant info from LA42:", "", "", 1, GlobalUI.FontsManager.Lato11);
            _infoControls[num].AddInfo("SW no.:",
                "{0}", "xx", 3, GlobalUI.FontsManager.Lato11 );
            _infoControls[num].AddInfo("Version:",
                "{0}", "xx", 4, GlobalUI.FontsManager.Lato11);
            _infoControls[num].AddInfo("Production Week/Year:",
                "{0}", "xx", 5, GlobalUI.FontsManager.Lato11);
            _infoControls[num].AddInfo("PO number and series no:",
                 "{0}", "xx", 6, GlobalUI.FontsManager.Lato11 );
        }

        protected override void Dispose( bool disposing )
        {
            // The designer container is disposed only on explicit disposal.
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this._titleLabel = new Label();
            this.SuspendLayout();
            this._titleLabel.AutoSize = true;
            this._titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            this._titleLabel.Location = new Point( 22, 17 );
            this._titleLabel.Name = "_titleLabel";
            this._titleLabel.Size = new Size( 171, 34 );
            this._titleLabel.TabIndex = 2;
            this._titleLabel.Text = "Actuator LA42";
            this._titleLabel.UseCompatibleTextRendering = true;
            this.Controls.Add( this._titleLabel );
            this.Name = "LA42View";
            this.Size = new Size( 647, 366 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
