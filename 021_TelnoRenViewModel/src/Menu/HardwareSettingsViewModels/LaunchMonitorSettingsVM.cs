/*
 * Presents the launch monitor part of the hardware settings: one list entry per LaunchMonitorType
 * except None, plus enable, trigger, delay and warning state. The enable and trigger flags read
 * and write the shared HardwareSettings directly and save it. The bound ILaunchMonitorModel is
 * kept in step through its events and its observed IsConnected and IsEnabled values. Licensing
 * streams decide which entries are visible, which logo shows and whether the options appear, and
 * losing the options or the add-on turns the monitor off. Changing the selected entry pushes the
 * type into the device model, rechecks connectivity and sets up warning and license watchers for
 * that type.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor.ForesightGCQuad;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using ReactiveUI;
using TelnoRen.Common;
using TelnoRen.Licensing.Core.VelsaNoLicense;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using LaunchMonitorSettingsEntryVM = TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LaunchMonitorSettingsEntryVM;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
	public class LaunchMonitorSettingsVM : ReactiveObject, ILaunchMonitorSettingsVM
	{
		#region Fields

		private readonly IConnectivityModel _connectivityModel;
		private readonly ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> _launchMonitorsList;
		private readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorOptions;
		private readonly HardwareSettings _settings;
		/// <summary>
		/// Holds the entries in enum order; the read-only list the view binds to is a live
		/// projection of it, created in the constructor.
		/// </summary>
		private readonly SourceList<ILaunchMonitorSettingsEntryVM> _launchMonitorsSource = new SourceList<ILaunchMonitorSettingsEntryVM>();
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		private bool _canEnableLaunchMonitor;
		private ILaunchMonitorModel _deviceModel;
		/// <summary>
		/// Subscriptions to the current device model's IsConnected and IsEnabled, replaced whenever
		/// DeviceModel is assigned.
		/// </summary>
		private CompositeDisposable _deviceModelSubscriptions;
		private bool _isDisposed;

		private bool _licenseLaunchMonitorEnabled;

		private bool _showGaldaRioLogo;
		private bool _showBriteTixLogo;
		private bool _showWarning;
		/// <summary>
		/// _typeSub is replaced on every SetLaunchMonitorType call, _isLicensedSub only when the
		/// type is SkyTrak.
		/// </summary>
		private IDisposable _typeSub;
		private IDisposable _isLicensedSub;
		private string _warning;
		private ILaunchMonitorSettingsEntryVM _selectedLaunchMonitor;

		#endregion

		#region Constructors

		public LaunchMonitorSettingsVM(
			HardwareSettings settings,
			ILaunchMonitorModel launchMonitorModel,
			IConnectivityModel connectivityModel,
			ILicensedProductModel productModel)
		{
			if (launchMonitorModel == null) throw new ArgumentNullException(nameof(launchMonitorModel));
			if (productModel == null) throw new ArgumentNullException(nameof(productModel));

			_connectivityModel = connectivityModel ?? throw new ArgumentNullException(nameof(connectivityModel));
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));

			IsLaunchMonitorEnabled = settings.LaunchMonitor.IsEnabled;
			settings.LaunchMonitor.SettingsChanged += LaunchMonitor_SettingsChanged;

			// For example, with enum values None, A and B, the list gets entries for A and B only,
			// so a device of type None leaves no entry selected.
			var launchMonitorList = EnumExtensions.GetValues<LaunchMonitorType>().Where(v => v != LaunchMonitorType.None);
			foreach (var type in launchMonitorList)
			{
				_launchMonitorsSource.Add(new LaunchMonitorSettingsEntryVM(type));
			}

			_subscriptions.Add(
				_launchMonitorsSource.Connect()
					.Bind(out _launchMonitorsList)
					.Subscribe());

			// Assigning through the property hooks the model's events, selects the matching entry
			// (which pushes the type back through SetLaunchMonitorType) and starts the IsConnected
			// and IsEnabled subscriptions, so the entries must already exist here.
			DeviceModel = launchMonitorModel;

			_subscriptions.Add(productModel.Branding.Subscribe(OnBrandingChanged));

			// Each add-on update sets the license flag; with launch monitor support it re-binds
			// the current device model, and without it it turns the monitor off.
			_subscriptions.Add(productModel.Addons.Subscribe(OnAddonsChanged));

			// The options show only when the product flags include BriteTixKit and the sport is
			// Golf. If that stream fails, the error is logged and the property holds its last
			// value.
			_showLaunchMonitorOptions =
				productModel.Product.CombineLatest(productModel.Sport,
						(product, sport) => product.HasFlag(LicenseProducts.BriteTixKit) && sport == MelraLin.ObvaNex.Dto.SportEnum.Golf)
					.Catch<bool, Exception>(e =>
					{
						Log.VM.Error(e, "Error when determining whether to show the launch monitor options or not");
						return Observable.Empty<bool>();
					})
					.ToProperty(this, vm => vm.ShowLaunchMonitorOptions)
					.AddTo(_subscriptions);

			// WhenAnyValue reads the current value on subscribe, so any false value the property
			// holds, including its default before the combined stream emits, turns the monitor off
			// and saves that.
			_subscriptions
				.Add(this.WhenAnyValue(vm => vm.ShowLaunchMonitorOptions)
					.Subscribe(lm =>
					{
						if (!lm)
							IsLaunchMonitorEnabled = false;
					}));
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Raised when the stored settings change elsewhere. The setters return early because the
		/// stored values already match, so the handler raises both flags and updates the device
		/// model itself.
		/// </summary>
		private void LaunchMonitor_SettingsChanged()
		{
			IsLaunchMonitorEnabled = _settings.LaunchMonitor.IsEnabled;
			IsUseAsTriggerChecked = _settings.LaunchMonitor.UseAsTrigger;

			// The stored values already match, so the setters return early; notify and update
			// the device model here.
			this.RaisePropertyChanged(nameof(IsLaunchMonitorEnabled));
			this.RaisePropertyChanged(nameof(IsUseAsTriggerChecked));

			if (DeviceModel != null)
			{
				// Recomputes the per-entry connected flags against the device model after its
				// enabled state changes.
				DeviceModel.IsEnabled = _settings.LaunchMonitor.IsEnabled;

				UpdateConnectivity(DeviceModel);
			}
		}

		#endregion

		#region Properties

		public bool CanEnableLaunchMonitor
		{
			get { return _canEnableLaunchMonitor; }
			set { this.RaiseAndSetIfChanged(ref _canEnableLaunchMonitor, value); }
		}

		public bool IsLaunchMonitorEnabled
		{
			get { return _settings.LaunchMonitor.IsEnabled; }
			set
			{
				if (_settings.LaunchMonitor.IsEnabled == value)
					return;

				// Clearing the trigger first means a disabled monitor is never left marked as the
				// trigger; the trigger setter saves that change on its own.
				if (!value)
					IsUseAsTriggerChecked = false;

				_settings.LaunchMonitor.IsEnabled = value;
				_settings.Save();

				this.RaisePropertyChanged();

				if (DeviceModel != null)
				{
					DeviceModel.IsEnabled = _settings.LaunchMonitor.IsEnabled;

					UpdateConnectivity(DeviceModel);
				}
			}
		}

		public bool IsUseAsTriggerChecked
		{
			get { return _settings.LaunchMonitor.UseAsTrigger; }
			set
			{
				if (IsUseAsTriggerChecked == value)
					return;

				_settings.LaunchMonitor.UseAsTrigger = value;
				_settings.Save();

				this.RaisePropertyChanged();
			}
		}

		public ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> LaunchMonitorsList => _launchMonitorsList;

		public ILaunchMonitorSettingsEntryVM SelectedLaunchMonitor
		{
			get { return _selectedLaunchMonitor; }
			set
			{
				// SetLaunchMonitorType runs on every assignment, even when the same entry is set
				// again; a null entry maps to LaunchMonitorType.None.
				this.RaiseAndSetIfChanged(ref _selectedLaunchMonitor, value);
				SetLaunchMonitorType(value?.Type ?? LaunchMonitorType.None);
			}
		}

		public bool LicenseLaunchMonitorEnabled
		{
			get { return _licenseLaunchMonitorEnabled; }
			set { this.RaiseAndSetIfChanged(ref _licenseLaunchMonitorEnabled, value); }
		}

		public bool ShowGaldaRioLogo
		{
			get { return _showGaldaRioLogo; }
			set { this.RaiseAndSetIfChanged(ref _showGaldaRioLogo, value); }
		}

		public bool ShowBriteTixLogo
		{
			get { return _showBriteTixLogo; }
			private set { this.RaiseAndSetIfChanged(ref _showBriteTixLogo, value); }
		}

		public bool ShowLaunchMonitorOptions => _showLaunchMonitorOptions.Value;

		public bool ShowWarning
		{
			get { return _showWarning; }
			private set { this.RaiseAndSetIfChanged(ref _showWarning, value); }
		}

		public int TriggerDelayMs
		{
			get
			{
				return _settings.LaunchMonitor.TriggerDelayMs;
			}
			// Raises a change notification on every assignment and doesn't call Save itself.
			set
			{
				_settings.LaunchMonitor.TriggerDelayMs = value;
				this.RaisePropertyChanged();
			}
		}

		public string Warning
		{
			get { return _warning; }
			private set
			{
				this.RaiseAndSetIfChanged(ref _warning, value);
				// A null, empty or whitespace warning hides the warning area.
				ShowWarning = !string.IsNullOrWhiteSpace(value);
			}
		}

		private ILaunchMonitorModel DeviceModel
		{
			get { return _deviceModel; }
			set
			{
				// Unhooking the previous model first stops a repeat assignment of the same model,
				// as Bind makes, from adding a second handler or subscription.
				if (_deviceModel != null)
				{
					_deviceModel.DeviceTypeChanged -= ModelDeviceChanged;
					_deviceModel.EnabledDisabled -= DeviceModelOnEnabledDisabled;
					_deviceModelSubscriptions?.Dispose();
					_deviceModelSubscriptions = null;
				}
				_deviceModel = value;
				if (_deviceModel != null)
				{
					_deviceModel.DeviceTypeChanged += ModelDeviceChanged;
					_deviceModel.EnabledDisabled += DeviceModelOnEnabledDisabled;
					// see it the currently selected launch monitor is different from the current one selected.
					SelectedLaunchMonitor = _launchMonitorsSource.Items.FirstOrDefault(v => v.Type == _deviceModel.LaunchMonitorType);

					_deviceModelSubscriptions?.Dispose();
					// WhenAnyValue emits the current value on subscribe, so ModelConnectedChanged
					// and ModelEnabledChanged each run once right here.
					_deviceModelSubscriptions = new CompositeDisposable
					{
						_deviceModel.WhenAnyValue(v => v.IsConnected)
							.Subscribe(ModelConnectedChanged),
						_deviceModel.WhenAnyValue(v => v.IsEnabled)
							.Subscribe(ModelEnabledChanged)
					};
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clean up
		/// </summary>
		public void Dispose()
		{
			// A second call does nothing; the flag is set in finally, so a throw during cleanup
			// still marks the object disposed.
			if (_isDisposed)
				return;

			try
			{
				_launchMonitorsSource.Dispose();
				_subscriptions.Dispose();
				_deviceModelSubscriptions?.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		private void Bind(ILaunchMonitorModel deviceModel)
		{
			// Unbind only resyncs the enabled flag; the reassignment below does the actual unhook
			// and rehook of events and subscriptions.
			if (DeviceModel != null)
			{
				Unbind();
			}

			DeviceModel = deviceModel;

			UpdateModel(deviceModel);
		}

		private void DeviceModelOnEnabledDisabled(ILaunchMonitorModel launchMonitorModel)
		{
			IsLaunchMonitorEnabled = launchMonitorModel.IsEnabled;
		}

		private void ModelConnectedChanged(bool value)
		{
			var model = DeviceModel;
			UpdateModel(model);
		}

		private void ModelDeviceChanged(ILaunchMonitorModel deviceModel)
		{
			Bind(deviceModel);
		}

		private void ModelEnabledChanged(bool value)
		{
			var model = DeviceModel;
			if (model != null)
			{
				// The model's state goes straight into the settings without a Save, so the
				// property setter on the next line finds the values equal and returns without
				// saving or notifying.
				_settings.LaunchMonitor.IsEnabled = model.IsEnabled;
				IsLaunchMonitorEnabled = _settings.LaunchMonitor.IsEnabled;
				UpdateModel(model);
			}
		}

		private void OnAddonsChanged(AddonFunctionality addons)
		{
			LicenseLaunchMonitorEnabled = addons.LaunchMonitorSupport;

			if (!addons.LaunchMonitorSupport)
				IsLaunchMonitorEnabled = false;


			// Bind is called even when DeviceModel is null; then it only reassigns null and
			// resyncs the enabled flag.
			if (addons.LaunchMonitorSupport)
			{
				Bind(DeviceModel);
			}
			else
			{
				Unbind();
			}
		}

		private void OnBrandingChanged(LicenseSoftwareBranding licenseSoftwareBranding)
		{
			switch (licenseSoftwareBranding)
			{
				// A branded license shows that brand's logo and leaves only its own monitor type
				// visible in the list.
				case LicenseSoftwareBranding.GaldaRio:
					UpdateAllowedLaunchMonitors(LaunchMonitorType.GaldaRio);
					ShowBriteTixLogo = false;
					ShowGaldaRioLogo = true;
					break;
				case LicenseSoftwareBranding.BriteTix:
					UpdateAllowedLaunchMonitors(LaunchMonitorType.BriteTix);
					ShowGaldaRioLogo = false;
					ShowBriteTixLogo = true;
					break;
				default:
					// When branding is unknown, every type can be chosen. A GaldaRio or
					// BriteTix brand limits the list to that one vendor.
					UpdateAllowedLaunchMonitors(EnumExtensions.GetValues<LaunchMonitorType>().ToArray());
					ShowGaldaRioLogo = false;
					ShowBriteTixLogo = false;
					break;
			}
		}

		private void SetLaunchMonitorType(LaunchMonitorType type)
		{
			// The model's type is written only when it differs. Example: connected as type A,
			// switching to B; if IsConnected is still true afterwards, the change did not show in
			// the connection state, so connectivity is rechecked explicitly.
			if (DeviceModel != null && DeviceModel.LaunchMonitorType != type)
			{
				var wasConnected = DeviceModel.IsConnected;
				DeviceModel.LaunchMonitorType = type;
				if (DeviceModel.IsConnected == wasConnected)
				{
					_connectivityModel.RecheckConnectivity();
				}
			}

			// Drops the previous device's error subscription so an old device can no longer write
			// Warning.
			_typeSub?.Dispose();

			if (type == LaunchMonitorType.ForeSightGCQuad)
			{
				// On a non-X64 platform the type is still set, but only the warning is shown.
				if (NativeLibLoader.Platform != PlatformTypeEnum.X64)
				{
					Warning = "ForeSight GCQuad is not available when running as 32-bit";
				}
				else
				{
					// If the device object isn't a ForesightGcQuadDevice, no subscription is made
					// and Warning keeps its previous value.
					if (DeviceModel?.Device is ForesightGcQuadDevice fsDevice)
					{
						// If the device is already disposed, no subscription is made and Warning
						// keeps its previous value.
						try
						{
							_typeSub = new CompositeDisposable
							{
								fsDevice.Error.Subscribe(v =>
								{
									Warning = v;
								})
							};
						}
						catch (ObjectDisposedException)
						{
						}
					}
				}
			}
			else
			{
				// Every type other than ForeSightGCQuad clears the warning.
				Warning = null;
			}

			if (type == LaunchMonitorType.SkyTrak)
			{
				_isLicensedSub?.Dispose();
				var device = DeviceModel?.Device as MelraLin.Collect.LaunchMonitor.SkyTrak.SkyTrakDevice;
				if (device != null)
				{
					_isLicensedSub = new CompositeDisposable
					{
						device.IsLicensed.Subscribe(v =>
						{
							// A true value needs no action; only a report of no valid license
							// shows the dialog and turns the monitor off.
							if (v)
								return;

							var message = new TelnoRenDialogMessage("Error",
								"Your SkyTrak unit does not have a valid GIP/PIP subscription. In order to use the TelnoRen software together with your SkyTrak unit, you must purchase a GIP/PIP subscription at skytrakgolf.com",
								System.Windows.MessageBoxButton.OK, TelnoRenDialogsEnum.AlreadyLicensed);

							Messenger.Default.Send(message);

							// force into off state
							IsLaunchMonitorEnabled = false;

							// The stored license flag is cleared and saved only when it is
							// currently true, which avoids a save on each repeated false value.
							if (!_settings.LaunchMonitor.IsSkyTrakLicensed)
								return;

							_settings.LaunchMonitor.IsSkyTrakLicensed = false;
							_settings.Save();
						})
					};
				}
			}
		}

		private void Unbind()
		{
			UpdateModel(null);
		}

		private void UpdateAllowedLaunchMonitors(params LaunchMonitorType[] selectableTypes)
		{
			foreach (var item in _launchMonitorsSource.Items)
			{
				// For example, GaldaRio branding passes only LaunchMonitorType.GaldaRio, so every
				// other entry is both unselectable and hidden; the current selection is not
				// changed.
				var selectable = selectableTypes.Contains(item.Type);
				item.IsSelectable = selectable;
				item.IsVisible = selectable; // this is bound to the XAML for the combobox so we can hide items based on license
			}
		}

		private void UpdateConnectivity(ILaunchMonitorModel deviceModel)
		{
			// At most one entry ends up connected: the one matching the model's type, and only
			// while the model is connected; when it is disconnected, every entry is false.
			foreach (var item in _launchMonitorsSource.Items)
				item.IsConnected = deviceModel.IsConnected && item.Type == deviceModel.LaunchMonitorType;
		}

		private void UpdateModel(ILaunchMonitorModel deviceModel)
		{
			// Resyncs the enabled flag from the stored settings; with a null model, as Unbind
			// passes, this is the only step taken.
			IsLaunchMonitorEnabled = _settings.LaunchMonitor.IsEnabled;

			if (deviceModel != null)
			{
				var type = deviceModel.LaunchMonitorType;
				SetLaunchMonitorType(type);
			}

			if (deviceModel != null)
				UpdateConnectivity(deviceModel);
		}

		#endregion
	}
}
