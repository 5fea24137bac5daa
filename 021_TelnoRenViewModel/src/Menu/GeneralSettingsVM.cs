/*
 * Backs the general settings screen: each settable property writes its value into the shared
 * general or notification settings object and saves it, mostly raising a change notification for
 * the view. The constructor loads the stored units into three choice lists and starts a background
 * computation of database size and free disk space. It also builds a reactive flag from the
 * product and sport streams that decides whether launch monitor units are shown. The license state
 * text is updated by the license service's change event and by the update-check command. Picking a
 * unit system also resets both launch monitor units to match it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.NetFx.Extensions;
using MelraLin.Utils.NetFx.IO;
using MelraLin.WpfFramework.Audio;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using PrettyPrintNet;
using ReactiveUI;
using TelnoRen.Common;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Menu
{
    /// <summary>
    /// View model behind general settings
    /// </summary>
    public class GeneralSettingsVM : ReactiveObject, IGeneralSettingsVM
    {
        /// <summary>
        /// Created in the constructor for the database directory and shared with
        /// DatabaseMoveCommand, which hands it to the move service, so the size display and the
        /// move use the same object.
        /// </summary>
        private readonly DirectorySizeCache _databaseDirSizeCache;
        private readonly IDialogsVM _dialogsVM;
        private readonly GeneralSettings _generalSettings;
        private readonly MoveDatabaseService _moveDatabaseService;
        private readonly NotificationSettings _notificationSettings;
        private string _databaseLocationText;
        private string _databaseSizeAndFreeSpaceText;
        /// <summary>
        /// Only decides change notification in FacilityName; the getter reads the settings object
        /// instead, and this field starts null, so the first assignment of any non-null name
        /// raises.
        /// </summary>
        private string _facilityName;
        private ILessonBrandingSettingsVM _lessonBrandingSettings;
        private TextItemVM<LaunchMonitorDistanceUnit> _selectedLaunchMonitorDistanceUnit;
        private TextItemVM<LaunchMonitorSpeedUnit> _selectedLaunchMonitorSpeedUnit;
        private TextItemVM<UnitSystemType> _selectedUnitSystem;
        /// <summary>
        /// Fed by the product and sport stream built in the constructor; ShowLaunchMonitorUnits
        /// reads it.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorUnits;
        private ICommand _showLicenseConfigCommand;
        private ICommand _checkUpdatesCommand;
        private UnitSystemType _unitSystem;
        private bool _useSounds;
        private ICommand _databaseMoveCommand;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Holds a LicenseInfoStatesEnum name as text, written by the license change handler and by
        /// CheckUpdatesCommand.
        /// </summary>
        private string _state;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="dialogsVM"></param>
        /// <param name="settings"></param>
        /// <param name="productModel"></param>
        /// <param name="licenseService"></param>
        /// <param name="googleSettingsVM"></param>
        /// <param name="mailSettingsVM"></param>
        /// <param name="applicationPaths"></param>
        /// <param name="appRegistry"></param>
        /// <param name="pleaseWaitModel"></param>
        /// <param name="applicationModel"></param>
        /// <param name="videoEncoderSettingsVM"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public GeneralSettingsVM(IDialogsVM dialogsVM, ISettingsModel settings, ILicensedProductModel productModel,
                                 ILicenseService licenseService, IGoogleSettingsVM googleSettingsVM,
                                 IMailSettingsVM mailSettingsVM, IApplicationPaths applicationPaths,
                                 IAppRegistryService appRegistry, IPleaseWaitModel pleaseWaitModel,
                                 IApplicationModel applicationModel, IVideoEncoderSettingsVM videoEncoderSettingsVM)
        {
            if (appRegistry == null) throw new ArgumentNullException(nameof(appRegistry));
            if (pleaseWaitModel == null) throw new ArgumentNullException(nameof(pleaseWaitModel));
            if (applicationModel == null) throw new ArgumentNullException(nameof(applicationModel));
            if (videoEncoderSettingsVM == null) throw new ArgumentNullException(nameof(videoEncoderSettingsVM));
            _dialogsVM = dialogsVM;
            _licenseService = licenseService;
            // The handler is attached before the try block, so State still follows license changes
            // if the settings setup below throws.
            licenseService.LicenseChanged += LicenseService_LicenseChanged;
            // An exception in this block is logged and swallowed, and construction goes on with
            // whatever was assigned before it.
            try
            {
                _moveDatabaseService = new MoveDatabaseService(pleaseWaitModel, applicationModel, applicationPaths,
                                                               dialogsVM);
                _generalSettings = settings.General;
                _notificationSettings = settings.Notifications;
                // Goes through the property setter, but that setter only saves when the value
                // differs from the stored one, so this raises a notification without writing
                // settings.
                UnitSystem = _generalSettings.Units;
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to set unit system");
            }
            MailSettings = mailSettingsVM;
            VideoEncoderSettingsVM = videoEncoderSettingsVM;
            GoogleSettings = googleSettingsVM;
            // Built here from the lesson settings section rather than passed in like the other
            // child view models.
            LessonBrandingSettings = new LessonBrandingSettingsVM(settings.Lesson, productModel, applicationPaths);

            // The selected items set below are taken from these lists, so each selection is one of
            // the listed entries.
            UnitSystemsList = new ObservableCollection<TextItemVM<UnitSystemType>>
                                  {
                                      new TextItemVM<UnitSystemType>(UnitSystemType.Metric, "Metric (m, km/h)"),
                                      new TextItemVM<UnitSystemType>(UnitSystemType.Imperial, "Imperial (yd, mph)")
                                  };
            LaunchMonitorSpeedUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>>
                                              {
                                                  new TextItemVM<LaunchMonitorSpeedUnit>(
                                                      LaunchMonitorSpeedUnit.KilometersPerHour,
                                                      "Kilometers per hour (km/h)"),
                                                  new TextItemVM<LaunchMonitorSpeedUnit>(
                                                      LaunchMonitorSpeedUnit.MilesPerHour,
                                                      "Miles per hour (mph)")
                                              };
            LaunchMonitorDistanceUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>>
                                                 {
                                                     new TextItemVM<LaunchMonitorDistanceUnit>(
                                                         LaunchMonitorDistanceUnit.Metric,
                                                         "Meters (m) or centimeters (cm)"),
                                                     new TextItemVM<LaunchMonitorDistanceUnit>(
                                                         LaunchMonitorDistanceUnit.Imperial,
                                                         "Yards (yd) or feet (ft)")
                                                 };
            // Backing fields are set directly so the setters do not run: going through
            // SelectedUnitSystem would save and overwrite the stored launch monitor units with the
            // defaults for the unit system. First throws if a stored value matches neither of the
            // two entries listed above.
            _selectedUnitSystem = UnitSystemsList.First(x => x.Item == _generalSettings.Units);
            _selectedLaunchMonitorDistanceUnit =
                LaunchMonitorDistanceUnitsList.First(x => x.Item == _generalSettings.LaunchMonitorDistanceUnit);
            _selectedLaunchMonitorSpeedUnit =
                LaunchMonitorSpeedUnitsList.First(x => x.Item == _generalSettings.LaunchMonitorSpeedUnit);

            var dbDir = applicationPaths.DatabaseDir;
            DatabaseLocationText = "Path: " + dbDir.FullName;
            // Placeholder shown until the background task below replaces it.
            DatabaseSizeAndFreeSpaceText = "Calculating...";
            _databaseDirSizeCache = new DirectorySizeCache(dbDir, TimeSpan.FromMinutes(30));
            // Runs on the thread pool so the directory size calculation does not hold up
            // construction; with ConfigureAwait(false) the property is set, and its change raised,
            // from a pool thread.
            Task.Run(async () =>
                     {
                         DatabaseSizeAndFreeSpaceText =
                             await GetDatabaseSizeAndFreeSpaceStringAsync(dbDir, _databaseDirSizeCache).
                                 ConfigureAwait(false);
                     });
            // CombineLatest emits only once both Product and Sport have produced a value, then
            // again whenever either changes. Example: flags including LaunchMonitor with sport
            // Golf give true; the same flags with any other sport give false. On error the
            // exception is logged and the stream ends empty, so the property keeps its last value.
            _showLaunchMonitorUnits =
                productModel.Product.CombineLatest(productModel.Sport,
                                                   (product, sport) =>
                                                   product.HasFlag(MotionCatalystLicense.LicenseProducts.LaunchMonitor) &&
                                                   sport == SportEnum.Golf).
                    Catch<bool, Exception>(e =>
                                           {
                                               Log.VM.Error(e,
                                                            "Error when determining whether to show the launch monitor units or not");
                                               return Observable.Empty<bool>();
                                           }).ToProperty(this, vm => vm.ShowLaunchMonitorUnits);
        }

        /// <summary>
        /// Replaces whatever State holds, such as the Checking text set by CheckUpdatesCommand,
        /// with NewVersionAvailable when the service reports a newer version and Active otherwise.
        /// </summary>
        private void LicenseService_LicenseChanged()
        {
            State = _licenseService.IsNewVersionAvailable()
                        ? LicenseInfoStatesEnum.NewVersionAvailable.ToString()
                        : LicenseInfoStatesEnum.Active.ToString();
        }

        /// <summary>
        /// Lesson branding settings
        /// </summary>
        public ILessonBrandingSettingsVM LessonBrandingSettings
        {
            get { return _lessonBrandingSettings; }
            set { this.RaiseAndSetIfChanged(ref _lessonBrandingSettings, value); }
        }

        /// <summary>
        /// Returns "Size: N/A" when the directory is missing. Otherwise it awaits the size from the
        /// shared cache and reads the free space on the drive that holds the directory. It casts
        /// both byte counts to ulong and formats each with FileSize.ToShortString into "Size:
        /// &lt;size&gt; (&lt;free&gt; remaining)".
        /// </summary>
        private async Task<string> GetDatabaseSizeAndFreeSpaceStringAsync(DirectoryInfo databaseDir,
                                                                          DirectorySizeCache
                                                                              databaseDirSizeCache)
        {
            if (databaseDir == null) throw new ArgumentNullException(nameof(databaseDir));
            if (!databaseDir.Exists)
            {
                return "Size: N/A";
            }
            var size = FileSize.ToShortString((ulong)await databaseDirSizeCache.GetSizeAsync());
            var remainingBytes = FileSize.ToShortString(((ulong)databaseDir.GetDrive().AvailableFreeSpace));
            var dbSizeText = "Size: " + size + " (" + remainingBytes + " remaining)";
            return dbSizeText;
        }

        /// <summary>
        /// Facility name
        /// </summary>
        public string FacilityName
        {
            // Reads the settings object, not _facilityName, so the view always sees the stored
            // name.
            get { return _generalSettings.FacilityName; }
            set
            {
                // The notification compares against _facilityName while the save compares against
                // the settings object, so a name equal to the stored one is not written again.
                this.RaiseAndSetIfChanged(ref _facilityName, value);
                if (_generalSettings.FacilityName != _facilityName)
                {
                    _generalSettings.FacilityName = _facilityName;
                    _generalSettings.Save();
                }
            }
        }

        /// <summary>
        /// Unit system. Metric or Imperial
        /// </summary>
        public UnitSystemType UnitSystem
        {
            get { return _unitSystem; }
            set
            {
                // Saves only when the stored unit differs, which lets the constructor assign the
                // loaded value without a write.
                this.RaiseAndSetIfChanged(ref _unitSystem, value);
                if (_generalSettings.Units != value)
                {
                    _generalSettings.Units = value;
                    _generalSettings.Save();
                }
            }
        }

        /// <summary>
        /// Google settings
        /// </summary>
        public IGoogleSettingsVM GoogleSettings { get; set; }

        /// <summary>
        /// Mail settings
        /// </summary>
        public IMailSettingsVM MailSettings { get; set; }

        /// <summary>
        /// Video encoding
        /// </summary>
        public IVideoEncoderSettingsVM VideoEncoderSettingsVM { get; }
        /// <summary>
        /// State
        /// </summary>
        public string State
        {
            get { return _state; }
            set { this.RaiseAndSetIfChanged(ref _state, value); }
        }
        /// <summary>
        /// Show license config
        /// </summary>
        public ICommand ShowLicenseConfigCommand
        {
            // Created on first access and cached, so every binding gets the same command instance.
            get { return _showLicenseConfigCommand ?? (_showLicenseConfigCommand = new DelegateCommand(_dialogsVM.ShowLicenseDialog)); }
        }

        /// <summary>
        /// Force a new remote check
        /// </summary>
        public ICommand CheckUpdatesCommand
        {
            get
            {
                return _checkUpdatesCommand ?? (_checkUpdatesCommand = new DelegateCommand(() =>
                                                                                                {
                                                                                                    // Set before the check starts so the view shows
                                                                                                    // Checking at once, until the license change handler
                                                                                                    // replaces it.
                                                                                                    State = LicenseInfoStatesEnum.Checking.ToString();
                                                                                                    _licenseService.StartRemoteCheck();
                                                                                                }));
            }
        }

        /// <summary>
        /// Use sounds
        /// </summary>
        public bool UseSounds
        {
            get { return _generalSettings.UseSounds; }
            set
            {
                // The static SoundPlayerService flag switches at once, and settings are saved on
                // every assignment, even an unchanged one; _useSounds starts false and is never
                // loaded from settings, so it only decides whether a notification is raised.
                this.RaiseAndSetIfChanged(ref _useSounds, value);
                SoundPlayerService.UseSounds = value;
                _generalSettings.UseSounds = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Allow beta versions
        /// </summary>
        public bool AllowBetaVersions
        {
            get { return _notificationSettings.NotifyBetaVersions; }
            set
            {
                // Returning early on an equal value skips both the save and the notification.
                if (_notificationSettings.NotifyBetaVersions == value)
                {
                    return;
                }
                _notificationSettings.NotifyBetaVersions = value;
                _notificationSettings.Save();
                this.RaisePropertyChanged(nameof(AllowBetaVersions));
            }
        }

        /// <summary>
        /// List of unit systems
        /// </summary>
        public ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }

        /// <summary>
        /// List of launch monitor speed units
        /// </summary>
        public ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>> LaunchMonitorSpeedUnitsList { get; }

        /// <summary>
        /// List of launch monitor distance units
        /// </summary>
        public ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>> LaunchMonitorDistanceUnitsList { get; }

        /// <summary>
        /// Selected unit system
        /// </summary>
        public TextItemVM<UnitSystemType> SelectedUnitSystem
        {
            get { return _selectedUnitSystem; }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedUnitSystem, value);
                // Writes the settings field directly rather than through UnitSystem, so the
                // UnitSystem property keeps its earlier value. The value must not be null, since
                // Item is read without a check.
                _generalSettings.Units = value.Item;
                _generalSettings.Save();
                // Assigning through the properties runs their setters, so each launch monitor unit
                // is saved as well, three saves in all. Example: choosing Imperial selects yards
                // and miles per hour; any other choice selects meters and kilometers per hour.
                SelectedLaunchMonitorDistanceUnit = value.Item == UnitSystemType.Imperial
                                                        ? LaunchMonitorDistanceUnitsList.First(
                                                            x => x.Item == LaunchMonitorDistanceUnit.Imperial)
                                                        : LaunchMonitorDistanceUnitsList.First(
                                                            x => x.Item == LaunchMonitorDistanceUnit.Metric);
                SelectedLaunchMonitorSpeedUnit = value.Item == UnitSystemType.Imperial
                                                     ? LaunchMonitorSpeedUnitsList.First(
                                                         x => x.Item == LaunchMonitorSpeedUnit.MilesPerHour)
                                                     : LaunchMonitorSpeedUnitsList.First(
                                                         x => x.Item == LaunchMonitorSpeedUnit.KilometersPerHour);
            }
        }

        /// <summary>
        /// Selected launch monitor speed unit
        /// </summary>
        public TextItemVM<LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit
        {
            get { return _selectedLaunchMonitorSpeedUnit; }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedLaunchMonitorSpeedUnit, value);
                // Saves on every assignment, including one made by SelectedUnitSystem; the value
                // must not be null.
                _generalSettings.LaunchMonitorSpeedUnit = value.Item;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Selected launch monitor distance
        /// </summary>
        public TextItemVM<LaunchMonitorDistanceUnit> SelectedLaunchMonitorDistanceUnit
        {
            get { return _selectedLaunchMonitorDistanceUnit; }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedLaunchMonitorDistanceUnit, value);
                // Also assigned by SelectedUnitSystem to follow the chosen unit system; saves
                // every time, and a null value would throw on Item.
                _generalSettings.LaunchMonitorDistanceUnit = value.Item;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Turn on or off using DirectX renderer engine in main window.
        /// </summary>
        public bool UseDxRendering
        {
            get { return _generalSettings.UseDxRendering; }
            set
            {
                // Every assignment, even of the current value, saves the setting and shows the
                // restart dialog, since the dialog tells the user the change only takes effect
                // after a restart.
                _generalSettings.UseDxRendering = value;
                _generalSettings.Save();
                this.RaisePropertyChanged(nameof(UseDxRendering));
                MessageDialog.Current.ShowInfoDialog("Restart " + ProductInformation.ProductName,
                    "Please restart " + ProductInformation.ProductName +
                    " in order for this setting change to take effect");
            }
        }

        /// <summary>
        /// Turn on or off using DirectX encoding engine in main window. 
        /// (DirectX or Software method)
        /// </summary>
        public bool UseDxEncoding
        {
            get { return _generalSettings.UseDxEncoding; }
            set
            {
                // Same save, notify and restart-prompt sequence as UseDxRendering.
                _generalSettings.UseDxEncoding = value;
                _generalSettings.Save();
                this.RaisePropertyChanged(nameof(UseDxEncoding));
                MessageDialog.Current.ShowInfoDialog("Restart " + ProductInformation.ProductName,
                    "Please restart " + ProductInformation.ProductName +
                    " in order for this setting change to take effect");
            }
        }

        /// <summary>
        /// Use quick buffering when capturing videos. 
        /// </summary>
        public bool UseCaptureQuickBuffering
        {
            get { return _generalSettings.UseCaptureQuickBuffering; }
            set
            {
                // Saves and notifies on each assignment, with no restart prompt.
                _generalSettings.UseCaptureQuickBuffering = value;
                _generalSettings.Save();
                this.RaisePropertyChanged(nameof(UseCaptureQuickBuffering));
            }
        }



        /// <summary>
        /// Restore session on startup turns load session at startup feature on and off.
        /// </summary>
        public bool RestoreSessionOnStartup
        {
            get { return _generalSettings.RestoreSessionOnStartup; }
            set
            {
                // Saves without raising a change notification, so other bindings to this property
                // are not refreshed by this assignment.
                _generalSettings.RestoreSessionOnStartup = value;
                _generalSettings.Save();
            }
        }

        /// <summary>
        /// Database location text
        /// </summary>
        public string DatabaseLocationText
        {
            get { return _databaseLocationText; }
            // Set once in the constructor from the database directory path.
            private set { this.RaiseAndSetIfChanged(ref _databaseLocationText, value); }
        }

        /// <summary>
        /// The text is displayed in format: "Size: 1,2mb (1,1gb remaining)". It contains information about the database directory size and the remaining
        /// size in the directory desk
        /// </summary>
        public string DatabaseSizeAndFreeSpaceText
        {
            get { return _databaseSizeAndFreeSpaceText; }
            // Written from a thread pool thread by the constructor's background task.
            private set { this.RaiseAndSetIfChanged(ref _databaseSizeAndFreeSpaceText, value); }
        }

        /// <summary>
        /// Command to move database
        /// </summary>
        public ICommand DatabaseMoveCommand
        {
            get
            {
                // The command is created once; its async lambda passes the shared size cache to
                // the move service.
                return _databaseMoveCommand ??
                       (_databaseMoveCommand =
                        new DelegateCommand(async () =>
                                                  {
                                                      try
                                                      {
                                                          await
                                                              _moveDatabaseService.MoveDatabaseAsync(
                                                                  _databaseDirSizeCache);
                                                      }
                                                      catch (Exception)
                                                      {
                                                          // The dialog reports the failure to the user, then
                                                          // the exception is rethrown so it keeps propagating
                                                          // out of the command's handler.
                                                          MessageDialog.Current.ShowErrorDialog(
                                                              "Failed to move database",
                                                              "Failed to move database, unknown error.");
                                                          throw;
                                                      }
                                                  }));
            }
        }
        /// <summary>
        /// Whether or not to show launch monitor units to the customer. They are shown when the
        /// license includes the launch monitor product and the selected sport is golf.
        /// </summary>
        public bool ShowLaunchMonitorUnits
        {
            // Reads the helper built in the constructor; it holds false until the product and
            // sport streams have both produced a value.
            get { return _showLaunchMonitorUnits.Value; }
        }
    }
}
