/*
 * Shows a Halcon camera's open-time settings and device settings as two UI-bound lists. The
 * constructor casts the device's config to a HalconConfigurator and subscribes to its OpenConfig
 * and DeviceConfig streams. Each emission rebuilds the matching list and drops any setting whose
 * key starts with a lowercase letter. Device settings pass through a DynamicData pipeline whose
 * predicate depends on ShowOnlyEnabled and the selected visibility level, and changing either
 * pushes a fresh predicate through _filter. Save writes both setting groups back through the
 * configurator, and Dispose tears down the subject, the source list and the subscriptions.
 */
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Settings.Camera.Halcon;

namespace TelnoRen.ViewModel.Settings.Camera
{


    public sealed class CameraConfigSettingsHalconVM : ReactiveObject, ICameraSettingsEntryHalconConfigVM, IDisposable
    {
        public ReadOnlyObservableCollection<ISettingOverrideVM> OpenSettings
        {
            get => _openSettings;
            private set => this.RaiseAndSetIfChanged(ref _openSettings, value);
        }

        public ReadOnlyObservableCollection<ISettingExVM> DeviceSettings => _deviceSettings;

        private readonly VideoSourceHalcon _videoSource;
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Filter parses this string rather than _deviceSettingsVisibilitySelected; the visibility
        /// setter writes the same value into both.
        /// </summary>
        private string _deviceSettingsCategoriesSelected;
        private string _deviceSettingsVisibilitySelected;

        /// <summary>
        /// Names of the selectable visibility levels; the constructor picks the first, Expert, as
        /// the starting level.
        /// </summary>
        public ObservableCollection<string> DeviceSettingsVisibility { get; } = new()
        {
            HSettingVisibility.Expert.ToString(),
            HSettingVisibility.Guru.ToString(),
            HSettingVisibility.Beginner.ToString(),
        };

        private readonly HalconConfigurator _configurator;
        private ReadOnlyObservableCollection<ISettingOverrideVM> _openSettings;
        private readonly SourceList<HalconSettingVM> _deviceSettingsInternal = new();
        private readonly ReadOnlyObservableCollection<ISettingExVM> _deviceSettings;
        /// <summary>
        /// Holds the current device-setting predicate; each new emission makes the pipeline re-run
        /// the filter over every item.
        /// </summary>
        private readonly BehaviorSubject<Func<HalconSettingVM, bool>> _filter;
        private bool _showOnlyEnabled;
        
        public CameraConfigSettingsHalconVM(IVideoDevice videoDevice, VideoSourceHalcon videoSource)
        {
            ArgumentNullException.ThrowIfNull(videoDevice);
            _videoSource = videoSource;
            // Starts from the persisted value so the first filter pass already honours it.
            _showOnlyEnabled = _videoSource.SettingsHalcon.ShowOnlyEnabledSettings;
            _filter = new BehaviorSubject<Func<HalconSettingVM, bool>>(Filter);

            // Each _filter emission re-runs the first filter over the whole list. AutoRefresh
            // re-runs both filters when an item's property changes. ObserveOn comes before
            // Bind so the bound collection only changes on the UI thread.
            _subscriptions.Add(
                _deviceSettingsInternal.Connect()
                    .AutoRefresh()
                    .Filter(_filter)
                    .Filter(FilterByVisibility)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Transform(v => (ISettingExVM)v)
                    .Bind(out _deviceSettings)
                    .Subscribe());

            // Must run before any device setting reaches the pipeline, because it fills
            // _deviceSettingsCategoriesSelected, which Filter hands to Enum.Parse whenever
            // ShowOnlyEnabled is false.
            DeviceSettingsVisibilitySelected = DeviceSettingsVisibility.First();

            _configurator = (HalconConfigurator)videoDevice.GetConfig();
            // Each OpenConfig emission maps to a new change-set stream, and a null config maps to
            // an empty one.
            var openSettings =  _configurator.OpenConfig.Select(openConfig =>
            {
                if (openConfig == null)
                {
                    return Observable.Empty<IChangeSet<ISettingOverrideVM>>();
                }

                var openList = openConfig.Settings
                    .Connect()
                    .Filter(v => !IsBlacklisted(v.Def))
                    .Transform(v => HalconSettingOpenVM.Create(videoDevice, v, "Open"));

                var genericList = openConfig.SettingsGeneric
                    .Connect()
                    .Filter(v => !IsBlacklisted(v.Def))
                    .Transform(v => HalconSettingOpenVM.Create(videoDevice, v, "Generic"));
                // Or merges both sources into one list holding items from either, and the "Open"
                // and "Generic" labels record which source each came from.
                return openList
                    .Or(genericList)
                    .Transform(v => (ISettingOverrideVM)v);
            });

            _subscriptions.Add(
                openSettings
                    .Switch()
                    .Bind(out _openSettings)
                    .Subscribe());

            // Every DeviceConfig emission rebuilds the device list through UpdateDeviceSettings.
            _subscriptions.Add(_configurator.DeviceConfig.Subscribe(Observer.Create<HalconDeviceConfigurator>(UpdateDeviceSettings)));
        }

