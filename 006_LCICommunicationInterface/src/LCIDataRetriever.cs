using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GlobalCommunication;
using Calvoro.CB.SDT.Utils;

namespace LCICommunicationInterface
{
    /// <summary>
    /// Reads the subscribed parameters over LCIService and hands the values to
    /// DataCommunication.DataAvailable. The same names and register maps as the remote access
    /// retriever: "Ns.Param", "device#N.register#M", "nid#N.nad#N.param#N", "NAD#N.ParamId#N",
    /// "NID#N.NAD#N.ParamId#N", "Frame.*" and "PowerRequest". Each Subscribe call replaces the list;
    /// OneShot and Single read it once, every other mode reads it over and over.
    /// </summary>
    internal class LCIDataRetriever
    {
        public static string[] FrameParams = new[]
        {
            "Frame.EXTENDED","Frame.HB","Frame.ACP","Frame.DATA","Frame.SERVICE",
            "Frame.RES1","Frame.RES2","Frame.RES3","NUMBER_OF_OPENBUS_FRAMES"
        };

        private const byte OB_NID = 31;
        private const byte EOB_NID = 32;
        private const byte PCP2_NID = 34;
        private const int ReadTimeout = 1000;

        public List<string> ConfigurationFiles { get; internal set; }

        private readonly Dictionary<string, LCIDataParameter> LCIParamDataMap = new Dictionary<string, LCIDataParameter>();
        private readonly object _lock = new object();
        private readonly List<(string name, UdsParam param)> CurrentParamList = new List<(string name, UdsParam param)>();
        private readonly SemaphoreSlim openTaskSemaphore = new SemaphoreSlim(1, 1);
        private Task _readTask = Task.CompletedTask;
        private CancellationTokenSource _cts;
        private LCIService _communicationService;
        private bool isPaused;

        public bool ReadInProgress { get; private set; }

        /// <summary>
        /// Called when a read gets no answer: the owning link reports the loss (cable by default).
        /// </summary>
        public Action CommunicationLost { get; set; } = LCIConnectionInterface.ErrorCommunication;

        public LCIDataRetriever(string file, LCIService communicationService)
        {
            ConfigurationFiles = new List<string>();
            if (file != null)
            {
                ConfigurationFiles.Add(file);
                LoadConfiguration(file);
            }
            _communicationService = communicationService;
        }

