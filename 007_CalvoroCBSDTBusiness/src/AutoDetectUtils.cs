/*
 * Scans a bus for connected devices and adds a configuration entry for each one it finds.
 * StartScan turns the context's scan options into two sets of subscription keys: ranges of device
 * numbers to probe, and known devices identified by an ID register value. With external
 * communication, a one-shot timer switches the subscription between the two sets, and dataReady
 * restarts the timer after each batch. Otherwise only the range set is subscribed, once. Each
 * non-zero reading is resolved to a name, and the first time that name appears it goes to
 * updateConfiguration, which loads a template and merges it into the stored context's
 * configuration.
 */
using GlobalCommunication;
using System.Collections.Concurrent;
using System.Timers;
using Calvoro.CB.SDT.Utils;


namespace Calvoro.CB.SDT.Business
{
    public static class AutoDetectUtils
    {
        /// <summary>
        /// One-shot timer (AutoReset off) that drives the external-mode switching. dataReady sets
        /// it to 1 ms, so the next switch follows a batch almost at once.
        /// </summary>
        private static System.Timers.Timer timeOut = new System.Timers.Timer();
        /// <summary>
        /// Range probes: a key of the form "device#N.register#R" maps to a single entry under 0,
        /// "device#N", so a hit on device 5 resolves to "device#5".
        /// </summary>
        private static Dictionary<string, Dictionary<uint, string> > scanList = new Dictionary<string, Dictionary<uint, string> >();
        /// <summary>
        /// Known devices use the same key form. Each key maps an ID register value to a device
        /// name, and the entry under 0 holds the fallback name.
        /// </summary>
        private static Dictionary<string, Dictionary<uint, string> > knownDevices = new Dictionary<string, Dictionary<uint, string> >();
        private static Context myContext;
        /// <summary>
        /// When true, the next timer tick subscribes knownDevices, and dataReady looks readings up
        /// in scanList. Each successful subscription flips it. StartScan does not reset it, so its
        /// value carries over between scans.
        /// </summary>
        private static bool priorityScan = true;

        /// <summary>
        /// Maps each resolved device name to the key it was found under, so each name reaches
        /// updateConfiguration once until StopScan clears this map.
        /// </summary>
        private static Dictionary<string, string> foundDeviceList = new Dictionary<string, string>();

        #region Stop Scan Method

        /// <summary>
        /// Detaches the data handler and all subscriptions and stops the timer. Clearing
        /// foundDeviceList lets a later scan report the same devices again; knownDevices is left in
        /// place until the next StartScan.
        /// </summary>
        public static void StopScan()
        {
            Context.DataReady -= new Context.OnDataReady(dataReady);
            Context.RemoveAllSubscribtions();
            timeOut.Stop();
            foundDeviceList.Clear();
            scanList.Clear();
            System.Threading.Thread.Sleep(100);
        }
        #endregion



        #region Start Scan Method

