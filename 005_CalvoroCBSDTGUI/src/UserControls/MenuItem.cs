/*
 * Shows one configured device as a collapsible sidebar entry and polls its vital signs in the
 * background. Construction passes the device's XML path to Context.LoadConfiguration, collects the
 * parameter keys used by the vital signs, and starts a 100 ms one-shot timer. Each tick subscribes
 * dataReady to Context.DataReady and asks for a one-shot reading, while a second timer ends the
 * wait if no answer comes. dataReady moves to the UI thread, decodes the masked values, and
 * colours the status LED by comparing those values with the configured limits. It also fills the
 * info label and copies device data into every view's Tab. Clear drops the subscription and
 * disposes both timers.
 */
using GlobalCommunication;

using GlobalUI;

using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.Utils;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using System.IO;

using Trace = System.Diagnostics.Trace;
using Timer = System.Timers.Timer;

namespace Calvoro.CB.SDT.GUI.UserControls
{
    /// <summary>
    /// The header button expands a panel holding the caption lines. The LED on the button turns
    /// green or red once a valid reading arrives.
    /// </summary>
    public sealed class MenuItem : UserControl
    {
        /// <summary>
        /// Raised only when the item expands, whether from a click or from setting Selected to
        /// true. Collapsing never raises it.
        /// </summary>
        public delegate void MenuItemClickedEventHandler(MenuItem menuItem);
        public event MenuItemClickedEventHandler MenuItemClicked;

        /// <summary>
        /// Lets dataReady queue itself through BeginInvoke when it is called off the UI thread.
        /// </summary>
        private delegate void dataReadyDelegate(Dictionary<string, ulong> dataMap);

        #region Private members
        /// <summary>
        /// Compared with '&gt;', so a reading is reported as not received only after 21
        /// subscriptions were accepted without usable data.
        /// </summary>
        private const uint VitalsReadMaxCount = 20;
        /// <summary>
        /// How long, in milliseconds, waitDataTimer waits for an answer on ordinary links before it
        /// cancels the subscription.
        /// </summary>
        private const int WaitAnswerTime = 10000;
        /// <summary>
        /// The longer wait used when Context.Instance.CommunicationType is SysAuradInts. It is
        /// chosen only when waitDataTimer is created.
        /// </summary>
        private const int WaitAnswerTimeRemote = 20000;
        /// <summary>
        /// Retry delay in milliseconds after the subscription reports busy or undefined. It stays
        /// as vitalsTimer's interval until InvalidateVitals sets it back to 100.
        /// </summary>
        private const int WaitFreeTime = 5000;

        private Timer vitalsTimer;
        private Timer waitDataTimer;
        /// <summary>
        /// Distinct parameter keys in order of first appearance. dataReady treats parameters[0] and
        /// the key count as the signature of a matching answer.
        /// </summary>
        private List<string> parameters = new List<string>();
        private uint vitalsReadCount;
        private bool _selected;
        /// <summary>
        /// Set when the item collects no vitals, so any pending vitalsTimer tick returns at once.
        /// </summary>
        private bool cancelVitalsTimer;
        /// <summary>
        /// Remembers the constructor's selected flag, so the item expands only after its first
        /// complete reading.
        /// </summary>
        private bool shouldBeSelected;
        /// <summary>
        /// True once every parameter of every vital sign was found in an answer. While true,
        /// vitalsTimer ticks do nothing until InvalidateVitals clears it.
        /// </summary>
        private bool testDone;
        private DataType vitalsProtocol;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlMenuItem;
        private System.Windows.Forms.Label lblInfo;
        private CustomControls.CustomButton btnMenuItem;
        private CustomControls.LED tlStatus;

        #endregion

        #region Public properties

        public ConfigurationDevice ConfigurationDevice { get; private set; }

        /// <summary>
        /// Only this class reads it, as the root folder for the device configuration file.
        /// </summary>
        public string DevicePath
        {
            private get;
            set;
        }

