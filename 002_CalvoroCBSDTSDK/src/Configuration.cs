/*
 * Holds the registrations that a device-specific configuration makes: view-to-presenter pairs,
 * views offered for device scanning, per-view visibility predicates, and the typed binding and
 * conversion registries it has touched. A derived class implements ValidateDevice,
 * GetConfigurationChannels and Initialize, and calls the protected Register methods to fill the
 * collections. The SDK reads those collections through the internal properties. Both scan methods
 * are optional overrides whose base versions return null results. Clean empties the five
 * collections so the same instance can be filled again.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK
{
    public abstract class Configuration
    {
        /// <summary>
        /// Maps a view type to the presenter type registered for it. Each view type may appear only
        /// once, and a repeat registration throws.
        /// </summary>
        internal Dictionary<Type, Type> ViewPresenterDictionary { get; private set; }

        /// <summary>
        /// Holds each BindingsRegistry instance that RegisterRequestType has used, one entry per
        /// enum type T. This lets the registries be reached without knowing T.
        /// </summary>
        internal List<IClearable> UpdateTypeDictionary { get; private set; }

        /// <summary>
        /// Holds each DataConvertionRegistry instance reached by RegisterDataType or a
        /// RegisterConvertion overload, again one entry per enum type.
        /// </summary>
        internal List<IClearable> DataValueTypeDictionary { get; private set; }

        internal Dictionary<Type, Func<DirectAccessServiceLocator, bool>> ViewIsVisibleConditions { get; private set; }

        internal InfoPanelType InfoPanelType { get; private set; }

        public Dictionary<ulong, Type> DevicesForScan { get; private set; }

        /// <summary>
        /// Set only through RegisterExternalChannelsForScan and stays 0 until that is called.
        /// </summary>
        public byte ExternalChannelsForScan { get; private set; }

        public Configuration()
        {
            ViewPresenterDictionary = new Dictionary<Type, Type>();
            UpdateTypeDictionary = new List<IClearable>();
            DataValueTypeDictionary = new List<IClearable>();
            ViewIsVisibleConditions = new Dictionary<Type, Func<DirectAccessServiceLocator, bool>>();
            DevicesForScan = new Dictionary<ulong, Type>();
            // Remains the info panel type until a subclass calls SetInfoPanelType.
            InfoPanelType = InfoPanelType.Device;
        }

        public abstract bool ValidateDevice(DirectAccessServiceLocator serviceLocator);

        public abstract ActiveChannels GetConfigurationChannels(DirectAccessServiceLocator serviceLocator);

        public abstract void Initialize(XmlRegistersList xmlRegisters, DialogService dialogService);

        /// <summary>
        /// The base returns null, meaning no scan results; overrides return the devices they found,
        /// keyed by a uint.
        /// </summary>
        public virtual Dictionary<uint, ulong> ScanForDevices(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            return null;
        }

        /// <summary>
        /// The base returns null for both tuple items; an override can supply the channel flags and
        /// a device map.
        /// </summary>
        public virtual (bool[], Dictionary<uint, ulong>) ScanForExternalChannels(DirectAccessServiceLocator serviceLocator, DialogService dialogService)
        {
            return (null, null);
        }

        protected void SetInfoPanelType(InfoPanelType infoPanelType)
        {
            InfoPanelType = infoPanelType;
        }

        protected void RegisterExternalChannelsForScan(byte channelNums)
        {
            ExternalChannelsForScan = channelNums;
        }

        /// <summary>
        /// Keyed by the request value, so one view type may be registered under several values, but
        /// each value only once.
        /// </summary>
        protected void RegisterDeviceForScan<V>(ulong requestValue) where V : SDTView
        {
            Type view = typeof(V);

            if (DevicesForScan.ContainsKey(requestValue))
            {
                throw new Exception($"Device with value: {requestValue} already registered");
            }

            DevicesForScan.Add(requestValue, view);
        }

        protected void RegisterViewPresenter<V, P>() where V : SDTView where P : Presenter<V>
        {
            Type view = typeof(V);

            if (ViewPresenterDictionary.ContainsKey(view))
            {
                throw new Exception(string.Format("View:{0} already registered", view));
            }

            ViewPresenterDictionary.Add(view, typeof(P));
        }

        /// <summary>
        /// GetInstance yields the registry for T, which is added to UpdateTypeDictionary on its
        /// first use only. The binding itself is stored in that registry, not in this class.
        /// </summary>
        protected void RegisterRequestType<T>(T requestType, string[] registers) where T : struct, IConvertible
        {
            BindingsRegistry<T> registry = BindingsRegistry<T>.GetInstance();
            if (!UpdateTypeDictionary.Contains(registry))
            {
                UpdateTypeDictionary.Add(registry);
            }

            registry.RegisterBinding(requestType, registers);
        }

        protected void RegisterDataType<T>(string register, T dataType) where T : struct, IConvertible
        {
            DataConvertionRegistry<T> creator = DataConvertionRegistry<T>.GetInstance();
            if (!DataValueTypeDictionary.Contains(creator))
            {
                DataValueTypeDictionary.Add(creator);
            }

            creator.RegisterBinding(register, dataType);
        }

        /// <summary>
        /// The three RegisterConvertion overloads differ only in the conversion's result type
        /// (double, uint or int). Each records the registry in the same way RegisterDataType does.
        /// </summary>
        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, double> conversion) where T : struct, IConvertible
        {
            DataConvertionRegistry<T> creator = DataConvertionRegistry<T>.GetInstance();
            if (!DataValueTypeDictionary.Contains(creator))
            {
                DataValueTypeDictionary.Add(creator);
            }

            creator.RegisterConvertion(dataType, conversion);
        }

        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, uint> conversion) where T : struct, IConvertible
        {
            DataConvertionRegistry<T> creator = DataConvertionRegistry<T>.GetInstance();
            if (!DataValueTypeDictionary.Contains(creator))
            {
                DataValueTypeDictionary.Add(creator);
            }

            creator.RegisterConvertion(dataType, conversion);
        }

        protected void RegisterConvertion<T>(T dataType, Func<uint, uint, int> conversion) where T : struct, IConvertible
        {
            DataConvertionRegistry<T> creator = DataConvertionRegistry<T>.GetInstance();
            if (!DataValueTypeDictionary.Contains(creator))
            {
                DataValueTypeDictionary.Add(creator);
            }

            creator.RegisterConvertion(dataType, conversion);
        }

        /// <summary>
        /// V has no SDTView constraint here, unlike the other view registrations. A null condition
        /// throws, and so does a second condition for the same V.
        /// </summary>
        protected void RegisterViewIsVisibleCondition<V>(Func<DirectAccessServiceLocator, bool> condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            Type view = typeof(V);

            if (ViewIsVisibleConditions.ContainsKey(view))
            {
                throw new Exception(string.Format("View:{0} IsVisible Condition is already registered", view));
            }

            ViewIsVisibleConditions.Add(view, condition);
        }

        /// <summary>
        /// Empties the lists but does not call Clear on the registries held in them. InfoPanelType
        /// and ExternalChannelsForScan keep their values.
        /// </summary>
        public void Clean()
        {
            ViewPresenterDictionary.Clear();
            UpdateTypeDictionary.Clear();
            DataValueTypeDictionary.Clear();
            ViewIsVisibleConditions.Clear();
            DevicesForScan.Clear();
        }
    }
}