        public static void StartScan(Context context)
        {

            // Old subscriptions and both key sets are dropped first, so nothing from an earlier
            // scan is polled or matched. The context is stored for updateConfiguration.
            Context.RemoveAllSubscribtions();
            myContext = context;
            scanList.Clear();
            knownDevices.Clear();

            if (context.ExtendedOpenbusOptions != null)
            {
                foreach (ExtendedOpenbusOptionsScanParam DeviceToScan in context.ExtendedOpenbusOptions.Items)
                {
                    // A range entry expands to one key per device number, bounds included. For
                    // example, MinDevice "1", MaxDevice "3" and IdRegister 7 give
                    // device#1.register#7 through device#3.register#7. A key already present from
                    // another entry is skipped.
                    if (DeviceToScan.MinDevice != null && DeviceToScan.MaxDevice != null)
                    {
                        for (uint i = uint.Parse(DeviceToScan.MinDevice); i <= uint.Parse(DeviceToScan.MaxDevice); i++)
                        {
                            string key = string.Format("device#{0}.register#{1}", i, DeviceToScan.IdRegister);

                            if (!scanList.ContainsKey(key))
                            {
                                scanList.Add(key, new Dictionary<uint, string>());
                                scanList[key].Add(0, string.Format("device#{0}", i));
                            }

                        }
                    }
                    else
                    {
                        // A single-device entry is keyed by its Device. Its name is stored under
                        // the parsed IdRegisterValue, or under 0 when no value is given or that
                        // value is already present.
                        string key = string.Format("device#{0}.register#{1}", DeviceToScan.Device, DeviceToScan.IdRegister);
                        if (!knownDevices.ContainsKey(key))
                        {
                            knownDevices.Add(key, new Dictionary<uint, string>());
                        }
                        if (DeviceToScan.IdRegisterValue != null && !knownDevices[key].ContainsKey(uint.Parse(DeviceToScan.IdRegisterValue)))
                        {
                            knownDevices[key].Add(uint.Parse(DeviceToScan.IdRegisterValue), DeviceToScan.DeviceName);
                        }
                        else
                        {
                            knownDevices[key].Add(0, DeviceToScan.DeviceName);
                        }

                    }
                }
            }

            // EXTERNAL COMMUNICATION DEVICE

            if (Context.Instance.CommunicationType == CommunicationTypeEnum.External)
            {
                // The first tick comes after 100 ms. Removing the handler before adding it keeps
                // repeated StartScan calls from stacking handlers.
                timeOut.Interval = 100;
                timeOut.AutoReset = false;

                timeOut.Elapsed -= new System.Timers.ElapsedEventHandler(handleTimeOut);
                timeOut.Elapsed += new System.Timers.ElapsedEventHandler(handleTimeOut);
                timeOut.Start();
            }
            else
            {
                // No timer runs in this mode: the range keys are subscribed once, and dataReady's
                // lookups follow whatever value priorityScan already has.
                Context.DataReady += new Context.OnDataReady(dataReady);
                Context.StartSubscribtionNonInvasive(SubscribtionMode.Both, DataType.UInt8, scanList.Keys.ToArray());
            }
        }

        #endregion

        private static void TimerCallback(Object o)
        {
            Console.WriteLine("In TimerCallback: " + DateTime.Now);
            GC.Collect();
        }

        delegate void dataReadyDelegate(Dictionary<string, ulong> dataMap);

        private static void dataReady(Dictionary<string, ulong> dataMap)
        {
            
            SDTLoggerBase.Debug($"DataReady: {dataMap.Count}, {DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")}");

            // The timer is held while the batch is handled. In external mode it restarts at the
            // end with a 1 ms interval, so handleTimeOut switches sets right after each batch.
            timeOut.Stop();
            timeOut.Interval = 1;

            foreach (var item in dataMap)
            {
               

                if (scanList.ContainsKey(item.Key) || knownDevices.ContainsKey(item.Key))
                {

                    if (item.Value != 0)
                    {
                        // The text before the first dot, e.g. "device#5" from
                        // "device#5.register#7", becomes the name when no other is found.
                        string deviceKey = item.Key.Split('.')[0];
                        string foundDeviceName = "";
                        Dictionary<uint, string> valueNames = new Dictionary<uint, string>();
                        // The set consulted is the one handleTimeOut subscribed last, since
                        // priorityScan becomes false after knownDevices is subscribed. The reading
                        // is matched to a register value, with a fallback to the name under 0. For
                        // example, with {42: "Pump", 0: "Generic"}, reading 42 gives "Pump" and
                        // reading 9 gives "Generic".
                        if ((!priorityScan && knownDevices.TryGetValue(item.Key, out valueNames)) || (priorityScan && scanList.TryGetValue(item.Key, out valueNames)))

                            if (!valueNames.TryGetValue((uint)item.Value, out foundDeviceName))
                            {
                                valueNames.TryGetValue(0, out foundDeviceName);
                            }

                        if (string.IsNullOrEmpty(foundDeviceName))
                        {
                            foundDeviceName = deviceKey;
                        }



                        // Deduplication is by resolved name: range hits on two registers of device
                        // 5 both resolve to "device#5" and are reported once.
                        if (!foundDeviceList.ContainsKey(foundDeviceName))
                        {
                            updateConfiguration(foundDeviceName, deviceKey);
                            foundDeviceList.Add(foundDeviceName, item.Key);
                        }

                    }

                }
            }

