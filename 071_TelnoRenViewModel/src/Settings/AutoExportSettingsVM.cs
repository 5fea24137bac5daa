/*
 * Backs the auto-export and auto-import settings screen by mirroring the persisted AutoExport
 * section of the general settings. The constructor copies the stored values into backing fields.
 * After that, every public setter raises a change notification, writes the value back to the
 * settings object and saves at once. Folder paths change only through the browse commands, which
 * ask the host for a folder through SelectFolderRequested. Import-related changes also start or
 * stop the import service, and a new watch folder can lead into an asynchronous count-and-confirm
 * flow guarded by IsBusy. A history list capped at 100 entries is loaded up front, kept current
 * through Rx subscriptions to history service events, and those subscriptions are released by
 * Dispose.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Import.AutoImport;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Windows.Input;
using IExportHistoryService = TelnoRen.Model.Interfaces.Export.AutoExport.IAutoExportHistoryService;

namespace TelnoRen.ViewModel.Settings
{
    /// <summary>
    /// Implements ReactiveObject so that RaiseAndSetIfChanged can notify bindings, and owns the
    /// event subscriptions collected in _cd.
    /// </summary>
    public class AutoExportSettingsVM : ReactiveObject, IAutoExportSettingsVM
    {
        /// <summary>
        /// Captured once from settings.General; each setter mutates its AutoExport section and
        /// calls Save, so every change is persisted on its own.
        /// </summary>
        private readonly GeneralSettings _generalSettings;
        private readonly IExportHistoryService _historyService;
        private readonly IAutoImportService _autoImportService;
        /// <summary>
        /// Optional; every toast call uses ?. so toasts are simply skipped when this is null.
        /// </summary>
        private readonly IToastVM? _toastVM;
        private bool _isDisposed;

        public AutoExportSettingsVM(
            ISettingsModel settings,
            IExportHistoryService historyService,
            IAutoImportService autoImportService,
            IToastVM? toastVM)
        {
            // The toast view model is deliberately left unchecked because callers may pass null
            // for it.
            ArgumentNullException.ThrowIfNull(settings);
            ArgumentNullException.ThrowIfNull(historyService);
            ArgumentNullException.ThrowIfNull(autoImportService);

            _generalSettings = settings.General;
            _historyService = historyService;
            _autoImportService = autoImportService;
            _toastVM = toastVM;

            // Initialize subfolder options list
            SubfolderOptionsList = new System.Collections.ObjectModel.ObservableCollection<TextItemVM<AutoExportSubfolderOption>>
            {
                new TextItemVM<AutoExportSubfolderOption>(
                    AutoExportSubfolderOption.None,
                    "None"),
                new TextItemVM<AutoExportSubfolderOption>(
                    AutoExportSubfolderOption.ByDate,
                    "By date"),
                new TextItemVM<AutoExportSubfolderOption>(
                    AutoExportSubfolderOption.ByRecordingName,
                    "By recording name"),
                new TextItemVM<AutoExportSubfolderOption>(
                    AutoExportSubfolderOption.ByDateAndRecordingName,
                    "By date and recording name"),
            };

            // Initialize post-import actions list
            PostImportActionsList = new System.Collections.ObjectModel.ObservableCollection<TextItemVM<PostImportAction>>
            {
                new TextItemVM<PostImportAction>(
                    PostImportAction.RememberAndSkip,
                    Loc.Service.GetString("Settings.AutoImport.PostImportAction.RememberAndSkip")),
                new TextItemVM<PostImportAction>(
                    PostImportAction.MoveToImportedFolder,
                    Loc.Service.GetString("Settings.AutoImport.PostImportAction.MoveToImportedFolder")),
                new TextItemVM<PostImportAction>(
                    PostImportAction.Delete,
                    Loc.Service.GetString("Settings.AutoImport.PostImportAction.Delete")),
            };

            // Load current settings
            var autoExportSettings = _generalSettings.AutoExport;
            // Assigns backing fields directly rather than through the setters, so construction
            // triggers no notifications, no Save and no Start or Stop of the import service.
            _autoExportTakeFilesEnabled = autoExportSettings.AutoExportTakeFilesEnabled;
            _autoExportRawDataEnabled = autoExportSettings.AutoExportRawDataEnabled;
            _takeExportFolderPath = autoExportSettings.TakeExportFolderPath;
            _rawDataExportFolderPath = autoExportSettings.RawDataExportFolderPath;
            // First throws InvalidOperationException if the stored enum value matches none of the
            // four options, so the option list must be built before these lookups.
            _selectedTakeExportSubfolderOption = SubfolderOptionsList
                .First(x => x.Item == autoExportSettings.TakeExportSubfolderOption);
            _selectedRawDataExportSubfolderOption = SubfolderOptionsList
                .First(x => x.Item == autoExportSettings.RawDataExportSubfolderOption);
            _rawDataOptionRawDataChecked = autoExportSettings.RawDataOptionRawDataChecked;
            _rawDataOptionKeyMetricsChecked = autoExportSettings.RawDataOptionKeyMetricsChecked;
            _rawDataOptionPressureDataChecked = autoExportSettings.RawDataOptionPressureDataChecked;
            _rawDataOptionGroupKeyMetricsChecked = autoExportSettings.RawDataOptionGroupKeyMetricsChecked;
            _rawDataOptionIncludeVideoChecked = autoExportSettings.RawDataOptionIncludeVideoChecked;

            // Load import settings
            _autoImportEnabled = autoExportSettings.AutoImportEnabled;
            _importWatchFolderPath = autoExportSettings.ImportWatchFolderPath;
            _showImportNotifications = autoExportSettings.ShowImportNotifications;
            _importIncludeSubfolders = autoExportSettings.ImportIncludeSubfolders;
            _importExistingFiles = autoExportSettings.ImportExistingFiles;
            // Same lookup rule as the subfolder options: a stored action missing from
            // PostImportActionsList makes the constructor throw.
            _selectedPostImportAction = PostImportActionsList
                .First(x => x.Item == autoExportSettings.PostImportAction);

            // Initialize history collection
            HistoryEntries = new System.Collections.ObjectModel.ObservableCollection<IAutoExportHistoryEntryVM>();
            // Fills the list from the service before the event subscriptions below exist, so later
            // additions arrive only through OnHistoryEntryAdded.
            LoadHistoryEntries();

            // Subscribe to history service events using RxUI pattern
            _cd.Add(
                Observable
                    .FromEvent<AutoExportHistoryEntry>(
                        handler => _historyService.HistoryEntryAdded += handler,
                        handler => _historyService.HistoryEntryAdded -= handler)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Subscribe(OnHistoryEntryAdded));

            // HistoryCleared carries no payload, so the non-generic FromEvent is used and its Unit
            // value is ignored.
            _cd.Add(
                Observable
                    .FromEvent(
                        handler => _historyService.HistoryCleared += handler,
                        handler => _historyService.HistoryCleared -= handler)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Subscribe(_ => OnHistoryCleared()));
        }

        /// <summary>
        /// A field initializer, so it already exists when the constructor body adds subscriptions
        /// to it.
        /// </summary>
        private readonly DisposableGroup _cd = new();

        /// <summary>
        /// Idempotent. The finally block marks the instance disposed even if disposing the group
        /// throws, so a second call will not retry.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Event raised when a folder selection is requested.
        /// Host should show a folder picker and set SelectedPath on the args.
        /// </summary>
        public event EventHandler<SelectFolderEventArgs>? SelectFolderRequested;

        /// <summary>
        /// Event raised when user should be asked to import existing files.
        /// </summary>
        public event EventHandler<ConfirmImportExistingEventArgs>? ConfirmImportExistingRequested;

        #region Take Files Export

        private bool _autoExportTakeFilesEnabled;
        public bool AutoExportTakeFilesEnabled
        {
            get => _autoExportTakeFilesEnabled;
            set
            {
                // Only the notification is conditional on a change; the settings write and Save
                // run on every assignment, including one that repeats the current value.
                this.RaiseAndSetIfChanged(ref _autoExportTakeFilesEnabled, value);
                _generalSettings.AutoExport.AutoExportTakeFilesEnabled = value;
                _generalSettings.Save();
            }
        }

        private string _takeExportFolderPath;
        public string TakeExportFolderPath
        {
            // Returns placeholder text when nothing is stored. The browse command reads the
            // backing field instead, so the placeholder is never offered to the host as a starting
            // path.
            get => string.IsNullOrEmpty(_takeExportFolderPath)
                ? "Not configured"
                : _takeExportFolderPath;
            // Private, so the browse command is the only way this path changes after construction.
            private set
            {
                this.RaiseAndSetIfChanged(ref _takeExportFolderPath, value);
                _generalSettings.AutoExport.TakeExportFolderPath = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Shared by the take and raw-data subfolder selectors; its labels are literal English
        /// rather than localized strings.
        /// </summary>
        public ObservableCollection<TextItemVM<AutoExportSubfolderOption>> SubfolderOptionsList { get; }

        private TextItemVM<AutoExportSubfolderOption> _selectedTakeExportSubfolderOption;
        public TextItemVM<AutoExportSubfolderOption> SelectedTakeExportSubfolderOption
        {
            get => _selectedTakeExportSubfolderOption;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedTakeExportSubfolderOption, value);
                // value.Item is read after the notification, so assigning null throws here after
                // the field has already changed.
                _generalSettings.AutoExport.TakeExportSubfolderOption = value.Item;
                _generalSettings.Save();
            }
        }

        private ICommand _browseTakeExportFolderCommand;
        /// <summary>
        /// Created lazily on first read through ??=, and the same command instance is returned
        /// afterwards.
        /// </summary>
        public ICommand BrowseTakeExportFolderCommand => _browseTakeExportFolderCommand ??= ReactiveCommand.Create(() =>
        {
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Dialog.SelectTakeExportFolder.Title"),
                Description = Loc.Service.GetString("Dialog.SelectTakeExportFolder.Description"),
                SelectedPath = string.IsNullOrEmpty(_takeExportFolderPath) ? null : _takeExportFolderPath
            };

            // The event is invoked synchronously, so the host must set SelectedPath before its
            // handler returns. With no subscriber, SelectedPath keeps its initial value; for
            // example, a stored path is written back unchanged, which raises no notification but
            // still saves.
            SelectFolderRequested?.Invoke(this, args);

            // A null or empty SelectedPath is treated as a cancelled dialog, and the stored path
            // is left as it was.
            if (!string.IsNullOrEmpty(args.SelectedPath))
            {
                TakeExportFolderPath = args.SelectedPath;
            }
        });

        #endregion

        #region Raw Data Export

        private bool _autoExportRawDataEnabled;
        public bool AutoExportRawDataEnabled
        {
            get => _autoExportRawDataEnabled;
            set
            {
                // Same persistence pattern as the take-file toggle: notify if changed, then write
                // and save on every assignment.
                this.RaiseAndSetIfChanged(ref _autoExportRawDataEnabled, value);
                _generalSettings.AutoExport.AutoExportRawDataEnabled = value;
                _generalSettings.Save();
            }
        }

        private string _rawDataExportFolderPath;
        public string RawDataExportFolderPath
        {
            // Same placeholder rule as the take export path; the browse command uses the raw
            // field.
            get => string.IsNullOrEmpty(_rawDataExportFolderPath)
                ? "Not configured"
                : _rawDataExportFolderPath;
            private set
            {
                this.RaiseAndSetIfChanged(ref _rawDataExportFolderPath, value);
                _generalSettings.AutoExport.RawDataExportFolderPath = value;
                _generalSettings.Save();
            }
        }

        private TextItemVM<AutoExportSubfolderOption> _selectedRawDataExportSubfolderOption;
        public TextItemVM<AutoExportSubfolderOption> SelectedRawDataExportSubfolderOption
        {
            get => _selectedRawDataExportSubfolderOption;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedRawDataExportSubfolderOption, value);
                _generalSettings.AutoExport.RawDataExportSubfolderOption = value.Item;
                _generalSettings.Save();
            }
        }

        private ICommand _browseRawDataExportFolderCommand;
        /// <summary>
        /// Mirrors the take-file browse command but uses its own dialog strings and writes
        /// RawDataExportFolderPath.
        /// </summary>
        public ICommand BrowseRawDataExportFolderCommand => _browseRawDataExportFolderCommand ??= ReactiveCommand.Create(() =>
        {
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Dialog.SelectRawDataExportFolder.Title"),
                Description = Loc.Service.GetString("Dialog.SelectRawDataExportFolder.Description"),
                SelectedPath = string.IsNullOrEmpty(_rawDataExportFolderPath) ? null : _rawDataExportFolderPath
            };

            SelectFolderRequested?.Invoke(this, args);

            if (!string.IsNullOrEmpty(args.SelectedPath))
            {
                RawDataExportFolderPath = args.SelectedPath;
            }
        });

        #endregion

        #region Raw Data Options

        /// <summary>
        /// Each raw-data checkbox is persisted on its own; no rule tying the options together is
        /// enforced in this class.
        /// </summary>
        private bool _rawDataOptionRawDataChecked;
        public bool RawDataOptionRawDataChecked
        {
            get => _rawDataOptionRawDataChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionRawDataChecked, value);
                _generalSettings.AutoExport.RawDataOptionRawDataChecked = value;
                _generalSettings.Save();
            }
        }

        private bool _rawDataOptionKeyMetricsChecked;
        public bool RawDataOptionKeyMetricsChecked
        {
            get => _rawDataOptionKeyMetricsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionKeyMetricsChecked, value);
                _generalSettings.AutoExport.RawDataOptionKeyMetricsChecked = value;
                _generalSettings.Save();
            }
        }

        private bool _rawDataOptionPressureDataChecked;
        public bool RawDataOptionPressureDataChecked
        {
            get => _rawDataOptionPressureDataChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionPressureDataChecked, value);
                _generalSettings.AutoExport.RawDataOptionPressureDataChecked = value;
                _generalSettings.Save();
            }
        }

        private bool _rawDataOptionGroupKeyMetricsChecked;
        public bool RawDataOptionGroupKeyMetricsChecked
        {
            get => _rawDataOptionGroupKeyMetricsChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionGroupKeyMetricsChecked, value);
                _generalSettings.AutoExport.RawDataOptionGroupKeyMetricsChecked = value;
                _generalSettings.Save();
            }
        }

        private bool _rawDataOptionIncludeVideoChecked;
        public bool RawDataOptionIncludeVideoChecked
        {
            get => _rawDataOptionIncludeVideoChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionIncludeVideoChecked, value);
                _generalSettings.AutoExport.RawDataOptionIncludeVideoChecked = value;
                _generalSettings.Save();
            }
        }

        #endregion

        #region Auto Import Settings

        private bool _autoImportEnabled;
        public bool AutoImportEnabled
        {
            get => _autoImportEnabled;
            set
            {
                // Captured before RaiseAndSetIfChanged overwrites the field, so Start or Stop runs
                // only on a real transition; setting true twice starts the service once.
                var wasEnabled = _autoImportEnabled;
                this.RaiseAndSetIfChanged(ref _autoImportEnabled, value);
                _generalSettings.AutoExport.AutoImportEnabled = value;
                _generalSettings.Save();

                // Start/stop watching based on setting
                if (wasEnabled != value)
                {
                    if (value)
                    {
                        _autoImportService.Start();
                    }
                    else
                    {
                        _autoImportService.Stop();
                    }
                }
            }
        }

        private string _importWatchFolderPath;
        public string ImportWatchFolderPath
        {
            get => string.IsNullOrEmpty(_importWatchFolderPath)
                ? "Not configured"
                : _importWatchFolderPath;
            // Like the other path setters it is private, and the browse command is its only
            // caller.
            private set
            {
                this.RaiseAndSetIfChanged(ref _importWatchFolderPath, value);
                _generalSettings.AutoExport.ImportWatchFolderPath = value;
                _generalSettings.Save();

                // Update the watch folder if auto import is enabled
                if (_autoImportEnabled)
                {
                    _autoImportService.Start();
                }
            }
        }

        private bool _showImportNotifications;
        public bool ShowImportNotifications
        {
            get => _showImportNotifications;
            set
            {
                this.RaiseAndSetIfChanged(ref _showImportNotifications, value);
                _generalSettings.AutoExport.ShowImportNotifications = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Guards PromptToImportExistingFilesAsync against overlapping runs; it is set only inside
        /// that method.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        private bool _importIncludeSubfolders;
        public bool ImportIncludeSubfolders
        {
            get => _importIncludeSubfolders;
            set
            {
                this.RaiseAndSetIfChanged(ref _importIncludeSubfolders, value);
                _generalSettings.AutoExport.ImportIncludeSubfolders = value;
                _generalSettings.Save();

                // Restart watching with new subfolder setting
                if (_autoImportEnabled)
                {
                    _autoImportService.Start();
                }
            }
        }

        private bool _importExistingFiles;
        public bool ImportExistingFiles
        {
            get => _importExistingFiles;
            set
            {
                // Prompting happens only on a false-to-true change while a watch folder is stored.
                // The task is discarded because the method catches and reports its own errors.
                var wasEnabled = _importExistingFiles;
                this.RaiseAndSetIfChanged(ref _importExistingFiles, value);
                _generalSettings.AutoExport.ImportExistingFiles = value;
                _generalSettings.Save();

                // When enabling, prompt user about importing existing files
                if (!wasEnabled && value && !string.IsNullOrEmpty(_importWatchFolderPath))
                {
                    _ = PromptToImportExistingFilesAsync(_importWatchFolderPath);
                }
            }
        }

        public ObservableCollection<TextItemVM<PostImportAction>> PostImportActionsList { get; }

        private TextItemVM<PostImportAction> _selectedPostImportAction;
        public TextItemVM<PostImportAction> SelectedPostImportAction
        {
            get => _selectedPostImportAction;
            set
            {
                // Same ordering as the other selectors: the field changes and notifies before
                // value.Item is read and saved.
                this.RaiseAndSetIfChanged(ref _selectedPostImportAction, value);
                _generalSettings.AutoExport.PostImportAction = value.Item;
                _generalSettings.Save();
            }
        }

        private ICommand _browseImportWatchFolderCommand;
        public ICommand BrowseImportWatchFolderCommand => _browseImportWatchFolderCommand ??= ReactiveCommand.Create(() =>
        {
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Dialog.SelectImportWatchFolder.Title"),
                Description = Loc.Service.GetString("Dialog.SelectImportWatchFolder.Description"),
                SelectedPath = string.IsNullOrEmpty(_importWatchFolderPath) ? null : _importWatchFolderPath
            };

            SelectFolderRequested?.Invoke(this, args);

            if (!string.IsNullOrEmpty(args.SelectedPath))
            {
                // The path is stored first (restarting the service if import is enabled), then the
                // prompt runs for the new folder whatever ImportExistingFiles is set to.
                ImportWatchFolderPath = args.SelectedPath;
                _ = PromptToImportExistingFilesAsync(args.SelectedPath);
            }
        });

        /// <summary>
        /// Counts take files in the folder and, if there are any, asks the host to confirm
        /// importing them. If the host confirms, it shows a toast and runs the import. Any
        /// exception is logged and shown as a toast instead of being rethrown, so callers can
        /// discard the task. For example, a folder with 3 files that the host confirms produces an
        /// importing toast formatted with 3, then the import call.
        /// </summary>
        private async Task PromptToImportExistingFilesAsync(string folderPath)
        {
            // The check and the assignment of IsBusy both happen before the first await, so a
            // second call made during the await sees true and returns without prompting.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // Count take files
                var fileCount = await _autoImportService
                    .GetTakeFileCountAsync(folderPath, _importIncludeSubfolders)
                    .ConfigureAwait(true);

                // An empty folder ends the flow silently; the finally block still clears IsBusy.
                if (fileCount == 0)
                {
                    return;
                }

                // Request confirmation from host
                var args = new ConfirmImportExistingEventArgs
                {
                    FolderPath = folderPath,
                    FileCount = fileCount
                };

                // Raised synchronously; the host must set Confirmed before returning, and with no
                // subscriber nothing is imported.
                ConfirmImportExistingRequested?.Invoke(this, args);

                if (args.Confirmed)
                {
                    _toastVM?.ShowToast(Loc.Service.GetFormattedString(
                        "Status.Importing.Format", fileCount));

                    await _autoImportService
                        .ImportExistingFilesFromAsync(folderPath, _importIncludeSubfolders)
                        .ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Errors from either counting or importing end up here, and the toast shows the
                // exception message.
                Log.Model.Error(ex, "Failed to import existing files");
                _toastVM?.ShowToast(Loc.Service.GetFormattedString(
                    "Status.ImportFailed.Format", ex.Message));
            }
            finally
            {
                // Runs on every exit path, including the early return for zero files, so the busy
                // guard is always released.
                IsBusy = false;
            }
        }

        #endregion

        #region History

        public ObservableCollection<IAutoExportHistoryEntryVM> HistoryEntries { get; }

        private ICommand _clearHistoryCommand;
        public ICommand ClearHistoryCommand => _clearHistoryCommand ??= ReactiveCommand.Create(() =>
        {
            // The visible list is not cleared here; it empties when the service raises
            // HistoryCleared and the subscription calls OnHistoryCleared.
            _historyService.ClearHistory();
            _toastVM?.ShowToast("History cleared");
        });

        public event EventHandler? ViewHistoryRequested;

        private ICommand _viewHistoryCommand;
        public ICommand ViewHistoryCommand => _viewHistoryCommand ??= ReactiveCommand.Create(() =>
        {
            // Only raises the event; the host decides how the full history is shown.
            ViewHistoryRequested?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>
        /// Requests at most 100 entries from the service and wraps each one in order; the limit
        /// matches the cap in OnHistoryEntryAdded.
        /// </summary>
        private void LoadHistoryEntries()
        {
            HistoryEntries.Clear();
            foreach (var entry in _historyService.GetHistory(100))
            {
                HistoryEntries.Add(new AutoExportHistoryEntryVM(entry));
            }
        }

        /// <summary>
        /// New entries go to index 0, and the list is trimmed from the end to 100. For example, at
        /// 100 entries an insert makes 101, and one RemoveAt drops the oldest, leaving 100.
        /// </summary>
        private void OnHistoryEntryAdded(AutoExportHistoryEntry entry)
        {
            // Insert at the beginning (most recent first)
            HistoryEntries.Insert(0, new AutoExportHistoryEntryVM(entry));

            // Keep only the most recent entries
            while (HistoryEntries.Count > 100)
            {
                HistoryEntries.RemoveAt(HistoryEntries.Count - 1);
            }
        }

        private void OnHistoryCleared()
        {
            // Only clears the local view models; the service has already cleared its own history
            // before raising the event.
            HistoryEntries.Clear();
        }

        #endregion
    }
}
