/*
 * Drives the LA42 info tab by asking a shared PJ2 data reader for continuous readings from the
 * external channels that carry an LA42. It decodes each reading by its value type and posts the
 * result to the view on its UI thread. Channels are requested as numbers 5–12 and mapped back to
 * view slots 0–7 by subtracting five. OnInitialized must run first, since it fetches the reader
 * and builds the id map that every request uses; activation resumes reading, and deactivation
 * pauses it and detaches the handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.LA42
{
    public class LA42Presenter : Presenter<LA42View>
    {
        /// <summary>
        /// Number of error readings, counted across all channels together, at which the view is
        /// told to show an error.
        /// </summary>
        private const byte ErrorsCountToNotify = 2;

        private List<PJ2IdsDescription> _commandIds;
        private PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType> _pj2Reader;
        private Dictionary<MELVALINDataValueType, PJ2IdsDescription> _pJ2Ids;
        private uint[] _version = new uint[2];
        private bool[] _versionRecieved = new bool[2];
        /// <summary>
        /// Reset to zero by any reading whose value parses, so it counts errors since the last
        /// usable value.
        /// </summary>
        private uint _errorCount = 0;

        public LA42Presenter()
        {
            _commandIds = Helpers.CommandParamsHelper.Pj2IdList;
        }

        public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
        {
            _pj2Reader = serviceLocator.GetService<PJ2DataReader<MELVALINUpdateType, MELVALINDataValueType>>();
            _pj2Reader.ResumeAutomatically = true;
            _pj2Reader.DataReady += _pj2Reader_DataReady;
            var pJ2Info = BindingsRegistry<MELVALINUpdateType>.GetInstance().GetBinding(MELVALINUpdateType.PJ2Info);
            // Maps each data value type named in the PJ2Info binding to its command id
            // description; AddRequest passes this map with every request.
            _pJ2Ids = GetPj2IdsByNames(pJ2Info);

            AddRequest();
            View.AddInfoControls();
        }

        public override void OnActivated()
        {
            // Detaching before attaching keeps the handler attached once, whether or not
            // OnDeactivated ran before.
            _pj2Reader.DataReady -= _pj2Reader_DataReady;
            _pj2Reader.DataReady += _pj2Reader_DataReady;
            AddRequest();

            _pj2Reader.Start();
            _pj2Reader.Resume();
        }

        public override void OnDeactivated()
        {
            _pj2Reader.Pause();
            _pj2Reader.DataReady -= _pj2Reader_DataReady;
        }

        private void AddRequest()
        {
            List<byte> channelsForRequest = new List<byte>();
            // Each LA42 flag covers two indices: 0–1 first, 2–3 second, 4–5 third, 6–7 fourth; the
            // index must also be set in ExternalChannelDefined.
            for( byte i = 0; i < 8; i++ )
            {
                if( SDTGlobal.ExternalChannelDefined[i] && 
                    ( ( SDTGlobal.LA42Defined == true && i < 2 ) || 
                    ( SDTGlobal.LA42SecondDefined == true && i >= 2 && i < 4 ) ||
                    ( SDTGlobal.LA42ThirdDefined == true && i >= 4 && i < 6 ) ||
                    ( SDTGlobal.LA42ForthDefined == true && i >=6 && i < 8 ) ) )
                {
                    // Requested channel numbers start at 5, so index 0 becomes channel 5 and index
                    // 7 channel 12; _pj2Reader_DataReady undoes this.
                    channelsForRequest.Add( (byte)( i + 5 ) );
                }
            }
            _pj2Reader.AddContinuousCommandRequest( channelsForRequest.ToArray(), _pJ2Ids );
        }

        private Dictionary<MELVALINDataValueType, PJ2IdsDescription> GetPj2IdsByNames(string[] names)
        {
            var dict = new Dictionary<MELVALINDataValueType, PJ2IdsDescription>();

            foreach( var name in names )
            {
                var value = DataConvertionRegistry<MELVALINDataValueType>.GetInstance().GetBinding( name ).FirstOrDefault();
                var id = _commandIds.FirstOrDefault(d => d.Name == name);
                // Add throws if two names resolve to the same value type; a name with no matching
                // command description stores a null id.
                dict.Add(value, id);
            }
            return dict;
        }

        private void _pj2Reader_DataReady(MELVALINDataValueType type, PJ2Data obj)
        {
            // Converts back to the view slot, e.g. channel 7 gives slot 2.
            uint num = (uint)(obj.Channel - 5);
            if( obj.Error != null )
            {
                _errorCount++;
                // Reported from the second counted error onward; the reading then still goes on to
                // the parse below.
                if( _errorCount >= ErrorsCountToNotify )
                    View.BeginInvoke( new MethodInvoker(() => { View.ReportError( num ); } ) );
            }
            uint uintValue = 0;
            // Values whose text is not an unsigned integer are dropped here, leaving the error
            // counter as it is.
            if( ulong.TryParse( obj.Value.ToString(), out ulong ulongValue ) == false )
                return;

            // Keeps only the low 32 bits; the PO and serial case below uses the full ulongValue
            // instead.
            uintValue = (uint)ulongValue;
            if( _errorCount >= ErrorsCountToNotify )
                View.BeginInvoke( new MethodInvoker(() => { View.RemoveError( num );} ) );

            _errorCount = 0;

            switch( type )
            {
                case MELVALINDataValueType.Pj2SoftwareNumber:
                    View.BeginInvoke(new MethodInvoker(() => { View.UpdateSoftwareNumber( num, uintValue ); } ) );
                    break;
                case MELVALINDataValueType.Pj2ProductionOrderAndSerialNum:
                    // Serial is bits 48–63 and PO bits 16–47: 0x0003000000640000 gives serial 3
                    // and PO 100.
                    uint serNum = (uint)( (ulongValue >> 48) & 0xffff );
                    uint poNum = (uint)( (ulongValue >> 16) & 0xffffffff );

                    View.BeginInvoke(new MethodInvoker(() => { View.UpdatePOAndSeriesNumber( num, poNum, serNum ); } ) );
                    break;
                case MELVALINDataValueType.Pj2ProductionWeekAndYear:
                    // Week is bits 16–23 and year the low 16 bits: 0x000A0017 gives week 10 and
                    // year 23.
                    uint week = ( uintValue >> 16 ) & 0xff;
                    uint year =  uintValue & 0xffff;
                    View.BeginInvoke(new MethodInvoker(() => { View.UpdateProdWeekYear( num, week, year); } ) );
                    break;
                case MELVALINDataValueType.Pj2SoftwareMajorRevison:
                    _versionRecieved[0] = true;
                    _version[0] = uintValue;
                    UpdateVersion( num );
                    break;
                case MELVALINDataValueType.Pj2SoftwareMinorRevison:
                    _versionRecieved[1] = true;
                    _version[1] = uintValue;
                    UpdateVersion( num );
                    break;
            }
        }

        private void UpdateVersion( uint num )
        {
            // Once both revisions are in, the pair is posted with the slot of the reading that
            // completed it, and both flags clear so the next pair starts fresh.
            if ( _versionRecieved[0] && _versionRecieved[1] )
            {
                View.BeginInvoke( new MethodInvoker(() => { View.UpdateVersion( num,  _version[0], _version[1] ); } ) );
                _versionRecieved[0] = _versionRecieved[1] = false;
            }
        }

        public override void Dispose()
        {
            // The reader is null if OnInitialized never ran.
            if (_pj2Reader != null)
                _pj2Reader.DataReady -= _pj2Reader_DataReady;

            base.Dispose();
        }
    }
}