            if (Context.Instance.CommunicationType == CommunicationTypeEnum.External)
            {
                timeOut.Start();

            }
        }

        static private void handleTimeOut(object o, ElapsedEventArgs a)
        {
            // The handler stays detached unless the new subscription succeeds.
            timeOut.Stop();
            Context.DataReady -= new Context.OnDataReady(dataReady);

            System.Diagnostics.Trace.WriteLine("Scanning for known devices");

            ParameterResult result;
            if (priorityScan)
            {
                result = Context.StartSubscribtionNonInvasive(SubscribtionMode.Both, DataType.UInt8, knownDevices.Keys.ToArray());
                if (result == ParameterResult.Ok)
                {
                    priorityScan = false;
                }
                // The window grows with the set. For example, 3 known devices give (3 + 1) * 800 =
                // 3200 ms before the next switch, unless a batch arrives first and cuts it to 1
                // ms.
                timeOut.Interval = (knownDevices.Count + 1) * 800;
            }
            else
            {
                result = Context.StartSubscribtionNonInvasive(SubscribtionMode.Both, DataType.UInt8, scanList.Keys.ToArray());
                if (result == ParameterResult.Ok)
                {
                    priorityScan = true;
                }
                timeOut.Interval = (scanList.Count + 1) * 800;
            }


            // On failure the flag is not flipped, so the same set is tried again after at least
            // 5000 ms.
            if (result == ParameterResult.Ok)
            {
                Context.DataReady += new Context.OnDataReady(dataReady);
            }

            else if (timeOut.Interval < 5000)
            {
                timeOut.Interval = 5000;
            }

            timeOut.Start();

        }

        /// <summary>
        /// Names containing "device" (in any case) come from range probes. They use the shared
        /// AutoScan template, whose "AutoScan" device gets the found name as DisplayName. Any other
        /// name loads Default.xml from a folder named after the device, e.g.
        /// &lt;DevicePath&gt;/Pump/Default.xml.
        /// </summary>
        static private void updateConfiguration(string FoundDeviceName, string backupName)
        {
            string devPath = myContext.DevicePath;


            if (myContext.Configuration == null)
            {
                myContext.Configuration = new Configuration();
            }

            Configuration configuration2;
            ConfigurationDevice[] cdevices;
            try
            {
                if (FoundDeviceName.ToLower().Contains(@"device"))
                {
                    devPath = devPath + System.IO.Path.DirectorySeparatorChar + "AutoScan" + System.IO.Path.DirectorySeparatorChar;
                    devPath += "Default.xml";
                    configuration2 = XmlHelper.ValidateAndLoadFromXmlDocument<Configuration>(devPath, Properties.Resources.Configuration);

                    foreach (ConfigurationDevice cd in configuration2.Devices)
                    {
                        if (cd.Name == "AutoScan")
                        {
                            cd.DisplayName = FoundDeviceName;
                        }
                    }
                }
                else
                {
                    devPath = devPath + System.IO.Path.DirectorySeparatorChar + FoundDeviceName + System.IO.Path.DirectorySeparatorChar;
                    devPath += "Default.xml";
                    configuration2 = XmlHelper.ValidateAndLoadFromXmlDocument<Configuration>(devPath, Properties.Resources.Configuration);
                }


                cdevices = configuration2.Devices;
            }
            catch
            {
                // Any failure to load lands here, including a missing file, or a null result whose
                // Devices access throws. The fallback is one device with one view. Only "device"
                // names also get the key-derived Name and a view named "Default".
                cdevices = new ConfigurationDevice[1];
                cdevices[0] = new ConfigurationDevice();
                cdevices[0].DisplayName = FoundDeviceName;
                cdevices[0].Views = new ConfigurationDeviceView[1];
                cdevices[0].Views[0] = new ConfigurationDeviceView();
                if (FoundDeviceName.ToLower().Contains(@"device"))
                {
                    cdevices[0].Name = backupName;
                    cdevices[0].Views[0].Name = "Default";

                }
            }


            // Merges the devices through AddAutoScanResult, which reinitializes the configuration
            // and marks it dirty.
            Configuration.AddAutoScanResult(myContext.Configuration, cdevices, myContext.DevicePath);

        }
    }
}
