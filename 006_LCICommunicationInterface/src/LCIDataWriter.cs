/*
 * Resolves setting names to device registers from XML data-map files and writes values to them
 * through an LCIService as big-endian UDS byte lists. Each loaded file is merged into one map
 * keyed by namespace and parameter name. Every write and the response read look names up in that
 * map, so a configuration must be loaded before writes can find anything. WriteValue resolves a
 * name with GetRegInfo, turns the value into bytes sized by the entry's Size or Is32Bit, sends
 * them with WriteUdsImmediately and then blocks for 200 ms. A separate path fills Register and
 * Device on RequestCommand entries from a data map, and GetWriteResponse reads a response register
 * and decodes a two-bit status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using GlobalCommunication;
using Calvoro.CB.SDT.Utils;
using LCICommunicationInterface;
using System.Threading;

namespace LCICommunicationInterface
{

    /// <summary>
    /// State is the merged parameter map, the list of loaded files and the service reference;
    /// ClearDataMap and SetCommunicationService change what later writes and reads use.
    /// </summary>
    internal class LCIDataWriter
    {
        private const byte OB_NID = 0x1F;
        /// <summary>
        /// This NID is given to every ExtendedOpenbus or ExtendedOB entry and to names resolved
        /// from the "device#N.register#M" form.
        /// </summary>
        private const byte EOB_NID = 0x20;

        public static string[] FrameParams =
            { "Frame.EXTENDED", "Frame.HB", "Frame.ACP",
                "Frame.DATA", "Frame.SERVICE", "Frame.RES1",
                "Frame.RES2", "Frame.RES3", "NUMBER_OF_OPENBUS_FRAMES"
            };

        /// <summary>
        /// Keys are the device namespace, a dot and the param name; the constructor and
        /// AddConfiguration replace this reference rather than mutate the existing map.
        /// </summary>
        private Dictionary<string, LCIDataParameter> _lciParamDataMap = new Dictionary<string, LCIDataParameter>();
        private LCIService communicationService;
        private const string CommandsXmlFileName = "Commands.xml";
        /// <summary>
        /// Read by AddDeviceAndRegToCommand, which fills in Register and Device on entries already
        /// in the list.
        /// </summary>
        public readonly List<RequestCommand> CommandsList = new List<RequestCommand>();
        /// <summary>
        /// Paths are appended in load order even when the file then fails to parse, because the add
        /// happens before LoadConfiguration runs.
        /// </summary>
        public List<string> ConfigurationFiles { get; internal set; }

        public LCIDataWriter(string file, LCIService communicationService)
        {
            ConfigurationFiles = new List<string>();
            if (file != null)
            {

                ConfigurationFiles.Add(file);
                // The map stays empty when file is null; lookups then find nothing until a
                // configuration is added.
                _lciParamDataMap = LoadConfiguration(file);
            }

            this.communicationService = communicationService;
        }

        public void AddConfiguration(string file)
        {
            if (file != null)
            {
                ConfigurationFiles.Add(file);
                var snd = LoadConfiguration(file);
                // ToDictionary throws on keys present in both maps, so a second file may not
                // repeat an already-loaded key.
                _lciParamDataMap = _lciParamDataMap.Concat(snd).ToDictionary(dm => dm.Key, dm => dm.Value);

            }
        }

        /// <summary>
        /// Returns a fresh map for one file, and devices whose protocol matches neither branch are
        /// skipped. Any exception, including the two thrown below for bad input, is swallowed and
        /// the entries built before it are returned. A broken file therefore yields a partial or
        /// empty map rather than an error.
        /// </summary>
        internal Dictionary<string, LCIDataParameter> LoadConfiguration(string file)
        {
            var paramsMap = new Dictionary<string, LCIDataParameter>();
            try
            {
                var configuration = dataMappings.LoadFromXmlDocument(file);
                foreach (var device in configuration.dataMap)
                {
                    if (device == null)
                    {
                        continue;
                    }

                    if (device.protocol.Contains("ExtendedOpenbus") ||
                        device.protocol.Contains("ExtendedOB"))
                    {
                        var deviceCode = device.deviceAsUint;
                        foreach (var param in device.param)
                        {
                            // Within one file a repeated namespace and name pair is replaced, so
                            // the last occurrence wins.
                            if (paramsMap.ContainsKey(device.@namespace + "." + param.name))
                            {
                                paramsMap.Remove(device.@namespace + "." + param.name);
                            }

                            if (param.index.registerSpecified)
                            {
                                LCIDataParameter reg;
                                if (param.index.sizeSpecified)
                                {
                                    // An explicit size takes precedence over is32Bit; the NID
                                    // branch below passes false where this branch passes true.
                                    reg = new LCIDataParameter(EOB_NID, deviceCode, param.index.registerAsUint,
                                        param.index.sizeAsUint);
                                }
                                else
                                {
                                    reg = new LCIDataParameter(EOB_NID, deviceCode, param.index.registerAsUint,
                                        param.index.is32Bit, true);
                                }
                                paramsMap.Add(device.@namespace + "." + param.name, reg);
                            }
                            else
                            {
                                throw new Exception("attribute register is missing in xml, it is required for extendedOB");
                            }
                        }
                    }
                    else if (device.protocol.ToLower().Contains("nid:"))
                    {
                        uint nid;
                        // Spaces are stripped and the text between the first and second colon is
                        // parsed, e.g. "NID: 5" becomes "NID:5" and yields 5; a non-number there
                        // ends the whole file through the catch below.
                        if (!uint.TryParse(device.protocol.Replace(" ", "").Split(':')[1], out nid))
                        {
                            throw new Exception("NID in Protocol attribute parse error, while loading configuration from xml");
                        }


                        var deviceCode = device.deviceAsUint;
                        foreach (var param in device.param)
                        {
                            if (paramsMap.ContainsKey(device.@namespace + "." + param.name))
                            {
                                paramsMap.Remove(device.@namespace + "." + param.name);
                            }

                            if (param.index.registerSpecified)
                            {
                                LCIDataParameter reg;
                                if (param.index.sizeSpecified)
                                {
                                    reg = new LCIDataParameter(nid, deviceCode, param.index.registerAsUint, param.index.sizeAsUint);
                                }
                                else
                                {
                                    reg = new LCIDataParameter(nid, deviceCode, param.index.registerAsUint, param.index.is32Bit, false);
                                }
                                paramsMap.Add(device.@namespace + "." + param.name, reg);
                            }
                            else
                            {
                                throw new Exception("attribute register is missing in xml, it is required for extendedOB");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return paramsMap;
        }

        /// <summary>
        /// Collects Command elements in document order, removing "Write " from each name, so "Write
        /// Gain" becomes "Gain"; a missing type attribute leaves the type null. A null path gives
        /// an empty list, which is what GetCommandsXmlFileName returns when no file is found.
        /// </summary>
        private static List<RequestCommand> ParseCommandFile(string fileName)
        {
            if (fileName == null)
            {
                return new List<RequestCommand>();
            }

            var commands = new List<RequestCommand>();
            using var reader = XmlReader.Create(fileName);
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "Command")
                {
                    continue;
                }

                string type = reader.GetAttribute("type");
                // Throws if a Command element lacks a name attribute. Closing tags are skipped.
                var newCmd = new RequestCommand(reader.GetAttribute("name").Replace("Write ", ""), type);
                commands.Add(newCmd);
            }

            return commands;
        }

        /// <summary>
        /// Looks for Commands.xml in the file's own directory, then its parent, then its
        /// grandparent, and returns the first full path found or null after three misses.
        /// </summary>
        private static string GetCommandsXmlFileName(string filePath)
        {
            var directoryName = Path.GetDirectoryName(filePath);
            if (!IsFileExist(directoryName))
            {
                //Traveling directories to find commands.xml
                directoryName = Directory.GetParent(directoryName).FullName;
                if (!IsFileExist(directoryName))
                {
                    directoryName = Directory.GetParent(directoryName).FullName;
                    if (!IsFileExist(directoryName))
                    {
                        return null;
                    }
                }
            }

            return Path.Combine(directoryName, CommandsXmlFileName);
        }

        private static bool IsFileExist(string path)
        {
            return File.Exists(Path.Combine(path, CommandsXmlFileName));
        }

        /// <summary>
        /// For each command, finds the first device whose protocol equals "ExtendedOpenbus" exactly
        /// and has a param with the command's name. This is an equality test, unlike the substring
        /// test in LoadConfiguration. Commands without a match keep their current Register and
        /// Device.
        /// </summary>
        internal void AddDeviceAndRegToCommand(string file)
        {
            try
            {
                dataMappings configuration = dataMappings.LoadFromXmlDocument(file);
                foreach (var cmd in CommandsList)
                {
                    var settingName = cmd.Name;
                    var reg = configuration.dataMap.Where(x =>
                        x.protocol == "ExtendedOpenbus" &&
                        x.param.Any(y => y.name == settingName)).FirstOrDefault();

                    if (reg == null)
                    {
                        // Added support for channels
                        if (settingName.Contains("CH"))
                        {
                            // Replace 'CH{x}' with 'Actuator{x}.'
                            settingName = Regex.Replace(cmd.Name, @"CH(\d+)", "Actuator$1.");
                            // For example "CH2Gain" becomes "Actuator2.Gain", and the device
                            // search is repeated with that name.
                            reg = configuration.dataMap.Where(x =>
                            x.protocol == "ExtendedOpenbus" &&
                            x.param.Any(y => y.name == settingName)).FirstOrDefault();
                        }
                    }
                    // The second match uses the exact name, so it picks the param that located
                    // the device.
                    var dataMapParam = reg?.param.Where(x => x.name == settingName).FirstOrDefault();
                    if (dataMapParam != null)
                    {
                        // Register and device are parsed from their XML text; a device above 255
                        // or non-numeric text throws, and the catch logs once and leaves the
                        // remaining commands unprocessed.
                        cmd.Register = uint.Parse(dataMapParam.index.register);
                        cmd.Device = byte.Parse(reg.device);
                    }
                }
            }
            catch (Exception)
            {
                Logger.Debug("Error creating command map for LCIDataWriter");
            }
        }

        /// <summary>
        /// Tries three lookups in turn and returns null if all of them miss.
        /// </summary>
        private LCIDataParameter GetRegInfo(string reg)
        {
            // Exact key match, done as a linear scan over the map.
            LCIDataParameter lciDataParameter = _lciParamDataMap.FirstOrDefault(x => x.Key.Equals(reg)).Value;

            if (lciDataParameter == null)
            {
                // Takes the first key, in the map's enumeration order, that contains a dot plus
                // the name; because this is a substring test, "Gain" also matches "Dev.GainMax" if
                // that key comes first.
                lciDataParameter = _lciParamDataMap.FirstOrDefault(x => x.Key.Contains("." + reg)).Value;
            }

            if (lciDataParameter == null)
            {
                // As a last resort the entry is built from the name itself: "device#3.register#17"
                // gives device 3, register 17, EOB_NID and not 32-bit. The pattern is not
                // anchored, so text around it is allowed.
                string pattern = @"device#(\d+)\.register#(\d+)";
                Match m = Regex.Match(reg, pattern);
                
                if (m.Success)
                {
                    uint device = uint.Parse(m.Groups[1].Value);
                    uint register = uint.Parse(m.Groups[2].Value);
                    lciDataParameter = new LCIDataParameter(EOB_NID, device, register, false, true);
                }
            }   

            return lciDataParameter;
        }

        /// <summary>
        /// Write reg value
        /// </summary>
        internal async Task<(bool, string)> WriteValue(string reg, string value)
        {
            var result = string.Empty;
            try
            {
                // Any name containing "Frame" is refused before lookup, which covers every
                // FrameParams name.
                if (reg.Contains("Frame"))
                {
                    return(false, "Setting Openbus™ Frame Bits is not available via LCI");
                }

                var regInfo = GetRegInfo(reg);
                if (regInfo == null)
                {
                    return (false, $"Register {reg} was not found");
                }

                bool retVal = false;

                // The byte casts keep only the low eight bits of NID and NAD.
                UdsParam udsParam = new UdsParam((byte)regInfo.NID, (byte)regInfo.NAD, regInfo.Register);

                BigInteger bigInteger;
                // The prefix test is case-sensitive, so "0X1A" falls through to BigInteger.Parse.
                if (value.StartsWith("0x"))
                {
                    value = value.Replace("0x", "", StringComparison.InvariantCultureIgnoreCase);
                    if (value.Length % 2 != 0)
                    {
                        // Odd-length hex is padded so FromHexString accepts it: "1A3" becomes
                        // "01A3", which gives the bytes 01 A3.
                        value = "0" + value;
                    }
                    byte[] hexBytes = Convert.FromHexString(value);
                    // FromHexString yields big-endian bytes while BigInteger expects
                    // little-endian, and the extra zero high byte keeps the value positive: 01 A3
                    // becomes A3 01 00, which is 419.
                    bigInteger = new BigInteger(hexBytes.Reverse().Concat(new byte[] { 0 }).ToArray());
                }
                else
                {
                    bigInteger = BigInteger.Parse(value);
                }

                // This is little-endian two's complement with the fewest bytes: 419 gives A3 01,
                // and 255 gives FF 00 because of the sign byte.
                byte[] bytes = bigInteger.ToByteArray();

                if (regInfo.Size > 0)
                {
                    Logger.Debug($"WriteValue: set value {value} with size specified - {regInfo.Size} to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");
                    // Copies the low-order bytes into a buffer of exactly Size bytes, dropping
                    // higher bytes or zero-filling, then reverses to big-endian: 419 with Size 4
                    // is sent as 00 00 01 A3.
                    byte[] sizedBytes = new byte[regInfo.Size];   
                    Array.Copy(bytes, sizedBytes, Math.Min(bytes.Length, sizedBytes.Length));
                    Array.Reverse(sizedBytes);
                    (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, sizedBytes.ToList());
                }
                else if (regInfo.Is32Bit)
                {
                    Logger.Debug($"WriteValue: set value {value} with is32Bit specified - true to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");
                    byte[] bit32bytes = new byte[4];
                    Array.Copy(bytes, bit32bytes, Math.Min(bytes.Length, bit32bytes.Length));
                    Array.Reverse(bit32bytes);
                    (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, bit32bytes.ToList());
                }
                else
                {
                    Logger.Debug($"WriteValue: try to set value {value} (size and is32bit are not specified) to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");
                    // Without size hints the minimal byte count is sent big-endian, so 5 goes as
                    // the single byte 05 and 255 as 00 FF.
                    Array.Reverse(bytes);
                    (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, bytes.ToList());
                    if (!retVal && bytes.Length != 2)
                    {
                        Logger.Debug($"WriteValue: value {value} with {bytes.Length} bytes was not saved. " +
                            $"Try to set value {value} with 2 bytes (size and is32bit are not specified) to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");

                        // The array was reversed in place above, so the little-endian form is
                        // rebuilt before taking the low two bytes; 5 is retried as 00 05. The
                        // retry only runs when the first write failed and was not already two
                        // bytes long.
                        bytes = bigInteger.ToByteArray();
                        byte[] twoBytes = new byte[2];
                        Array.Copy(bytes, twoBytes, Math.Min(bytes.Length, twoBytes.Length));
                        Array.Reverse(twoBytes);


                        (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, twoBytes.ToList()); 

                    }
                }
                
                // Blocks the calling thread for 200 ms after every attempted write, failed or not,
                // before the result is returned.
                Thread.Sleep(200);
                return (retVal, result);
            }
            catch (Exception e)
            {
                Logger.Debug(e.Message);
                // Lookup, parse and send errors all end here as a false result carrying the
                // exception message.
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Write reg value Int
        /// </summary>
        internal async Task<(bool, string)> WriteValue(string reg, uint value)
        {
            var result = string.Empty;
            try
            {
                // This overload has no "Frame" check and ignores Size: Is32Bit selects four bytes,
                // and any other entry is cut to the low sixteen bits.
                var regInfo = GetRegInfo(reg);
                if (regInfo == null)
                {
                    return (false, $"Register {reg} was not found");
                }
                bool retVal = false;
                if (regInfo.Is32Bit)
                {
                    var regValueBytes = BitConverter.GetBytes(value);
                    var regValueDataBytes = new byte[2];
                    Array.Copy(regValueBytes, regValueDataBytes, 2);

                    var regValueIndexBytes = new byte[2];
                    Array.Copy(regValueBytes, 2, regValueIndexBytes, 0, 2);
                    // On a little-endian machine reversing gives big-endian order, so 0x00012345
                    // is sent as the four bytes 00 01 23 45.
                    Array.Reverse(regValueBytes);
                    UdsParam udsParam = new UdsParam((byte)regInfo.NID, (byte)regInfo.NAD, regInfo.Register);
                    Logger.Debug($"WriteValue: set uint value {value} Is32Bit=true to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");
                    (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, regValueBytes.ToList());
                    Thread.Sleep(200);
                }
                else
                {
                    UdsParam udsParam = new UdsParam((byte)regInfo.NID, (byte)regInfo.NAD, regInfo.Register);
                    Logger.Debug($"WriteValue: set uint value {value} Is32Bit=false to NID:{regInfo.NID} NAD:{regInfo.NAD} register:{regInfo.Register} ");
                    // The cast keeps the low 16 bits: 70000 becomes 4464, sent as 11 70.
                    byte[] sizedBytes = BitConverter.GetBytes((UInt16)value);
                    Array.Reverse(sizedBytes);
                    (retVal, result) = await communicationService.WriteUdsImmediately(udsParam, sizedBytes.ToList());
                    Thread.Sleep(200);
                }

                return (retVal, result);
            }
            catch (Exception e)
            {
                Logger.Debug(e.Message);
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Uses the first key containing ".Commands.ResponseCommand"; if none is loaded, regInfo is
        /// null and the call throws, since nothing here catches it.
        /// </summary>
        internal async Task<bool> GetWriteResponse()
        {
            var regInfo = _lciParamDataMap.FirstOrDefault(x => x.Key.Contains(".Commands.ResponseCommand")).Value;
            var (retRegValue, result, _) = await communicationService.ReadUdsImmediatelyAsync(new UdsParam((byte)regInfo.NID, (byte)regInfo.NAD, regInfo.Register), 3000);
            // Bits 14 and 15 of the first returned value form a status, and only 01 counts as
            // success: 0x4000 gives true and 0xC000 gives false.
            return (((uint)retRegValue[0] >> 14) & 0x03) == 0x01;
        }

        /// <summary>
        /// Also forgets the loaded file list, so a later AddConfiguration starts a fresh merge with
        /// no key clashes.
        /// </summary>
        internal void ClearDataMap()
        {
            ConfigurationFiles.Clear();
            _lciParamDataMap.Clear();
        }

        internal void Dispose()
        {
            ClearDataMap();
        }

        internal void SetCommunicationService(LCIService communicationService)
        {
            // Later writes and reads go through the new service, and the loaded map is kept.
            this.communicationService = communicationService;
        }

    }

    /// <summary>
    /// Carries NID, NAD and a parameter id to the service's UDS calls; the private setters leave
    /// them fixed after construction.
    /// </summary>
    public struct UdsParam
    {
        public byte NID { get; private set; }
        public byte NAD { get; private set; }
        public uint ParamId { get; private set; }

        public UdsParam(byte nid, byte nad, uint paramId)
        {
            NID = nid;
            NAD = nad;
            ParamId = paramId;
        }
    }
}