        /// <summary>
        /// Write-only. Setting true goes through the click handler, so an already expanded item
        /// stays as it is. Setting false hides the panel and shrinks the control to the 23-pixel
        /// header.
        /// </summary>
        public bool Selected
        {
            set
            {
                this._selected = value;
                if (this._selected)
                {
                    btnMenuItem_Click(this, EventArgs.Empty);
                }
                else
                {
                    this.pnlMenuItem.Visible = false;
                    this.btnMenuItem.BackColor = ControlConstants.MenuColor;
                    this.tlStatus.BackColor = ControlConstants.MenuColor;
                    this.btnMenuItem.RoundCorners = CustomControls.Corners.All;
                    this.Height = 23;
                }
                
            }
        }
        #endregion

        /// <summary>
        /// Must run before the item is discarded, because Context keeps a reference to dataReady
        /// while it is subscribed. Timer fields are nulled so a late dataReady returns early.
        /// </summary>
        public void Clear()
        {
            Context.DataReady -= dataReady;
            SDTLoggerBase.Debug("MenuItem: Unsubscribe DataReady and clean timers");

            DisposeTimer(waitDataTimer, waitDataTimer_Elapsed);
            DisposeTimer(vitalsTimer, vitalsTimer_Elapsed);
            waitDataTimer = null;
            vitalsTimer = null;
        }

