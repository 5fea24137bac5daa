/*
 * Screen settings with change notification. They cover the monitor count and primary monitor, a
 * list of monitor items, a full-screen toggle and a UseFullscreen event carrying a bool. User
 * window scaling and four DPI preset flags complete the set. Refresh is a public method, with
 * RefreshCommand as a separate member.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IScreenSettingsVM : INotifyPropertyChanged, IDisposable
{
    IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }

    ICommand IdentifyDisplaysCommand { get; }

    bool FullScreenEnabled { get; set; }

    int PrimaryMonitor { get; }

    int Monitors { get; }

    IFeedbackScreenVM FeedbackScreenVM { get; }

    event Action<bool> UseFullscreen;

    ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList { get; }

    ICommand RefreshCommand { get; }

    ICommand ShowTestDialogCommand { get; }

    double WindowUserScaling { get; set; }

    void Refresh();

    /// <summary>
    /// Four DPI choice flags, each settable on its own; the interface does not enforce that only
    /// one is true, so that is left to the implementation.
    /// </summary>
    bool IsSmallDpiSelected { get; set; }
    bool IsNormalDpiSelected { get; set; }
    bool IsLargeDpiSelected { get; set; }
    bool IsCustomDpiSelected { get; set; }
}
