/*
 * Assembles screen settings from sample parts: audio trigger settings, a feedback screen object
 * and four display entries. Full screen and custom DPI are selected, and a fixed scaling value is
 * set. Both commands are null, Refresh does nothing and UseFullscreen is never raised. Dispose
 * passes disposal on to the audio trigger settings and the feedback screen object.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Win32.Windowing;
using ReactiveUI;
using TelnoRen.ViewModel.Design.Settings.Hardware;
using TelnoRen.ViewModel.Design.Settings.Screen;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Design.Settings;

public sealed class ScreenSettingsDesignVM : ReactiveObject, IScreenSettingsVM
{
    public ScreenSettingsDesignVM()
    {
        AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
        FullScreenEnabled = true;

        // This count is fixed at 3 and does not follow MonitorsList, which holds four entries.
        Monitors = 3;
        PrimaryMonitor = 0;
        FeedbackScreenVM = new FeedbackScreenDesignVM();

        RefreshCommand = null;
        IdentifyDisplaysCommand = null;

        // The interface-typed array is copied into a target-typed new ObservableCollection and
        // then wrapped read-only. Indexes 1 to 4 produce the names "Display 1" to "Display 4".
        MonitorsList =
            new ReadOnlyObservableCollection<IFeedbackScreenListItemVM>(new(new IFeedbackScreenListItemVM[]
            {
                new
                        FeedbackScreenListItemDesignVM( /*int monitorIndex*/ 1),
                    new FeedbackScreenListItemDesignVM( /*int monitorIndex*/ 2),
                    new FeedbackScreenListItemDesignVM( /*int monitorIndex*/ 3),
                    new FeedbackScreenListItemDesignVM( /*int monitorIndex*/ 4),
            }));

        // Only the custom flag is set; the small, normal and large flags stay false, so exactly
        // one of the four DPI flags starts true.
        IsCustomDpiSelected = true;
        WindowUserScaling = 1.16;
    }

    #region Properties

    /// <summary>
    ///     Audio Trigger device discovery and selection
    /// </summary>
    public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }

    public ICommand IdentifyDisplaysCommand { get; }
    
    public bool FullScreenEnabled { get; set; }

    public int PrimaryMonitor { get; }
    public int Monitors { get; }
    public IFeedbackScreenVM FeedbackScreenVM { get; }
    public ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList { get; }
    public ICommand RefreshCommand { get; }

    public ICommand ShowTestDialogCommand { get; set; }
    public double WindowUserScaling { get; set; }
    #endregion

    public event Action<bool> UseFullscreen;

    public void Refresh()
    {
    }

    public bool IsSmallDpiSelected { get; set; }
    public bool IsNormalDpiSelected { get; set; }
    public bool IsLargeDpiSelected { get; set; }
    public bool IsCustomDpiSelected { get; set; }

    public void Dispose()
    {
        // Both properties are getter-only and assigned in the constructor, so neither is null
        // here; calling Dispose twice repeats both calls.
        AudioTriggerDeviceSettings.Dispose();
        FeedbackScreenVM.Dispose();
    }
}
