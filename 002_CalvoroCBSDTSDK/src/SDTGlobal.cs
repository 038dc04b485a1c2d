/*
 * Keeps process-wide static state for the connected device and the SDK: paths and names, the SDK
 * view version, detected channels, firmware version, external channel flags, authorization
 * settings and the primary/secondary role. The DeviceDisplayName and ActivatedChannels setters,
 * and the PrimarySecondaryChanging and InitialViewFinished methods, raise the matching static
 * events so subscribers can react to each change. The static constructor takes the version from an
 * SDTViewVersion attribute on the assembly. FrameworkInterface and the PJ2...DefinedAndSupported
 * properties derive their answers from the firmware version, the per-unit flags and
 * ExternalChannelDefined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Applied at assembly level; the static constructor below reads it from the assembly that
    /// contains SDTGlobal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class SDTViewVersion : Attribute
    {
        public readonly int VersionMajor;
        public readonly int VersionMinor;

        public SDTViewVersion(int versionMajor, int versionMinor)
        {
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
        }
    }

    public static class SDTGlobal
    {
        public delegate void OnPrimarySecondaryChanged(bool isPrimary);

        public delegate void OnInitViewFinished();

        public delegate void OnDisplayDeviceNameUpdate();

        public delegate void OnChannelsDetected();

        public static uint WeAssistCode = 0x3001;

        private const uint NewFrameworkMajor = 2;
        private const uint NewFrameworkMinor = 0;
        private static string _displayDeviceName;
        private static ActiveChannels _activatedChannels;

        public static event OnPrimarySecondaryChanged PrimarySecondaryChanged;

        public static event OnInitViewFinished InitViewFinished;

        public static string DevicePath { get; internal set; }

        /// <summary>
        /// The setter raises DisplayDeviceNameUpdated on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public static string DeviceDisplayName
        {
            get
            {
                return _displayDeviceName;
            }
            set
            {
                _displayDeviceName = value;
                DisplayDeviceNameUpdated?.Invoke();
            }
        }

        public static event OnDisplayDeviceNameUpdate DisplayDeviceNameUpdated;

        public static bool IsOpenbusOk { get; internal set; }

        public static string DeviceName { get; internal set; }

        public static string DeviceRegistersXmlPath { get; internal set; }

        public static string ViewDllDirectory { get; internal set; }

        public static int VersionMajor { get; internal set; }

        public static int VersionMinor { get; internal set; }

        public static ConnectedBatteryType InteligentBatteryConnected { get; set; }

        public static event OnChannelsDetected ChannelsDetected;

        /// <summary>
        /// Only code inside the SDK can set this, and each assignment raises ChannelsDetected.
        /// </summary>
        public static ActiveChannels ActivatedChannels
        {
            get
            {
                return _activatedChannels;
            }
            internal set
            {
                _activatedChannels = value;
                ChannelsDetected?.Invoke();
            }
        }

        /// <summary>
        /// Converts the channel flags into an enumerable list of all the set bit flags
        /// </summary>
        public static IEnumerable<Enum> ToEnumerable(this ActiveChannels input)
        {
            // Walks every defined member and yields each one whose bits are all set in input, so a
            // composite member is also yielded when all its bits are present. None is skipped
            // because HasFlag with a zero value is always true.
            foreach (var value in Enum.GetValues(input.GetType()))
            {
                if (((ActiveChannels)input).HasFlag((Enum)value))
                {
                    if ((ActiveChannels)value != ActiveChannels.None)
                    {
                        yield return (Enum)value;
                    }
                }
            }
        }

        public static bool PJ2Defined { get; set; }

        public static bool PJ2SecondDefined { get; set; }

        public static bool PJ2ThirdDefined { get; set; }

        public static bool PJ2ForthDefined { get; set; }

        public static string DeviceNumber { get; set; }

        public static ulong DeviceId { get; set; }

        public static bool IsPrimary { get; internal set; }

        /// <summary>
        /// Starts empty and cannot be replaced from outside; entries are added to this same
        /// instance.
        /// </summary>
        public static Dictionary<string, uint> ConnectedDevices { get; private set; } = new Dictionary<string, uint>();

        public static GlobalCommunication.CommunicationTypeEnum CommunicationType { get; set; }

        public static FrameworkInterfaceType FrameworkInterface
        {
            get
            {
                // Returns New when the major version is 2 or higher (the minor is unsigned, so the
                // minor test always holds) or when it is 0, its default before anything sets it.
                // Only major 1 gives Old: for example, 1.9 gives Old, while 2.0, 3.1 and 0.x give
                // New.
                if ((FwVerMajor > NewFrameworkMajor) ||
                   ((FwVerMajor >= NewFrameworkMajor) && (FwVerMinor >= NewFrameworkMinor)) ||
                    (FwVerMajor == 0x00))
                {
                    return FrameworkInterfaceType.New;
                }
                else
                {
                    return FrameworkInterfaceType.Old;
                }
            }
        }
        public static uint FwVerMajor { get; internal set; }

        public static uint FwVerMinor { get; internal set; }

        /// <summary>
        /// Read in pairs, one pair per PJ2 unit (0–1, 2–3, 4–5, 6–7). The properties below need it
        /// to be non-null and long enough, or they throw.
        /// </summary>
        public static bool[] ExternalChannelDefined { get; internal set; }

        public static bool PJ2DefinedAndSupported
        {
            get
            {
                // True when either channel of the first pair is defined, PJ2Defined is set and the
                // firmware uses the new interface. The next three properties apply the same test
                // to the later pairs.
                return (ExternalChannelDefined[0] || ExternalChannelDefined[1]) && PJ2Defined && (FrameworkInterface == FrameworkInterfaceType.New);
            }
        }

        public static bool PJ2SecondDefinedAndSupported
        {
            get
            {
                return (ExternalChannelDefined[2] || ExternalChannelDefined[3]) && PJ2SecondDefined && (FrameworkInterface == FrameworkInterfaceType.New);
            }
        }

        public static bool PJ2ThirdDefinedAndSupported
        {
            get
            {
                return (ExternalChannelDefined[4] || ExternalChannelDefined[5]) && PJ2ThirdDefined && (FrameworkInterface == FrameworkInterfaceType.New);
            }
        }

        public static bool PJ2ForthDefinedAndSupported
        {
            get
            {
                return (ExternalChannelDefined[6] || ExternalChannelDefined[7]) && PJ2ForthDefined && (FrameworkInterface == FrameworkInterfaceType.New);
            }
        }

        public static bool LA42Defined { get; set; }

        public static bool LA42SecondDefined { get; set; }

        public static bool LA42ThirdDefined { get; set; }

        public static bool LA42ForthDefined { get; set; }

        public static PCPMode PCPVersion { get; set; }

        public static bool IsLocalAuthorization { get; internal set; }

        public static string UserEmail { get; set; }

        public static bool AuthorizationNotSupported { get; set; }

        public static Dictionary<uint, ulong> Pj2SwNumbers { get; internal set; }

        /// <summary>
        /// Falls back to version 1.0 when the attribute is absent.
        /// </summary>
        static SDTGlobal()
        {
            SDTViewVersion version = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(SDTViewVersion), false).Cast<SDTViewVersion>().FirstOrDefault();

            if (version != null)
            {
                VersionMajor = version.VersionMajor;
                VersionMinor = version.VersionMinor;
            }
            else
            {
                VersionMajor = 1;
                VersionMinor = 0;
            }
        }

        /// <summary>
        /// IsPrimary is updated before the event fires, so handlers read the new role.
        /// </summary>
        public static void PrimarySecondaryChanging(bool paremeter)
        {
            IsPrimary = paremeter;
            if (PrimarySecondaryChanged != null)
            {
                PrimarySecondaryChanged(paremeter);
            }
        }

        /// <summary>
        /// Raises InitViewFinished if any handler is attached; it does nothing else.
        /// </summary>
        public static void InitialViewFinished()
        {
            if (InitViewFinished != null)
            {
                InitViewFinished();
            }
        }
    }
}
