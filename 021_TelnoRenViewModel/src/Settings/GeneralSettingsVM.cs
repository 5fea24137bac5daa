/*
 * A view model for a general settings page. Most setters write their value through to
 * GeneralSettings or NotificationSettings with UpdateAndSaveIfNeeded. The constructor subscribes
 * to license service events and builds fixed option lists. It then picks the entries that match
 * the stored settings, starts a background calculation of database size and free space, and
 * derives ShowLaunchMonitorUnits from the product and sport streams. Choosing a unit system also
 * changes the launch monitor speed and distance selections. Dispose releases the reactive property
 * helper and the disposable group.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MelraLin.WPF.Audio;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Settings;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Menu;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.ViewModel.Settings;

public class GeneralSettingsVM : ReactiveObject, IGeneralSettingsVM
{
    /// <summary>
    /// Directory size cache with a 30-minute lifetime. DatabaseMoveCommand hands the same instance
    /// to the move service.
    /// </summary>
    private readonly DirectorySizeCache _databaseDirSizeCache;
    private readonly ILicenseService _licenseService;
    private readonly IDialogsVM _dialogsVM;
    private readonly GeneralSettings _generalSettings;
    private readonly MoveDatabaseService _moveDatabaseService;
    private readonly NotificationSettings _notificationSettings;
    private string _databaseLocationText;
    private string _databaseSizeAndFreeSpaceText;
    private TextItemVM<LaunchMonitorDistanceUnit> _selectedLaunchMonitorDistanceUnit;
    private TextItemVM<LaunchMonitorSpeedUnit> _selectedLaunchMonitorSpeedUnit;
    private TextItemVM<UnitSystemType> _selectedUnitSystem;
    private ISoundItemVM _selectedSound;
    /// <summary>
    /// Owns the subscription to the combined product and sport stream. Dispose releases it.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _showLaunchMonitorUnits;
    private ICommand _showLicenseConfigCommand;
    private ICommand _checkUpdatesCommand;
    private UnitSystemType _unitSystem;
    private bool _useSounds;
    private ICommand _databaseMoveCommand;
    private bool _isLicenseExpired;
    /// <summary>
    /// Holds the name of a LicenseInfoStatesEnum value. Both LicenseService_LicenseChanged and
    /// CheckUpdatesCommand assign it.
    /// </summary>
    private string _state;
    private readonly IToastVM _toastVM;

    public GeneralSettingsVM(
        IDialogsVM dialogsVM,
        ISettingsModel settings,
        ILicensedProductModel productModel,
        ISportActivityModel sportActivityModel,
        ILicenseService licenseService,
        IApplicationPaths applicationPaths,
        IPleaseWaitModel pleaseWaitModel,
        IApplicationModel applicationModel,
        IToastVM toastVM)
    {
        ArgumentNullException.ThrowIfNull(pleaseWaitModel);
        ArgumentNullException.ThrowIfNull(applicationModel);
        _dialogsVM = dialogsVM;

        _licenseService = licenseService;
        _toastVM = toastVM;
        // LicenseChanged refreshes State and IsLicenseExpired. RemoteCheckEvent refreshes
        // LicenseReferenceId.
        _licenseService.LicenseChanged += LicenseService_LicenseChanged;
        _licenseService.RemoteCheckEvent += LicenseService_OnRemoteCheckEvent;

        // An exception here is logged rather than rethrown, so construction goes on. The later
        // lookups read _generalSettings, which is only assigned inside this block.
        try
        {
            _moveDatabaseService = new MoveDatabaseService(pleaseWaitModel, applicationModel,
                applicationPaths,
                dialogsVM);
            _generalSettings = settings.General;
            _notificationSettings = settings.Notifications;
            // Setting the property, not the field, raises a change notification and passes the
            // same stored value back to UpdateAndSaveIfNeeded.
            UnitSystem = _generalSettings.Units;
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to set unit system");
        }

        UnitSystemsList = new TextItemVM<UnitSystemType>[]
        {
            new(UnitSystemType.Metric, $"Metric (m, km/h)"),
            new(UnitSystemType.Imperial, $"Imperial (yd, mph)")
        }.ToObservableCollection();

        LaunchMonitorSpeedUnitsList = new TextItemVM<LaunchMonitorSpeedUnit>[]
        {
            new(LaunchMonitorSpeedUnit.KilometerPerHour, $"Kilometers per hour (km/h)"),
            new(LaunchMonitorSpeedUnit.MilesPerHour, $"Miles per hour (mph)")
        }.ToObservableCollection();

        LaunchMonitorDistanceUnitsList = new TextItemVM<LaunchMonitorDistanceUnit>[]
        {
            new(LaunchMonitorDistanceUnit.MetersCentimeters, $"Meters (m) or centimeters (cm)"),
            new(LaunchMonitorDistanceUnit.YardsFeet, $"Yards (yd) or feet (ft)")
        }.ToObservableCollection();

        SoundTypesList = new ISoundItemVM[]
        {
            new SoundItemVM(SoundType.Standard, $"Standard"),
            new SoundItemVM(SoundType.SoftBell, $"Soft bell"),
            new SoundItemVM(SoundType.Xylophone, $"Xylophone")
        }.ToObservableCollection();

        // The backing fields are set directly so that no setter runs. The SelectedUnitSystem
        // setter would overwrite the stored launch monitor units with the defaults for that unit
        // system. First throws if a stored value matches no list entry.
        _selectedUnitSystem = UnitSystemsList.First(x => x.Item == _generalSettings.Units);
        _selectedLaunchMonitorDistanceUnit = LaunchMonitorDistanceUnitsList.First(
            x => x.Item == _generalSettings.LaunchMonitorDistanceUnit);
        _selectedLaunchMonitorSpeedUnit = LaunchMonitorSpeedUnitsList.First(x =>
            x.Item == _generalSettings.LaunchMonitorSpeedUnit);
        _selectedSound = SoundTypesList.First(x => x.SoundType == _generalSettings.SoundType);

        var databaseDir = applicationPaths.DatabaseDir;
        DatabaseLocationText = $"Path: {databaseDir.FullName}";
        // This placeholder stays visible until the background calculation below replaces it.
        DatabaseSizeAndFreeSpaceText = $"Calculating...";
        _databaseDirSizeCache = new DirectorySizeCache(databaseDir, TimeSpan.FromMinutes(30));
        // The calculation runs on the thread pool. Because of ConfigureAwait(false), the text
        // property may be set off the UI thread. Failures go to the logging lambda given to
        // ForgetAsync.
        Task.Run(async () =>
        {
            DatabaseSizeAndFreeSpaceText =
                await GetDatabaseSizeAndFreeSpaceStringAsync(databaseDir, _databaseDirSizeCache)
                    .ConfigureAwait(false);
        }).ForgetAsync(e => Log.VM.Error(e, "Failed to get database size/free space"));

        // Yields true only when the product flags include SET and the current sport is Golf. For
        // example, SET with any other sport gives false. CombineLatest emits nothing until both
        // streams have produced a value. On error the stream is logged and ends empty, so the
        // property keeps its last value, or false if none arrived.
        _showLaunchMonitorUnits = productModel.Product
            .CombineLatest(sportActivityModel.Sport,
                (product, sport) =>
                    product.HasFlag(MotionCatalystLicense.LicenseProducts.SET) && sport == SportEnum.Golf)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e,
                    "Error when determining whether to show the launch monitor units or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.ShowLaunchMonitorUnits);

        // The chained assignment sets the static SoundPlayerService flag and the field from the
        // stored setting. The GUI sound settings are changed through BeginInvoke on their own
        // dispatcher, which queues the write on the thread that owns that object.
        _useSounds = SoundPlayerService.UseSounds = settings.General.UseSounds;
        GlobalGuiSoundSettings.SoundSettings.Dispatcher.BeginInvoke(() =>
            GlobalGuiSoundSettings.SoundSettings.UseSounds = _useSounds);
    }

    /// <summary>
    /// Only UpdateReferenceId matters here. LicenseReferenceId has no backing field, so bindings
    /// must be told to read it again.
    /// </summary>
    private void LicenseService_OnRemoteCheckEvent(LicenseService.RemoteCheckEventType obj)
    {
        if (obj == LicenseService.RemoteCheckEventType.UpdateReferenceId)
        {
            this.RaisePropertyChanged(nameof(LicenseReferenceId));
        }
    }

    private bool _isDisposed;
    private readonly DisposableGroup _cd = new();

    /// <summary>
    /// A second call returns at once. The flag is set in finally, so a Dispose that throws is not
    /// attempted again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _showLaunchMonitorUnits.Dispose();
            _cd.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void LicenseService_LicenseChanged()
    {
        // State becomes "NewVersionAvailable" or "Ok", depending on IsNewVersionAvailable. Expired
        // means the license has expired or the updates have expired.
        var t = _licenseService.IsNewVersionAvailable()
            ? LicenseInfoStatesEnum.NewVersionAvailable
            : LicenseInfoStatesEnum.Ok;
        State = t.ToString();
        IsLicenseExpired = _licenseService.HasLicenseExpired() ||
                           _licenseService.HasUpdatesExpired();
    }

    /// <summary>
    /// Returns "Size: N/A" when the directory does not exist. Otherwise it formats the cached
    /// directory size and the free space on that directory's drive as "Size: x (y remaining)".
    /// </summary>
    private async Task<string> GetDatabaseSizeAndFreeSpaceStringAsync(DirectoryInfo databaseDir,
        DirectorySizeCache databaseDirSizeCache)
    {
        ArgumentNullException.ThrowIfNull(databaseDir);

        var exists = databaseDir.Exists;

        if (!exists)
        {
            return $"Size: N/A";
        }

        // The cache returns its stored size while it is within its 30-minute lifetime.
        var databaseDirSize = await databaseDirSizeCache.GetSizeAsync();
        
        string size = PrettyPrintNet.FileSize.ToShortString((ulong)databaseDirSize, null, null);

        // Free space is measured on the drive that holds the database directory, not inside the
        // directory.
        var databaseDrive = databaseDir.GetDrive();

        string remaining = PrettyPrintNet.FileSize.ToShortString((ulong)databaseDrive.AvailableFreeSpace, null,
            null);
        return $"Size: {size} ({remaining} remaining)";
    }

    /// <summary>
    /// SelectedUnitSystem writes the same Units setting but does not update this property.
    /// </summary>
    public UnitSystemType UnitSystem
    {
        get => _unitSystem;
        set
        {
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
    /// The command is created on first access and then reused.
    /// </summary>
    public ICommand ShowLicenseConfigCommand => _showLicenseConfigCommand ??=
        new DelegateCommand(_dialogsVM.ShowLicenseDialog);

    /// <summary>
    /// State shows Checking until another assignment replaces it, such as the one in
    /// LicenseService_LicenseChanged.
    /// </summary>
    public ICommand CheckUpdatesCommand => _checkUpdatesCommand ??=
        new DelegateCommand(() =>
        {
            State = LicenseInfoStatesEnum.Checking.ToString();
            _licenseService.StartRemoteCheck();
        });

    /// <summary>
    /// The setter runs in this order: notify, set the static sound flag, queue the GUI update on
    /// its dispatcher, show a toast if a toast view model was supplied, then save.
    /// </summary>
    public bool UseSounds
    {
        get => _useSounds;
        set
        {
            this.RaiseAndSetIfChanged(ref _useSounds, value);

            SoundPlayerService.UseSounds = value;

            GlobalGuiSoundSettings.SoundSettings.Dispatcher.BeginInvoke(() =>
                GlobalGuiSoundSettings.SoundSettings.UseSounds = value);
            _toastVM?.ShowToast(value ? "Sound alerts on" : "Sound alerts muted");
            _generalSettings.UpdateAndSaveIfNeeded(v => v.UseSounds, value);
        }
    }

    /// <summary>
    /// There is no backing field because the getter reads the settings object directly. The
    /// notification is therefore raised by hand after saving.
    /// </summary>
    public bool AllowBetaVersions
    {
        get => _notificationSettings.NotifyBetaVersions;
        set
        {
            _notificationSettings.UpdateAndSaveIfNeeded(v => v.NotifyBetaVersions, value);
            this.RaisePropertyChanged();
        }
    }

    public ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }

    public ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>> LaunchMonitorSpeedUnitsList
    {
        get;
    }

    public ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>>
        LaunchMonitorDistanceUnitsList
    {
        get;
    }

    public ObservableCollection<ISoundItemVM> SoundTypesList { get; }

    /// <summary>
    /// Imperial selects YardsFeet and MilesPerHour. Any other unit system selects MetersCentimeters
    /// and KilometerPerHour. Each of those setters saves as well, so one choice here causes up to
    /// three saves. A null value throws at value.Item.
    /// </summary>
    public TextItemVM<UnitSystemType> SelectedUnitSystem
    {
        get => _selectedUnitSystem;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedUnitSystem, value);

            _generalSettings.UpdateAndSaveIfNeeded(v => v.Units, value.Item);

            SelectedLaunchMonitorDistanceUnit = value.Item == UnitSystemType.Imperial
                ? LaunchMonitorDistanceUnitsList.First(x =>
                    x.Item == LaunchMonitorDistanceUnit.YardsFeet)
                : LaunchMonitorDistanceUnitsList.First(x =>
                    x.Item == LaunchMonitorDistanceUnit.MetersCentimeters);

            SelectedLaunchMonitorSpeedUnit = value.Item == UnitSystemType.Imperial
                ? LaunchMonitorSpeedUnitsList.First(x => x.Item == LaunchMonitorSpeedUnit.MilesPerHour)
                : LaunchMonitorSpeedUnitsList.First(x =>
                    x.Item == LaunchMonitorSpeedUnit.KilometerPerHour);
        }
    }

    /// <summary>
    /// Reads value.Item, so a null selection throws after the notification has already gone out.
    /// </summary>
    public TextItemVM<LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit
    {
        get => _selectedLaunchMonitorSpeedUnit;
        set
        {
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

    /// <summary>
    /// Saves the SoundType of the chosen item. The list only offers Standard, SoftBell and
    /// Xylophone.
    /// </summary>
    public ISoundItemVM SelectedSound
    {
        get => _selectedSound;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedSound, value);

            _generalSettings.UpdateAndSaveIfNeeded(v => v.SoundType, value.SoundType);
        }
    }

    /// <summary>
    /// Raises no change notification. Bindings see the new value only when they read the property
    /// again.
    /// </summary>
    public bool RestoreSessionOnStartup
    {
        get => _generalSettings.RestoreSessionOnStartup;
        set =>
            _generalSettings.UpdateAndSaveIfNeeded(v => v.RestoreSessionOnStartup, value);
    }

    public string DatabaseLocationText
    {
        get => _databaseLocationText;
        private set => this.RaiseAndSetIfChanged(ref _databaseLocationText, value);
    }

    public string DatabaseSizeAndFreeSpaceText
    {
        get => _databaseSizeAndFreeSpaceText;
        private set =>
            this.RaiseAndSetIfChanged(ref _databaseSizeAndFreeSpaceText, value);
    }

    /// <summary>
    /// The size cache is shared so the move service can work with it. On failure an error dialog is
    /// shown and the exception is rethrown out of the async lambda.
    /// </summary>
    public ICommand DatabaseMoveCommand => _databaseMoveCommand ??= new DelegateCommand(
        async () =>
        {
            try
            {
                await _moveDatabaseService.MoveDatabaseAsync(_databaseDirSizeCache);
            }
            catch (Exception)
            {
                MessageDialog.Current.ShowErrorDialog("Failed to move database",
                    "Failed to move database, unknown error.");
                throw;
            }
        });

    /// <summary>
    /// Stays false until the combined product and sport stream first emits.
    /// </summary>
    public bool ShowLaunchMonitorUnits => _showLaunchMonitorUnits.Value;
    /// <summary>
    /// Null when there is no remote check response or the response has no license.
    /// </summary>
    public string LicenseReferenceId => _licenseService.RemoteCheckResponse?.License?.ReferenceId;
}
