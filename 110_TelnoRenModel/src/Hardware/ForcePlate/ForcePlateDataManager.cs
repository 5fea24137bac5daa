using System;
using System.Collections.Generic;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;

namespace TelnoRen.Model.Hardware.ForcePlate
{
	/// <summary>
	/// Significantly rewritten version of the ForcePlateDataManager
	/// that makes the whole process less convoluted.
	/// </summary>
	public class ForcePlateDataManager : IForcePlateListener
	{
		[Obsolete]
		public SIMass CalibratedPersonWeight { get; set; }

		private readonly SIMass m_DefaultPersonWeight = SIMass.FromKilograms(85.0);
		private readonly List<ILiveForcePlateDataListener> _fpDataListeners = new List<ILiveForcePlateDataListener>();
		private readonly List<FPDataListener> _fpDataTriggerListeners = new List<FPDataListener>();
		private readonly HardwareDataModel _hardwareDataModel;
		private IForcePlateModel _fpModel;
		private readonly WorkModel _workModel;

		public ForcePlateDataManager(HardwareDataModel hardwareDataModel, WorkModel workModel)
		{
			if (hardwareDataModel == null)
			{
				throw new ArgumentNullException("hardwareDataModel");
			}
			if (workModel == null)
			{
				throw new ArgumentNullException("workModel");
			}
			_workModel = workModel;
			_hardwareDataModel = hardwareDataModel;
			CalibratedPersonWeight = m_DefaultPersonWeight;
		}

		/// <summary>
		/// Bind an IForcePlateModel to the ForcePlateDataManager.
		/// </summary>
		/// <param name="fpModel"></param>
		public void Bind(IForcePlateModel fpModel)
		{
			// Unhooks the previous model first so rebinding never delivers each reading twice;
			// passing null just detaches.
			if (_fpModel != null)
			{
				_fpModel.DataReceived -= ForcePlateModelOnDataReceived;
			}
			_fpModel = fpModel;
			if (_fpModel != null)
			{
				_fpModel.DataReceived += ForcePlateModelOnDataReceived;
			}
		}

		private void ForcePlateModelOnDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs )
		{
			OnDataReceived(dataReceivedEventArgs.Data);
		}


		/// <summary>
		/// Adds a force plate data listener. This function checks to see if the data listener
		///  already exists in the listing, if it does, then this method does nothing. If the
		///  listener doesn't exist then it is added.
		/// </summary>
		/// <param name="listener">The listener to be added.</param>
		public void AddDataListener(ILiveForcePlateDataListener listener)
		{
			if (_fpDataListeners.Contains(listener))
			{
				return;
			}
			_fpDataListeners.Add(listener);
		}

		/// <summary>
		/// Removes a force plate data listener. This function checks to see if the data listener
		/// already exists in the listing, if it does, it removes the request. If the
		/// listener doesn't exists then it does nothing.
		/// </summary>
		/// <param name="listener">The listener to be removed.</param>
		public void RemoveDataListener(ILiveForcePlateDataListener listener)
		{
			if (_fpDataListeners.Contains(listener))
			{
				_fpDataListeners.Remove(listener);
			}
		}

		public void SetTimeReachedTrigger(IForcePlateTriggerListener listener, TimeSpan reachedSampleTime)
		{
			// Duplicates are allowed; each registration fires once and is then dropped.
			_fpDataTriggerListeners.Add(new FPDataListener(listener, reachedSampleTime));
		}

		/// <summary>
		/// Responsible for distrubuting incoming ForcePlateData to the main log model and to to
		///  registed live data listeners.
		/// </summary>
		/// <param name="data">Force plate data read from device.</param>
		public void OnDataReceived(IDataVector[] data)
		{
			// An empty or null batch is treated as a caller error rather than ignored.
			if (data == null || data.Length == 0)
			{
				throw new ArgumentException("data");
			}

			// Without an active student the batch is dropped, not stored, and no triggers or live
			// listeners are notified.
			if(_workModel.ActiveStudent == null)
			{
				return;
			}

			var isLinks = _workModel.ActiveStudent.IsLinks;
			// Every sample in this batch is stamped with the same weight, 85 kg unless it has been
			// set otherwise.
			double weight = CalibratedPersonWeight.Kilograms;
			var newData = new ForcePlateData { PersonWeight = weight };
			for (int i = 0; i < data.Length; i++ )
			{
				newData.AddData(i, data[i]);
			}

			_hardwareDataModel.Data.IsLinks = isLinks;
			_hardwareDataModel.Data.ForcePlate.PersonWeight = weight;
			_hardwareDataModel.Data.ForcePlate.AddData(newData);
			_hardwareDataModel.Data.ForcePlate.MostRecentUpdate = newData;

			for (var i = 0; i < _fpDataTriggerListeners.Count; i++)
			{
				var dataListener = _fpDataTriggerListeners[i];
				// The trigger time is checked against the samples of the fifth channel only; fewer
				// than five channels throws here.
				var trigChannel = newData.Channels[4];
				foreach (DataInfo d in newData.GetData(trigChannel))
				{
					// Fires as soon as any sample of this batch reaches the trigger time, so a
					// time already passed fires on the next batch.
					if (d.Time >= dataListener.TriggerTime)
					{
						dataListener.Listener.ForcePlateSampleTimeReached(dataListener.TriggerTime);
						// A struct equal to this one is removed; the index then steps back so the
						// entry that slid into slot i is not skipped, and each listener fires at
						// most once.
						_fpDataTriggerListeners.Remove(dataListener);
						i--;
						break;
					}
				}
			}

			// Readings are stored above in every case; live listeners only receive them once the
			// plate is zeroed. This throws if no model has been bound.
			if (_fpModel.IsZeroSet)
			{
				foreach (ILiveForcePlateDataListener listener in _fpDataListeners)
				{
					listener.ForcePlateDataArrived(newData, isLinks);
				}
			}
		}

		public void OnMeasureStart()
		{
			// Clear out force plate data at start measure...
			_hardwareDataModel.Data.Clear();
		}

		public void OnMeasureStop ()
		{
		}

		private struct FPDataListener
		{
			public readonly IForcePlateTriggerListener Listener;
			public readonly TimeSpan TriggerTime;

			public FPDataListener(IForcePlateTriggerListener listener, TimeSpan triggerTime)
			{
				Listener = listener;
				TriggerTime = triggerTime;
			}
		}
	}
}
