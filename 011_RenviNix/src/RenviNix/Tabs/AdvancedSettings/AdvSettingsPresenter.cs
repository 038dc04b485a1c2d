/*
 * Shows and edits per-channel actuator settings and application status for up to twelve channels,
 * polled through a subscription scheduler and written back with a write service. OnInitialized
 * sizes the channel count from the defined external channels, builds the request list, and hooks
 * scheduler, channel-detection and view events. Each data callback is cached per channel in
 * _deviceValues or _deviceStatusValues and then posted to the view. On save, the view's values are
 * compared with that cache, and only differing entries are written on a BackgroundWorker. When the
 * worker completes, the whole request list is re-queued so the cache reflects what the device now
 * holds.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;
using Calvoro.CB.SDT.SDK.Communication.Services;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;
using Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands;
using Calvoro.CB.SDT.SDK.Communication.Services.Subscription;
using Calvoro.CB.SDT.SDK.Communication.Types;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using RenviNix.Helpers;

using Calvoro.CB.SDT.SDK.Communication.Core;

namespace RenviNix.Tabs.AdvancedSettings
{
	public class AdvSettingsPresenter : Presenter<AdvSettingsView>
	{
		/// <summary>
		/// Starts at the four built-in channels and is raised in OnInitialized. It sizes
		/// _deviceValues and bounds every per-channel loop, so it must not change after
		/// initialization.
		/// </summary>
		uint _actuatorCount = 4;
		/// <summary>
		/// Base requests for channels 1–4 plus application status, all with Single priority. Being
		/// static, it is copied into _registerList before any extra channels are appended, so the
		/// shared array is never modified.
		/// </summary>
		static readonly PJ2Request<MELVALINUpdateType>[] registers =
		[
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Work, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Work, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Work, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Work, RequestPriority.Single, false),

			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Data, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Data, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Data, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Data, RequestPriority.Single, false),

			 new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1ExtendData, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2ExtendData, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3ExtendData, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4ExtendData, RequestPriority.Single, false),

			 new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch1Errors, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch2Errors, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch3Errors, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch4Errors, RequestPriority.Single, false),
			new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.ApplicationStatus, RequestPriority.Single, false)
		];
		/// <summary>
		/// Last values read from the device, one dictionary per channel index (channel number minus
		/// one). They serve as the baseline that CheckData compares against when deciding what to
		/// write.
		/// </summary>
		Dictionary<MELVALINDataValueType, double>[] _deviceValues;
		Dictionary<MELVALINDataValueType, double> _deviceStatusValues;
		/// <summary>
		/// Scheduler that polls the device and raises RequestDataReady. It is paused during each
		/// write so that polling and writing do not run together.
		/// </summary>
		PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType> _controller;
		DialogService _dialogService;
		bool _activateChannelsByWork;
		COWriteService _writer;
		/// <summary>
		/// Requests queued on init, on "get data" and after every save. It holds the static base
		/// entries plus one set of four entries per active external channel.
		/// </summary>
		List<PJ2Request<MELVALINUpdateType>> _registerList;
		BackgroundWorker _saveDataWorker;
		/// <summary>
		/// Set only when more than four actuators exist. SaveDataToDevice uses it to map a value
		/// type to a numeric id for channels above index 4.
		/// </summary>
		List<PJ2IdsDescription> _commandIds;
		/// <summary>
		/// These handler delegates are stored in fields so that Dispose can unsubscribe exactly the
		/// same instances.
		/// </summary>
		private DoWorkEventHandler doWorkEventHandler;
		private ProgressChangedEventHandler progressChangedEventHandler;
		private RunWorkerCompletedEventHandler runWorkerCompletedEventHandler;

		public override void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService)
		{
			_dialogService = dialogService;
			_writer = serviceLocator.GetService<COWriteService>();
			_controller = serviceLocator.GetService<PJ2SubscriptionScheduler<MELVALINUpdateType, MELVALINDataValueType>>();

			_registerList = registers.ToList();

			// The highest defined external-channel pair decides the count. For example, if index 3
			// is defined and indexes 4–7 are not, the count becomes 8; if none is defined, it
			// stays 4.
			if (SDTGlobal.ExternalChannelDefined[6] || SDTGlobal.ExternalChannelDefined[7])
				_actuatorCount = 12;
			else if (SDTGlobal.ExternalChannelDefined[4] || SDTGlobal.ExternalChannelDefined[5])
				_actuatorCount = 10;
			else if (SDTGlobal.ExternalChannelDefined[2] || SDTGlobal.ExternalChannelDefined[3])
				_actuatorCount = 8;
			else if (SDTGlobal.ExternalChannelDefined[0] || SDTGlobal.ExternalChannelDefined[1])
				_actuatorCount = 6;

			if (_actuatorCount > 4)
			{
				_commandIds = CommandParamsHelper.Pj2IdList;
				// Extra parameter ids are registered with the scheduler before any
				// external-channel requests are added.
				_controller.InitPj2Params(_commandIds);

				// A channel's requests are added only when it is both defined and set in the
				// ActivatedChannels flags. Work and Data are polled every time; ExtendData and
				// Errors every fifth time.
				if (SDTGlobal.ExternalChannelDefined[0] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel5) == ActiveChannels.Channel5)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch5Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[1] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel6) == ActiveChannels.Channel6)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch6Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[2] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel7) == ActiveChannels.Channel7)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch7Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[3] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel8) == ActiveChannels.Channel8)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch8Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[4] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel9) == ActiveChannels.Channel9)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch9Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[5] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel10) == ActiveChannels.Channel10)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch10Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[6] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel11) == ActiveChannels.Channel11)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch11Errors, RequestPriority.EveryFifth, true));
				}

				if (SDTGlobal.ExternalChannelDefined[7] && (SDTGlobal.ActivatedChannels & ActiveChannels.Channel12) == ActiveChannels.Channel12)
				{
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Work, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Data, RequestPriority.EachTime, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12ExtendData, RequestPriority.EveryFifth, true));
					_registerList.Add(new PJ2Request<MELVALINUpdateType>(MELVALINUpdateType.Ch12Errors, RequestPriority.EveryFifth, true));
				}
			}

			// The first poll is queued here, before _deviceValues exists. Data events are then
			// dropped by the IsActive check until the presenter is activated.
			_controller.AddRequest(_registerList);
			_controller.RequestDataReady += _controller_RequestDataReady;

			// If channels were already detected, the view is set up now; otherwise setup waits for
			// the global ChannelsDetected event.
			if (SDTGlobal.ActivatedChannels != ActiveChannels.NotActivated)
				OnChannelsDetected();
			else
				SDTGlobal.ChannelsDetected += OnChannelsDetected;

			_deviceValues = new Dictionary<MELVALINDataValueType, double>[(int)_actuatorCount];
			for (int i = 0; i < _actuatorCount; i++)
			{
				_deviceValues[i] = new Dictionary<MELVALINDataValueType, double>();
			}

			_deviceStatusValues = new Dictionary<MELVALINDataValueType, double>();
			InitSaveDataWorker(SaveDataToDevice);
			View.Initialize();
			View.SaveDataClicked += View_SaveDataClicked;
			View.GetDataClicked += View_GetDataClicked;
		}

		/// <summary>
		/// Re-queues the full request list, so every cached value is refreshed from the device.
		/// </summary>
		void View_GetDataClicked(object sender, EventArgs e)
		{
			_controller.AddRequest(_registerList);
		}

		void View_SaveDataClicked(object sender, EventArgs e)
		{
			SaveData();
		}

		public override void OnActivated()
		{
			SDTLogger.Debug("AdvSettingsPresenter: OnActivated");
			// Re-issues the scheduler's last request on activation, so the tab shows current data
			// again after it had been paused.
			_controller.ForceLastRequest();
		}

		public override void OnDeactivated()
		{
			SDTLogger.Debug("AdvSettingsPresenter: OnDeactivated");
			_controller.Pause();
			// Pauses polling and cancels the pending request while the tab is hidden. Callbacks
			// that still arrive are ignored because IsActive is false.
			_controller.CancelRequest();
		}

		void OnChannelsDetected()
		{
			// With no activated channels, or with the old framework interface, the method returns
			// before adding anything to the view.
			_activateChannelsByWork = (SDTGlobal.ActivatedChannels == ActiveChannels.None || SDTGlobal.FrameworkInterface == FrameworkInterfaceType.Old);
			if (_activateChannelsByWork)
				return;

			var activeChannels = ActuatorDataHelper.GetActiveChannels();
			View.ChannelsCount = (uint)activeChannels.Count;

			foreach (var channel in activeChannels)
			{
				// Channel numbers are 1-based and the view is 0-based, hence channel - 1.
				// BeginInvoke posts each call to the view's UI thread.
				View.BeginInvoke(new MethodInvoker(() => View.AddActiveChannel(channel - 1)));
			}
		}

		void _controller_RequestDataReady(object sender, RequestDataReadyArgs<MELVALINUpdateType, MELVALINDataValueType> e)
		{
			if (!IsActive)
				return;

			var type = e.UpdateType;
			// Derives a zero-based channel index from the update type's name. It indexes
			// _deviceValues, so the number must lie within 1.._actuatorCount.
			var actNum = (uint)(ActuatorDataHelper.GetActuatorNum(type.ToString()) - 1);

			switch (e.UpdateType)
			{
				case MELVALINUpdateType.Ch1Data:
				case MELVALINUpdateType.Ch2Data:
				case MELVALINUpdateType.Ch3Data:
				case MELVALINUpdateType.Ch4Data:
				case MELVALINUpdateType.Ch5Data:
				case MELVALINUpdateType.Ch6Data:
				case MELVALINUpdateType.Ch7Data:
				case MELVALINUpdateType.Ch8Data:
				case MELVALINUpdateType.Ch9Data:
				case MELVALINUpdateType.Ch10Data:
				case MELVALINUpdateType.Ch11Data:
				case MELVALINUpdateType.Ch12Data:

				case MELVALINUpdateType.Ch1ExtendData:
				case MELVALINUpdateType.Ch2ExtendData:
				case MELVALINUpdateType.Ch3ExtendData:
				case MELVALINUpdateType.Ch4ExtendData:
				case MELVALINUpdateType.Ch5ExtendData:
				case MELVALINUpdateType.Ch6ExtendData:
				case MELVALINUpdateType.Ch7ExtendData:
				case MELVALINUpdateType.Ch8ExtendData:
				case MELVALINUpdateType.Ch9ExtendData:
				case MELVALINUpdateType.Ch10ExtendData:
				case MELVALINUpdateType.Ch11ExtendData:
				case MELVALINUpdateType.Ch12ExtendData:

				case MELVALINUpdateType.Ch1Work:
				case MELVALINUpdateType.Ch2Work:
				case MELVALINUpdateType.Ch3Work:
				case MELVALINUpdateType.Ch4Work:
				case MELVALINUpdateType.Ch5Work:
				case MELVALINUpdateType.Ch6Work:
				case MELVALINUpdateType.Ch7Work:
				case MELVALINUpdateType.Ch8Work:
				case MELVALINUpdateType.Ch9Work:
				case MELVALINUpdateType.Ch10Work:
				case MELVALINUpdateType.Ch11Work:
				case MELVALINUpdateType.Ch12Work:
					// Merges double and uint readings into one dictionary. Dictionary.Add throws
					// if a key appears in both, so the two sets must use distinct keys.
					var values = new Dictionary<MELVALINDataValueType, double>();
					values = e.DoubleValues.ToDictionary(v => v.Key, v => v.Value);
					foreach (var v in e.UintValues)
						values.Add(v.Key, v.Value);

					// The cache is updated before the view, so that a later CheckData compares
					// against what the device last reported.
					UpdateDeviceData(actNum, values);

					View.BeginInvoke(new MethodInvoker(() => View.UpdateData(actNum, values)));
					break;

				case MELVALINUpdateType.Ch1Errors:
				case MELVALINUpdateType.Ch2Errors:
				case MELVALINUpdateType.Ch3Errors:
				case MELVALINUpdateType.Ch4Errors:
				case MELVALINUpdateType.Ch5Errors:
				case MELVALINUpdateType.Ch6Errors:
				case MELVALINUpdateType.Ch7Errors:
				case MELVALINUpdateType.Ch8Errors:
				case MELVALINUpdateType.Ch9Errors:
				case MELVALINUpdateType.Ch10Errors:
				case MELVALINUpdateType.Ch11Errors:
				case MELVALINUpdateType.Ch12Errors:
					var errors = new Dictionary<MELVALINDataValueType, double>();
					// The three error counters are summed into one total; for example 2, 0 and 5
					// give 7. If any counter equals uint.MaxValue, the total is set to
					// uint.MaxValue instead of the sum.
					if (e.UintValues[MELVALINDataValueType.ActuatorError1Count] != uint.MaxValue
						&& e.UintValues[MELVALINDataValueType.ActuatorError2Count] != uint.MaxValue
						&& e.UintValues[MELVALINDataValueType.ActuatorError3Count] != uint.MaxValue)
						errors.Add(MELVALINDataValueType.ActuatorErrorCount, e.UintValues[MELVALINDataValueType.ActuatorError1Count] + e.UintValues[MELVALINDataValueType.ActuatorError2Count] + e.UintValues[MELVALINDataValueType.ActuatorError3Count]);
					else
						errors.Add(MELVALINDataValueType.ActuatorErrorCount, uint.MaxValue);

					UpdateDeviceData(actNum, errors);
					View.BeginInvoke(new MethodInvoker(() => View.UpdateErrors(actNum, errors)));
					break;

				// Status values go into the single shared status cache rather than a per-channel
				// one.
				case MELVALINUpdateType.ApplicationStatus:
					var statusValues = new Dictionary<MELVALINDataValueType, double>();
					statusValues = e.DoubleValues.ToDictionary(v => v.Key, v => v.Value);
					foreach (var v in e.UintValues)
						statusValues.Add(v.Key, v.Value);

					UpdateDeviceStatusData(statusValues);
					View.BeginInvoke(new MethodInvoker(() => View.UpdateStatusData(statusValues)));
					break;
			}
		}
		/// <summary>
		/// Returns only the keys whose view value differs from the cached device value. Keys never
		/// read from the device are dropped rather than written. For example, a cache of {A:1, B:2}
		/// and a view of {A:1, B:3, C:4} give {B:3}.
		/// </summary>
		public Dictionary<MELVALINDataValueType, double> CheckData(int actNum, Dictionary<MELVALINDataValueType, double> valuesToSave)
		{
			Dictionary<MELVALINDataValueType, double> changedData = new Dictionary<MELVALINDataValueType, double>();
			foreach (var v in valuesToSave.Keys)
			{
				if (_deviceValues[actNum].Keys.Contains(v))
				{
					var deviceData = _deviceValues[actNum][v];
					if (deviceData != valuesToSave[v])
					{
						changedData.Add(v, valuesToSave[v]);
					}
				}
			}
			return changedData;
		}

		/// <summary>
		/// Applies the same comparison to application status values. SaveData does not call it.
		/// </summary>
		public Dictionary<MELVALINDataValueType, double> CheckStatusData(Dictionary<MELVALINDataValueType, double> valuesToSave)
		{
			Dictionary<MELVALINDataValueType, double> changedData = new Dictionary<MELVALINDataValueType, double>();
			foreach (var v in valuesToSave.Keys)
			{
				if (_deviceStatusValues.Keys.Contains(v))
				{
					var deviceData = _deviceStatusValues[v];
					if (deviceData != valuesToSave[v])
					{
						changedData.Add(v, valuesToSave[v]);
					}
				}
			}
			return changedData;
		}

		/// <summary>
		/// Wires the worker so that DoWork runs saveAction off the UI thread and progress is
		/// forwarded to the dialog. The local result is shared by closure: DoWork sets it and
		/// RunWorkerCompleted reads it afterwards.
		/// </summary>
		protected void InitSaveDataWorker(Func<object, bool> saveAction)
		{
			_saveDataWorker = new BackgroundWorker();
			bool result = false;
			doWorkEventHandler = new((sender, e) =>
			{
				result = saveAction(e.Argument);
			});
			progressChangedEventHandler = new((sender, e) =>
			{
				_dialogService.UpdateProgress(e.ProgressPercentage);
			});
			runWorkerCompletedEventHandler = new((sender, e) =>
			{
				_dialogService.CompleteSaveData(result);
				// After every save, successful or not, the data is re-read so that the cache and
				// view match the device.
				_controller.AddRequest(_registerList);
			});
			_saveDataWorker.DoWork += doWorkEventHandler;

			_saveDataWorker.WorkerReportsProgress = true;
			_saveDataWorker.ProgressChanged += progressChangedEventHandler;
			_saveDataWorker.RunWorkerCompleted += runWorkerCompletedEventHandler;
		}

		/// <summary>
		/// Writes the changed entries channel by channel and stops at the first response that is
		/// not Done. If no entry matches a command, response keeps its initial SetFailed and the
		/// method returns false.
		/// </summary>
		bool SaveDataToDevice(object values)
		{
			var response = SendCommandResponse.SetFailed;
			var valuesToSave = (Dictionary<MELVALINDataValueType, double>[])values;
			var count = 0;
			for (int i = 0; i < _actuatorCount; i++)
			{
				count += valuesToSave[i].Count;
			}

			// This is integer division, and count is never zero because SaveData starts the worker
			// only when there are changes. For example, 3 changes give a step of 33, so progress
			// reports 33, 66 and 99, followed by the final 100.
			var progress = 100 / count;
			var progressCount = 0;

			for (int i = 0; i < _actuatorCount; i++)
			{
				foreach (var v in valuesToSave[i])
				{
					progressCount++;
					var commandNum = 0U;
					RequestCommand command;
					// For indexes above 4, the command is found by a name containing a NAD label
					// built from i + 1, and the value type is mapped to an id in _commandIds.
					if (i > 4)
					{
						command = CommandsHelper.CommandsList.FirstOrDefault(x => x.Name.Contains($"write NAD 0{i + 1}"));
						var idName = DataTypeConverter.TypeToId(v.Key);
						commandNum = _commandIds.FirstOrDefault(d => d.Name == idName).ID;
					}
					else
					{
						// Indexes 0–3 map the value type to a channel register name. Index 4
						// matches on the value type's own name instead.
						var register = i < 4 ? DataTypeConverter.TypeToRegister(v.Key, i + 1) : v.Key.ToString();
						command = CommandsHelper.CommandsList.FirstOrDefault(x => x.Name.Contains(register));
					}

					if (command != null)
					{
						var data = v.Value;

						if (command.Command != CommandId.None)
						{
							// Polling is paused and the writer resumed only around the single
							// send, then restored in reverse order. Each value is sent with its
							// double converted to uint.
							_controller.Pause();
							_writer.Resume();
							if (i > 4)
								response = _writer.SendCommandToDevice(command.Command, commandNum, (uint)data, command.Name);
							else
								response = _writer.SendCommandToDevice(command.Command, (uint)data, 0, command.Name);
							_writer.Pause();
							_controller.Resume();
						}
						else
							response = SendCommandResponse.Done;

						_saveDataWorker.ReportProgress(progressCount * progress);

						if (response != SendCommandResponse.Done)
						{
							return false;
						}
					}
				}
			}

			_saveDataWorker.ReportProgress(100);
			return response == SendCommandResponse.Done;
		}

		#region View
		/// <summary>
		/// Runs on the view's save click. It gathers each channel's view data, keeps only the
		/// changes, and asks for two confirmations before starting the worker.
		/// </summary>
		public void SaveData()
		{
			var valuesToSave = new Dictionary<MELVALINDataValueType, double>[_actuatorCount];

			bool hasChanges = false;
			for (int i = 0; i < _actuatorCount; i++)
			{
				valuesToSave[i] = new Dictionary<MELVALINDataValueType, double>();
				// View channels are 1-based, while the cache and the valuesToSave array are
				// 0-based.
				var viewData = View.GetActuatorData(i + 1);
				valuesToSave[i] = CheckData(i, viewData);
				if (valuesToSave[i].Count > 0)
				{
					hasChanges = true;
				}
			}
			if (hasChanges)
			{

				if (_dialogService.ShowSaveDialog(SaveDataDialog.DialogType.SavedReport) == DialogResult.OK)
				{
					if (_dialogService.ShowSaveDialog(SaveDataDialog.DialogType.SureOverwright) == DialogResult.OK)
					{
						// BackgroundWorker.RunWorkerAsync throws if the worker is already busy, so
						// a second save must not start before the first completes.
						_saveDataWorker.RunWorkerAsync(valuesToSave);
						_dialogService.ShowProgressDialog("Saving");
					}
				}
			}
			else
			{
				_dialogService.ShowCustomDialog("No changes", 200, 120);
			}
		}

		/// <summary>
		/// Inserts or overwrites every key, so the cache always holds the newest reading for each
		/// value type of a channel.
		/// </summary>
		void UpdateDeviceData(uint actNum, Dictionary<MELVALINDataValueType, double> values)
		{
			foreach (var v in values.Keys)
			{
				if (_deviceValues[actNum].Keys.Contains(v))
				{
					_deviceValues[actNum][v] = values[v];
				}
				else
				{
					_deviceValues[actNum].Add(v, values[v]);
				}
			}
		}

		/// <summary>
		/// Same insert-or-overwrite rule as UpdateDeviceData, applied to the shared status cache.
		/// </summary>
		void UpdateDeviceStatusData(Dictionary<MELVALINDataValueType, double> statusValues)
		{
			foreach (var v in statusValues.Keys)
			{
				if (_deviceStatusValues.Keys.Contains(v))
				{
					_deviceStatusValues[v] = statusValues[v];
				}
				else
				{
					_deviceStatusValues.Add(v, statusValues[v]);
				}
			}
		}

		#endregion

		/// <summary>
		/// Detaches from view, worker and scheduler events using the stored delegates, then
		/// disposes the worker before the base class.
		/// </summary>
		public override void Dispose()
		{
			View.SaveDataClicked -= View_SaveDataClicked;
			View.GetDataClicked -= View_GetDataClicked;

			if (_saveDataWorker != null)
			{
				_saveDataWorker.ProgressChanged -= progressChangedEventHandler;
				_saveDataWorker.DoWork -= doWorkEventHandler;
				_saveDataWorker.RunWorkerCompleted -= runWorkerCompletedEventHandler;
				_saveDataWorker.Dispose();
			}

			if (_controller != null)
				_controller.RequestDataReady -= _controller_RequestDataReady;

			base.Dispose();
		}
	}
}
