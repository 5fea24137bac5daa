/*
 * Exposes the launch monitor settings page as a disposable reactive object. It offers a settable
 * enable flag beside a get-only license flag, a millisecond trigger delay, and an observable
 * device list with a settable selection. A use-as-trigger flag and a search command follow. A
 * group of normalization settings gives a location and separate indoor and outdoor ball types.
 */
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface ILaunchMonitorSettingsVM : IReactiveObject, IDisposable
    {
        bool IsLaunchMonitorEnabled { get; set; }

        bool LicenseLaunchMonitorEnabled { get; }

        bool ShowLaunchMonitorOptions { get; }

        string Warning { get; }

        bool ShowWarning { get; }

        int TriggerDelayMs { get; set; }

        ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> Devices { get; }

        ILaunchMonitorSettingsEntryVM SelectedDevice { get; set; }

        bool IsUseAsTriggerChecked { get; set; }

        bool ShowBriteTixKitConfiguration { get; }

        bool BriteTixKitNormalizationEnabled { get; set; }

        BriteTixKitLocationSetting BriteTixKitLocation { get; set; }

        BriteTixKitBallTypeSetting BriteTixKitIndoorBallType { get; set; }

        BriteTixKitBallTypeSetting BriteTixKitOutdoorBallType { get; set; }

        ICommand SearchCommand { get; }

    }
}
