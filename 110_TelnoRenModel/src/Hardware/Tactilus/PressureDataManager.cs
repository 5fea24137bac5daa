/*
 * Takes raw pressure-pad samples from a bound device model and stores them in the hardware data
 * model. It rotates the samples 180 degrees when the plate layout and the player's handedness
 * require it. It filters the last sample of each batch and derives a current stance and a
 * longer-lived base stance from it. Registered listeners receive each processed frame, stance and
 * base-stance change, always under a lock on the listener list. Bind hooks up the device model
 * events and rebinding unhooks the previous model first; device state changes are passed on
 * through DeviceStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.Devices.PressurePad;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Model.DataComputation.Stance;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.State;
using TelnoRen.Utilities.Extensions.EnumerableExtensions;

namespace TelnoRen.Model.Hardware.Tactilus
{
	public class PressureDataManager : IDisposable
	{
		#region Public Events

		public event Action<PPDeviceState> DeviceStateChanged;

		#endregion

		#region Private Fields And Properties

		/// <summary>
		/// A base stance that no valid stance replaces is dropped once a new frame is more than
		/// this long after the base stance's frame.
		/// </summary>
		private readonly TimeSpan _stanceHistoryTimeout = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// Every read and write of this list, including the notify loops, locks on the list itself.
		/// </summary>
		private readonly List<ILivePressurePadDataListener> _dataListeners = new List<ILivePressurePadDataListener>();
		private IPressurePadDevice _pressurePadDevice;
		private IPressurePadModel _deviceModel;
		private readonly WorkModel _workModel;
		private readonly HardwareSettings _hardwareSettings;
		private readonly HardwareDataModel _hwModel;
		private readonly PressureDataProcessor _processor;

		#endregion Private Fields And Properties

		#region Constructor(s)

		public PressureDataManager( HardwareDataModel hwModel,
									WorkModel workModel,
			                        HardwareSettings hardwareSettings)
		{
			_workModel = workModel;
			_hardwareSettings = hardwareSettings;
			_hwModel = hwModel;
			var motionPlateVersion = SettingsModel.Instance.Hardware.MotionPlateVersion;

			// The filter type always comes from the motion plate version; custom settings below
			// replace only the parameters for that type, never the type.
			MotionPlateVersion version = MotionPlateSpecifications.GetFromVersionNumber(motionPlateVersion);
			PressurePadSettings pressurePadSettings = SettingsModel.Instance.Hardware.PressurePad;
			int filterType;
			double[] filterParameters;
			version.PressurePad.GetDefaultFilterSettings(out filterType, out filterParameters);
			var type = (PressureDataFilterType)filterType;

			if ( pressurePadSettings.UseCustomFilterSettings )
				filterParameters = pressurePadSettings.GetCustomFilterSettings(type);

			_processor = new PressureDataProcessor(type, filterParameters, version.PressurePad.CellSpacing);
		}

		#endregion Constructor(s)		

		#region Public Methods

		/// <summary>
		/// Duplicate registrations are ignored. A new listener is brought up to date at once with
		/// the current base stance, frame and stance, but only when there is an active student,
		/// because the handedness flag comes from it.
		/// </summary>
		public void AddDataListener(ILivePressurePadDataListener listener)
		{
			lock ( _dataListeners )
			{
				if ( _dataListeners.Contains(listener) )
					return;

				_dataListeners.Add(listener);

				if ( _workModel.ActiveStudent != null )
				{
					var isLinks = _workModel.ActiveStudent.IsLinks;

					if ( _currentBaseStance != null )
						listener.OnBaseStanceChanged(_currentBaseStance, isLinks);

					if ( _currentStance != null )
					{
						listener.OnPressureDataFrameReceived(_currentStance.Frame, isLinks);
						listener.OnStanceSampleReceived(_currentStance, isLinks);
					}
				}
			}
		}
		/// <summary>
		/// Returns false when the listener was not registered.
		/// </summary>
		public bool RemoveDataListener(ILivePressurePadDataListener listener)
		{
			lock (_dataListeners)
			{
				return _dataListeners.Remove(listener);
			}
		}

		#endregion PublicMethods

		#region Private Properties

		/// <summary>
		/// With no active student the player counts as right-handed.
		/// </summary>
		private bool IsCurrentUserLeftHanded => _workModel.ActiveStudent != null && _workModel.ActiveStudent.IsLinks;

		#region Base Stance

		public IStanceInfo CurrentBaseStance
		{
			get { return _currentBaseStance; }
			private set
			{
				// IStanceInfo is an interface, so this compares references: assigning the same
				// instance again sends no notification.
				if ( _currentBaseStance == value )
					return;

				_currentBaseStance = value;
				NotifyBaseStanceChanged(_currentBaseStance);
			}
		}
		IStanceInfo _currentBaseStance;
		
		void NotifyBaseStanceChanged(IStanceInfo baseStance)
		{
			lock ( _dataListeners )
			{
				foreach ( var listener in _dataListeners )
				{
					listener.OnBaseStanceChanged(baseStance, IsCurrentUserLeftHanded);
				}
			}
		}

		#endregion Base Stance

		#region Latest Stance

		public IStanceInfo CurrentStance
		{
			get { return _currentStance; }
			private set 
			{
				if ( _currentStance == value )
					return;

				_currentStance = value;
				NotifyStanceChanged(_currentStance);
			}
		}
		IStanceInfo _currentStance;

		void NotifyStanceChanged(IStanceInfo currentStance)
		{
			lock (_dataListeners)
			{
				foreach (var listener in _dataListeners)
				{
					listener.OnStanceSampleReceived(currentStance, IsCurrentUserLeftHanded);
				}
			}
		}

		#endregion Latest Stance

		#endregion Private Properties
		
		#region Private Method

		/// <summary>
		/// Detaches the previous model's handlers before attaching new ones, so events are never
		/// handled twice. Passing null also releases the current device.
		/// </summary>
		public void Bind(IPressurePadModel deviceModel)
		{
			if ( _deviceModel != null )
			{
				_deviceModel.PressurePadDeviceChanged -= OnPressurePadDeviceChanged;
				_deviceModel.DataReceived -= OnDataReceived;
				_deviceModel.Started -= OnStarted;
			}

			_deviceModel = deviceModel;

		    if ( deviceModel != null )
			{
				deviceModel.PressurePadDeviceChanged += OnPressurePadDeviceChanged;
                deviceModel.DataReceived += OnDataReceived;
			    deviceModel.Started += OnStarted;
                BindDevice(deviceModel.PressurePadDevice);
			}
		    else
            {
                BindDevice(null);
            }
		}

	    /// <summary>
	    /// Clears the stored pressure data when the device model starts, so each run begins empty.
	    /// </summary>
	    private void OnStarted(object sender, EventArgs eventArgs)
	    {
            _hwModel.Data.PressurePad.Clear();
	    }

	    private void OnPressurePadDeviceChanged(object sender, EventArgs eventArgs)
		{
			BindDevice(_deviceModel.PressurePadDevice);
		}

		private void OnDataReceived(object sender, DataReceivedEventArgs2<IPressureSample> args)
		{
			if ( args == null )
				throw new ArgumentNullException("args");

			var samples = args.Data;

			if (samples.IsNullOrEmpty())
				return;

			// Every sample in the batch is stored, but only the last one is filtered and used for
			// stance detection. Rotation happens in place, so both the stored sample and the
			// processed sample are already rotated.
			foreach ( var rawSample in samples )
			{
				RotateInPlaceIfLeftHanded(rawSample);
				_hwModel.Data.PressurePad.AddData(rawSample);
			}			

			var debug = SettingsModel.Instance.Debug;
			// With this debug switch on, the filter parameters are reloaded from settings on every
			// batch.
			if (debug.UseLiveCustomPressurePadFilter)
				_processor.FilterParameters = SettingsModel.Instance.Hardware.PressurePad.AreaNoiseFilter2D.Parameters;

			var tRawSample = samples.Last();
			var processedSample = _processor.Process(tRawSample);

			NotifyPressureDataReceived(processedSample);
			var mpVersion = MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion);
			var baseStance = CurrentBaseStance;
			// The previous stance's accumulated islands are carried into the new one; with no
			// current stance, null is passed.
			var accFpIslands = CurrentStance?.AccumulatedFootprintIslands;
			var newStance = AccumulatedFootPrintMaker.Create(processedSample, mpVersion, accFpIslands);

			IStanceInfo newStanceAsBase = null;

			// A valid stance becomes the base when there is none yet or when either foot has moved
			// at least 1.5 cm. Otherwise the old base is kept until it expires.
			if ( newStance != null && newStance.IsValid )
			{
				newStanceAsBase = newStance;
				if ( baseStance == null || IsNewValidStanceMovedSignificantly(newStanceAsBase, baseStance) )
					baseStance = newStanceAsBase;
			}
			else if ( IsPrevValidStanceExpired(processedSample.TimeStamp) )
			{
				baseStance = null;
			}

			// The current stance is set first, so listeners receive the stance notification before
			// any base-stance notification.
			CurrentStance = newStance;
			CurrentBaseStance = baseStance;
		}

		private void RotateInPlaceIfLeftHanded(IPressureSample rawSample)
		{
			var layout = _hardwareSettings.SensorPlate.Layout;
			// RightHanded and NoPlate never rotate. Flipped rotates only for a left-handed active
			// student. Any other layout throws.
			switch ( layout )
			{
				case SensorPlateLayout.RightHanded:
				case SensorPlateLayout.NoPlate:
					return;

				case SensorPlateLayout.Flipped:
					if ( !IsCurrentUserLeftHanded )
						return;
					break;

				default:
					throw new NotSupportedException("Sensor plate layout not supported: " + layout);
			}

			RotateData180DegreesInPlace(rawSample);
		}

		void NotifyPressureDataReceived(IPressureSample processedSample)
		{
			// Handedness is read once here, before the loop, whereas the stance notifications read
			// it again for each listener.
			bool isLinks = IsCurrentUserLeftHanded;
			lock (_dataListeners)
			{
				foreach (var listener in _dataListeners)
				{
					listener.OnPressureDataFrameReceived(processedSample, isLinks);
				}
			}
		}

		/// <summary>
		/// Either foot alone is enough. For example, a left-foot move of 1.0 cm and a right-foot
		/// move of 2.0 cm gives true.
		/// </summary>
		static bool IsNewValidStanceMovedSignificantly(IStanceInfo newStance, IStanceInfo currentValidStance)
		{
			var leftDistance = newStance.LeftFoot.Analysis.Center - currentValidStance.LeftFoot.Analysis.Center;
			var rightDistance = newStance.RightFoot.Analysis.Center - currentValidStance.RightFoot.Analysis.Center;
			var minDistance = TelnoRen.Common.Units.SIDistance.FromCentimeters(1.5);

			var isValidStance = leftDistance.Distance >= minDistance ||
								rightDistance.Distance >= minDistance;

			return isValidStance;
		}
		
		/// <summary>
		/// No base stance counts as expired. With a base frame at 1.20 s, a new frame at 1.80 s
		/// (600 ms) expires it, while one at 1.70 s (exactly 500 ms) does not, because the
		/// comparison is strict.
		/// </summary>
		bool IsPrevValidStanceExpired(TimeSpan newStanceTime)
		{
			if ( CurrentBaseStance == null )
				return true;

			TimeSpan timeSinceValidStance = newStanceTime - CurrentBaseStance.Frame.TimeStamp;
			return timeSinceValidStance > _stanceHistoryTimeout;
		}

		/// <summary>
		/// Unsubscribes from the old device before subscribing to the new one; null leaves no
		/// device bound.
		/// </summary>
		private void BindDevice(IPressurePadDevice device)
		{
			if ( _pressurePadDevice != null )
			{
				_pressurePadDevice.StateChanged -= OnDeviceStateChanged;
			}

			_pressurePadDevice = device;
			if ( _pressurePadDevice != null )
			{
				_pressurePadDevice.StateChanged += OnDeviceStateChanged;
			}
		}

		void OnDeviceStateChanged(PPDeviceState tEvent)
		{
			DeviceStateChanged?.Invoke(tEvent);
		}

		#endregion PrivateMethods

		#region Calculation Methods

		/// <summary>
		/// Copies first because writing in place would overwrite cells that have not been read yet.
		/// In a 2×3 grid, cell [0,0] moves to [1,2] and cell [1,0] to [0,2]. Rows and Columns set
		/// the loop bounds.
		/// </summary>
		private void RotateData180DegreesInPlace(IPressureSample sample)
		{
			var clone = (int[,])sample.Data.Clone();
			int rows = sample.Rows;
			int cols = sample.Columns;

			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					int dstRow = rows - 1 - i;
					int dstColumn = cols - 1 - j;
					sample.Data[dstRow, dstColumn] = clone[i, j];
				}
			}
		}

		#endregion Calculation Methods

		/// <summary>
		/// Clears only the listeners; the subscriptions made by Bind stay until Bind(null) is
		/// called.
		/// </summary>
		public void Dispose()
		{
			lock ( _dataListeners )
			{
				_dataListeners.Clear();
			}
		}		
    }
}
