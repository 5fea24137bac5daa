/*
 * Debug view for an SDK. It shows read-only status and clock sync values, has two settable
 * settings, and lists device status view models in a read-only observable list. Commands refresh,
 * request a sync or change the clock sync mode. AvailableClockSyncModes lists the choices for
 * SelectedClockSyncMode. Changes reach the view through INotifyPropertyChanged, and the interface
 * is disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IAxioForceDebugViewVM : INotifyPropertyChanged, IDisposable
{
    // SDK Status
    bool IsEnabled { get; }
    bool IsInitialized { get; }
    bool IsUsingNativeWrapper { get; }
    string ClockSyncMode { get; }
    string ClockSyncStrategy { get; }
    bool IsClockSynchronized { get; }
    string EffectiveTimestampSource { get; }
    string ClockOffset { get; }
    string SdkVersion { get; }

    // Settings
    bool DebugLogging { get; set; }
    bool AutoRefresh { get; set; }

    // Devices
    ReadOnlyObservableCollection<IAxioForceDeviceStatusVM> Devices { get; }

    // Commands
    ICommand RefreshCommand { get; }
    ICommand RequestSyncCommand { get; }
    ICommand ChangeClockSyncModeCommand { get; }

    // Clock Sync Mode Selection
    string[] AvailableClockSyncModes { get; }
    string SelectedClockSyncMode { get; set; }
}