        public void Save()
        {
            // Open settings are serialized before device settings.
            _configurator.SerializeOpenSettings();
            _configurator.SerializeDeviceSettings();
        }

        public string DeviceSettingsVisibilitySelected
        {
            get => _deviceSettingsVisibilitySelected;
            set
            {
                _deviceSettingsCategoriesSelected = value;
                this.RaiseAndSetIfChanged(ref _deviceSettingsVisibilitySelected, value);
                // Re-emitting the predicate makes the pipeline apply the new level at once.
                InvalidateFiltering();
            }
        }
        private void InvalidateFiltering() => _filter.OnNext(Filter);


        public bool ShowOnlyEnabled
        {
            get => _showOnlyEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _showOnlyEnabled, value);
                // Stores the choice on the video source, so the next instance starts with it.
                _videoSource.SettingsHalcon.ShowOnlyEnabledSettings = value;
                InvalidateFiltering();
            }
        }

        public void Dispose()
        {
            // Releases the predicate subject, the device source list and every subscription made
            // in the constructor.
            _filter.Dispose();
            _deviceSettingsInternal.Dispose();
            _subscriptions.Dispose();
        }

        /// <summary>
        /// With ShowOnlyEnabled on, only IsEnabled decides and the selected level is ignored.
        /// Otherwise an item passes if its Visibility compares less than or equal to the selected
        /// level. Objects that are not HalconSettingVM are rejected.
        /// </summary>
        private bool Filter(ISettingExVM obj)
        {
            if (obj is HalconSettingVM halconVm)
            {
                if (_showOnlyEnabled)
                {
                    return halconVm.IsEnabled;
                }

                var visibility = Enum.Parse<HSettingVisibility>(_deviceSettingsCategoriesSelected);
                return halconVm.Visibility <= visibility;
            }
            return false;
        }

        // Same rule as Filter; AutoRefresh re-runs it when an item's property changes.
        private bool FilterByVisibility(ISettingExVM obj) => Filter(obj);

        private void UpdateDeviceSettings(HalconDeviceConfigurator deviceConfigurator)
        {
            // Edit applies the clear and all adds as one change set, so the bound list sees a
            // single update.
            _deviceSettingsInternal.Edit(l =>
            {
                l.Clear();
                // A null configurator leaves the device list empty.
                if (deviceConfigurator == null)
                {
                    return;
                }
                
                foreach (var v in deviceConfigurator.Settings)
                {
                    if (!IsBlacklisted(v.Def))
                    {
                        var vm = HalconSettingVM.Create(v);
                        // Create can return null, and such settings are skipped.
                        if (vm != null)
                        {
                            l.Add(vm);
                        }
                    }
                }
            });
            // Pushes the current predicate again so the rebuilt list is filtered with the latest
            // state.
            InvalidateFiltering();

        }

        private bool IsBlacklisted(HSettingDef hSettingDef)
        {
            // A key whose first character is lowercase is hidden from both lists, so "width" is
            // dropped while "Width" is kept.
            if (Char.IsLower(hSettingDef.Key[0]))
            {
                return true;
            }
            return false;
        }
    }

}
