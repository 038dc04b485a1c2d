using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Communication.Xml;
using Calvoro.CB.SDT.SDK.MVP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    ///     Contains information about device name, active channels
    /// </summary>    
    public static class SDTGlobal
    {
        /// <summary>
        /// Framework version 2.0 or higher counts as the new interface.
        /// </summary>
        private const uint NewFrameworkMajor = 2u;
        private const uint NewFrameworkMinor = 0u;

        public static string DevicePath { get; internal set; }

        private static string _displayDeviceName;
        private static ActiveChannels _activatedChannels;

        // Type codes are inconsistent, so this assist code is used for comparison
        public static uint WeAssistCode = 12289;

        /// <summary>
        /// This event is used to raise when the primary/secondary changed
        /// </summary>
        public static event OnPrimarySecondaryChanged PrimarySecondaryChanged;

        /// <summary>
        /// This event is used when the init view in the User Interface has finished, and can be used to auto navigate to the second tab (or battery)
        /// </summary>
        public static event OnInitViewFinished InitViewFinished;

        /// <summary>
        /// This event is raised when the display name is calculated and ready to display.
        /// </summary>
        public static event OnDisplayDeviceNameUpdate DisplayDeviceNameUpdated;

        /// <summary>
        /// This event is raised when detected channels are updated and ready to use
        /// </summary>
        public static event OnChannelsDetected ChannelsDetected; 

        /// <summary>
        /// Raises an event when detected channels are updated and ready to use.
        /// </summary>        
        public static ActiveChannels ActivatedChannels
        {
            get { return _activatedChannels; }
            internal set
            {
                _activatedChannels = value;
                // Every set raises ChannelsDetected, even when the value does not change.
                ChannelsDetected?.Invoke(); // Fire up Event If not Null -> 'Any Subscribers'??
            }
        }

        public static string DeviceDisplayName
        {
            get { return _displayDeviceName; }
            set
            {
                _displayDeviceName = value;
                // Every set raises DisplayDeviceNameUpdated, even for the same name.
                DisplayDeviceNameUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Returns true when device detects
        /// </summary>
        public static bool IsOpenbusOk { get; internal set; }

        public static string DeviceName { get; internal set; }

        public static string DeviceRegistersXmlPath { get; internal set; }

        public static string ViewDllDirectory { get; internal set; }

        /// <summary>
        ///     To know which version of the underlying framework is in used.
        /// </summary>
        public static GlobalCommunication.CommunicationTypeEnum CommunicationType { get; set; }

        /// <summary>
        ///     Used to differentiate between the new and the old communication busses.
        /// </summary>
        public static FrameworkInterfaceType FrameworkInterface
        {
            get
            {
                // Major version 0 also counts as New, so a framework version still unread (0.0)
                // selects the new interface. Example: 1.9 is Old, 2.0 and 3.1 are New.
                if (FwVerMajor > NewFrameworkMajor || (FwVerMajor == NewFrameworkMajor && FwVerMinor >= NewFrameworkMinor) || FwVerMajor == 0)
                    return FrameworkInterfaceType.New;

                return FrameworkInterfaceType.Old;
            }
        }

        public static uint FwVerMajor { get; internal set; }

        public static uint FwVerMinor { get; internal set; }

        public static int VersionMajor { get; internal set; }

        public static int VersionMinor { get; internal set; }

        public static ConnectedBatteryType InteligentBatteryConnected { get; set; }

        /// <summary>
        /// Returns true when PJ2 device detects in the framework
        /// </summary>
        public static bool PJ2Defined { get; set; }

        /// <summary>
        /// Returns true when PJ2 device detects in the framework and the framework is the new interface type.
        /// </summary>
        public static bool PJ2DefinedAndSupported
        {
            get
            {
                return
                    (ExternalChannelDefined[0] || ExternalChannelDefined[1]) &&
                    PJ2Defined &&
                    FrameworkInterface == FrameworkInterfaceType.New;
            }
        }

        /// <summary>
        /// Returns true when PJ2 (second) device detects in the framework.
        /// </summary>
        public static bool PJ2SecondDefined { get; set; }

        /// <summary>
        /// Returns true when PJ2 (second) device detects in the framework and the framework is the new interface type.
        /// </summary>
        public static bool PJ2SecondDefinedAndSupported
        {
            get
            {
                return
                    (ExternalChannelDefined[2] || ExternalChannelDefined[3]) &&
                    PJ2SecondDefined &&
                    FrameworkInterface == FrameworkInterfaceType.New;
            }
        }

        /// <summary>
        /// Returns true when PJ2 (third) device detects in the framework.
        /// </summary>
        public static bool PJ2ThirdDefined { get; set; }

        /// <summary>
        /// Returns true when PJ2 (third) device detects in the framework and the framework is the new interface type.
        /// </summary>
        public static bool PJ2ThirdDefinedAndSupported
        {
            get
            {
                return
                    (ExternalChannelDefined[4] || ExternalChannelDefined[5]) &&
                    PJ2ThirdDefined &&
                    FrameworkInterface == FrameworkInterfaceType.New;
            }
        }

        /// <summary>
        /// Returns true when PJ2 (forth) device detects in the framework.
        /// </summary>
        public static bool PJ2ForthDefined { get; set; }

        /// <summary>
        /// Returns true when PJ2 (forth) device detects in the framework and the framework is the new interface type.
        /// </summary>
        public static bool PJ2ForthDefinedAndSupported
        {
            get
            {
                return
                    (ExternalChannelDefined[6] || ExternalChannelDefined[7]) &&
                    PJ2ForthDefined &&
                    FrameworkInterface == FrameworkInterfaceType.New;
            }
        }

        /// <summary>
        /// Returns the PJ2 device number (1..4) detects in the framework.
        /// </summary>
        public static string DeviceNumber { get; set; }

        public static ulong DeviceId { get; set; }

        /// <summary>
        /// Gets whether the control unit is detected as a primary control unit.
        /// </summary>
        public static bool IsPrimary { get; internal set; }

        /// <summary>
        /// List of avaible devices
        /// </summary>
        public static Dictionary<string, uint> ConnectedDevices { get; private set; } = new Dictionary<string, uint>();

        /// <summary>
        /// Defined external channels. New Framework only.
        /// </summary>
        public static bool[] ExternalChannelDefined { get; internal set; }

        /// <summary>
        /// True if any flavour of LA42 is detected.
        /// </summary>
        public static bool LA42Defined { get; set; }

        /// <summary>
        /// True if a second LA42 is detected
        /// </summary>
        public static bool LA42SecondDefined { get; set; }

        public static bool LA42ThirdDefined { get; set; }

        public static bool LA42ForthDefined { get; set; }

        /// <summary>
        /// Represent the mode of the PCP device. Old/New
        /// </summary>
        public static PCPMode PCPVersion { get; set; }

        /// <summary>
        /// Gets whether the control unit has local authorization (from HHR)
        /// Local only available for control units 2.0 and 1.05
        /// </summary>
        public static bool IsLocalAuthorization { get; internal set; }

        /// <summary>
        /// Logged user email from cloud, if authorized from cloud
        /// </summary>
        public static string UserEmail { get; set; }

        /// <summary>
        /// Indicates if authorization is not supported, due to very old control unit
        /// </summary>
        public static bool AuthorizationNotSupported { get; set; }

        /// <summary>
        /// Returns SW numbers of PJ2 device connected to the system.
        /// </summary>
        public static Dictionary<uint, ulong> Pj2SwNumbers { get; internal set; }

        internal static InfoPanelType InfoPanelType { get; set; }

        /// <summary>
        /// Gets the enabled channel flags as a IEnumerable
        /// </summary>
        /// <param name="input">Channel flags describing enabled channels. LSB is channel num 1. MSB is channel num 4.</param>
        public static IEnumerable<Enum> ToEnumerable(ActiveChannels input)
        {
            foreach (ActiveChannels value in Enum.GetValues(input.GetType()))
                if ((input & value) == value && value != ActiveChannels.None) yield return value;
        }

        public static void PrimarySecondaryChanging(bool paremeter)
        {
            IsPrimary = paremeter;
            // Null check and call are separate, so unlike the ?.Invoke used elsewhere, an
            // unsubscribe in between could leave a null delegate.
            if(PrimarySecondaryChanged != null)
                PrimarySecondaryChanged(paremeter);
        }

        public static void InitialViewFinished()
        {
            if(InitViewFinished != null)
                InitViewFinished();
        }

        static SDTGlobal()
        {
            // Reads the version attribute from the SDK assembly itself, not from the view
            // assembly; without the attribute it falls back to 1.0.
            var versions = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(SDTViewVersion), false).Cast<SDTViewVersion>().FirstOrDefault();
            if (versions != null)
            {
                VersionMajor = versions.VersionMajor;
                VersionMinor = versions.VersionMinor;
            }
            else
            {
                VersionMajor = 1;
                VersionMinor = 0;
            }
        }

        public delegate void OnPrimarySecondaryChanged(bool isPrimary);
        public delegate void OnInitViewFinished();
        public delegate void OnDisplayDeviceNameUpdate();
        public delegate void OnChannelsDetected();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class SDTViewVersion : Attribute
    {
        public readonly int VersionMajor;
        public readonly int VersionMinor;

        public SDTViewVersion(int versionMajor, int versionMinor)
        {
            this.VersionMajor = versionMajor;
            this.VersionMinor = versionMinor;
        }
    }
}
