using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace Calvoro.CB.SDT.SDK
{
    public enum InfoPanelType
    {
        None,
        Device,
        ExternalChannel
    }

    public abstract class Configuration
    {
        internal Dictionary<Type, Type> ViewPresenterDictionary { get; private set; }
        internal List<IClearable> UpdateTypeDictionary { get; private set; }
        internal List<IClearable> DataValueTypeDictionary { get; private set; }
        internal Dictionary<Type, Func<DirectAccessServiceLocator, bool>> ViewIsVisibleConditions { get; private set; }
        internal InfoPanelType InfoPanelType { get; private set; }

        /// <summary>
        /// Key = Value of the ulong sent back from controller register cmd 96
        /// Value = The user control to be used
        /// PLEASE NOTE: Make sure all the IDs ECHO OK (use your calculator)
        /// TIP: For BLE UID starting with one always followed by 0
        /// </summary>
        public Dictionary<ulong, Type> DevicesForScan { get; private set; }

        /// <summary>
        /// Number of external channels to scan, set through RegisterExternalChannelsForScan; it
        /// stays 0 unless a subclass sets it.
        /// </summary>
        public byte ExternalChannelsForScan { get; private set; }

        public Configuration()
        {
            this.ViewPresenterDictionary = new Dictionary<Type, Type>();
            this.UpdateTypeDictionary = new List<IClearable>();
            this.DataValueTypeDictionary = new List<IClearable>();
            this.ViewIsVisibleConditions = new Dictionary<Type, Func<DirectAccessServiceLocator, bool>>();
	        this.DevicesForScan = new Dictionary<ulong, Type>();
            // Defaults to Device until a subclass calls SetInfoPanelType.
            this.InfoPanelType = InfoPanelType.Device;
        }

        public abstract bool ValidateDevice(DirectAccessServiceLocator serviceLocator);

        /// <summary>
        /// Used for scanning for different device types
        /// Returns active channels as bit array, where 0=off, 1= on and humanreadabledevicename as string
        /// </summary>
        /// <returns>bitwisearray 0=off,1=on and humanreadabledevicename as string</returns>
        public virtual Dictionary<uint, ulong> ScanForDevices(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            // Returns null unless a subclass overrides it, so callers must handle null.
            return null;
        }

        public virtual (bool[], Dictionary<uint, ulong>) ScanForExternalChannels(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            // The base version returns null for both parts of the tuple.
            return (null, null);
        }

        public abstract ActiveChannels GetConfigurationChannels(Communication.Core.DirectAccessServiceLocator serviceLocator);

        public abstract void Initialize(XmlRegistersList xmlRegisters, DialogService dialogService);

        protected void SetInfoPanelType(InfoPanelType infoPanelType)
        {
            this.InfoPanelType = infoPanelType;
        }

        protected void RegisterExternalChannelsForScan(byte channelNums)
        {
            this.ExternalChannelsForScan = channelNums;
        }

        /// <summary>
        /// Used to register device contol types to use for scanning. Must match type of device returned in ScanForDevices()
        /// </summary>
        /// <typeparam name="V">Type of Sdt View to be used for this SDT resultID pair</typeparam>
        protected void RegisterDeviceForScan<V>(ulong requestValue) where V : SDTView
        {
            var viewType = typeof(V);
            // A duplicate request value throws instead of silently replacing the view type.
            if (this.DevicesForScan.ContainsKey(requestValue)) throw new Exception($"Device with value: {requestValue} already registered");
            this.DevicesForScan.Add(requestValue, viewType);
        }

        protected void RegisterViewPresenter<V, P>()
            where V : SDTView
            where P : Presenter<V>
        {
            var viewType = typeof(V);
            if (this.ViewPresenterDictionary.ContainsKey(viewType))
                throw new Exception(string.Format("View:{0} already registered", viewType));
            this.ViewPresenterDictionary.Add(viewType, typeof(P));
        }

        protected void RegisterRequestType<T>(T requestType, string[] registers) where T : struct, IConvertible
        {
            // The binding registry is a single instance for each enum type T, so it is added to
            // the list only once, however many request types are registered.
            var bindingRegistry = BindingsRegistry<T>.GetInstance();
            if (!this.UpdateTypeDictionary.Contains(bindingRegistry))
                this.UpdateTypeDictionary.Add(bindingRegistry);

            bindingRegistry.RegisterBinding(requestType, registers);
        }

        protected void RegisterDataType<T>(string register, T dataType) where T : struct, IConvertible
        {
            // DataConvertionRegistry<T> is a single instance for each T; the Contains check keeps
            // the list free of duplicates.
            var dataConvertionRegistry = DataConvertionRegistry<T>.GetInstance();
            if (!this.DataValueTypeDictionary.Contains(dataConvertionRegistry))
                this.DataValueTypeDictionary.Add(dataConvertionRegistry);

            dataConvertionRegistry.RegisterBinding(register, dataType);
        }

        /// <summary>
        ///     Registers different convertions for data types.
        ///     Used last registered convertion as default.
        /// </summary>
        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, double> conversion) where T : struct, IConvertible
        {
            var dataConvertionRegistry = DataConvertionRegistry<T>.GetInstance();
            if (!this.DataValueTypeDictionary.Contains(dataConvertionRegistry))
                this.DataValueTypeDictionary.Add(dataConvertionRegistry);

            dataConvertionRegistry.RegisterConvertion(dataType, conversion);
        }
        /// <summary>
        ///     Registers different convertions for data types.
        ///     Used last registered convertion as default.
        /// </summary>
        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, uint> conversion) where T : struct, IConvertible
        {
            var dataConvertionRegistry = DataConvertionRegistry<T>.GetInstance();
            if (!this.DataValueTypeDictionary.Contains(dataConvertionRegistry))
                this.DataValueTypeDictionary.Add(dataConvertionRegistry);

            dataConvertionRegistry.RegisterConvertion(dataType, conversion);
        }
        /// <summary>
        ///     Registers different convertions for data types.
        ///     Used last registered convertion as default.
        /// </summary>
        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, int> conversion) where T : struct, IConvertible
        {
            var dataConvertionRegistry = DataConvertionRegistry<T>.GetInstance();
            if (!this.DataValueTypeDictionary.Contains(dataConvertionRegistry))
                this.DataValueTypeDictionary.Add(dataConvertionRegistry);

            dataConvertionRegistry.RegisterConvertion(dataType, conversion);
        }

        /// <summary>
        /// Each view type may have only one visibility condition; a null condition or a second
        /// registration throws.
        /// </summary>
        protected void RegisterViewIsVisibleCondition<V>(Func<DirectAccessServiceLocator, bool> condition)
        {
            if (condition == null) throw new ArgumentNullException("condition");

            var viewType = typeof(V);

            if (this.ViewIsVisibleConditions.ContainsKey(viewType))
                throw new Exception(string.Format("View:{0} IsVisible Condition is already registered", viewType));

            this.ViewIsVisibleConditions.Add(viewType, condition);
        }

        /// <summary>
        /// Empties the registration collections. It does not reset InfoPanelType or
        /// ExternalChannelsForScan, and it does not clear the registries themselves, which are
        /// shared instances.
        /// </summary>
        public void Clean()
        {
            this.ViewPresenterDictionary.Clear();
            this.UpdateTypeDictionary.Clear();
            this.DataValueTypeDictionary.Clear();
            this.ViewIsVisibleConditions.Clear();
	        this.DevicesForScan.Clear();
        }
    }
}
