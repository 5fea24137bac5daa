/*
 * Builds the reactive lists behind a Halcon camera settings page. Device settings come from the
 * configurator's DeviceConfig stream and open settings from its OpenConfig stream, and keys that
 * start with a lowercase letter are dropped from both. Device settings are held in a SourceList
 * and reach DeviceSettings through a pipeline that filters either by IsEnabled or by the selected
 * visibility level. Changing either choice pushes the predicate again, so every item is
 * re-checked.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Utils.NetFx.Validation;
using MelraLin.Video.Core;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon;
using TelnoRen.ViewModel.Services;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsHalconVM : ReactiveObject, ICameraSettingsEntryHalconConfigVM, IDisposable
    {
        private readonly VideoSourceHalcon _videoSource;

        private string _deviceSettingsCategoriesSelected;
        private string _deviceSettingsVisibilitySelected;
        private readonly HalconConfigurator _configurator;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly SourceList<HalconSettingVM> _deviceSettingsInternal = new SourceList<HalconSettingVM>();
        private ReadOnlyObservableCollection<ISettingOverrideVM> _openSettings;
        private readonly ReadOnlyObservableCollection<ISettingExVM> _deviceSettings;
        /// <summary>
        /// Holds the current predicate for the dynamic filter; pushing a value, even the same
        /// method again, makes DynamicData re-run it over every item.
        /// </summary>
        private readonly BehaviorSubject<Func<HalconSettingVM, bool>> _filter;
        private bool _showOnlyEnabled;

        public CameraConfigSettingsHalconVM(IVideoDevice videoDevice, VideoSourceHalcon videoSource)
        {
            if (videoDevice == null)
            {
                throw new ArgumentNullException(nameof(videoDevice));
            }

            _videoSource = videoSource;

            // Restores the last ShowOnlyEnabled choice, which the property setter stores on the
            // video source's Halcon settings.
            _showOnlyEnabled = _videoSource.SettingsHalcon.ShowOnlyEnabledSettings;

            _filter = new BehaviorSubject<Func<HalconSettingVM, bool>>(Filter);

            // The first filter is re-applied each time a new predicate is pushed into _filter.
            // AutoRefresh re-evaluates both filters when a setting's properties change, so
            // toggling IsEnabled updates the list without a reload. Binding happens on the UI
            // scheduler because the view observes the collection.
            _subscriptions.Add(
                _deviceSettingsInternal.Connect()
                    .AutoRefresh()
                    .Filter(_filter)
                    .Filter(FilterByVisibility)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Transform(v => (ISettingExVM)v)
                    .Bind(out _deviceSettings)
                    .Subscribe());

            // Selects the first level, Beginner, before any device settings are loaded; Filter
            // parses _deviceSettingsCategoriesSelected, so it must hold a name before items reach
            // the pipeline.
            DeviceSettingsVisibilitySelected = DeviceSettingsVisibility.First();

            _configurator = (HalconConfigurator)videoDevice.GetConfig();

            // Maps each open configuration to a change-set stream of its settings; a null
            // configuration maps to an empty stream.
            var s = _configurator.OpenConfig.Select((HalconOpenConfigurator openConfig) =>
            {
                if (openConfig == null)
                {
                    return Observable.Empty<IChangeSet<ISettingOverrideVM>>();
                }
                // Regular and generic open settings get VMs tagged "Open" or "Generic", and Or
                // merges the two streams into one list.
                var openSettings = openConfig.Settings.Connect().Filter((HSettingOpenBase v) => !IsBlacklisted(v.Def)).Transform((HSettingOpenBase v) => HalconSettingOpenVM.Create(videoDevice, v, "Open"));
                var genericOpenSettings =
                    openConfig.SettingsGeneric.Connect().Filter((HSettingOpenBase v) => !IsBlacklisted(v.Def)).Transform((HSettingOpenBase v) => HalconSettingOpenVM.Create(videoDevice, v, "Generic"));

                return openSettings.Or(genericOpenSettings).Transform((HalconSettingOpenVM v) => (ISettingOverrideVM)v);
            });
            // Switch keeps only the latest open configuration's stream subscribed, so an earlier
            // configuration no longer feeds the list.
            _subscriptions.Add(s.Switch().Bind(out _openSettings).Subscribe());

            // Each DeviceConfig value rebuilds the device settings list through
            // UpdateDeviceSettings.
            _subscriptions.Add(
                _configurator.DeviceConfig
                    .Subscribe(Observer.Create<HalconDeviceConfigurator>(UpdateDeviceSettings)));
        }

        public ReadOnlyObservableCollection<ISettingOverrideVM> OpenSettings
        {
            get { return _openSettings; }
            private set { this.RaiseAndSetIfChanged(ref _openSettings, value); }
        }

        public ReadOnlyObservableCollection<ISettingExVM> DeviceSettings
        {
            get
            {
                return _deviceSettings;
            }
        }

        public void Save()
        {
            _configurator.SerializeOpenSettings();
            _configurator.SerializeDeviceSettings();
        }

        public string DeviceSettingsVisibilitySelected
        {
            get { return _deviceSettingsVisibilitySelected; }
            set
            {
                // Filter reads _deviceSettingsCategoriesSelected rather than this property's
                // backing field, so both are written here.
                _deviceSettingsCategoriesSelected = value;
                this.RaiseAndSetIfChanged(ref _deviceSettingsVisibilitySelected, value);
                InvalidateFiltering();
            }
        }

        private void InvalidateFiltering()
        {
            _filter.OnNext(Filter);
        }

        public bool ShowOnlyEnabled
        {
            get { return _showOnlyEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _showOnlyEnabled, value);
                // Stored on the video source so the next VM built for it starts with this value.
                _videoSource.SettingsHalcon.ShowOnlyEnabledSettings = value;
                InvalidateFiltering();
            }
        }

        public void Dispose()
        {
            _filter.Dispose();
            _deviceSettingsInternal.Dispose();
            _subscriptions.Dispose();
        }

        private bool Filter(ISettingExVM obj)
        {
            if (obj is HalconSettingVM settingVm)
            {
                // With ShowOnlyEnabled on, only IsEnabled counts and the visibility level is
                // ignored.
                if (_showOnlyEnabled)
                {
                    return settingVm.IsEnabled;
                }

                // The selected name is parsed back to the enum and compared by underlying value: a
                // setting passes when its Visibility is at most the selected level, so a higher
                // selected level admits more settings.
                var vis = (HSettingVisibility)Enum.Parse(typeof(HSettingVisibility), _deviceSettingsCategoriesSelected);
                return settingVm.Visibility <= vis;
            }

            // Anything that is not a HalconSettingVM is hidden.
            return false;
        }

        private bool FilterByVisibility(ISettingExVM obj)
        {
            // Same test as Filter, but attached as a fixed predicate that DynamicData re-runs only
            // when an item is added or refreshed, not when _filter emits.
            return Filter(obj);
        }

        private void UpdateDeviceSettings(HalconDeviceConfigurator deviceConfigurator)
        {
            // Edit batches the clear and the adds into one change set, so the bound list sees a
            // single update per configuration; a null configuration leaves the list empty.
            _deviceSettingsInternal.Edit(l =>
            {
                l.Clear();
                if (deviceConfigurator == null)
                {
                    return;
                }
                foreach (HSetting t in deviceConfigurator.Settings)
                {
                    if (IsBlacklisted(t.Def))
                    {
                        continue;
                    }
                    var vm = HalconSettingVM.Create(t);
                    if (vm != null)
                    {
                        l.Add(vm);
                    }
                }
            });
            // Pushes the predicate again so the new items are checked against the current
            // selection.
            InvalidateFiltering();
        }

        /// <summary>
        /// The constructor selects the first entry as the default.
        /// </summary>
        public ObservableCollection<string> DeviceSettingsVisibility { get; } = new ObservableCollection<string>()
        {
            HSettingVisibility.Beginner.ToString(),
            HSettingVisibility.Intermediate.ToString(),
            HSettingVisibility.Expert.ToString()
        };

        private bool IsBlacklisted(HSettingDef hSettingDef)
        {
            // Keys that begin with a lowercase letter are excluded from both lists; for example,
            // "gain" is dropped and "Gain" is kept.
            if (char.IsLower(hSettingDef.Key[0]))
            {
                return true;
            }
            return false;
        }
    }
}
