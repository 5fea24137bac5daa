/*
 * Supplies sample general-settings values for design views: license and database texts, sound,
 * unit, launch-monitor unit and language lists, and auto-export and auto-import fields. The
 * constructor fills each list, then takes the first entry of each as the current selection, so
 * list order decides what the view shows as selected. The nested lesson-branding and sign-in
 * settings come from their own design view models, created in field initializers that run before
 * the constructor body. Selections are auto-properties like the rest, and reassigning one raises
 * no change notification.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design.Settings;

public class GeneralSettingsDesignVM : ReactiveObject, IGeneralSettingsVM
{
    #region General

    public bool AllowBetaVersions { get; set; }
    public bool ReopenLastStudent { get; set; }
    public bool RestoreStackContents { get; set; }
    public bool ReopenLastTake { get; set; }

    /// <summary>
    /// Fixed display texts that are not computed from a real database path or disk.
    /// </summary>
    public string DatabaseLocationText => "Path: C:\\ProgramData\\TelnoRen\\database";
    public ICommand DatabaseMoveCommand => null;
    public string DatabaseSizeAndFreeSpaceText => "Size: 250 GB (53 GB remaining)";
    public string State { get; set; }

    /// <summary>
    /// The same sample sections the lesson sharing page shows.
    /// </summary>
    public TelnoRen.ViewModel.Interfaces.Settings.LessonSharing.ILessonBrandingSettingsVM LessonBrandingSettings { get; } = new LessonSharing.LessonBrandingSettingsDesignVM();
    public IGoogleSettingsVM GoogleSettings { get; } = new OAuthLoginAndProfileInfoDesignVM();

    public ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>>
        LaunchMonitorDistanceUnitsList { get; }

    public ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>>
        LaunchMonitorSpeedUnitsList { get; }

    public TextItemVM<LaunchMonitorDistanceUnit> SelectedLaunchMonitorDistanceUnit { get; set; }

    public TextItemVM<LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit { get; set; }

    public TextItemVM<UnitSystemType> SelectedUnitSystem { get; set; }

    public ISoundItemVM SelectedSound { get; set; }
    public bool ShowLaunchMonitorUnits { get; set; }
    public bool IsLicenseExpired { get; set; }

    public ICommand ShowLicenseConfigCommand => null;
    public ICommand CheckUpdatesCommand => null;

    #endregion

    #region Sounds

    public GeneralSettingsDesignVM()
    {
        UseSounds = true;
        // UnitSystem is set on its own, and SelectedUnitSystem is assigned later from the list.
        // The two are not linked, so changing one leaves the other unchanged. Both start as
        // Metric.
        UnitSystem = UnitSystemType.Metric;

        // Metric is placed first, which is why the later First() selection agrees with UnitSystem.
        UnitSystemsList = new ObservableCollection<TextItemVM<UnitSystemType>>
        {
            new(UnitSystemType.Metric, "Metric (m, km/h)"),
            new(UnitSystemType.Imperial, "Imperial (yd, mph)"),
        };

        LaunchMonitorSpeedUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorSpeedUnit>>
        {
            new TextItemVM<LaunchMonitorSpeedUnit>(LaunchMonitorSpeedUnit.KilometerPerHour,
                "Kilometers per hour (km/h)"),
            new TextItemVM<LaunchMonitorSpeedUnit>(LaunchMonitorSpeedUnit.MilePerHour, "Miles per hour (mph)")
        };

        LaunchMonitorDistanceUnitsList = new ObservableCollection<TextItemVM<LaunchMonitorDistanceUnit>>
        {
            new TextItemVM<LaunchMonitorDistanceUnit>(LaunchMonitorDistanceUnit.MeterOrCentimeter,
                "Meters (m) or centimeters (cm)"),
            new TextItemVM<LaunchMonitorDistanceUnit>(LaunchMonitorDistanceUnit.YardOrFoot,
                "Yards (yd) or feet (ft)")
        };


        // Each sound entry pairs a SoundType with its display label. Standard is first, so it
        // becomes SelectedSound.
        SoundTypesList = new ObservableCollection<ISoundItemVM>([
            new SoundItemDesignVM(SoundType.CaptureCountdownTimer, "Standard"),
            new SoundItemDesignVM(SoundType.CaptureCountdownTimerBell, "Soft bell"),
            new SoundItemDesignVM(SoundType.CaptureCountdownTimerXylo, "Xylophone")
        ]);

        // Each CultureInfo is built from a culture name. The constructor throws
        // CultureNotFoundException for a name the system does not know, and that would fail the
        // whole view model. English is first, so it becomes SelectedLanguage.
        LanguagesList =
        [
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("en"), "English"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("es"), "Español (Spanish)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("de"), "Deutsch (German)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("fr"), "Français (French)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("ja"), "日本語 (Japanese)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("ko"), "한국어 (Korean)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("zh-Hans"), "简体中文 (Chinese Simplified)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("pt"), "Português (Portuguese)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("it"), "Italiano (Italian)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("ru"), "Русский (Russian)"),
            new TextItemVM<System.Globalization.CultureInfo>(new System.Globalization.CultureInfo("hi"), "हिन्दी (Hindi)"),
        ];

        // Selections run after every list is assigned, because First() throws
        // ArgumentNullException on a null list and InvalidOperationException on an empty one. Each
        // selected item is the list's own instance.
        SelectedUnitSystem = UnitSystemsList.First();
        SelectedLaunchMonitorDistanceUnit = LaunchMonitorDistanceUnitsList.First();
        SelectedLaunchMonitorSpeedUnit = LaunchMonitorSpeedUnitsList.First();
        SelectedSound = SoundTypesList.First();
        SelectedLanguage = LanguagesList.First();

        LicenseReferenceId = "AXJKLU";
    }

    public UnitSystemType UnitSystem { get; set; }

    public ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }
    public ObservableCollection<ISoundItemVM> SoundTypesList { get; }

    public bool UseSounds { get; set; }

    public string LicenseReferenceId { get; set; }

    #endregion

    #region Language

    public ObservableCollection<TextItemVM<System.Globalization.CultureInfo>> LanguagesList { get; }
    public TextItemVM<System.Globalization.CultureInfo> SelectedLanguage { get; set; }

    #endregion

    #region Auto Export Take Files

    /// <summary>
    /// The auto-export fields keep their defaults: both switches off, paths and selections null,
    /// and every raw-data option unchecked.
    /// </summary>
    public bool AutoExportTakeFilesEnabled { get; set; }
    public bool AutoExportRawDataEnabled { get; set; }
    public string TakeExportFolderPath { get; set; }
    public string RawDataExportFolderPath { get; set; }
    /// <summary>
    /// This list is settable, unlike the other lists in this class.
    /// </summary>
    public ObservableCollection<TextItemVM<AutoExportSubfolderOption>> SubfolderOptionsList { get; set; }

    public TextItemVM<AutoExportSubfolderOption> SelectedTakeExportSubfolderOption { get; set; }
    public TextItemVM<AutoExportSubfolderOption> SelectedRawDataExportSubfolderOption { get; set; }

    public ICommand BrowseTakeExportFolderCommand => null;
    public ICommand BrowseRawDataExportFolderCommand => null;

    public bool RawDataOptionRawDataChecked { get; set; }
    public bool RawDataOptionKeyMetricsChecked { get; set; }
    public bool RawDataOptionPressureDataChecked { get; set; }
    public bool RawDataOptionGroupKeyMetricsChecked { get; set; }

    #endregion

    #region Auto Import

    /// <summary>
    /// The auto-import fields start at their defaults: disabled, a null watch path, and
    /// notifications off.
    /// </summary>
    public bool AutoImportEnabled { get; set; }
    public string ImportWatchFolderPath { get; set; }
    public bool ShowImportNotifications { get; set; }

    public ICommand BrowseImportWatchFolderCommand => null;

    #endregion

    public event System.EventHandler<SelectFolderEventArgs> SelectFolderRequested;
}
