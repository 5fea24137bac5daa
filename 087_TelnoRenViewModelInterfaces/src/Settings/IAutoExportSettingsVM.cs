/*
 * Backs the auto-export and auto-import settings page as a ReactiveUI object. Export offers enable
 * flags for take files and raw data, read-only folder paths with browse commands, subfolder
 * options picked from a list, and raw-data content checkboxes. Import offers a watch folder, flags
 * for notifications, subfolders and existing files, and a post-import action picked from a list. A
 * history list with clear and view commands completes it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using SettingsProgram = MotionCatalyst.Settings.Program;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IAutoExportSettingsVM : ReactiveUI.IReactiveObject
{
    bool AutoExportTakeFilesEnabled { get; set; }
    bool AutoExportRawDataEnabled { get; set; }
    string TakeExportFolderPath { get; }
    string RawDataExportFolderPath { get; }
    /// <summary>
    /// Each option list holds TextItemVM wrappers, and the matching Selected property takes one of
    /// those wrappers, not the bare enum value.
    /// </summary>
    ObservableCollection<TextItemVM<SettingsProgram.AutoExportSubfolderOption>> SubfolderOptionsList { get; }
    TextItemVM<SettingsProgram.AutoExportSubfolderOption> SelectedTakeExportSubfolderOption { get; set; }
    TextItemVM<SettingsProgram.AutoExportSubfolderOption> SelectedRawDataExportSubfolderOption { get; set; }
    ICommand BrowseTakeExportFolderCommand { get; }
    ICommand BrowseRawDataExportFolderCommand { get; }
    /// <summary>
    /// The folder paths have no setters, so changes come from inside the view model; this event
    /// asks a subscriber to pick a folder.
    /// </summary>
    event EventHandler<SelectFolderEventArgs>? SelectFolderRequested;
    
    bool RawDataOptionRawDataChecked { get; set; }
    bool RawDataOptionKeyMetricsChecked { get; set; }
    bool RawDataOptionPressureDataChecked { get; set; }
    bool RawDataOptionGroupKeyMetricsChecked { get; set; }
    bool RawDataOptionIncludeVideoChecked { get; set; }
    
    bool AutoImportEnabled { get; set; }
    string ImportWatchFolderPath { get; }
    bool ShowImportNotifications { get; set; }
    bool ImportIncludeSubfolders { get; set; }
    bool ImportExistingFiles { get; set; }
    ObservableCollection<TextItemVM<SettingsProgram.PostImportAction>> PostImportActionsList { get; }
    TextItemVM<SettingsProgram.PostImportAction> SelectedPostImportAction { get; set; }
    /// <summary>
    /// IsBusy is read-only status that the view can only observe.
    /// </summary>
    bool IsBusy { get; }
    ICommand BrowseImportWatchFolderCommand { get; }
    /// <summary>
    /// Like SelectFolderRequested, this event hands a decision to a subscriber through its own
    /// event args, here about importing existing files.
    /// </summary>
    event EventHandler<ConfirmImportExistingEventArgs>? ConfirmImportExistingRequested;
    
    ObservableCollection<IAutoExportHistoryEntryVM> HistoryEntries { get; }
    ICommand ClearHistoryCommand { get; }
    ICommand ViewHistoryCommand { get; }
    /// <summary>
    /// ViewHistoryRequested carries no payload; it is a plain EventHandler.
    /// </summary>
    event EventHandler? ViewHistoryRequested;
}