        /// <summary>
        /// Handles one answer to a one-shot subscription. A wrong or incomplete answer restarts
        /// vitalsTimer for another attempt. A complete answer sets testDone, which stops further
        /// polling.
        /// </summary>
        private void dataReady(Dictionary<string, ulong> dataMap)
        {
            SDTLoggerBase.Debug("Data ready: ");
            foreach (var pair in dataMap)
            {
                SDTLoggerBase.Debug(String.Format("key:{0} value:{1}", pair.Key, pair.Value));
            }

            // Unsubscribes first, so at most one answer is processed per subscription;
            // vitalsTimer_Elapsed adds the handler again on the next attempt.
            Context.DataReady -= dataReady;
            // Both timers are null after Clear, and reading stops there.
            if (waitDataTimer == null || vitalsTimer == null)
            {
                return;
            }
            waitDataTimer.Stop();

            vitalsTimer.Stop();

            var vRegex = new Regex(ControlConstants.CoVersionRegex);

            // DataReady may be raised on a worker thread. The re-queued call stops the timers
            // again, which is harmless, before it updates controls.
            if (InvokeRequired)
            {
                if (!this.Disposing)
                {
                    BeginInvoke(new dataReadyDelegate(dataReady), new object[] { dataMap });
                }
                return;
            }

            try
            {
                // An answer for another subscriber has a different key count or lacks the first
                // key. It starts a fresh attempt at vitalsTimer's current interval.
                if (parameters.Count != dataMap.Count || !dataMap.ContainsKey(parameters[0]))
                {
                    vitalsTimer.Start();
                    SDTLoggerBase.Debug(String.Format("MenuItem: DataReady - Wrong data"));
                    return;
                }
                var labelColor = Color.Green;
                var infoLabelData = new StringBuilder();
                // Assumed complete until a parameter key is missing from dataMap.
                testDone = true;

                string deviceNumber = string.Empty;
                string fwVersion = string.Empty;
                ulong deviceIdl = 0;

                bool pj2Defined = false;
                bool pj2Defined2 = false;
                bool pj2Defined3 = false;
                bool pj2Defined4 = false;
                // Only indices 0 to 3 are written here, and the rest stay false. The same array
                // instance is handed to every view's Tab.
                bool[] pj2External = new bool[8];
                foreach (var configurationDataVitalSign in ConfigurationDevice.VitalSigns.VitalSign)
                {
                    object[] cmpData = new object[configurationDataVitalSign.Params.Length];

                    for (var i = 0x0; i < configurationDataVitalSign.Params.Length; i++)
                    {
                        // Each Params name yields a lookup key and a mask. For a mask of 0xFF00
                        // and a shift count of 8, a raw 0x1234 becomes 0x12.
                        var key = MaskHandler.GetKey(configurationDataVitalSign.Params[i].Name);
                        if (dataMap.ContainsKey(key))
                        {
                            var mask = MaskHandler.ConvertToUlong(MaskHandler.GetMask(configurationDataVitalSign.Params[i].Name));
                            cmpData[i] = (dataMap[key] & mask) >> MaskHandler.NumberOfRightShifts(mask);
                            var multipleComparison = MaskHandler.GetMultipleComparison(configurationDataVitalSign.Params[i].Name);

                            // The high byte holds the device number. Combined with cmpData[0], a
                            // high byte of 0x12 and a low value of 0x34 give deviceIdl 0x1234 and
                            // deviceNumber "0x12".
                            if (key.ToLower().EndsWith("viewanddevicenumber") && mask == 0xFF00)
                            {
                              deviceIdl = (((ulong)cmpData[i]) << 8) + ((ulong)cmpData[0]);

                                deviceNumber = string.Format("0x{0:X}", (ulong)cmpData[i]);
                            }                            
                            // Assumes the minor version is the second parameter and the major
                            // version the first. Values 2 and 5 give "2.5".
                            if (key.ToLower().EndsWith("fwversionminor"))
                            {
                                fwVersion = string.Format("{0}.{1}", (ulong)cmpData[0], (ulong)cmpData[1]);
                            }

                            if (key.ToLower().EndsWith("actuator6.cfg.type"))
                            {
                                // Each of the first two parameters marks its channel as external
                                // when it is non-zero.
                                pj2Defined = (ulong)cmpData[0] != 0 || (ulong)cmpData[1] != 0;
                                pj2External[0] = (ulong)cmpData[0] != 0;
                                pj2External[1] = (ulong)cmpData[1] != 0;
                            }

                            if (key.ToLower().EndsWith("actuator8.cfg.type"))
                            {
                                pj2Defined2 = (ulong)cmpData[2] != 0 || (ulong)cmpData[3] != 0;
                                pj2External[2] = (ulong)cmpData[2] != 0;
                                pj2External[3] = (ulong)cmpData[3] != 0;
                            }
                            // One failing value turns the LED red for the whole reading. The
                            // colour never returns to green within the same answer.
                            if (IsWrongCompliance((ulong)cmpData[i], multipleComparison))
                            {
                                labelColor = Color.Red;
                            }
                        }
                        else
                        {
                            // A missing key keeps its cmpData slot null. The caption still
                            // formats, and testDone stays false, so polling continues.
                            testDone = false;
                        }
                    }

                    if (!string.IsNullOrEmpty(configurationDataVitalSign.Caption))
                    {
                        // Caption placeholders index the parameter values, so "V{0}.{1}" with 3
                        // and 7 gives "V3.7". Each line is cut to 23 characters to fit the
                        // 151-pixel panel.
                        var line = string.Format(configurationDataVitalSign.Caption, cmpData);
                        infoLabelData.AppendLine(line.Substring(0, Math.Min(23, line.Length)));
                    }
                }

                if (testDone)
                {
                    CommunicationTypeEnum commType = CommunicationTypeEnum.Cb;
                    bool isAuthorized = false;
                    bool isAuthorizationNotSupported = false;

                    // With no Menu ancestor, the defaults remain: Cb communication, not
                    // authorized, and authorization supported.
                    Menu menu = this.GetParentControl<Menu>(20);
                    if (menu != null)
                    {
                        commType = menu.CommunicationType;
                        isAuthorized = menu.IsLocalAuthorization;
                        isAuthorizationNotSupported = menu.AuthorizationNotsupported;
                    }

                    // Name lookup and placeholder renaming happen only for a header matching
                    // CoVersionRegex or exactly "LIFT" or "MELVALIN". Other headers skip the lookup
                    // and pass every value except DeviceDisplayName.
                    if (vRegex.IsMatch(btnMenuItem.Text) || btnMenuItem.Text == "LIFT" || btnMenuItem.Text == "MELVALIN")
                    {
                        foreach (var configurationDeviceView in ConfigurationDevice.Views)
                        {
                           
                            configurationDeviceView.Tab.ExternalChannelDefined = pj2External;
                            configurationDeviceView.Tab.CommunicationType = commType;
                            configurationDeviceView.Tab.IsLocalAuthorization = isAuthorized;
                            configurationDeviceView.Tab.AuthorizationNotSupported = isAuthorizationNotSupported;
                        }
                        // An empty name skips the renaming and the Tab updates below, apart from
                        // the four values already set in the loop above.
                        string deviceName = XmlHelper.GetDeviceName(deviceNumber);

                        if (!string.IsNullOrEmpty(deviceName))
                        {
                            if (menu != null)
                            {
                                // "LIFT" is replaced only by a name starting with "COL", and
                                // "MELVALIN" has its regex match replaced by the name. Other headers
                                // keep their text, while menu.DeviceName still changes.
                                if (btnMenuItem.Text == "LIFT" && deviceName.StartsWith("COL"))
                                {
                                    btnMenuItem.Text = deviceName;
                                }
                                else if (btnMenuItem.Text == "MELVALIN")
                                {
                                    btnMenuItem.Text = vRegex.Replace(btnMenuItem.Text, deviceName);
                                }
                                menu.DeviceName = deviceName;
                            }


                            // Placeholder words in the info text are replaced by the looked-up
                            // name whatever the header text is.
                            infoLabelData.Replace("MELVALIN", deviceName);
                            infoLabelData.Replace("LIFT", deviceName);
                            foreach (var configurationDeviceView in ConfigurationDevice.Views)
                            {

                                configurationDeviceView.Tab.DeviceDisplayName = deviceName;
                                configurationDeviceView.Tab.FwVersion = fwVersion;                               
                                configurationDeviceView.Tab.Pj2Defined = pj2Defined;
                                configurationDeviceView.Tab.Pj2Defined2 = pj2Defined2;
                                configurationDeviceView.Tab.Pj2Defined3 = pj2Defined3;
                                configurationDeviceView.Tab.Pj2Defined4 = pj2Defined4;
                                configurationDeviceView.Tab.ExternalChannelDefined = pj2External;
                                configurationDeviceView.Tab.DeviceNumber = deviceNumber;
                                configurationDeviceView.Tab.DeviceId = deviceIdl;
                                configurationDeviceView.Tab.CommunicationType = commType;
                                configurationDeviceView.Tab.IsLocalAuthorization = isAuthorized;
                                configurationDeviceView.Tab.AuthorizationNotSupported = isAuthorizationNotSupported;
                                configurationDeviceView.Tab.UserEmail = Context.UserEmail;
                            }
                        }
                        else
                        {
                            // The device number is the hex text built above, or empty when no
                            // device-number parameter was decoded.
                            Trace.WriteLine("Unknown device number " + deviceNumber + ".");
                        }
                    }
                    else
                    {
                        // Same values as the named-device branch, except DeviceDisplayName, which
                        // stays as it was.
                        foreach (var configurationDeviceView in ConfigurationDevice.Views)
                        {
                            configurationDeviceView.Tab.ExternalChannelDefined = pj2External;
                            configurationDeviceView.Tab.DeviceNumber = deviceNumber;
                            configurationDeviceView.Tab.DeviceId = deviceIdl;
                            configurationDeviceView.Tab.FwVersion = fwVersion;
                            configurationDeviceView.Tab.Pj2Defined = pj2Defined;
                            configurationDeviceView.Tab.Pj2Defined2 = pj2Defined2;
                            configurationDeviceView.Tab.Pj2Defined3 = pj2Defined3;
                            configurationDeviceView.Tab.Pj2Defined4 = pj2Defined4;
                            configurationDeviceView.Tab.CommunicationType = commType;
                            configurationDeviceView.Tab.IsLocalAuthorization = isAuthorized;
                            configurationDeviceView.Tab.AuthorizationNotSupported = isAuthorizationNotSupported;
                            configurationDeviceView.Tab.UserEmail = Context.UserEmail;
                        }
                    }

                    // Only a complete reading changes the LED and the info text.
                    this.tlStatus.LEDColor = labelColor;                    
                    this.lblInfo.Text = infoLabelData.ToString();
                    // Expanding here raises MenuItemClicked, so the preselected item is announced
                    // only once its data is shown.
                    if (shouldBeSelected)
                    {
                        Selected = true;
                    }
                    Context.VitalsReceived();
                }
            }
            catch (Exception)
            {
                testDone = false;
                vitalsTimer.Start();
                Context.DataReady -= dataReady;
            }

            // Covers a reading with missing keys, and also a failure caught above. In that second
            // case the Start here repeats the one in the catch.
            if (!testDone)
            {
                vitalsTimer.Start();
                Context.DataReady -= dataReady;
            }
        }

