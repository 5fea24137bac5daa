/*
 * Builds the hardware debug view from the live force plate and pressure pad device lists and from
 * DebugSettings. Each device list is observed with DynamicData: changes move to the UI scheduler,
 * each device is wrapped in a new view model, and the results are bound into a read-only
 * observable collection for the view. Both subscriptions are held in a DisposableGroup until
 * Dispose. The three sub-view models and the four toggle properties all read and write the same
 * DebugSettings instance.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware
{
    public sealed partial class HardwareSettingsDebugViewVM : ReactiveObject, ICustomHardwareSettingsDebugViewVM, IDisposable
    {
        private readonly DebugSettings _debugSettings;
        private readonly ReadOnlyObservableCollection<IForcePlateDebugSettingsVM> _forcePlates;
        private readonly ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM> _pressurePlates;
        private readonly DisposableGroup _disposables = new();

        public HardwareSettingsDebugViewVM(HardwareSettings hardwareSettings, DebugSettings debugSettings,
            IForcePlateDevicesModel forcePlateDevicesModel, IPressurePadDevicesModel pressurePadDevicesModel)
        {
            _debugSettings = debugSettings;
            // Null devices are dropped before wrapping. ObserveOn comes ahead of Bind so that the
            // bound collection is changed on the UI scheduler.
            _disposables.Add(forcePlateDevicesModel.Devices.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
                .WhereNotNull().Transform(v => (IForcePlateDebugSettingsVM)new ForcePlateDebugSettingsVM(v, hardwareSettings))
                .Bind(out _forcePlates)
                .SubCatchLog());

            // Same pipeline for pressure pads, creating one PressurePlateDebugSettingsVM per
            // device with the shared HardwareSettings.
            _disposables.Add(pressurePadDevicesModel.Devices.Connect().ObserveOn(ThreadingDiscipline.UiScheduler)
                .Transform(v => (IPressurePlateDebugSettingsVM)new PressurePlateDebugSettingsVM(v, hardwareSettings)).WhereNotNull()
                .Bind(out _pressurePlates)
                .SubCatchLog());

            // Unlike the force plate models, these three edit global debug values in DebugSettings
            // rather than one device's entry in HardwareSettings.
            PressurePadMultiplierSettings = new PressurePadMultiplierSettingsVM(debugSettings);
            DebugPressureFilterNoiseSettings = new DebugPressureFilterNoiseSettingsVM(debugSettings);
            DebugPressureFilterThresholdSettings = new DebugPressureFilterThresholdSettingsVM(debugSettings);
        }

        public ReadOnlyObservableCollection<IForcePlateDebugSettingsVM> ForcePlates => _forcePlates;
        public IPressurePadMultiplierSettingsVM PressurePadMultiplierSettings { get; }
        public ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM> PressurePlates => _pressurePlates;

        /// <summary>
        /// The source generator supplies the backing field and change notification. Nothing in this
        /// class reads either selection.
        /// </summary>
        [Reactive]
        public partial IForcePlateDebugSettingsVM SelectedForcePlate { get; set; }

        [Reactive]
        public partial IPressurePlateDebugSettingsVM SelectedPressurePlate { get; set; }

        public IPressureNoiseFilterSettingsVM DebugPressureFilterNoiseSettings { get; }

        public IPressureThresholdFilterSettingsVM DebugPressureFilterThresholdSettings { get; }

        /// <summary>
        /// Each of the four toggles hands the write to UpdateAndSaveIfNeeded with a selector naming
        /// the target flag. It then raises change notification whether or not the value changed.
        /// Live and playback modes have separate flags for threshold and noise.
        /// </summary>
        public bool UseDebugLiveCustomPressurePadFilterThreshold
        {
            get => _debugSettings.UseCustomLivePressureFilterThreshold;
            set
            {
                _debugSettings.UpdateAndSaveIfNeeded(v => v.UseCustomLivePressureFilterThreshold, value);
                this.RaisePropertyChanged(nameof(UseDebugLiveCustomPressurePadFilterThreshold));
            }
        }
        public bool UseDebugPlaybackCustomPressurePadFilterThreshold
        {
            get => _debugSettings.UseCustomPlaybackPressurFilterThreshold;
            set
            {
                _debugSettings.UpdateAndSaveIfNeeded(v => v.UseCustomPlaybackPressurFilterThreshold, value);
                this.RaisePropertyChanged(nameof(UseDebugPlaybackCustomPressurePadFilterThreshold));
            }
        }
        public bool UseDebugLiveCustomPressurePadFilterNoise
        {
            get => _debugSettings.UseCustomLivePressureFilterNoise;
            set
            {
                _debugSettings.UpdateAndSaveIfNeeded(v => v.UseCustomLivePressureFilterNoise, value);
                this.RaisePropertyChanged(nameof(UseDebugLiveCustomPressurePadFilterNoise));
            }
        }
        public bool UseDebugPlaybackCustomPressurePadFilterNoise
        {
            get => _debugSettings.UseCustomPlaybackPressureFilterNoise;
            set
            {
                _debugSettings.UpdateAndSaveIfNeeded(v => v.UseCustomPlaybackPressureFilterNoise, value);
                this.RaisePropertyChanged(nameof(UseDebugPlaybackCustomPressurePadFilterNoise));
            }
        }

        /// <summary>
        /// Ends both device list subscriptions, after which the bound collections stop following
        /// device changes.
        /// </summary>
        public void Dispose() => _disposables.Dispose();
    }
}
