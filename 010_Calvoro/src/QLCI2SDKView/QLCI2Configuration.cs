/*
 * Sets up a scale-monitoring plug-in: it pairs the weights and center-of-mass tabs with their
 * presenters, maps each update type to the named data points read together, and maps each data
 * point name to a value type. It also gives per-value-type conversions that turn raw readings into
 * numbers the presenters use. A device counts as valid when a one-shot read of its software number
 * returns a non-zero value.
 */
using QLCI2SDKView.Tabs.WeightsView;
using QLCI2SDKView.Tabs.CenterOfMass;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Logging;


namespace QLCI2SDKView
{
    public class QLCI2Configuration : Configuration
    {
        /// <summary>
        /// Each name in a request-type list must also be registered as a data type, since the value
        /// types keyed here are what presenters look up in the delivered values and what the
        /// conversions are attached to.
        /// </summary>
        public override void Initialize(XmlRegistersList xmlRegisters, DialogService dialogService)
        {
            RegisterViewPresenter<WeightsView, WeightsPresenter>();
            RegisterViewPresenter<CenterOfMassView, CenterOfMassPresenter>();

            //Update types, dps name
            RegisterRequestType(QLCI2UpdateType.SWNumber, new string[] { "NewQLCI2SoftwareNumber" });
            RegisterRequestType(QLCI2UpdateType.DeviceNumber, new string[] { "NewQLCI2viewAndDeviceNumber" });
            RegisterRequestType(QLCI2UpdateType.InterfaceVersion, new string[] { "ScaleInterfaceVersion" });
            // The old and new static and current sets are alternatives; which pair is requested is
            // picked later from the interface version.
            RegisterRequestType(QLCI2UpdateType.OldStaticWeightData, new string[] { "OldDestinationWeight", "LocalWeight", "OffsetGrams" });
            RegisterRequestType(QLCI2UpdateType.OldCurrentWeightData, new string[] { "CurrentWeightGrams", "AutoGrams", "ZeroingGrams" });
            RegisterRequestType(QLCI2UpdateType.StaticWeightData, new string[] { "GravityDestination", "GravityLocal" });
            RegisterRequestType(QLCI2UpdateType.CurrentWeightData, new string[] { "DestinationWeight"});
            RegisterRequestType(QLCI2UpdateType.CenterOfMassPosition, new string[] { "CenterOfMassPosition" });

            //Data types, dps name
            RegisterDataType("NewQLCI2SoftwareNumber", QLCI2DataValueType.SWNumber);
            RegisterDataType("NewQLCI2viewAndDeviceNumber", QLCI2DataValueType.ViewAndDeviceNumber);
            RegisterDataType("ScaleInterfaceVersion", QLCI2DataValueType.ScaleInterfaceVersion);

            RegisterDataType("LocalWeight", QLCI2DataValueType.LocalWeight);
            RegisterDataType("OldDestinationWeight", QLCI2DataValueType.OldDestinationWeight);
            RegisterDataType("CurrentWeightGrams", QLCI2DataValueType.CurrentWeightGrams);
            RegisterDataType("AutoGrams", QLCI2DataValueType.AutoGrams);
            RegisterDataType("ZeroingGrams", QLCI2DataValueType.ZeroingGrams);
            RegisterDataType("OffsetGrams", QLCI2DataValueType.OffsetGrams);
            RegisterDataType("CenterOfMassPosition", QLCI2DataValueType.CenterOfMassPosition);

            RegisterDataType("GravityDestination", QLCI2DataValueType.GravityDestination);
            RegisterDataType("GravityLocal", QLCI2DataValueType.GravityLocal);
            RegisterDataType("DestinationWeight", QLCI2DataValueType.DestinationWeight);


            //Ragistered convertions

            RegisterConvertion(QLCI2DataValueType.ScaleInterfaceVersion,
                (n, v) => 
                {
                    // Only bits 8 to 11 are kept, so a raw 0x0500 gives version 5 and any bits
                    // outside that nibble are ignored.
                    var version = (short)((v >> 8) & 0xF);
                    SDTLogger.Debug($"Raw value ScaleInterfaceVersion : {v}, Result: {version}");
                    return version;
                });

            RegisterConvertion(QLCI2DataValueType.AutoGrams, (n, v) => (int)v);
            RegisterConvertion(QLCI2DataValueType.ZeroingGrams, (n, v) => (int)v);
            RegisterConvertion(QLCI2DataValueType.OffsetGrams, (n, v) => (int)v);
            RegisterConvertion(QLCI2DataValueType.CurrentWeightGrams, (n, v) => (int)v);
            RegisterConvertion(QLCI2DataValueType.LocalWeight, (n, v) => (int)v);
            RegisterConvertion(QLCI2DataValueType.OldDestinationWeight, (n, v) => (int)v);


            // Both gravity values are scaled down and truncated, the destination one by a million
            // and the local one by a thousand, before the weights presenter divides one by the
            // other.
            RegisterConvertion(QLCI2DataValueType.GravityDestination, (n, v) => (int)(v / 1000000));
            RegisterConvertion(QLCI2DataValueType.GravityLocal, (n, v) => (short)(v / 1000));

            // Reg conv in case of continues update
            RegisterConvertion(QLCI2DataValueType.DestinationWeight, (n, v) =>
            {
                // The weight is split across two bit fields: bits 2 to 15 form the low 14 bits and
                // bits 18 to 26 the high 9 bits, while bits 0, 1, 16 and 17 are dropped. For
                // example, a low part of 1696 and a high part of 6 join to 6 × 16384 + 1696 =
                // 100000, which gives 0 after the offset is subtracted.
                var value0 = (ushort)((v >> 2) & 0x3FFF);
                var value1 = (ushort)((v >> 18) & 0x1FF);
                var destWeight = ((value1 << 14) | value0) - 100000;
                SDTLogger.Debug($"Raw value Destination weight : {v}, Low part: {value0}, High part: {value1}, Result: {destWeight}");
                return destWeight;

            });

            RegisterConvertion(QLCI2DataValueType.CenterOfMassPosition, (n, v) =>
            {
               
                // X is the high byte and Y the low byte, each read as signed, so 0x05FB logs X 5
                // and Y -5. These are for the log only; the raw 16 bits are returned and the
                // presenter decodes them again.
                var x = (sbyte)((v >> 8) & 0xFF);
                var y = (sbyte)(v & 0xFF);
                

                SDTLogger.Debug($"Raw value CenterOfMass : {v}, X: {x}, Y: {y}");
                return (short)v;
            });
        }

        public override ActiveChannels GetConfigurationChannels(DirectAccessServiceLocator
        serviceLocator)
        {
            return ActiveChannels.None;
        }

        public override bool ValidateDevice(DirectAccessServiceLocator serviceLocator)
        {
            // The check sends one one-shot read of the software number. A null reply or a zero
            // number rejects the device.
            var subscriptionController = serviceLocator.GetService<SubscriptionService<QLCI2UpdateType, QLCI2DataValueType>>();

            var data = subscriptionController.RequestRegisters(QLCI2UpdateType.SWNumber, SDTSubscriptionMode.OneShot);
            if (data == null)
                return false;

            return data.UintValues[QLCI2DataValueType.SWNumber] != 0;
        }

    }
}
