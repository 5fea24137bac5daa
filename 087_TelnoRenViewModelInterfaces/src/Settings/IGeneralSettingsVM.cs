/*
 * Backs the general settings page as a ReactiveUI object with logging: sounds, unit system, launch
 * monitor units, language, reopen and restore options, database location with a move command,
 * license state and update checks. Each choice pairs a list of TextItemVM options with a settable
 * selected item. It declares its own copies of most auto-export and auto-import members rather
 * than inheriting IAutoExportSettingsVM, so a change to one interface does not reach the other.
 * The include-video flag, import subfolder and existing-file flags, post-import action, busy flag
 * and history are left out.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using SettingsProgram = MotionCatalyst.Settings.Program;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IGeneralSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    ICommand ShowLicenseConfigCommand { get; }
    ICommand CheckUpdatesCommand { get; }
    bool UseSounds { get; set; }
    /// <summary>
    /// UnitSystem can be set directly and also through SelectedUnitSystem from UnitSystemsList;
    /// both forms are on the interface.
    /// </summary>
    UnitSystemType UnitSystem { get; set; }
    bool AllowBetaVersions { get; set; }
    
    ObservableCollection<TextItemVM<UnitSystemType>> UnitSystemsList { get; }
    ObservableCollection<TextItemVM<SettingsProgram.LaunchMonitorSpeedUnit>> LaunchMonitorSpeedUnitsList { get; }
    ObservableCollection<TextItemVM<SettingsProgram.LaunchMonitorDistanceUnit>> LaunchMonitorDistanceUnitsList { get; }
    /// <summary>
    /// The sound list uses ISoundItemVM, not TextItemVM, unlike the other option lists.
    /// </summary>
    ObservableCollection<ISoundItemVM> SoundTypesList { get; }
    TextItemVM<UnitSystemType> SelectedUnitSystem { get; set; }
    TextItemVM<SettingsProgram.LaunchMonitorSpeedUnit> SelectedLaunchMonitorSpeedUnit { get; set; }
    TextItemVM<SettingsProgram.LaunchMonitorDistanceUnit> SelectedLaunchMonitorDistanceUnit { get; set; }
    ISoundItemVM SelectedSound { get; set; }
    bool ReopenLastStudent { get; set; }
    bool RestoreStackContents { get; set; }
    bool ReopenLastTake { get; set; }
    /// <summary>
    /// Both database text properties are read-only; DatabaseMoveCommand is the only database member
    /// that acts.
    /// </summary>
    string DatabaseLocationText { get; }
    string DatabaseSizeAndFreeSpaceText { get; }
    ICommand DatabaseMoveCommand { get; }
    /// <summary>
    /// ShowLaunchMonitorUnits is read-only, while IsLicenseExpired and State have setters.
    /// </summary>
    bool ShowLaunchMonitorUnits { get; }
    bool IsLicenseExpired { get; set; }
    string State { get; set; }
    string LicenseReferenceId { get; }
    
    /// <summary>
    /// Language options wrap CultureInfo values in TextItemVM.
    /// </summary>
    ObservableCollection<TextItemVM<CultureInfo>> LanguagesList { get; }
    TextItemVM<CultureInfo> SelectedLanguage { get; set; }
    
    // Auto Export Settings
    bool AutoExportTakeFilesEnabled { get; set; }
    bool AutoExportRawDataEnabled { get; set; }
    string TakeExportFolderPath { get; }
    string RawDataExportFolderPath { get; }
    ObservableCollection<TextItemVM<SettingsProgram.AutoExportSubfolderOption>> SubfolderOptionsList { get; }
    TextItemVM<SettingsProgram.AutoExportSubfolderOption> SelectedTakeExportSubfolderOption { get; set; }
    TextItemVM<SettingsProgram.AutoExportSubfolderOption> SelectedRawDataExportSubfolderOption { get; set; }
    ICommand BrowseTakeExportFolderCommand { get; }
    ICommand BrowseRawDataExportFolderCommand { get; }
    /// <summary>
    /// This event is declared separately from the one on IAutoExportSettingsVM, so each interface
    /// carries its own.
    /// </summary>
    event EventHandler<SelectFolderEventArgs>? SelectFolderRequested;
    
    bool RawDataOptionRawDataChecked { get; set; }
    bool RawDataOptionKeyMetricsChecked { get; set; }
    bool RawDataOptionPressureDataChecked { get; set; }
    bool RawDataOptionGroupKeyMetricsChecked { get; set; }
    
    // Auto Import Settings
    bool AutoImportEnabled { get; set; }
    string ImportWatchFolderPath { get; }
    bool ShowImportNotifications { get; set; }
    ICommand BrowseImportWatchFolderCommand { get; }

    /// <summary>
    /// The nested lesson branding and Google settings view models are read-only references.
    /// </summary>
    TelnoRen.ViewModel.Interfaces.Settings.LessonSharing.ILessonBrandingSettingsVM LessonBrandingSettings { get; }
    IGoogleSettingsVM GoogleSettings { get; }
}
