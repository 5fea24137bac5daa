/*
 * Backs the general settings page: it loads the saved unit, sound, language, GUI, notification and
 * auto-export values into selectable lists and fields, and each setter writes its change back to
 * the settings objects taken from ISettingsModel and saves it. The constructor subscribes to
 * culture and license events and keeps the matching unsubscriptions in a group that Dispose
 * releases. It also starts a background job that fills in the database size text, and derives
 * ShowLaunchMonitorUnits from the licensed product and the current sport. Folder choices go out
 * through SelectFolderRequested, whose handler writes the chosen path back into the event
 * arguments. Culture changes reported by the localization service flow back into SelectedLanguage
 * under a guard flag, so they are neither saved nor applied a second time.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Humanizer;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MelraLin.WpfFramework.Audio;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Menu;

#pragma warning disable

namespace TelnoRen.ViewModel.Settings
{
    /// <summary>
    /// The owner must call Dispose to detach the handlers attached to the localization and license
    /// services, because those event subscriptions keep this instance reachable from the services
    /// until then.
    /// </summary>
    public class GeneralSettingsVM : ReactiveObject, IGeneralSettingsVM, IEnableLogger, IDisposable
    {
        /// <summary>
        /// Built once for the database directory with a 30-minute span, and shared by the
        /// background size job and DatabaseMoveCommand.
        /// </summary>
        readonly DirectorySizeCache _databaseDirSizeCache;
        readonly IDialogsVM _dialogsVM;
        readonly GeneralSettings _generalSettings;
        readonly GuiSettings _guiSettings;
        readonly MoveDatabaseService _moveDatabaseService;
        readonly NotificationSettings _notificationSettings;
        readonly IMessageDialogService _messageDialogService;
        readonly ISoundPlayerService _soundPlayerService;
        string _databaseLocationText;
        string _databaseSizeAndFreeSpaceText;
        TextItemVM<LaunchMonitorDistanceUnit> _selectedLaunchMonitorDistanceUnit;
        TextItemVM<LaunchMonitorSpeedUnit> _selectedLaunchMonitorSpeedUnit;
        TextItemVM<UnitSystemType> _selectedUnitSystem;

        // SoundItemVM is stored as ISoundItemVM since it's required for binding to work and we dont have access to the concrete implementation from this project
        ISoundItemVM _selectedSound;

        /// <summary>
        /// Holds the latest value of the product and sport stream for ShowLaunchMonitorUnits;
        /// disposing it in Dispose ends that subscription.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorUnits;
        ICommand _showLicenseConfigCommand;
        ICommand _checkUpdatesCommand;
        /// <summary>
        /// Backing value for UnitSystem, kept apart from _selectedUnitSystem; both start from the
        /// saved Units value.
        /// </summary>
        UnitSystemType _unitSystem;
        ICommand _databaseMoveCommand;
        readonly ILicenseService _licenseService;
        bool _isLicenseExpired;
        /// <summary>
        /// Holds the name of a LicenseInfoStatesEnum member as text, written by
        /// LicenseService_LicenseChanged and CheckUpdatesCommand.
        /// </summary>
        string _state;

        public GeneralSettingsVM(
            IDialogsVM dialogsVM,
            ISettingsModel settings,
            ILicensedProductModel productModel,
            ISportActivityModel sportActivityModel,
            ILicenseService licenseService,
            IApplicationPaths applicationPaths,
            MoveDatabaseService moveDatabaseService,
            IMessageDialogService messageDialogService,
            ISoundPlayerService soundPlayerService,
            ILessonSharingSettingsVM lessonSharingSettings)
        {
            ArgumentNullException.ThrowIfNull(settings);
            ArgumentNullException.ThrowIfNull(productModel);
            ArgumentNullException.ThrowIfNull(sportActivityModel);
            ArgumentNullException.ThrowIfNull(applicationPaths);
            ArgumentNullException.ThrowIfNull(lessonSharingSettings);

            _dialogsVM = dialogsVM;
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _moveDatabaseService = moveDatabaseService;
            _messageDialogService = messageDialogService;
            _soundPlayerService = soundPlayerService;
            _generalSettings = settings.General;
            _guiSettings = settings.Gui;
            _notificationSettings = settings.Notifications;
            _cd = new TelnoRen.Utilities.DisposableGroup();

            // The lesson sharing page builds the branding view model and gets the Google account view
            // model; this page shows the same two instances.
            LessonBrandingSettings = lessonSharingSettings.LessonBrandingSettings;
            GoogleSettings = lessonSharingSettings.GoogleSettings;

            _unitSystem = _generalSettings.Units;

            // The option lists must be filled before the First lookups below, which search them
            // for the saved values.
            UnitSystemsList = new ObservableCollection<TextItemVM<UnitSystemType>>
            {
                new(UnitSystemType.Metric, "Metric (m, km/h)"),
                new(UnitSystemType.Imperial, "Imperial (yd, mph)")
            };

            LaunchMonitorSpeedUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>>
            {
                new(LaunchMonitorSpeedUnit.KilometerPerHour, "Kilometers per hour (km/h)"),
                new(LaunchMonitorSpeedUnit.MilePerHour, "Miles per hour (mph)")
            };

            LaunchMonitorDistanceUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>>
            {
                new(LaunchMonitorDistanceUnit.MeterOrCentimeter, "Meters (m) or centimeters (cm)"),
                new(LaunchMonitorDistanceUnit.YardOrFoot, "Yards (yd) or feet (ft)")
            };

            // The three countdown sounds a capture can use; each item plays its own sample.
            SoundTypesList = new ObservableCollection<ISoundItemVM>
            {
                new SoundItemVM(SoundType.CaptureCountdownTimer, "Standard", soundPlayerService),
                new SoundItemVM(SoundType.CaptureCountdownTimerBell, "Soft bell", soundPlayerService),
                new SoundItemVM(SoundType.CaptureCountdownTimerXylo, "Xylophone", soundPlayerService)
            };

            // First throws if a saved value matches no list entry, so every value that can be
            // saved must be listed above.
            _selectedUnitSystem = UnitSystemsList.First(x => x.Item == _generalSettings.Units);
            _selectedLaunchMonitorSpeedUnit = LaunchMonitorSpeedUnitsList.First(x => x.Item == _generalSettings.LaunchMonitorSpeedUnit);
            _selectedLaunchMonitorDistanceUnit = LaunchMonitorDistanceUnitsList.First(x => x.Item == _generalSettings.LaunchMonitorDistanceUnit);
            _selectedSound = SoundTypesList.First(x => x.SoundType == _generalSettings.SoundType);

            SubfolderOptionsList = new ObservableCollection<TextItemVM<AutoExportSubfolderOption>>
            {
                new(AutoExportSubfolderOption.None, "None"),
                new(AutoExportSubfolderOption.ByDate, "By date"),
                new(AutoExportSubfolderOption.ByRecordingName, "By recording name"),
                new(AutoExportSubfolderOption.ByDateAndRecordingName, "By date and recording name"),
            };

            // Auto-export values are copied into local fields once here; from then on the setters
            // write each field and its AutoExport value together.
            var autoExportSettings = _generalSettings.AutoExport;
            _autoExportTakeFilesEnabled = autoExportSettings.AutoExportTakeFilesEnabled;
            _autoExportRawDataEnabled = autoExportSettings.AutoExportRawDataEnabled;
            _takeExportFolderPath = autoExportSettings.TakeExportFolderPath;
            _rawDataExportFolderPath = autoExportSettings.RawDataExportFolderPath;
            // Both subfolder selections come from the same four-entry list, so the saved option
            // must be one of those four or First throws.
            _selectedTakeExportSubfolderOption = SubfolderOptionsList.First(x => x.Item == autoExportSettings.TakeExportSubfolderOption);
            _selectedRawDataExportSubfolderOption = SubfolderOptionsList.First(x => x.Item == autoExportSettings.RawDataExportSubfolderOption);
            _rawDataOptionRawDataChecked = autoExportSettings.RawDataOptionRawDataChecked;
            _rawDataOptionKeyMetricsChecked = autoExportSettings.RawDataOptionKeyMetricsChecked;
            _rawDataOptionPressureDataChecked = autoExportSettings.RawDataOptionPressureDataChecked;
            _rawDataOptionGroupKeyMetricsChecked = autoExportSettings.RawDataOptionGroupKeyMetricsChecked;
            _autoImportEnabled = autoExportSettings.AutoImportEnabled;
            _importWatchFolderPath = autoExportSettings.ImportWatchFolderPath;
            _showImportNotifications = autoExportSettings.ShowImportNotifications;

            // The list must exist before GetInitialLanguageSelection runs, because that method
            // searches it for the saved language.
            LanguagesList = CreateLanguagesList();
            _selectedLanguage = GetInitialLanguageSelection();

            // A culture change made elsewhere moves the selection to the new culture and refreshes
            // the localized "System" entry.
            EventHandler<CultureInfo> onCultureChanged = (_, culture) =>
            {
                SyncSelectedLanguageFromCulture(culture);
                UpdateLocalizedStrings();
            };
            // Subscribing and queuing the matching unsubscription together means Dispose removes
            // exactly this handler instance.
            Loc.Service.CultureChanged += onCultureChanged;
            _cd.Add(Disposable.Create(() => Loc.Service.CultureChanged -= onCultureChanged));

            // Both license handlers are attached here and detached together by the single
            // Disposable.Create action added just below.
            _licenseService.LicenseChanged += LicenseService_LicenseChanged;
            _licenseService.RemoteCheckEvent += LicenseService_OnRemoteCheckEvent;
            _cd.Add(Disposable.Create(() =>
            {
                _licenseService.LicenseChanged -= LicenseService_LicenseChanged;
                _licenseService.RemoteCheckEvent -= LicenseService_OnRemoteCheckEvent;
            }));
            // State and IsLicenseExpired start from the installed license.
            LicenseService_LicenseChanged();

            var databaseDir = applicationPaths.DatabaseDir;
            // The location text is set once here; the size text shows a placeholder until the
            // background job replaces it.
            DatabaseLocationText = $"Path: {databaseDir.FullName}";
            DatabaseSizeAndFreeSpaceText = "Calculating...";
            _databaseDirSizeCache = new DirectorySizeCache(databaseDir, TimeSpan.FromMinutes(30));
            // Runs on the thread pool so walking the directory does not hold up construction; a
            // failure goes to the logging callback handed to ForgetAsync, and the text then stays
            // at the placeholder.
            Task.Run(async () =>
            {
                DatabaseSizeAndFreeSpaceText =
                    await GetDatabaseSizeAndFreeSpaceStringAsync(databaseDir, _databaseDirSizeCache).ConfigureAwait(false);
            }).ForgetAsync(e => Log.VM.Error(e, "Failed to get database size/free space"));

            // Launch monitor units are shown only while the licensed product includes SET and the
            // current sport is golf.
            _showLaunchMonitorUnits = productModel.Product
                .CombineLatest(sportActivityModel.Sport,
                    (product, sport) => product.HasFlag(MotionCatalystLicense.LicenseProducts.SET) && sport == SportEnum.Golf)
                .Catch((Exception e) =>
                {
                    // Returning an empty sequence ends the stream, so after an error
                    // ShowLaunchMonitorUnits keeps its last value and stops following product or
                    // sport changes.
                    Log.VM.Error(e, "Error when determining whether to show the launch monitor units or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.ShowLaunchMonitorUnits);
        }

        private void UpdateLocalizedStrings()
        {
            // Runs on every culture change reported by the localization service, right after the
            // selection has been synced.
            UpdateLanguagesListLocalizedStrings();
        }

        /// <summary>
        /// Updates the "System" entry in the languages list based on the current language.
        /// </summary>
        private void UpdateLanguagesListLocalizedStrings()
        {
            // The System entry is the one built from CultureInfo.InvariantCulture, whose Name is
            // empty; only its text depends on the current language.
            var systemLanguageItem = LanguagesList.FirstOrDefault(x => string.IsNullOrEmpty(x.Item.Name));
            if (systemLanguageItem != null)
            {
                // Re-reading the string after a culture change lets the System entry appear in the
                // newly chosen language.
                systemLanguageItem.DisplayText = Loc.Service.GetString("Settings.General.LanguageSystem");
            }
        }

        /// <summary>
        /// Any other RemoteCheckEventType value is ignored here.
        /// </summary>
        void LicenseService_OnRemoteCheckEvent(LicenseService.RemoteCheckEventType obj)
        {
            // The reference id only comes from the remote check response, so it is refreshed only
            // when a check completes.
            if (obj == LicenseService.RemoteCheckEventType.Completed)
                this.RaisePropertyChanged(nameof(LicenseReferenceId));
        }

        readonly TelnoRen.Utilities.DisposableGroup _cd;
        bool _isDisposed = false;

        public void Dispose()
        {
            // A second call returns at once, so the group and the property helper are released
            // only once.
            if (_isDisposed) return;

            try
            {
                // The finally block sets the flag even if a disposal throws, so a later call does
                // not try again.
                _showLaunchMonitorUnits.Dispose();
                _cd.Dispose();
            }
            finally { _isDisposed = true; }
        }

        void LicenseService_LicenseChanged()
        {
            // Any license change resets State, which replaces the WaitingState set
            // by CheckUpdatesCommand.
            State = _licenseService.IsNewVersionAvailable()
                ? LicenseInfoStatesEnum.WarnNewVersionState.ToString()
                : LicenseInfoStatesEnum.NoWarning.ToString();

            // Either expiry counts, so a valid license whose update period has ended still reports
            // IsLicenseExpired as true.
            IsLicenseExpired = _licenseService.HasLicenseExpired() || _licenseService.HasUpdatesExpired();
        }

        /// <summary>
        /// A missing directory gives the localized not-available text without touching the cache or
        /// the drive.
        /// </summary>
        async Task<string> GetDatabaseSizeAndFreeSpaceStringAsync(DirectoryInfo databaseDir, DirectorySizeCache databaseDirSizeCache)
        {
            ArgumentNullException.ThrowIfNull(databaseDir);

            if (!databaseDir.Exists)
            {
                return Loc.Service.GetString("Settings.General.DatabaseSizeNA");
            }

            // The size comes from the shared cache, so repeated calls within its 30-minute span
            // can reuse one directory walk.
            var databaseSizeInBytes = await databaseDirSizeCache.GetSizeAsync();
            // Humanizer picks the unit and the format keeps up to two decimals, e.g. 1572864 bytes
            // becomes "1.5 MB".
            var databaseSize = databaseSizeInBytes.Bytes().Humanize("0.##");

            // Free space is read from the drive holding the database directory, formatted the same
            // way as the size.
            var availableDiskSpace = databaseDir.GetDrive().AvailableFreeSpace.Bytes().Humanize("0.##");

            return Loc.Service.GetFormattedString("Settings.General.DatabaseSize", databaseSize, availableDiskSpace);
        }

        /// <summary>
        /// Writes only the Units setting; SelectedUnitSystem and the launch monitor unit selections
        /// are left as they are.
        /// </summary>
        public UnitSystemType UnitSystem
        {
            get => _unitSystem;
            set
            {
                // RaiseAndSetIfChanged only skips the notification; the save call below runs on
                // every assignment.
                this.RaiseAndSetIfChanged(ref _unitSystem, value);
                _generalSettings.UpdateAndSaveIfNeeded(v => v.Units, value);
            }
        }

        public bool IsLicenseExpired
        {
            get => _isLicenseExpired;
            set => this.RaiseAndSetIfChanged(ref _isLicenseExpired, value);
        }

        public string State
        {
            get => _state;
            set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        /// <summary>
        /// Created on first read and then reused, so every binding shares one command instance.
        /// </summary>
        public ICommand ShowLicenseConfigCommand => _showLicenseConfigCommand ??=
            ReactiveCommand.Create(_dialogsVM.ShowLicenseDialog);

        public ICommand CheckUpdatesCommand => _checkUpdatesCommand ??=
            ReactiveCommand.Create(() =>
        {
            // The waiting text stays until the license service raises LicenseChanged, which sets
            // State again.
            State = LicenseInfoStatesEnum.WaitingState.ToString();
            _licenseService.StartRemoteCheck();
        });

        public bool UseSounds
        {
            // No local copy is kept; the value is always read from the shared sound preferences,
            // and this setter raises no change notification.
            get => SoundPreferencesLocator.Current.UseSounds;
            set => SoundPreferencesLocator.Current.UseSounds = value;
        }

        public bool AllowBetaVersions
        {
            get => _notificationSettings.NotifyBetaVersions;
            set
            {
                // The getter reads straight from the notification settings, so they are updated
                // before PropertyChanged tells bindings to read again.
                _notificationSettings.UpdateAndSaveIfNeeded(v => v.NotifyBetaVersions, value);
                this.RaisePropertyChanged();
            }
        }

        public ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }

        public ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>> LaunchMonitorSpeedUnitsList { get; }

        public ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>> LaunchMonitorDistanceUnitsList { get; }

        public ObservableCollection<ISoundItemVM> SoundTypesList { get; }

        public TextItemVM<UnitSystemType> SelectedUnitSystem
        {
            get => _selectedUnitSystem;
            set
            {
                // Choosing a unit system also overwrites both launch monitor unit selections,
                // dropping any separate choice made earlier.
                this.RaiseAndSetIfChanged(ref _selectedUnitSystem, value);
                _generalSettings.UpdateAndSaveIfNeeded(v => v.Units, value.Item);

                // Imperial maps to yards or feet and miles per hour; Metric, and any other value,
                // maps to meters or centimeters and km/h. Each assignment saves its own setting
                // through the setters below.
                SelectedLaunchMonitorDistanceUnit = value.Item switch
                {
                    UnitSystemType.Imperial => LaunchMonitorDistanceUnitsList.First(x =>
                        x.Item == LaunchMonitorDistanceUnit.YardOrFoot),
                    _ => LaunchMonitorDistanceUnitsList.First(x => x.Item == LaunchMonitorDistanceUnit.MeterOrCentimeter)
                };

                SelectedLaunchMonitorSpeedUnit = value.Item switch
                {
                    UnitSystemType.Imperial => LaunchMonitorSpeedUnitsList.First(x =>
                        x.Item == LaunchMonitorSpeedUnit.MilePerHour),
                    _ => LaunchMonitorSpeedUnitsList.First(x => x.Item == LaunchMonitorSpeedUnit.KilometerPerHour)
                };
            }
        }

        public TextItemVM<LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit
        {
            get => _selectedLaunchMonitorSpeedUnit;
            set
            {
                // Stores the field and then saves the chosen unit; SelectedUnitSystem calls this
                // setter when the unit system changes.
                this.RaiseAndSetIfChanged(ref _selectedLaunchMonitorSpeedUnit, value);
                _generalSettings.UpdateAndSaveIfNeeded(v => v.LaunchMonitorSpeedUnit, value.Item);
            }
        }

        public TextItemVM<LaunchMonitorDistanceUnit> SelectedLaunchMonitorDistanceUnit
        {
            get => _selectedLaunchMonitorDistanceUnit;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedLaunchMonitorDistanceUnit, value);
                _generalSettings.UpdateAndSaveIfNeeded(v => v.LaunchMonitorDistanceUnit, value.Item);
            }
        }

        public ISoundItemVM SelectedSound
        {
            get => _selectedSound;
            set
            {
                // Stores the interface-typed item and saves only its SoundType, which the
                // constructor matches back to a list entry on the next start.
                this.RaiseAndSetIfChanged(ref _selectedSound, value);
                _generalSettings.UpdateAndSaveIfNeeded(v => v.SoundType, value.SoundType);
            }
        }

        public bool ReopenLastStudent
        {
            get => _guiSettings.ReopenLastStudent;
            set
            {
                // The three GUI flags are kept only in the GUI settings, so they are saved before
                // the change notification makes bindings read them back.
                _guiSettings.UpdateAndSaveIfNeeded(v => v.ReopenLastStudent, value);
                this.RaisePropertyChanged();
            }
        }

        public bool RestoreStackContents
        {
            get => _guiSettings.RestoreStackContents;
            set
            {
                _guiSettings.UpdateAndSaveIfNeeded(v => v.RestoreStackContents, value);
                this.RaisePropertyChanged();
            }
        }

        public bool ReopenLastTake
        {
            get => _guiSettings.ReopenLastTake;
            set
            {
                _guiSettings.UpdateAndSaveIfNeeded(v => v.ReopenLastTake, value);
                this.RaisePropertyChanged();
            }
        }

        public string DatabaseLocationText
        {
            get => _databaseLocationText;
            // Private setter: only the constructor sets the location text.
            private set => this.RaiseAndSetIfChanged(ref _databaseLocationText, value);
        }

        public string DatabaseSizeAndFreeSpaceText
        {
            get => _databaseSizeAndFreeSpaceText;
            // Assigned from the thread-pool job started in the constructor, as well as the
            // placeholder set there.
            private set => this.RaiseAndSetIfChanged(ref _databaseSizeAndFreeSpaceText, value);
        }

        public ICommand DatabaseMoveCommand => _databaseMoveCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                // Receives the same size cache that feeds the size text, so the move and the
                // displayed size use one cache.
                await _moveDatabaseService.MoveDatabaseAsync(_databaseDirSizeCache);
            }
            catch (Exception e)
            {
                // The dialog text is fixed English rather than a localized string. The failure is
                // logged, not rethrown: nothing observes the command's ThrownExceptions, and ReactiveUI
                // would rethrow it on the UI thread.
                Log.VM.Error(e, "Failed to move database");
                _messageDialogService.ShowErrorDialog("Failed to move database", "Failed to move database, unknown error.");
            }
        });

        /// <summary>
        /// False until both the product and the sport streams have emitted at least once, because
        /// CombineLatest waits for both.
        /// </summary>
        public bool ShowLaunchMonitorUnits => _showLaunchMonitorUnits.Value;

        // Set by the constructor with the lesson sharing view models (LessonSharingSettingsVM holds the same pair).
        public TelnoRen.ViewModel.Interfaces.Settings.LessonSharing.ILessonBrandingSettingsVM LessonBrandingSettings { get; }
        public IGoogleSettingsVM GoogleSettings { get; }

        /// <summary>
        /// Read live from the last remote check response on each access, and null when there is no
        /// response or no license in it.
        /// </summary>
        public string? LicenseReferenceId => _licenseService.RemoteCheckResponse?.License?.ReferenceId;

        public ObservableCollection<TextItemVM<CultureInfo>> LanguagesList { get; }

        TextItemVM<CultureInfo> _selectedLanguage;
        /// <summary>
        /// True only while SyncSelectedLanguageFromCulture assigns SelectedLanguage, which turns
        /// that setter into a plain field update.
        /// </summary>
        bool _isSyncingLanguage;
        /// <summary>
        /// These auto-export fields mirror AutoExport values copied in the constructor and are
        /// written back by their setters.
        /// </summary>
        bool _autoExportTakeFilesEnabled;
        bool _autoExportRawDataEnabled;
        string _takeExportFolderPath;
        string _rawDataExportFolderPath;
        TextItemVM<AutoExportSubfolderOption> _selectedTakeExportSubfolderOption;
        TextItemVM<AutoExportSubfolderOption> _selectedRawDataExportSubfolderOption;
        ICommand _browseTakeExportFolderCommand;
        ICommand _browseRawDataExportFolderCommand;
        bool _rawDataOptionRawDataChecked;
        bool _rawDataOptionKeyMetricsChecked;
        bool _rawDataOptionPressureDataChecked;
        bool _rawDataOptionGroupKeyMetricsChecked;
        bool _autoImportEnabled;
        string _importWatchFolderPath;
        bool _showImportNotifications;
        ICommand _browseImportWatchFolderCommand;

        /// <summary>
        /// Selected language.
        /// </summary>
        public TextItemVM<CultureInfo> SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // A culture change that came from the localization service only moves the
                // selection; returning here skips saving and SetCulture.
                if (_isSyncingLanguage)
                {
                    this.RaiseAndSetIfChanged(ref _selectedLanguage, value);
                    return;
                }

                this.RaiseAndSetIfChanged(ref _selectedLanguage, value);

                // The System entry saves an empty language so the choice stays "follow the system"
                // on the next start, while the culture actually applied is the resolved one; e.g.
                // a Swedish system with "sv" available applies "sv".
                if (string.IsNullOrEmpty(value.Item.Name))
                {
                    _generalSettings.UpdateAndSaveIfNeeded(v => v.Language, string.Empty);

                    var systemCulture = ResolveSystemCulture();
                    Loc.Service.SetCulture(systemCulture);
                }
                else
                {
                    // Any other entry saves its culture name, such as "sv", which
                    // GetInitialLanguageSelection matches case-insensitively on the next start.
                    _generalSettings.UpdateAndSaveIfNeeded(v => v.Language, value.Item.Name);
                    Loc.Service.SetCulture(value.Item);
                }
            }
        }

        /// <summary>
        /// Raised when the ViewModel requests the UI to open a folder browser dialog.
        /// </summary>
        public event EventHandler<SelectFolderEventArgs> SelectFolderRequested;

        /// <summary>
        /// Gets or sets whether take files should be automatically exported.
        /// </summary>
        public bool AutoExportTakeFilesEnabled
        {
            get => _autoExportTakeFilesEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _autoExportTakeFilesEnabled, value);
                // Every assignment writes the nested AutoExport value and calls Save on the
                // general settings, even when the value is unchanged.
                _generalSettings.AutoExport.AutoExportTakeFilesEnabled = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets whether raw data files should be automatically exported.
        /// </summary>
        public bool AutoExportRawDataEnabled
        {
            get => _autoExportRawDataEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _autoExportRawDataEnabled, value);
                _generalSettings.AutoExport.AutoExportRawDataEnabled = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets the folder path for exported take files.
        /// </summary>
        public string TakeExportFolderPath
        {
            // Empty paths show a placeholder; the browse commands read the field, so the
            // placeholder is never offered as a starting folder.
            get => string.IsNullOrEmpty(_takeExportFolderPath) ? "Not configured" : _takeExportFolderPath;
            private set
            {
                // Private setter: only the matching browse command changes this path.
                this.RaiseAndSetIfChanged(ref _takeExportFolderPath, value);
                _generalSettings.AutoExport.TakeExportFolderPath = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets the folder path for exported raw data files.
        /// </summary>
        public string RawDataExportFolderPath
        {
            get => string.IsNullOrEmpty(_rawDataExportFolderPath) ? "Not configured" : _rawDataExportFolderPath;
            private set
            {
                this.RaiseAndSetIfChanged(ref _rawDataExportFolderPath, value);
                _generalSettings.AutoExport.RawDataExportFolderPath = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// List of available subfolder options for take exports.
        /// </summary>
        public ObservableCollection<TextItemVM<AutoExportSubfolderOption>> SubfolderOptionsList { get; }

        /// <summary>
        /// Gets or sets the selected take export subfolder option.
        /// </summary>
        public TextItemVM<AutoExportSubfolderOption> SelectedTakeExportSubfolderOption
        {
            get => _selectedTakeExportSubfolderOption;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedTakeExportSubfolderOption, value);
                // Only the enum value is saved; the constructor maps it back to the matching list
                // entry.
                _generalSettings.AutoExport.TakeExportSubfolderOption = value.Item;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets the selected raw data export subfolder option.
        /// </summary>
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

        /// <summary>
        /// Command to browse for take export folder.
        /// </summary>
        public ICommand BrowseTakeExportFolderCommand => _browseTakeExportFolderCommand ??=
            ReactiveCommand.Create(() =>
        {
            // An empty path is passed as null so the folder dialog has no start folder.
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Dialog.SelectTakeExportFolder.Title"),
                Description = Loc.Service.GetString("Dialog.SelectTakeExportFolder.Description"),
                SelectedPath = string.IsNullOrEmpty(_takeExportFolderPath) ? null : _takeExportFolderPath
            };

            // The handler runs synchronously and is expected to write the chosen folder into
            // args.SelectedPath; with no subscriber the arguments keep their initial value.
            SelectFolderRequested?.Invoke(this, args);

            // A null or empty result leaves the setting alone, so this command cannot clear a
            // configured folder; if SelectedPath still holds the old path, the same path is
            // assigned and saved again.
            if (!string.IsNullOrEmpty(args.SelectedPath))
            {
                TakeExportFolderPath = args.SelectedPath;
            }
        });

        /// <summary>
        /// Command to browse for raw data export folder.
        /// </summary>
        public ICommand BrowseRawDataExportFolderCommand => _browseRawDataExportFolderCommand ??=
            ReactiveCommand.Create(() =>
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

        /// <summary>
        /// Raw data option 1: Raw data files measure group and take related data (samples, club head, hands, key metrics, launch monitor data)
        /// </summary>
        public bool RawDataOptionRawDataChecked
        {
            get => _rawDataOptionRawDataChecked;
            set
            {
                this.RaiseAndSetIfChanged(ref _rawDataOptionRawDataChecked, value);
                // Each of the four raw data options is stored on its own, and the setters place no
                // rule on how many are checked.
                _generalSettings.AutoExport.RawDataOptionRawDataChecked = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Raw data option 2: Key metrics for the measure group and all takes
        /// </summary>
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

        /// <summary>
        /// Raw data option 3: 3x3 pressure data from the insole for the measure group and all takes
        /// </summary>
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

        /// <summary>
        /// Raw data option 4: Key metrics averaged across the group for selected body positions and swing types
        /// </summary>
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
        /// <summary>
        /// Gets or sets whether auto import is enabled.
        /// </summary>
        public bool AutoImportEnabled
        {
            get => _autoImportEnabled;
            set
            {
                // Saved alongside the export values in the same AutoExport object.
                this.RaiseAndSetIfChanged(ref _autoImportEnabled, value);
                _generalSettings.AutoExport.AutoImportEnabled = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets the watch folder path for auto import.
        /// </summary>
        public string ImportWatchFolderPath
        {
            get => string.IsNullOrEmpty(_importWatchFolderPath) ? "Not configured" : _importWatchFolderPath;
            private set
            {
                // Private setter: only BrowseImportWatchFolderCommand changes the watch folder.
                this.RaiseAndSetIfChanged(ref _importWatchFolderPath, value);
                _generalSettings.AutoExport.ImportWatchFolderPath = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets whether to show import notifications.
        /// </summary>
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
        /// Command to browse for import watch folder.
        /// </summary>
        public ICommand BrowseImportWatchFolderCommand => _browseImportWatchFolderCommand ??=
            ReactiveCommand.Create(() =>
        {
            var args = new SelectFolderEventArgs
            {
                Title = Loc.Service.GetString("Dialog.SelectImportWatchFolder.Title"),
                Description = Loc.Service.GetString("Dialog.SelectImportWatchFolder.Description"),
                SelectedPath = string.IsNullOrEmpty(_importWatchFolderPath) ? null : _importWatchFolderPath
            };

            // Same exchange as the export browse commands: a path written into the arguments by
            // the handler replaces the watch folder, an empty one leaves it unchanged.
            SelectFolderRequested?.Invoke(this, args);

            if (!string.IsNullOrEmpty(args.SelectedPath))
            {
                ImportWatchFolderPath = args.SelectedPath;
            }
        });

        /// <summary>
        /// Synchronizes the SelectedLanguage based on the current culture.
        /// </summary>
        void SyncSelectedLanguageFromCulture(CultureInfo culture)
        {
            // Matches by culture name ignoring case; a culture with no list entry leaves the
            // selection unchanged.
            var matchingLanguage = LanguagesList.FirstOrDefault(x =>
                x.Item.Name.Equals(culture.Name, StringComparison.OrdinalIgnoreCase));

            // Skips the guarded assignment when the entry is already selected, so nothing is
            // raised for a repeat of the current culture.
            if (matchingLanguage != null && !matchingLanguage.Equals(_selectedLanguage))
            {
                // Set before the assignment and cleared in finally, so a throwing setter cannot
                // leave later user choices treated as sync updates.
                _isSyncingLanguage = true;
                try
                {
                    SelectedLanguage = matchingLanguage;
                }
                finally
                {
                    _isSyncingLanguage = false;
                }
            }
        }

        static ObservableCollection<TextItemVM<CultureInfo>> CreateLanguagesList()
        {
            // Static and run from the constructor, so it reads the available cultures and the
            // System label in whatever culture is active then.
            var availableCultures = Loc.Service.AvailableCultures;

            var systemEntry = new TextItemVM<CultureInfo>(
                CultureInfo.InvariantCulture,
                Loc.Service.GetString("Settings.General.LanguageSystem"));

            var cultureEntries = availableCultures.Select(culture =>
            {
                var displayText = GetLanguageDisplayText(culture);
                return new TextItemVM<CultureInfo>(culture, displayText);
            });

            // The System entry always sits first, followed by the available cultures in the order
            // the service lists them.
            return new ObservableCollection<TextItemVM<CultureInfo>>([systemEntry, .. cultureEntries]);
        }

        /// <summary>
        /// Resolves the best matching culture for the system language.
        /// Tries full culture match first, then language-only match, then falls back to English.
        /// </summary>
        static CultureInfo ResolveSystemCulture()
        {
            // Compares against the original system culture rather than the current one, which may
            // already have been changed by a language choice.
            var availableCultures = Loc.Service.AvailableCultures;
            var systemCulture = Loc.Service.OriginalSystemCulture;

            // Try full culture match (e.g., "zh-CN")
            var exactMatch = availableCultures.FirstOrDefault(c =>
                c.Name.Equals(systemCulture.Name, StringComparison.OrdinalIgnoreCase));
            if (exactMatch != null)
                return exactMatch;

            // Try language-only match (e.g., "sv" for "sv-SE")
            var twoLetterCode = systemCulture.TwoLetterISOLanguageName;
            // The first available culture with the same two-letter code wins, so list order
            // decides between regional variants; e.g. "pt-BR" with only "pt-PT" available resolves
            // to "pt-PT".
            var languageMatch = availableCultures.FirstOrDefault(c =>
                c.TwoLetterISOLanguageName.Equals(twoLetterCode, StringComparison.OrdinalIgnoreCase));
            if (languageMatch != null)
                return languageMatch;

            // Fall back to English
            return availableCultures.First(c => c.Name.Equals("en", StringComparison.OrdinalIgnoreCase));
        }

        static string GetLanguageDisplayText(CultureInfo culture)
        {
            // Requires a non-empty native name, since the next step indexes its first character.
            var nativeName = culture.NativeName;
            var englishName = culture.EnglishName;

            // Capitalize first letter of native name
            nativeName = char.ToUpper(nativeName[0]) + nativeName[1..];

            // If native and English are the same, just show one
            if (nativeName.Equals(englishName, StringComparison.OrdinalIgnoreCase))
            {
                // For example, "English" equals its English name, so it is shown once instead of
                // "English (English)".
                return nativeName;
            }

            // Show native name with English in parentheses
            return $"{nativeName} ({englishName})";
        }

        /// <summary>
        /// Instance method because it reads the saved language and the list built just before it in
        /// the constructor.
        /// </summary>
        TextItemVM<CultureInfo> GetInitialLanguageSelection()
        {
            var savedLanguage = _generalSettings.Language;

            if (string.IsNullOrEmpty(savedLanguage))
            {
                // Empty means "System" is selected
                return LanguagesList.First(x => string.IsNullOrEmpty(x.Item.Name));
            }

            var matchingLanguage = LanguagesList.FirstOrDefault(x =>
                x.Item.Name.Equals(savedLanguage, StringComparison.OrdinalIgnoreCase));

            // A saved language no longer offered, e.g. "de" when German is not available, falls
            // back to the System entry instead of throwing.
            return matchingLanguage ?? LanguagesList.First(x => string.IsNullOrEmpty(x.Item.Name));
        }
    }
}
