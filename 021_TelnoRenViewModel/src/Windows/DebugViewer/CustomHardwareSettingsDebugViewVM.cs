/*
 * Backs a debug view that lists connected force plates and pressure pads, tracks one selected
 * device of each kind, and shows and edits that device's stored hardware settings along with some
 * global debug settings. The two device lists are mirrored from the device models into read-only
 * collections on the UI scheduler. For each kind, the latest device in the list is combined with a
 * selection subject; that pipeline picks a default selection and pushes the selected device's
 * stored values into one BehaviorSubject per setting, whose streams feed the bound properties.
 * Setters go the other way: they look up the device's settings entry by identifier, write the
 * value, save the hardware settings and push the value into the same subject. Dispose ends the
 * subscriptions collected during construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
	public class CustomHardwareSettingsDebugViewVM : ReactiveObject, ICustomHardwareSettingsDebugViewVM, IDisposable
	{
		private readonly HardwareSettings _hardwareSettings;
		private readonly DebugSettings _debugSettings;
		/// <summary>
		/// Collects subscriptions and property helpers created in the constructor so Dispose can
		/// end them together.
		/// </summary>
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		private readonly ReadOnlyObservableCollection<IForcePlateDevice> _forcePlates;
		private readonly ReadOnlyObservableCollection<IPressurePadDevice> _pressurePlates;
		/// <summary>
		/// Holds the user's device choice. Null means nothing is chosen, and the selection pipeline
		/// then substitutes the latest device from the list.
		/// </summary>
		private readonly BehaviorSubject<IForcePlateDevice> _selectedForcePlateSubject;
		private readonly BehaviorSubject<IPressurePadDevice> _selectedPressurePlateSubject;
		/// <summary>
		/// These start true, so IsAnyForcePlateSelected and IsAnyPressurePlateSelected report true
		/// until a setter first assigns a selection.
		/// </summary>
		private readonly BehaviorSubject<bool> _isAnyForcePlateSelectedSubject;
		private readonly BehaviorSubject<bool> _isAnyPressurePlateSelectedSubject;

		private readonly ObservableAsPropertyHelper<IForcePlateDevice> _selectedForcePlateProp;
		private readonly ObservableAsPropertyHelper<IPressurePadDevice> _selectedPressurePlateProp;
		private readonly ObservableAsPropertyHelper<int> _constantDelayMillisecondsToSubtract;
		/// <summary>
		/// Each setting subject starts at -1, which its pipeline drops with Where(s &gt;= 0). A
		/// pushed -1 therefore never reaches the property, and the property keeps its previous
		/// value or its initial 0.
		/// </summary>
		private readonly BehaviorSubject<int> _constantDelayMillisecondsToSubtractSubject;

		private readonly ObservableAsPropertyHelper<bool> _useCustomPressurePadFilter;
		/// <summary>
		/// Carries the bool as an int so it can share the -1 sentinel: -1 unset, 0 false, 1 true.
		/// </summary>
		private readonly BehaviorSubject<int> _useCustomPressurePadFilterSubject;

		private readonly ObservableAsPropertyHelper<double> _t1;
		private readonly BehaviorSubject<double> _t1Subject;

		private readonly ObservableAsPropertyHelper<double> _t2;
		private readonly BehaviorSubject<double> _t2Subject;

		private readonly ObservableAsPropertyHelper<int> _minCount;
		private readonly BehaviorSubject<int> _minCountSubject;

		private readonly ObservableAsPropertyHelper<double> _maxDistanceCentimeters;
		private readonly BehaviorSubject<double> _maxDistanceCentimetersSubject;

		public CustomHardwareSettingsDebugViewVM(HardwareSettings hardwareSettings, DebugSettings debugSettings, IForcePlateDevicesModel forcePlateDevicesModel, IPressurePadDevicesModel pressurePadDevicesModel)
		{
			_hardwareSettings = hardwareSettings;
			_debugSettings = debugSettings;

			_selectedForcePlateSubject = new BehaviorSubject<IForcePlateDevice>(null);
			_selectedPressurePlateSubject = new BehaviorSubject<IPressurePadDevice>(null);
			_isAnyForcePlateSelectedSubject = new BehaviorSubject<bool>(true);
			_isAnyPressurePlateSelectedSubject = new BehaviorSubject<bool>(true);

			// The helper returned by ToProperty is kept only in _disposables; it raises the change
			// notification for IsAnyForcePlateSelected, whose getter reads the subject's Value
			// directly. Each Catch in this constructor logs and swaps the failed stream for an
			// empty one, which completes it, so the affected property keeps its last value and
			// stops updating.
			_disposables.Add(_isAnyForcePlateSelectedSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when determining if there are any force plates at all");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, vm => vm.IsAnyForcePlateSelected));
			_disposables.Add(_isAnyPressurePlateSelectedSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when determining if there are any pressure plates at all");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, vm => vm.IsAnyPressurePlateSelected));

			// The device items belong to the shared device models and are not disposed here.
			var forcePlateDeviceChanges = forcePlateDevicesModel.Devices
				.Connect()
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the force plate device model");
					return Observable.Empty<IChangeSet<IForcePlateDevice>>();
				});

			// Bind applies each change set to _forcePlates, the read-only collection exposed as
			// ForcePlates, and does so on the UI scheduler.
			_disposables.Add(forcePlateDeviceChanges
				.WhereNotNull()
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Bind(out _forcePlates)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on force plate device changes");
					return Observable.Empty<IChangeSet<IForcePlateDevice>>();
				})
				.Subscribe());

			// Same mirroring as for force plates, into _pressurePlates.
			var pressurePlateDeviceChanges = pressurePadDevicesModel.Devices
				.Connect()
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the pressure plate device model");
					return Observable.Empty<IChangeSet<IPressurePadDevice>>();
				});

			_disposables.Add(pressurePlateDeviceChanges
				.WhereNotNull()
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Bind(out _pressurePlates)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on pressure plate device changes");
					return Observable.Empty<IChangeSet<IPressurePadDevice>>();
				})
				.Subscribe());

			_selectedForcePlateProp = ObservableAsPropertyHelper<IForcePlateDevice>.Default();
			_selectedPressurePlateProp = ObservableAsPropertyHelper<IPressurePadDevice>.Default();

			_constantDelayMillisecondsToSubtractSubject = new BehaviorSubject<int>(-1);
			_useCustomPressurePadFilterSubject = new BehaviorSubject<int>(-1);
			_t1Subject = new BehaviorSubject<double>(-1);
			_t2Subject = new BehaviorSubject<double>(-1);
			_minCountSubject = new BehaviorSubject<int>(-1);
			_maxDistanceCentimetersSubject = new BehaviorSubject<double>(-1);

			// The third ToProperty argument, 0, is what the property reads until a non-negative
			// delay arrives.
			_constantDelayMillisecondsToSubtract = _constantDelayMillisecondsToSubtractSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'constant delay' setting");
					return Observable.Empty<int>();
				})
				.Where(s => s >= 0)
				.ToProperty(this, f => f.ConstantDelayMillisecondsToSubtract, 0);

			_disposables.Add(_constantDelayMillisecondsToSubtractSubject);

			// No initial value is given here, so the property reads false until a 0 or 1 arrives;
			// Select maps 1 to true and 0 to false.
			_useCustomPressurePadFilter = _useCustomPressurePadFilterSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'Use custom pressure plate filter' setting ");
					return Observable.Empty<int>();
				})
				.Where(s => s >= 0)
				.Select(a => a == 1)
				.ToProperty(this, f => f.UseCustomPressurePadFilter);

			_disposables.Add(_useCustomPressurePadFilter);

			_t1 = _t1Subject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'T1' setting ");
					return Observable.Empty<double>();
				})
				.Where(s => s >= 0)
				.ToProperty(this, f => f.T1, 0);

			_disposables.Add(_t1);

			_t2 = _t2Subject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'T2' setting ");
					return Observable.Empty<double>();
				})
				.Where(s => s >= 0)
				.ToProperty(this, f => f.T2, 0);

			_disposables.Add(_t2);

			_minCount = _minCountSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'MinCount' setting ");
					return Observable.Empty<int>();
				})
				.Where(s => s >= 0)
				.ToProperty(this, f => f.MinCount, 0);

			_disposables.Add(_minCount);

			_maxDistanceCentimeters = _maxDistanceCentimetersSubject
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on the 'Max distance centimeters' setting ");
					return Observable.Empty<double>();
				})
				.Where(s => s >= 0)
				.ToProperty(this, f => f.MaxDistanceCentimeters, 0);

			_disposables.Add(_maxDistanceCentimeters);

			// The latest device of the list, re-read on every list change, paired with the
			// selection. While nothing is selected, the current device is pushed back into the
			// selection subject. DistinctUntilChanged then lets that device through, so it becomes
			// the selection. With no devices nothing is emitted and the property stays null until
			// a device connects.
			_selectedForcePlateProp = forcePlateDevicesModel.Devices.Connect()
				.Select(_ => forcePlateDevicesModel.Devices.Items.LastOrDefault())
				.Where(d => d != null)
				.CombineLatest(_selectedForcePlateSubject.DistinctUntilChanged(), (m, l) =>
				{
					// Pushing m re-enters this selector synchronously through the selection
					// subject: the nested call gets l = m, reads that device's settings and sends
					// its real delay. The -1 sent afterwards is dropped by the delay pipeline's
					// filter, so the delay just read stays shown.
					if (l == null)
					{
						_selectedForcePlateSubject.OnNext(m);
						_constantDelayMillisecondsToSubtractSubject.OnNext(-1);
						return m;
					}

					// With a selection in place, each list change re-runs this branch with the
					// same l, so the selection is kept and its stored delay is read again.
					ForcePlateDeviceSettings deviceSettings;
					try
					{
						deviceSettings = GetForcePlateDeviceSettings(l);
					}
					catch (NotFoundException e)
					{
						// A missing or duplicated settings entry is logged, the device stays
						// selected and the delay property keeps its previous value.
						Log.VM.Error(e, $"Error when reading the settings of the selected force plate");
						return l;
					}
					// TotalMilliseconds is a double, and Convert.ToInt32 rounds it to the nearest
					// whole number with ties to even: 12.5 ms becomes 12 and 13.5 ms becomes 14.
					var delay = Convert.ToInt32(deviceSettings.ConstantDelayToSubtract.TotalMilliseconds);
					_constantDelayMillisecondsToSubtractSubject.OnNext(delay);
					return l;
				})
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on selected force plate");
					return Observable.Empty<IForcePlateDevice>();
				})
				.ToProperty(this, f => f.SelectedForcePlate, null);

			_disposables.Add(_selectedForcePlateProp);

			// Same pairing as for force plates. Here the selected device's settings fill the five
			// pressure pad filter subjects.
			_selectedPressurePlateProp = pressurePadDevicesModel.Devices.Connect()
				.Select(_ => pressurePadDevicesModel.Devices.Items.LastOrDefault())
				.Where(d => d != null)
				.CombineLatest(_selectedPressurePlateSubject.DistinctUntilChanged(), (m, l) =>
				{
					// As with force plates, pushing m re-enters this selector with l = m, which
					// pushes the stored filter values. The -1 values sent afterwards are filtered
					// out and leave those values in place.
					if (l == null)
					{
						_selectedPressurePlateSubject.OnNext(m);
						_useCustomPressurePadFilterSubject.OnNext(-1);
						_t1Subject.OnNext(-1);
						_t2Subject.OnNext(-1);
						_minCountSubject.OnNext(-1);
						_maxDistanceCentimetersSubject.OnNext(-1);
						return m;
					}

					PressurePadDeviceSettings deviceSettings;
					try
					{
						deviceSettings = GetPressurePlateDeviceSettings(l);
					}
					catch (NotFoundException e)
					{
						Log.VM.Error(e, $"Error when reading the settings of the selected pressure plate");
						return l;
					}
					// Convert.ToInt32 turns the stored bool into 1 or 0 for the int subject.
					_useCustomPressurePadFilterSubject.OnNext(Convert.ToInt32(deviceSettings.UseCustomFilterSettings));
					_t1Subject.OnNext(deviceSettings.AreaNoiseFilter2D.T1);
					_t2Subject.OnNext(deviceSettings.AreaNoiseFilter2D.T2);
					_minCountSubject.OnNext(deviceSettings.AreaNoiseFilter2D.MinAboveThresholdCount);
					// AreaSizeMeters is converted to centimetres for the MaxDistanceCentimeters
					// property.
					_maxDistanceCentimetersSubject.OnNext(deviceSettings.AreaNoiseFilter2D.AreaSizeMeters * 100.0);

					return l;
				})
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when listening on selected pressure plate");
					return Observable.Empty<IPressurePadDevice>();
				})
				.ToProperty(this, f => f.SelectedPressurePlate, null);

			_disposables.Add(_selectedPressurePlateProp);
		}

		public ReadOnlyObservableCollection<IForcePlateDevice> ForcePlates => _forcePlates;

		public ReadOnlyObservableCollection<IPressurePadDevice> PressurePlates => _pressurePlates;

		public IForcePlateDevice SelectedForcePlate
		{
			get => _selectedForcePlateProp.Value;
			// Setting null makes IsAnyForcePlateSelected false. Once a device has been listed, the
			// pipeline then substitutes the latest device, so SelectedForcePlate reads that device
			// rather than null.
			set
			{
				// This -1 is dropped by the delay pipeline's filter, so the previous delay stays
				// shown until the pipeline pushes the newly selected device's value.
				_constantDelayMillisecondsToSubtractSubject.OnNext(-1);
				_selectedForcePlateSubject.OnNext(value);
				_isAnyForcePlateSelectedSubject.OnNext(value != null);
			}
		}


		public IPressurePadDevice SelectedPressurePlate
		{
			get => _selectedPressurePlateProp.Value;
			set
			{
				// No -1 reset is sent here; the selection pipeline pushes the new device's filter
				// values directly.
				_selectedPressurePlateSubject.OnNext(value);
				_isAnyPressurePlateSelectedSubject.OnNext(value != null);
			}
		}

		public bool IsAnyForcePlateSelected => _isAnyForcePlateSelectedSubject.Value;

		public bool IsAnyPressurePlateSelected => _isAnyPressurePlateSelectedSubject.Value;

		public int ConstantDelayMillisecondsToSubtract
		{
			get => _constantDelayMillisecondsToSubtract.Value;
			set
			{
				// Throws NotFoundException when nothing is selected or when the identifier does
				// not match exactly one settings entry. The exception reaches the caller, and
				// nothing is saved.
				var forcePlateDeviceSettings = GetForcePlateDeviceSettings(SelectedForcePlate);
				forcePlateDeviceSettings.ConstantDelayToSubtract = TimeSpan.FromMilliseconds(value);
				_hardwareSettings.Save();
				// A negative value is still stored and saved, but the pipeline's filter drops it,
				// so the getter keeps showing the previous value.
				_constantDelayMillisecondsToSubtractSubject.OnNext(value);
				this.RaisePropertyChanged(nameof(ConstantDelayMillisecondsToSubtract));
			}
		}

		public int T1
		{
			// T1 is stored as a double and rounded for display by Convert.ToInt32 with ties to
			// even: 2.5 reads as 2 and 3.5 as 4.
			get => Convert.ToInt32(_t1.Value);
			set 
			{
				// Uses the same lookup, save and push order as
				// ConstantDelayMillisecondsToSubtract; T2, MinCount, MaxDistanceCentimeters and
				// UseCustomPressurePadFilter follow it too.
				var pressurePadDeviceSettings = GetPressurePlateDeviceSettings(SelectedPressurePlate);
				pressurePadDeviceSettings.AreaNoiseFilter2D.T1 = value;
				_hardwareSettings.Save();
				_t1Subject.OnNext(value);
				this.RaisePropertyChanged(nameof(T1));
			}
		}
		
		public int T2
		{
			get => Convert.ToInt32(_t2.Value);
			set 
			{
				var pressurePadDeviceSettings = GetPressurePlateDeviceSettings(SelectedPressurePlate);
				pressurePadDeviceSettings.AreaNoiseFilter2D.T2 = value;
				_hardwareSettings.Save();
				_t2Subject.OnNext(value);
				this.RaisePropertyChanged(nameof(T2));
			}
		}
		
		public int MaxDistanceCentimeters
		{
			// Reads AreaSizeMeters in centimetres rounded to a whole number, using the same
			// rounding as T1.
			get => Convert.ToInt32(_maxDistanceCentimeters.Value);
			set
			{
				var pressurePadDeviceSettings = GetPressurePlateDeviceSettings(SelectedPressurePlate);
				// Dividing by 100.0 keeps the result fractional: 7 cm is stored as 0.07 m, which
				// the getter reads back as 7.
				pressurePadDeviceSettings.AreaNoiseFilter2D.AreaSizeMeters = value / 100.0;
				_hardwareSettings.Save();
				// The subject receives centimetres, matching what the selection pipeline pushes
				// after converting from metres.
				_maxDistanceCentimetersSubject.OnNext(value);
				this.RaisePropertyChanged(nameof(MaxDistanceCentimeters));
			}
		}
		
		public int MinCount
		{
			get => _minCount.Value;
			set 
			{
				var pressurePadDeviceSettings = GetPressurePlateDeviceSettings(SelectedPressurePlate);
				pressurePadDeviceSettings.AreaNoiseFilter2D.MinAboveThresholdCount = value;
				_hardwareSettings.Save();
				_minCountSubject.OnNext(value);
				this.RaisePropertyChanged(nameof(MinCount));
			}
		}
		
		public bool UseCustomPressurePadFilter
		{
			get => _useCustomPressurePadFilter.Value;
			set 
			{
				var pressurePadDeviceSettings = GetPressurePlateDeviceSettings(SelectedPressurePlate);
				pressurePadDeviceSettings.UseCustomFilterSettings = value;
				_hardwareSettings.Save();
				// Pushed as 1 or 0 to fit the int subject and its -1 sentinel.
				_useCustomPressurePadFilterSubject.OnNext(Convert.ToInt32(value));
				this.RaisePropertyChanged(nameof(UseCustomPressurePadFilter));
			}
		}

		/// <summary>
		/// This and the remaining properties read and write the debug settings directly, with no
		/// device lookup, and each set saves the debug settings at once.
		/// </summary>
		public bool UseLiveCustomPressurePadFilter
		{
			get => _debugSettings.UseLiveCustomPressurePadFilter;
			set
			{
				_debugSettings.UseLiveCustomPressurePadFilter = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(UseLiveCustomPressurePadFilter));
			}
		}

		public bool UsePlaybackCustomPressurePadFilter
		{
			get => _debugSettings.UseCustomPressurePadFilterForPlayback;
			set
			{
				_debugSettings.UseCustomPressurePadFilterForPlayback = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(UsePlaybackCustomPressurePadFilter));
			}
		}

		public double LeftPadCenterMultiplier
		{
			get => _debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadCenterMultiplier;
			set
			{
				_debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadCenterMultiplier = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(LeftPadCenterMultiplier));
			}
		}

		public double LeftPadEdgeMultiplier
		{
			get => _debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadEdgeMultiplier;
			set
			{
				_debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadEdgeMultiplier = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(LeftPadEdgeMultiplier));
			}
		}

		public double RightPadCenterMultiplier
		{
			get => _debugSettings.PressurePadMultiplierSettings.RightPadCenterMultiplier;
			set
			{
				_debugSettings.PressurePadMultiplierSettings.RightPadCenterMultiplier = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(RightPadCenterMultiplier));
			}
		}

		public double RightPadEdgeMultiplier
		{
			get => _debugSettings.PressurePadMultiplierSettings.RightPadEdgeMultiplier;
			set
			{
				_debugSettings.PressurePadMultiplierSettings.RightPadEdgeMultiplier = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(RightPadEdgeMultiplier));
			}
		}

		public bool UsePressurePadMultipliers
		{
			get => _debugSettings.PressurePadMultiplierSettings.UsePressurePadMultipliers;
			set 
			{
				_debugSettings.PressurePadMultiplierSettings.UsePressurePadMultipliers = value;
				_debugSettings.Save();
				this.RaisePropertyChanged(nameof(UsePressurePadMultipliers));
			}
		}

		/// <summary>
		/// Ends the subscriptions and property helpers collected in _disposables.
		/// </summary>
		public void Dispose()
		{
			_disposables.Dispose();
		}

		private ForcePlateDeviceSettings GetForcePlateDeviceSettings(IForcePlateDevice forcePlateDevice)
		{
			if (forcePlateDevice == null)
			{
				throw new NotFoundException($"Cannot get settings for selected force plate since no force plate is selected");
			}

			// Settings entries are matched by comparing their Id with the string form of the
			// device identifier returned by ToStringId.
			var fpSettings = _hardwareSettings.ForcePlates.Where(f => f.Id.Equals(forcePlateDevice.Identifier.ToStringId())).ToList();

			// Zero matches and several matches are both treated as not found, so each device needs
			// exactly one settings entry.
			if (!fpSettings.Any() || fpSettings.Count > 1)
			{
				throw new NotFoundException($"Cannot get settings for selected force plate since the number of settings instances for force plate ID {SelectedForcePlate?.Identifier} is {fpSettings.Count} and not 1 as expected");
			}

			return fpSettings.First();
		}
		
		private PressurePadDeviceSettings GetPressurePlateDeviceSettings(IPressurePadDevice pressurePadDevice)
		{
			if (pressurePadDevice == null)
			{
				throw new NotFoundException($"Cannot get settings for selected pressure plate since no pressure plate is selected");
			}

			// Same lookup, against the pressure pad entries.
			var ppSettings = _hardwareSettings.PressurePads.Where(f => f.Id.Equals(pressurePadDevice.Identifier.ToStringId())).ToList();

			if (!ppSettings.Any() || ppSettings.Count > 1)
			{
				throw new NotFoundException($"Cannot get settings for selected pressure plate since the number of settings instances for pressure plate ID {SelectedPressurePlate?.Identifier} is {ppSettings.Count} and not 1 as expected");
			}

			return ppSettings.First();
		}
	}
}