        /// <summary>
        /// Returns true when no configured comparison holds for the value, and false when at least
        /// one holds or when compares is null or empty. With {"&gt;10"}, the value 15 gives false
        /// and the value 5 gives true.
        /// </summary>
        private bool IsWrongCompliance(ulong value, string[] compares)
        {
            bool retVal = false;

            if (compares != null && compares.Length > 0)
            {
                retVal = true;
                // Declared outside the loop, so an entry without an operator, such as a hex one,
                // reuses the last operator seen.
                string operation = string.Empty;
                foreach (var compare in compares)
                {
                    if (!string.IsNullOrEmpty(compare))
                    {
                        bool success = false;
                        UInt32 cValue;
                        // Hex entries skip operator parsing. "0x1F" with no earlier operator tests
                        // equality with 31.
                        if (compare.ToLower().Contains("0x"))
                        {
                            success = UInt32.TryParse(compare.Trim().Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out cValue);
                        }
                        else
                        {
                            var ccompare = compare.Trim();
                            // Two-character operators are checked first, so ">=5" is not read as
                            // ">" followed by "=5".
                            if (ccompare.StartsWith(">=") || ccompare.StartsWith("<="))
                            {
                                operation = ccompare.Substring(0, 2);
                                ccompare = ccompare.Substring(2);
                            }
                            else if (ccompare.StartsWith(">") || ccompare.StartsWith("<"))
                            {
                                operation = ccompare.Substring(0, 1);
                                ccompare = ccompare.Substring(1);
                            }

                            success = UInt32.TryParse(ccompare, out cValue);
                        }
                        if (success)
                        {
                            // Satisfied tests set retVal to false, and it never returns to true.
                            // Failed tests move on to the next entry, and unparsable entries are
                            // ignored.
                            switch (operation)
                            {
                                case ">":
                                    if (value <= cValue)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        retVal = false;
                                    }

                                    break;

                                case "<":
                                    if (value >= cValue)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        retVal = false;
                                    }

                                    break;

                                case ">=":
                                    if (value < cValue)
                                    {

                                        continue;
                                    }
                                    else
                                    {
                                        retVal = false;
                                    }

                                    break;

                                case "<=":
                                    if (value > cValue)
                                    {

                                        continue;
                                    }
                                    else
                                    {
                                        retVal = false;
                                    }

                                    break;
                                // An empty operator means plain equality. Any other text cannot
                                // reach here, because only the four handled operators are ever
                                // stored.
                                default:
                                    if (operation == string.Empty)
                                    {
                                        if (value == cValue)
                                        {
                                            retVal = false;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // Stays true if every entry was empty or failed to parse.
            return retVal;
        }
        #region Construct

        /// <summary>
        /// collectVitals decides whether polling starts. selected is applied only after the first
        /// complete reading.
        /// </summary>
        public MenuItem(ConfigurationDevice device, bool collectVitals, string devicePath, bool selected)
        {
            // Must come first, because it calls InitializeComponent, which creates the controls
            // styled below.
            initMenuItem(device, collectVitals, devicePath, selected);
            this.SuspendLayout();

            this.lblInfo.Font = FontsManager.Lato85;
            this.lblInfo.BackColor = ControlConstants.WindowColor;

            this.btnMenuItem.BackColor = ControlConstants.MenuColor;
            this.btnMenuItem.Font = FontsManager.LatoBold9;

            this.Font = FontsManager.LatoBold9;

            this.btnMenuItem.ForeColor = ControlConstants.ButtonTextColor;
            this.tlStatus.BackColor = ControlConstants.MenuColor;
            this.tlStatus.LEDColor = ControlConstants.MenuTextColor;
            this.BackColor = ControlConstants.WindowColor;

            // Width is fixed at 152 pixels, while height follows the expanded caption lines up to
            // 1000 pixels.
            this.lblInfo.AutoSize = true;
            this.pnlMenuItem.AutoSize = true;
            this.pnlMenuItem.MinimumSize = new Size(151, 0);
            this.pnlMenuItem.MaximumSize = new Size(151, 1000);

            this.AutoSize = true;
            this.MinimumSize = new Size(152, 0);
            this.MaximumSize = new Size(152, 1000);

            this.ResumeLayout();
            this.PerformLayout();

        }

        #region Public methods
        /// <summary>
        /// Reinit vitals for cranking test
        /// </summary>
        public void InvalidateVitals()
        {
            // Stops any running wait before polling restarts, so an old timeout cannot cancel the
            // new subscription.
            if (waitDataTimer != null)
            {
                waitDataTimer.Stop();
            }
            if (vitalsTimer != null)
            {
                vitalsTimer.Stop();
            }
            testDone = false;

            // The read count is reset on every call, so each cycle gets the full count of
            // attempts. Without vitals parameters nothing restarts.
            if (parameters != null && parameters.Count > 0)
            {
                vitalsReadCount = 0;
                if (vitalsTimer == null)
                {
                    vitalsTimer = CreateTimer(vitalsTimer_Elapsed);
                }
                // Restores the short first delay, which may have been raised to WaitFreeTime after
                // a busy answer.
                vitalsTimer.Interval = 100;
                vitalsTimer.Start();

                // The interval is chosen only when the timer is created. A later change of
                // communication type keeps the earlier wait.
                if (waitDataTimer == null)
                {
                    waitDataTimer = CreateTimer(waitDataTimer_Elapsed);
                    if (Context.Instance.CommunicationType == CommunicationTypeEnum.SysAuradInts)
                    {
                        waitDataTimer.Interval = WaitAnswerTimeRemote;
                    }
                    else
                    {
                        waitDataTimer.Interval = WaitAnswerTime;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the controls, loads the device configuration and, when vitals are requested and
        /// defined, prepares parameters and starts polling.
        /// </summary>
        private void initMenuItem(ConfigurationDevice device, bool collectVitals, string devicePath, bool selected)
        {
            this.InitializeComponent();

            DevicePath = devicePath;
            ConfigurationDevice = device;
            // DisplayName is preferred, and Name is used when DisplayName is empty. dataReady
            // later compares this text with the regex and the placeholder names.
            this.btnMenuItem.Text = string.IsNullOrEmpty(device.DisplayName) ? device.Name : device.DisplayName;

            shouldBeSelected = selected;
            // The file is expected at DevicePath/Name/Name.xml, for example "devs/ABC/ABC.xml" for
            // a device named ABC.
            Context.LoadConfiguration(Path.Combine(DevicePath, Path.Combine(ConfigurationDevice.Name, ConfigurationDevice.Name + ".xml")));

            if (collectVitals && device.VitalSigns != null && device.VitalSigns.VitalSign.Length > 0)
            {
                if (parameters == null)
                {
                    parameters = new List<string>();
                }
                // Keys are deduplicated because several vital signs may read different masks of
                // the same value.
                parameters.Clear();
                foreach (VitalSignsVitalSign vitalSigns in device.VitalSigns.VitalSign)
                {
                    for (int i = 0; i < vitalSigns.Params.Length; i++)
                    {
                        var parameter = MaskHandler.GetKey(vitalSigns.Params[i].Name);
                        if (!parameters.Contains(parameter))
                        {
                            parameters.Add(parameter);
                        }
                    }
                }
                if (device.VitalSigns.Protocol.Contains("ExtendedOB")) //Compatibility between xml version 9 or 10 or more (protocol ExtendedOB/ExtendedOpenbus) 
                {
                    device.VitalSigns.Protocol = "ExtendedOpenbus";
                }

                // Case-insensitive. Enum.Parse throws ArgumentException for a protocol name that
                // DataType does not define.
                vitalsProtocol = (DataType)Enum.Parse(typeof(DataType), device.VitalSigns.Protocol, true);
            }
            else
            {
                this.lblInfo.Text = "No info for device!";
            }
            // Starts collapsed, which also sets the header colours and the 23-pixel height.
            this.Selected = false;

            if (collectVitals && parameters != null && parameters.Count > 0)
            {
                cancelVitalsTimer = false;
                vitalsReadCount = 0;
                // The first reading is requested 100 ms after construction. Both timers are
                // one-shot, so each handler restarts them explicitly.
                vitalsTimer = CreateTimer(vitalsTimer_Elapsed);
                vitalsTimer.Interval = 100;
                vitalsTimer.Start();
                waitDataTimer = CreateTimer(waitDataTimer_Elapsed);
                if (Context.Instance.CommunicationType == CommunicationTypeEnum.SysAuradInts)
                {
                    waitDataTimer.Interval = WaitAnswerTimeRemote;
                }
                else
                {
                    waitDataTimer.Interval = WaitAnswerTime;
                }
            }
            else
            {
                if (parameters != null)
                {
                    parameters.Clear();
                }
                // Makes any pending vitalsTimer tick return without subscribing.
                cancelVitalsTimer = true;
                if (vitalsTimer != null)
                {
                    vitalsTimer.Stop();
                }

            }

        }

        /// <summary>
        /// Runs on a thread-pool thread, because no SynchronizingObject is set. It asks for one
        /// reading, then arms waitDataTimer to limit the wait for the answer.
        /// </summary>
        private void vitalsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Removing before adding keeps at most one dataReady subscription, even when a tick
            // follows an unanswered attempt.
            Context.DataReady -= dataReady;
            vitalsTimer.Stop();

            // A complete reading or disabled vitals ends polling here. InvalidateVitals restarts
            // it.
            if (testDone || cancelVitalsTimer)
            {
                return;
            }

            // Reports failure once and stops. Only accepted subscriptions are counted, so busy
            // retries never reach this limit.
            if (vitalsReadCount > VitalsReadMaxCount)
            {
                Context.VitalsNotReceived();
                return;
            }

            Context.DataReady += dataReady;

            // One reading per subscription: on the IB link a one-shot subscription ends with its
            // data, so the next item's vitals are no longer blocked (the other links read in Replay).
            var subscribeParam = Context.StartSubscribtionNonInvasive(SubscribtionMode.OneShot, vitalsProtocol, parameters.ToArray());
            SDTLoggerBase.Debug(string.Format("StartSubscribtionNonInvasive result={0}", subscribeParam));

            foreach (var param in parameters)
            {
                SDTLoggerBase.Debug(string.Format("parameter={0}", param));
            }

            // Any other result leaves both timers stopped and the handler subscribed until the
            // next tick or Clear.
            switch (subscribeParam)
            {
                case ParameterResult.OK:
                    try
                    {
                        // Counts the attempt before starting the wait. After Clear the timer is
                        // disposed, and Start throws the exception caught below.
                        vitalsReadCount++;
                        waitDataTimer.Start();

                        SDTLoggerBase.Debug(String.Format("MenuItem: Subscribe DataReady param[0]={0}; {1}", parameters[0], MethodBase.GetCurrentMethod().Name));
                    }
                    catch (ObjectDisposedException)
                    {
                        SDTLoggerBase.Debug(String.Format("MenuItem: waitDataTimer was not started because it was disposed"));
                    }
                    break;

                // The device link is not free yet. The attempt is retried after WaitFreeTime
                // without counting it and without starting the answer timeout.
                case ParameterResult.ERR_AURAD_BUSY:
                case ParameterResult.ERR_UNDEFINED:
                    vitalsTimer.Interval = WaitFreeTime;
                    vitalsTimer.Start();
                    break;
            }
        }

        /// <summary>
        /// Ends an unanswered attempt: the subscription and the data request are both stopped. In
        /// this class, polling restarts only through InvalidateVitals.
        /// </summary>
        private void waitDataTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            waitDataTimer.Stop();
            vitalsTimer.Stop();

            // The off colour shows that no reading arrived, which differs from the green or red
            // set by a reading.
            this.tlStatus.LEDColor = CustomControls.LED.OffColor; 

            Context.DataReady -= dataReady;
            Context.StopSubscribtionNonInvasive(parameters.ToArray());
            SDTLoggerBase.Debug(String.Format("MenuItem: Unsubscribe DataReady: {0}", MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Expands the item and announces it. The early return makes repeated clicks and Selected =
        /// true on an open item do nothing.
        /// </summary>
        private void btnMenuItem_Click(object sender, EventArgs e)
        {
            if (this.pnlMenuItem.Visible)
            {
                return;
            }
            this.pnlMenuItem.Visible = true;

            this.btnMenuItem.BackColor = ControlConstants.MenuColor;
            this.tlStatus.BackColor = ControlConstants.MenuColor;

            this.btnMenuItem.RoundCorners = CustomControls.Corners.TopLeft | CustomControls.Corners.TopRight;
            // One 13-pixel line per captioned vital sign, and at least one line. Three captions
            // give 23 + 39 = 62 pixels.
            this.Height = 23 + Math.Max(1, ConfigurationDevice.VitalSigns != null ? ConfigurationDevice.VitalSigns.VitalSign.Count(x => !string.IsNullOrEmpty(x.Caption)) : 0) * 13;

            // Raised after the layout changes, so listeners see the expanded item.
            if (MenuItemClicked != null)
            {
                MenuItemClicked(this);
            }
        }

        /// <summary>
        /// Create timer with the specified elapsed event handler.
        /// </summary>
        private Timer CreateTimer(ElapsedEventHandler handler)
        {
            // Every timer in this class goes through here, so AutoReset is always false and each
            // Start yields exactly one Elapsed.
            var timer = new Timer();
            timer.Elapsed += handler;
            timer.AutoReset = false;
            return timer;
        }

        /// <summary>
        /// Stop, unsubscibe and dispose the timer
        /// </summary>
        private void DisposeTimer(Timer timer, ElapsedEventHandler handler)
        {
            // Null timers are skipped, so Clear can run more than once.
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= handler;
                timer.Dispose();
                // Only the parameter is cleared here. The caller clears the field passed in, since
                // a later Start on a disposed timer throws ObjectDisposedException.
                timer = null;
            }
        }

        #endregion
        /// <summary>
        /// Removes only the click handler and the designer components. The timers and the DataReady
        /// subscription are released in Clear.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.btnMenuItem.Click -= new System.EventHandler(this.btnMenuItem_Click);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 151x23 button sits at the top and the panel starts at y = 21, under the button's
        /// lower edge. tlStatus is added first, so it is drawn on top of the button.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMenuItem = new System.Windows.Forms.Panel();
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnMenuItem = new CustomControls.CustomButton();
            this.tlStatus = new CustomControls.LED();
            this.pnlMenuItem.SuspendLayout();
            this.SuspendLayout();
            this.pnlMenuItem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMenuItem.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMenuItem.Controls.Add(this.lblInfo);
            this.pnlMenuItem.Location = new System.Drawing.Point(0, 21);
            this.pnlMenuItem.Name = "pnlMenuItem";
            this.pnlMenuItem.Size = new System.Drawing.Size(151, 62);
            this.pnlMenuItem.TabIndex = 1;
            this.lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInfo.Location = new System.Drawing.Point(0, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(149, 60);
            this.lblInfo.TabIndex = 0;
            this.btnMenuItem.CornerRadius = 4;
            this.btnMenuItem.Location = new System.Drawing.Point(0, 0);
            this.btnMenuItem.Name = "btnMenuItem";
            this.btnMenuItem.RoundCorners = ((CustomControls.Corners)((CustomControls.Corners.TopLeft | CustomControls.Corners.TopRight)));
            this.btnMenuItem.Size = new System.Drawing.Size(151, 23);
            this.btnMenuItem.TabIndex = 0;
            this.btnMenuItem.Text = "MenuItem";
            this.btnMenuItem.Click += new System.EventHandler(this.btnMenuItem_Click);
            this.tlStatus.BackColor = System.Drawing.Color.Transparent;
            this.tlStatus.Enabled = false;
            this.tlStatus.Location = new System.Drawing.Point(13, 5);
            this.tlStatus.Margin = new System.Windows.Forms.Padding(0);
            this.tlStatus.Name = "tlStatus";
            this.tlStatus.Size = new System.Drawing.Size(13, 13);
            this.tlStatus.TabIndex = 2;
            this.Controls.Add(this.tlStatus);
            this.Controls.Add(this.btnMenuItem);
            this.Controls.Add(this.pnlMenuItem);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.Name = "MenuItem";
            this.Size = new System.Drawing.Size(151, 83);
            this.pnlMenuItem.ResumeLayout(false);
            this.pnlMenuItem.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
