/*
 * Parses and orders Extended openbus register addresses and runs a read cycle that requests one
 * subscribed register at a time. Subscribe copies the subscription into a SortedDictionary ordered
 * by device, then register, takes a list snapshot of it and sends the first read request. Each
 * reply passed to HandleData that matches the pending register is stored under its subscribed
 * name, and the next request is sent. When the snapshot runs out, HandleData returns
 * ParsedDataReady. HandleResponse sorts write, override, error and alarm messages into status
 * objects, and SetData writes values, splitting 32-bit values across two registers. The fields
 * subsc, enumerator, currRequest and counter are shared state, guarded by one static lock in the
 * subscription and reply paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;

using log4net;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class ExtendedOpenbusIndex : IDataIndex
    {
        /// <summary>
        /// Device and Register are the only fields the comparer and RepresentAsString use.
        /// </summary>
        public UInt32 Device;
        public UInt32 Register;
        /// <summary>
        /// In HandleData, this flag on the entry being read makes its reply the upper 16 bits of a
        /// value already stored under the same name. In SetData, it makes the write span Register
        /// and Register + 1.
        /// </summary>
        public bool Is32Bit;

        /// <summary>
        /// HandleData uses this constructor so that data_TryParse can fill Device and Register
        /// through out arguments.
        /// </summary>
        public ExtendedOpenbusIndex()
        { }

        public ExtendedOpenbusIndex(UInt32 iDevice, UInt32 iRegister)
        {
            Device = iDevice;
            Register = iRegister;
            Is32Bit = false;
        }

        public ExtendedOpenbusIndex(UInt32 iDevice, UInt32 iRegister, bool iIs32Bit)
        {
            Device = iDevice;
            Register = iRegister;
            Is32Bit = iIs32Bit;
        }

        /// <summary>
        /// Accepts "device#D.register#R" (case-insensitive) or "nid#N.nad#D.param#R"
        /// (case-sensitive) where N must be 32. Any other nid, or text matching neither pattern,
        /// throws. A digit run too large for UInt32 makes Parse throw. Is32Bit always stays false
        /// here.
        /// </summary>
        public ExtendedOpenbusIndex(string data)
        {
            Regex rexSplitFormat = new Regex("device#(\\d+)\\.register#(\\d+)", RegexOptions.IgnoreCase);
            if (rexSplitFormat.IsMatch(data))
            {
                // Example: "device#5.register#12" splits into "", "5", "12", so Device = 5 and
                // Register = 12. Indices 1 and 2 are the first two digit runs of the whole string,
                // not of the matched part.
                var splitted = Regex.Split(data, "\\D+"); // Split any number of not-digits
                Device = UInt32.Parse(splitted[1]);
                Register = UInt32.Parse(splitted[2]);
                return;
            }

            string matchFormat = "nid#(\\d+)\\.nad#(\\d+).param#(\\d+)";
            Match matchRegex = Regex.Match(data, matchFormat);
            if (matchRegex.Success)
            {
                uint nid = UInt32.Parse(matchRegex.Groups[1].Value);
                if (nid == 32) // special case, see page 22 in 1567-25
                {
                    Device = UInt32.Parse(matchRegex.Groups[2].Value);
                    Register = UInt32.Parse(matchRegex.Groups[3].Value);
                    return;
                }
                else
                {
                    // A well-formed string with a different nid, such as 31, is rejected here
                    // rather than falling through to the generic error.
                    throw new Exception(string.Format("nid={0} is not used for Extended openbus", nid)); 
                }
            }


            throw new Exception("Failed to parse string as Extended openbus index");
        }

        /// <summary>
        /// Produces only the device/register form, so a round trip through the string constructor
        /// keeps Device and Register but resets Is32Bit to false.
        /// </summary>
        public string RepresentAsString()
        {
            return string.Format("device#{0}.register#{1}", Device, Register);
        }
    }

    internal class ExtOBComparer : IComparer<ExtendedOpenbusIndex>
    {
        /// <summary>
        /// Orders by Device, then by Register. For example, (3,7) against (3,9) gives -1 and (4,0)
        /// against (3,9) gives 1. Is32Bit is ignored, so two indexes that differ only in that flag
        /// are the same key. Null arguments throw because both are dereferenced.
        /// </summary>
        public int Compare(ExtendedOpenbusIndex x, ExtendedOpenbusIndex y)
        {
            if (x.Device > y.Device)
            {
                return 1;
            }
            else if (x.Device == y.Device)
            {
                if (x.Register > y.Register)
                {
                    return 1;
                }
                else if (x.Register == y.Register)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }

        }
    }

    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class ExtendedOpenbus : IDataProtocol
    {
        //------------------------------------------------------------------------------
        // STATIC CONST
        //------------------------------------------------------------------------------

        private static readonly ILog Log = LogManager.GetLogger(typeof(ExtendedOpenbus));

        /// <summary>
        /// The lock is static, so every ExtendedOpenbus instance shares it, not just this one.
        /// </summary>
        private static readonly object _subscLocker = new object();

        //------------------------------------------------------------------------------

        private SortedDictionary<ExtendedOpenbusIndex, string> subsc;

        /// <summary>
        /// List&lt;T&gt;.Enumerator is a struct; keeping it in a field lets each MoveNext advance
        /// the stored position. It walks a separate ToList copy, so clearing subsc does not shorten
        /// a cycle already running.
        /// </summary>
        List<KeyValuePair<ExtendedOpenbusIndex, string>>.Enumerator enumerator;
        /// <summary>
        /// This is the key of the last register requested. HandleData accepts only a reply whose
        /// device and register equal it, and it stays null until the first request is sent.
        /// </summary>
        ExtendedOpenbusIndex currRequest;

        /// <summary>
        /// The progress value passed to DataProgress. It is reset only by Subscribe, not by
        /// RestoreSubscribtion.
        /// </summary>
        uint counter = 0;

        //------------------------------------------------------------------------------
        private RequestDataResult RequestData()
        {
            // Result rules: Done when the snapshot has no more entries, InProgress after moving to
            // the next entry, and WaitForRequest if MoveNext throws (for example, before Subscribe
            // has ever set the enumerator).
            var retval = RequestDataResult.Done;
            var enumMoveNextResult = false;

            try
            {
                enumMoveNextResult = enumerator.MoveNext();

                if (enumMoveNextResult)
                {
                    Trace.WriteLine(string.Format("Request data = {0}. Current value = {1}", enumMoveNextResult, enumerator.Current.Value));
                }
                else
                {
                    Trace.WriteLine("No requested data");
                }
            }
            catch (Exception e)
            {
                retval = RequestDataResult.WaitForRequest;
                Trace.WriteLine(string.Format("Request data exception: {0}", e.Message));
            }

            if (enumMoveNextResult)
            {
                // currRequest is set before the read command goes out, so the reply can be matched
                // in HandleData.
                currRequest = enumerator.Current.Key;
                Trace.WriteLine(string.Format("+++ Request data device: {0} register: {1}", enumerator.Current.Key.Device, enumerator.Current.Key.Register));

                if (currRequest == null)
                {
                    retval = RequestDataResult.Done;

                    Trace.WriteLine("Extended Openbus request done");
                }
                else
                {
                    retval = RequestDataResult.InProgress;
                }

                // The post-increment reports the old count, so the first request of a Subscribe
                // cycle reports 0, the second reports 1, and so on.
                CalvoroAsyncDataInterface.DataProgress(counter++);

                if (ConnectionFactory.Instance != null)
                {
                    ConnectionFactory.Instance.UpdateStatus(string.Format("Reading Extended openbus device {0} register:{1}", enumerator.Current.Key.Device, enumerator.Current.Key.Register));
                }

                Trace.WriteLine(string.Format("Reading Extended openbus device {0} register:{1}", enumerator.Current.Key.Device, enumerator.Current.Key.Register));
                // Without a ConnectionFactory instance no command is sent, but currRequest and
                // counter have still moved to this entry.
                if (ConnectionFactory.Instance != null)
                {
                    ConnectionFactory.Instance.WriteSerialPortDataReq(ExtendedCommands.get(enumerator.Current.Key.Device, enumerator.Current.Key.Register));
                }
            }

            return retval;
        }

        /// <summary>
        /// Sends the first read request right away, while holding the lock. The incoming
        /// dictionary's own comparer is replaced by ExtOBComparer, so two entries with the same
        /// device and register throw here. A null argument throws on Count.
        /// </summary>
        public void Subscribe(SortedDictionary<ExtendedOpenbusIndex, string> subcribtion)
        {
            lock (_subscLocker)
            {
                counter = 0;
                Log.Debug("Profile step1");

                Trace.WriteLine(string.Format("ExtendedOpenbus subscribe list count = {0}", subcribtion.Count));
                subsc = new SortedDictionary<ExtendedOpenbusIndex, string>(subcribtion, new ExtOBComparer());
                Log.Debug("Profile step2");
                // The snapshot fixes the request order: ascending device, then register.
                enumerator = subsc.ToList().GetEnumerator();

                Log.Debug("Profile step3");
                RequestData();
                Log.Debug("Profile step4");
            }
        }

        //------------------------------------------------------------------------------
        public HandleDataResult HandleData(string data, ref Dictionary<string, UInt64> resultData)
        {
            // Returns NotParsed for text that is not an extended data reply, when no request is
            // pending, or when the reply is for another register. A matching reply gives Parsed,
            // or ParsedDataReady once it was the last entry.
            var retval = HandleDataResult.NotParsed;

            ExtendedOpenbusIndex index = new ExtendedOpenbusIndex();
            uint value;

            if (ExtendedCommands.data_TryParse(data, out index.Device, out index.Register, out value) == ExtendedCommands.ParseResult.Found)
            {

                if (currRequest == null)
                {
                    Log.Debug("ExtendedOpenbus.HandleData currRequest == null");
                    return retval;
                }

                lock (_subscLocker)
                {
                    try
                    {
                        // A stale or out-of-order reply leaves the cycle where it is; only the
                        // pending register's reply moves it forward.
                        if (((currRequest.Device == index.Device) && (currRequest.Register == index.Register)))
                        {
                            retval = HandleDataResult.Parsed;

                            // The parsed index has Is32Bit false, but the comparer ignores that
                            // flag, so the lookup still finds the subscribed entry.
                            if (subsc.ContainsKey(index))
                            {
                                if (resultData.ContainsKey(subsc[index]))
                                {
                                    // enumerator.Current is still the entry just matched, because
                                    // RequestData is called only below. Example: a stored low word
                                    // 0x1234 and a reply of 0x0002 give 0x00021234.
                                    if (enumerator.Current.Key.Is32Bit)
                                    {
                                        resultData[subsc[index]] |= (value << 16);
                                    }
                                    else
                                    {
                                        // A second 16-bit reply for a name that is already present
                                        // overwrites the old value instead of adding to it.
                                        resultData[subsc[index]] = value;
                                    }
                                }
                                else
                                {
                                    resultData.Add(subsc[index], (UInt64)value);
                                }
                            }

                            // Moving to the next request here means one matched reply triggers
                            // exactly one new read. Done means the snapshot is used up.
                            if (RequestData() == RequestDataResult.Done)
                            {
                                retval = HandleDataResult.ParsedDataReady;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // The exception is only traced; retval keeps whatever it held when the
                        // exception was thrown.
                        Trace.WriteLine(e.Message);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// The parsers are tried in this order: write confirmation, override, error, alarm, alarm
        /// clear. The first match wins, and null is returned when none match. Error responses
        /// always carry Value 0.
        /// </summary>
        public ResponseType HandleResponse(string data)
        {
            uint device; uint register; uint value;
            if (ExtendedCommands.written_TryParse(data, out device, out register, out value) == ExtendedCommands.ParseResult.Found)
            {
                var resp = new ExtendedOpenbusStatus();
                resp.Device = device;
                resp.Register = register;
                resp.Value = value;
                resp.Type = ExtendedOpenbusStatusType.SetOk;
                return resp;
            }
            else if (ExtendedCommands.override_TryParse(data, out device, out register, out value) == ExtendedCommands.ParseResult.Found)
            {
                var resp = new ExtendedOpenbusStatus();
                resp.Device = device;
                resp.Register = register;
                resp.Value = value;
                resp.Type = ExtendedOpenbusStatusType.Override;
                return resp;
            }
            else if (ExtendedCommands.error_TryParse(data, out device, out register) == ExtendedCommands.ParseResult.Found)
            {
                var resp = new ExtendedOpenbusStatus();
                resp.Device = device;
                resp.Register = register;
                resp.Value = 0;
                resp.Type = ExtendedOpenbusStatusType.Error;
                return resp;
            }
            else
            {
                uint bitfield, ackbitfield;
                if (ExtendedCommands.alarm_TryParse(data, out device, out bitfield, out ackbitfield) == ExtendedCommands.ParseResult.Found)
                {
                    var alarm = new ExtendedOpenbusAlarm();
                    alarm.Device = device;
                    alarm.AlarmType = bitfield;
                    alarm.AlarmAcklowledge = ackbitfield;
                    alarm.Type = ExtendedOpenbusAlarmType.Alarm;
                    return alarm;

                }
                else if (ExtendedCommands.alarmClear_TryParse(data, out device, out bitfield, out ackbitfield) == ExtendedCommands.ParseResult.Found)
                {
                    var alarm = new ExtendedOpenbusAlarm();
                    alarm.Device = device;
                    alarm.AlarmType = bitfield;
                    alarm.AlarmAcklowledge = ackbitfield;
                    alarm.Type = ExtendedOpenbusAlarmType.AlarmClear;
                    return alarm;
                }
            }

            return null;
        }

        /// <summary>
        /// Only subsc is cleared. The enumerator snapshot and currRequest stay as they are, so a
        /// reply still pending for the current register is still accepted and advances through the
        /// old snapshot. Before any Subscribe, subsc is null and nothing happens.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (_subscLocker)
            {
                if (subsc != null && subsc.Count > 0)
                {
                    Trace.WriteLine("ExtendedOpenbus clear subscribtion");

                    if (ConnectionFactory.Instance != null)
                    {
                        ConnectionFactory.Instance.UpdateStatus("Idle");
                    }

                    subsc.Clear();
                }
            }
        }

        /// <summary>
        /// Restarts the read cycle from the first entry of the existing subscription and keeps
        /// counter running. subsc is dereferenced without a null check, so Subscribe must have run
        /// first. After UnsubscribeAll the count is 0 and nothing is sent.
        /// </summary>
        public void RestoreSubscribtion()
        {
            lock (_subscLocker)
            {
                if (subsc.Count > 0)
                {
                    Trace.WriteLine(string.Format("ExtendedOpenbus restore subscribtion list count = {0}", subsc.Count));
                    enumerator = subsc.ToList().GetEnumerator();
                    RequestData();
                }
            }
        }


        //------------------------------------------------------------------------------
        // INSTANCE
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        // METHOD : 	 SetData
        // DESCRIPTION : entry point for data set request,
        // PARAMETERS : ExtendedOpenbusIndex index: index for register to be set,
        //              UInt32 value : value to be written
        // RETURNS :	  return false if the value is out of range, return true otherwise
        //------------------------------------------------------------------------------
        public bool SetData(ExtendedOpenbusIndex index, UInt32 value)
        {
            // ConnectionFactory.Instance is used without a null check on every path, and each
            // write blocks the calling thread for 300 ms. No lock is taken here.
            bool retval = true;

            // The 32-bit path always returns true. Example: 0x00012345 writes 0x2345 to Register
            // and then 0x0001 to Register + 1.
            if (index.Is32Bit)
            {
                ConnectionFactory.Instance.UpdateStatus(string.Format("Setting Extended openbus device {0} register{1}", index.Device, index.Register));

                ConnectionFactory.Instance.WriteSerialPortDataReq(ExtendedCommands.set(index.Device, index.Register, (value & 0xffff)));
                System.Threading.Thread.Sleep(300);

                ConnectionFactory.Instance.UpdateStatus(string.Format("Setting Extended openbus device {0} register{1}", index.Device, index.Register + 1));

                ConnectionFactory.Instance.WriteSerialPortDataReq(ExtendedCommands.set(index.Device, index.Register + 1, (value >> 16)));
                System.Threading.Thread.Sleep(300);
            }
            else
            {
                // 16-bit limit: 65535 is written, while 65536 only posts a status message, sends
                // nothing and returns false.
                if (value <= 0xffff)
                {
                    ConnectionFactory.Instance.UpdateStatus(string.Format("Setting Extended openbus device {0} register{1}", index.Device, index.Register));

                    ConnectionFactory.Instance.WriteSerialPortDataReq(ExtendedCommands.set(index.Device, index.Register, value));
                    System.Threading.Thread.Sleep(300);
                }
                else
                {
                    ConnectionFactory.Instance.UpdateStatus(string.Format("Value is out of range for device {0} register{1} value is:{2}", index.Device, index.Register, value));

                    retval = false;
                }
            }

            return retval;
        }
    }
}
