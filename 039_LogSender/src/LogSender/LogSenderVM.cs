/*
 * Backs the log sender window. On creation it loads the log bundle and shows its file count and
 * size. Its save command asks for a zip path and hands that path to the service. Whether saving is
 * allowed comes from LogsLoaded and IsSaving, which the service's started and completed events
 * change on the UI thread. Completion and load-failure statuses become the progress text and
 * value. In the designer it fills in sample values and creates no service.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using Microsoft.Win32;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;
using Log = MotionCatalyst.Logging.Log;

namespace LogSender;

internal sealed class LogSenderVM : ViewModelDialogReactiveBase, IDisposable
{
    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<bool> _canSaveProp;
    private readonly LogSenderService _logSender;
    private readonly ReactiveCommand<Unit,Unit> _saveCommand;

    private readonly TimeProvider _timeProvider = TimeProvider.System;
    private string? _filesText;
    private bool _isSaving;
    private string? _lastSavePath;
    private bool _logsLoaded;
    private string? _progressText;
    private double _progressValue;
    private string? _sizeText;
    private string? _windowTitle;

    public LogSenderVM()
    {
        WindowTitle = $"{ProductInformation.ProductName} Log Sender {LogSenderService.VersionText}";

        ProgressText = "Ready to save.";

        // CanSave and the command's can-execute are true only while logs are loaded and no save is
        // running. If the combined stream throws, the error is logged and the stream ends, leaving
        // CanSave at its last value.
        var notSaving = this.WhenAnyValue(v => v.LogsLoaded, v => v.IsSaving,
                (loaded, saving) => loaded && !saving)
            .Catch((Exception e) =>
            {
                Log.App.Error(e, "Error when figuring out whether the log bundle can be saved");
                return Observable.Empty<bool>();
            });

        _canSaveProp = notSaving.ToProperty(this, v => v.CanSave);

        _saveCommand = ReactiveCommand.CreateFromTask(_ => SaveAsync(), notSaving);
        // Any exception thrown by a save ends the application through ErrorHandling.
        _cds.Add(_saveCommand.ThrownExceptions.Subscribe(e =>
        {
          ErrorHandling.LogUnhandledException(e, $"ReactiveCommand.CreateFromTask when saving logs");
        }));

        // Returns before the service exists, so _logSender stays null and Dispose and the
        // finalizer rely on null checks.
        if (InDesignMode)
        {
            ProgressValue = 45;
            FilesText = "Log files: 2";
            SizeText = "2.53 MB";
            return;
        }
        else
        {
            _logSender = new LogSenderService();
            // Subscribed before LoadLogFiles so that the load failures it queues are shown in
            // ProgressText.
            _logSender.SaveLogsStarted += SaveLogsStarted;
            _logSender.SaveLogsCompleted += SaveLogsCompleted;
        }

        var result = _logSender.LoadLogFiles();

        if (result != null)
        {
            double size = result.TotalSizeMb;
            FilesText = $"Log files: {result.LogFileCount}";
            // Sizes below 1 MB are shown in kB: 0.5 becomes 512 kB, while 2.531 becomes 2.53 MB.
            SizeText = size < 1 ? $"{Math.Round(size * 1024, 2)} kB" : $"{Math.Round(size, 2)} MB";
            LogsLoaded = true;
        }
    }

    private static bool InDesignMode
    {
        get
        {
            // The WPF designer overrides the default value of the design-mode flag to true, so at
            // run time this reads false.
            var dpd = DependencyPropertyDescriptor.FromProperty(
                DesignerProperties.IsInDesignModeProperty,
                typeof(System.Windows.DependencyObject));

            return (bool)dpd.Metadata.DefaultValue;
        }
    }

    public bool IsSaving
    {
        get => _isSaving;
        set => this.RaiseAndSetIfChanged(ref _isSaving, value);
    }

    public bool LogsLoaded
    {
        get => _logsLoaded;
        set => this.RaiseAndSetIfChanged(ref _logsLoaded, value);
    }

    public bool CanSave => _canSaveProp.Value;

    public string? WindowTitle
    {
        get => _windowTitle;
        set => this.RaiseAndSetIfChanged(ref _windowTitle, value);
    }

    public string? ProgressText
    {
        get => _progressText;
        set => this.RaiseAndSetIfChanged(ref _progressText, value);
    }

    public double ProgressValue
    {
        get => _progressValue;
        set => this.RaiseAndSetIfChanged(ref _progressValue, value);
    }

    public string? FilesText
    {
        get => _filesText;
        set => this.RaiseAndSetIfChanged(ref _filesText, value);
    }

    public string? SizeText
    {
        get => _sizeText;
        set => this.RaiseAndSetIfChanged(ref _sizeText, value);
    }

    public ICommand SaveCommand => _saveCommand;

    private async Task SaveAsync()
    {
        // IsSaving becomes true only when the started event is handled, so this check catches only
        // saves already reported as started.
        if (IsSaving)
        {
            return;
        }

        SaveFileDialog sfd = new()
        {
            Title = "Save log bundle",
            Filter = "Zip archive (*.zip)|*.zip",
            DefaultExt = ".zip",
            FileName = $"{ProductInformation.ProductName} logs {_timeProvider.GetLocalNow():yyyy-MM-dd}.zip"
        };

        if (sfd.ShowDialog() != true)
        {
            return;
        }

        // Stored before saving because the success message reads it.
        _lastSavePath = sfd.FileName;
        // Completes once the copy attempt ends; results arrive separately through the service's
        // events.
        await _logSender.SaveLogsAsync(sfd.FileName);
    }

    private void SaveLogsStarted(object? sender, EventArgs e)
    {
        ProgressText = "Saving...";
        IsSaving = true;
    }

    private void SaveLogsCompleted(object? sender, AsyncLogSaveCompletedEventArgs? eventArgs)
    {
        if (eventArgs?.Result == null)
        {
            return;
        }

        // Reset before the status switch, which re-enables saving for every status, including load
        // failures for which it was never set.
        IsSaving = false;

        switch (eventArgs.Result.Status)
        {
            case LogSaveStatus.Ok:
                ProgressText = $"Saved to {_lastSavePath}";
                ProgressValue = 100;
                break;
            case LogSaveStatus.ErrorSavingFile:
                ProgressText = $"Could not save the file: {eventArgs.Error?.Message}";
                ProgressValue = 0;
                break;
            case LogSaveStatus.LogFilesNotFound:
                ProgressText = "No log files found.";
                ProgressValue = 0;
                break;
            case LogSaveStatus.LogsDirectoryNotFound:
                ProgressText = $"Logs folder was not found. Is {ProductInformation.ProductName} installed?";
                ProgressValue = 0;
                break;
            case LogSaveStatus.UnknownError:
                ProgressText = $"Error: {eventArgs.Error}";
                ProgressValue = 0;
                break;
        }
    }

    /// <summary>
    /// Releases the service's zip if Dispose was never called.
    /// </summary>
    ~LogSenderVM()
    {
        _logSender?.Dispose();
    }

    public void Dispose()
    {
        _canSaveProp?.Dispose();
        _saveCommand?.Dispose();
        _cds.Dispose();
        _logSender?.Dispose();
    }
}
