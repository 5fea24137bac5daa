/*
 * Backs a launch-monitor debug view. It projects the capture model's launch monitors into
 * per-device view models bound to a UI-thread collection, and exposes kit-recording options that
 * are read from and saved to the debug settings. Directory browsing is handed to the view through
 * an event, whose handler fills in a result. Dispose ends the device subscription at most once.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class LaunchMonitorDebugViewVM : ReactiveObject, ILaunchMonitorDebugVM, IDisposable
{
    private bool _isDisposed;
    private readonly ISettingsModel _settings;

    public LaunchMonitorDebugViewVM(DevicesToCaptureModel devicesToCaptureModel, ISchedulers schedulers, ISettingsModel settings)
    {
        _settings = settings;

        _sub = devicesToCaptureModel.LaunchMonitors
            .Connect()
            .Transform<ILaunchMonitorDevice, ILaunchMonitorDebugDeviceVM>(v => new LaunchMonitorDebugViewDeviceVM(v, schedulers))
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _devices)
            .Subscribe();
    }

    public ReadOnlyObservableCollection<ILaunchMonitorDebugDeviceVM> Devices => _devices;

    public bool EnableKitRecording
    {
        // Reads the settings on every access, so the view never shows a stale local copy.
        get => _settings.Debug.EnableBriteTixKitRecording;
        set
        {
            _settings.Debug.UpdateAndSaveIfNeeded(vm => vm.EnableBriteTixKitRecording, value);
            // Raised unconditionally, even when UpdateAndSaveIfNeeded found nothing to change.
            this.RaisePropertyChanged();
        }
    }

    public string KitRecordingDirectory
    {
        get => _settings.Debug.BriteTixKitRecordingDirectory;
        set
        {
            _settings.Debug.UpdateAndSaveIfNeeded(vm => vm.BriteTixKitRecordingDirectory, value);
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Created on first access and cached for every later read.
    /// </summary>
    public ICommand BrowseKitRecordingDirectoryCommand =>
        _browseKitRecordingDirectoryCommand ??= ReactiveCommand.Create(BrowseKitRecordingDirectory);

    public ICommand ClearKitRecordingDirectoryCommand =>
        _clearKitRecordingDirectoryCommand ??= ReactiveCommand.Create<string>(() =>
        {
            KitRecordingDirectory = null;
            return null;
        });

    public event EventHandler<OpenBrowseDirectoryDialogEventArgs> BrowseDirectoryDialogEvent;

    private void BrowseKitRecordingDirectory()
    {
        // With no subscriber, no dialog opens and the directory stays as it is.
        if (BrowseDirectoryDialogEvent == null) return;
        var args = new OpenBrowseDirectoryDialogEventArgs();
        BrowseDirectoryDialogEvent(this, args);
        // A dialog that leaves Result or Directory null, such as a cancelled one, keeps the
        // current directory.
        if (args.Result?.Directory != null)
        {
            KitRecordingDirectory = args.Result.Directory.FullName;
        }
    }

    public void Dispose()
    {
        // Repeat calls return here without doing anything.
        if (_isDisposed) return;

        try
        {
            _sub.Dispose();

        }
        finally
        {
            // Marks the object disposed even if disposing the subscription throws, so a failed
            // dispose is never retried.
            _isDisposed = true;
        }
    }

    private readonly IDisposable _sub;
    private readonly ReadOnlyObservableCollection<ILaunchMonitorDebugDeviceVM> _devices;
    private ICommand _browseKitRecordingDirectoryCommand;
    private ICommand _clearKitRecordingDirectoryCommand;
}
