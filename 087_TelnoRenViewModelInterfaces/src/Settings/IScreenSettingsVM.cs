/*
 * Declares the screen settings view model, which notifies through INotifyPropertyChanged. It
 * exposes the monitor count, primary monitor, a monitor list and a feedback screen view model,
 * with commands to identify displays, refresh and show a test dialog. It also holds window scaling
 * and DPI choices, and raises UseFullscreen with a bool.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IScreenSettingsVM : INotifyPropertyChanged, IDisposable
{
    IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
    ICommand IdentifyDisplaysCommand { get; }
    bool FullScreenEnabled { get; set; }
    int PrimaryMonitor { get; }
    int Monitors { get; }
    IFeedbackScreenVM FeedbackScreenVM { get; }
    ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList { get; }
    ICommand RefreshCommand { get; }
    ICommand ShowTestDialogCommand { get; }
    double WindowUserScaling { get; set; }

    event Action<bool> UseFullscreen;

    void Refresh();

    /// <summary>
    /// Four separate settable flags; this interface does not make them mutually exclusive.
    /// </summary>
    bool IsSmallDpiSelected { get; set; }
    bool IsNormalDpiSelected { get; set; }
    bool IsLargeDpiSelected { get; set; }
    bool IsCustomDpiSelected { get; set; }
}