        /// <summary>
        /// Loads the data maps whose protocol names ExtendedOpenbus/ExtendedOB (NID 0x20) or
        /// "nid:N"; keys are namespace + "." + param name, a later definition wins. The first error
        /// ends the file; entries read before it stay.
        /// </summary>
        private void LoadConfiguration(string file)
        {
            try
            {
                foreach (dataMappingsDataMap p in dataMappings.LoadFromXmlDocument(file).dataMap)
                {
                    if (p == null)
                    {
                        continue;
                    }
                    uint nid;
                    bool extended = p.protocol.Contains("ExtendedOpenbus") || p.protocol.Contains("ExtendedOB");
                    if (extended)
                    {
                        nid = EOB_NID;
                    }
                    else if (p.protocol.ToLower().Contains("nid:"))
                    {
                        if (!uint.TryParse(p.protocol.Replace(" ", "").Split(':')[1], out nid))
                            throw new Exception("NID in Protocol attribute parse error, while loading configuration from xml");
                    }
                    else
                    {
                        continue;
                    }
                    uint nad = p.deviceAsUint;
                    foreach (dataMappingsDataMapParam par in p.param)
                    {
                        if (!par.index.registerSpecified)
                            throw new Exception("attribute register is missing in xml, it is required for extendedOB");
                        LCIParamDataMap[p.@namespace + "." + par.name] = par.index.sizeSpecified
                            ? new LCIDataParameter(nid, nad, par.index.registerAsUint, par.index.sizeAsUint)
                            : new LCIDataParameter(nid, nad, par.index.registerAsUint, par.index.is32Bit, extended);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void AddConfiguration(string file)
        {
            if (file != null)
            {
                ConfigurationFiles.Add(file);
                LoadConfiguration(file);
            }
        }

        internal void SetCommunicationService(LCIService communicationService)
        {
            _communicationService = communicationService;
        }

        /// <summary>
        /// Names are looked up as a configured name suffix, then as device#N.register#M, then as
        /// nid#N.nad#N.param#N. False when a name matched none; the others are still read.
        /// </summary>
        internal bool SubscribeRegister(SubscribtionMode mode, string[] parameters)
        {
            SDTLoggerBase.Debug($"SubscribeRegister {parameters.Count()} params in {mode}");
            return Subscribe(mode, parameters, parameter =>
            {
                string searchParamValue = parameter.Contains(".") ? parameter : "." + parameter;
                string matchingKey = LCIParamDataMap.Keys.FirstOrDefault(x => x.EndsWith(searchParamValue));
                if (matchingKey != null)
                {
                    var value = LCIParamDataMap[matchingKey];
                    return new UdsParam((byte)value.NID, (byte)value.NAD, value.ParameterId);
                }
                var match = Regex.Match(parameter, @"device#(\d+)\.register#(\d+)");
                if (match.Success)
                {
                    uint deviceNumber = uint.Parse(match.Groups[1].Value);
                    uint registerNumber = uint.Parse(match.Groups[2].Value);
                    var dataParameter = LCIParamDataMap.Values.FirstOrDefault(x => x.NAD == deviceNumber && x.Register == registerNumber);
                    return dataParameter != null
                        ? new UdsParam((byte)dataParameter.NID, (byte)dataParameter.NAD, dataParameter.ParameterId)
                        : new UdsParam(EOB_NID, (byte)deviceNumber, registerNumber);
                }
                match = Regex.Match(parameter, @"nid#(\d+)\.nad#(\d+).param#(\d+)");
                if (match.Success)
                {
                    return new UdsParam(byte.Parse(match.Groups[1].Value), byte.Parse(match.Groups[2].Value), uint.Parse(match.Groups[3].Value));
                }
                return null;
            });
        }

        /// <summary>
        /// Service data are registers of the map, named the same way.
        /// </summary>
        internal bool SubscribeService(SubscribtionMode mode, string[] parameters)
        {
            return SubscribeRegister(mode, parameters);
        }

        /// <summary>
        /// Names look like "NAD#3.ParamId#7" (PCP2 NID 34).
        /// </summary>
        internal bool SubscribePCP2(SubscribtionMode mode, string[] parameters)
        {
            SDTLoggerBase.Debug($"SubscribePCP2 {parameters.Count()} {mode}");
            return Subscribe(mode, parameters, parameter =>
            {
                var match = Regex.Match(parameter, @"NAD#(\d+)\.ParamId#(\d+)");
                return match.Success ? new UdsParam(PCP2_NID, byte.Parse(match.Groups[1].Value), uint.Parse(match.Groups[2].Value)) : (UdsParam?)null;
            });
        }

        /// <summary>
        /// Names look like "NID#34.NAD#2.ParamId#10".
        /// </summary>
        internal bool SubscribeNidNadParam(SubscribtionMode mode, string[] parameters)
        {
            SDTLoggerBase.Debug($"SubscribeNidNadParam {parameters.Count()} {mode}");
            return Subscribe(mode, parameters, parameter =>
            {
                var match = Regex.Match(parameter, @"NID#(\d+).NAD#(\d+)\.ParamId#(\d+)");
                return match.Success
                    ? new UdsParam(byte.Parse(match.Groups[1].Value), byte.Parse(match.Groups[2].Value), uint.Parse(match.Groups[3].Value))
                    : (UdsParam?)null;
            });
        }

        /// <summary>
        /// Frames are read from OpenBus NID 31, device 1, with their FrameParams index as id;
        /// PowerRequest is id 3. Frame names that match no entry are dropped.
        /// </summary>
        internal bool SubscribeOpenbus(SubscribtionMode mode, string[] parameters)
        {
            SDTLoggerBase.Debug($"SubscribeOpenbus {parameters.Count()} {mode}");
            var names = parameters.Where(p => !p.Contains("Frame") || Array.FindIndex(FrameParams, s => p.Contains(s)) >= 0).ToArray();
            return Subscribe(mode, names, param =>
            {
                if (param.Contains("Frame"))
                {
                    return new UdsParam(OB_NID, 1, (uint)Array.FindIndex(FrameParams, s => param.Contains(s)));
                }
                return param.Contains("PowerRequest") ? new UdsParam(OB_NID, 1, 3) : (UdsParam?)null;
            });
        }

        private bool Subscribe(SubscribtionMode mode, string[] parameters, Func<string, UdsParam?> resolve)
        {
            var result = true;
            lock (_lock)
            {
                CurrentParamList.Clear();
                foreach (var parameter in parameters)
                {
                    var param = resolve(parameter);
                    if (param.HasValue)
                    {
                        CurrentParamList.Add((parameter, param.Value));
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            StartReadTask(mode == SubscribtionMode.OneShot || mode == SubscribtionMode.Single);
            return result;
        }

        /// <summary>
        /// Stops the running reader and starts a new one, in the background so the caller does not
        /// wait for a read on the line.
        /// </summary>
        private void StartReadTask(bool once)
        {
            Task.Run(async () =>
            {
                await openTaskSemaphore.WaitAsync();
                try
                {
                    await StopReadTaskAsync();
                    var cts = new CancellationTokenSource();
                    _cts = cts;
                    _readTask = once ? Task.Run(() => ReadCurrentParams(cts.Token)) : Task.Run(() => ReadCurrentParamsContiniously(cts.Token));
                }
                finally
                {
                    openTaskSemaphore.Release();
                }
            });
        }

        private async Task StopReadTaskAsync()
        {
            _cts?.Cancel();
            try
            {
                await _readTask;
            }
            catch (OperationCanceledException)
            {
            }
            _cts?.Dispose();
            _cts = null;
        }

        /// <summary>
        /// One round: reads every parameter in turn and publishes the values together. A
        /// parameter the box refuses is published as name_errorCode; values longer than 8 bytes
        /// add name_part2, name_part3… When the box does not answer the link reports it and the
        /// round ends.
        /// </summary>
        private async Task ReadCurrentParams(CancellationToken token)
        {
            while (isPaused && !token.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
            List<(string name, UdsParam param)> list;
            lock (_lock)
            {
                list = CurrentParamList.ToList();
            }
            if (list.Count == 0 || token.IsCancellationRequested || _communicationService == null)
            {
                return;
            }
            DataCommunication.UpdateStatusMsg(list.Count == 1 ? $"Reading {list[0].name} - NID:{list[0].param.NID}, NAD:{list[0].param.NAD}, ParamId:{list[0].param.ParamId}"
                : $"Reading {list.Count} params: {string.Join(", ", list.Take(3).Select(x => x.name))}");
            var result = new Dictionary<string, ulong>();
            ReadInProgress = true;
            try
            {
                foreach (var (name, param) in list)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    var (values, error, response) = await _communicationService.ReadUdsImmediatelyAsync(param, ReadTimeout);
                    if (response == null)
                    {
                        SDTLoggerBase.Debug($"LCIDataRetriever: no answer reading {name}");
                        if (!token.IsCancellationRequested)
                        {
                            CommunicationLost();
                        }
                        return;
                    }
                    if (!response.Ok)
                    {
                        SDTLoggerBase.Debug($"Error reading {name}: {error}");
                        result[name + "_errorCode"] = response.ErrorCode;
                        continue;
                    }
                    result[name] = values[0];
                    for (var i = 1; i < values.Length; i++)
                    {
                        result[$"{name}_part{i + 1}"] = values[i];
                    }
                }
            }
            finally
            {
                ReadInProgress = false;
            }
            if (result.Count > 0 && !token.IsCancellationRequested)
            {
                DataCommunication.DataAvailable(result);
            }
            DataCommunication.UpdateStatusMsg("Idle");
        }

        private async Task ReadCurrentParamsContiniously(CancellationToken token)
        {
            while (!token.IsCancellationRequested && CurrentParamList.Count > 0)
            {
                await ReadCurrentParams(token);
                Thread.Sleep(300);
            }
            SDTLoggerBase.Debug("ReadContiniouslyParams: Stop reading");
        }

        internal void Pause()
        {
            isPaused = true;
        }

        internal void Resume()
        {
            isPaused = false;
        }

        /// <summary>
        /// Removes the given names; the running reader reads the rest from its next round on.
        /// </summary>
        internal void Unsubscribe(string[] parameters)
        {
            lock (_lock)
            {
                CurrentParamList.RemoveAll(x => parameters.Contains(x.name));
            }
        }

        /// <summary>
        /// Emptying the list ends the continuous reader at its next check.
        /// </summary>
        internal void UnsubscribeAll()
        {
            lock (_lock)
            {
                CurrentParamList.Clear();
            }
        }

        /// <summary>
        /// Stops reading but keeps the list.
        /// </summary>
        internal async Task Break()
        {
            await openTaskSemaphore.WaitAsync();
            try
            {
                await StopReadTaskAsync();
            }
            finally
            {
                openTaskSemaphore.Release();
            }
        }

        internal void Dispose()
        {
            _communicationService?.Dispose();
            UnsubscribeAll();
            Break();
            ConfigurationFiles.Clear();
            LCIParamDataMap.Clear();
        }
    }
}
