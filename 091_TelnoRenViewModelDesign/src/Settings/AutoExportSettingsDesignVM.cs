/*
 * Supplies fixed sample values for the auto-export and auto-import settings, so a settings view
 * can be rendered without the running program. The constructor fills the two option lists. It then
 * picks the starting selections out of those same lists and sets sample folder paths. Each other
 * member is a plain auto-property, a getter returning null, or a declared event. Because of that,
 * assigning a property after construction raises no change notification, even though the class
 * derives from ReactiveObject.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design.Settings;

public class AutoExportSettingsDesignVM : ReactiveObject, IAutoExportSettingsVM
{
    public AutoExportSettingsDesignVM()
    {
        // The collection expression is passed to the ObservableCollection constructor, which
        // copies the four entries in order. That order decides what First() picks below.
        SubfolderOptionsList = new ObservableCollection<TextItemVM<AutoExportSubfolderOption>>(
        [
            new TextItemVM<AutoExportSubfolderOption>(AutoExportSubfolderOption.None, "None"),
            new TextItemVM<AutoExportSubfolderOption>(AutoExportSubfolderOption.ByDate, "By date"),
            new TextItemVM<AutoExportSubfolderOption>(AutoExportSubfolderOption.ByRecordingName,
                "By recording name"),
            new TextItemVM<AutoExportSubfolderOption>(AutoExportSubfolderOption.ByDateAndRecordingName,
                "By date and recording name")
        ]);

        PostImportActionsList = new ObservableCollection<TextItemVM<PostImportAction>>(
        [
            new TextItemVM<PostImportAction>(PostImportAction.RememberAndSkip,
                "Remember and don't import again"),
            new TextItemVM<PostImportAction>(PostImportAction.MoveToImportedFolder, "Move to Imported folder"),
            new TextItemVM<PostImportAction>(PostImportAction.Delete, "Delete")
        ]);

        // Selections must come after the lists are filled, because First() throws on an empty
        // sequence. Both subfolder selections get the same first entry, None. They are the list's
        // own instance, so a selector comparing against its items finds it.
        SelectedTakeExportSubfolderOption = SubfolderOptionsList.First();
        SelectedRawDataExportSubfolderOption = SubfolderOptionsList.First();
        // ElementAt is zero-based, so the starting post-import action is the second entry,
        // MoveToImportedFolder, not RememberAndSkip.
        SelectedPostImportAction = PostImportActionsList.ElementAt(1);

        TakeExportFolderPath = @"C:\Exports\Takes";
        RawDataExportFolderPath = @"C:\Exports\RawData";
        ImportWatchFolderPath = @"C:\Import\Watch";

        // Starts empty, so a history list bound to it shows no rows.
        HistoryEntries = new ObservableCollection<IAutoExportHistoryEntryVM>();
    }

    #region Auto Export Take Files

    public bool AutoExportTakeFilesEnabled { get; set; }
    public bool AutoExportRawDataEnabled { get; set; }
    public string TakeExportFolderPath { get; set; }
    public string RawDataExportFolderPath { get; set; }
    /// <summary>
    /// Get-only, so the list object itself is fixed after construction.
    /// </summary>
    public ObservableCollection<TextItemVM<AutoExportSubfolderOption>> SubfolderOptionsList { get; }

    public TextItemVM<AutoExportSubfolderOption> SelectedTakeExportSubfolderOption { get; set; }
    public TextItemVM<AutoExportSubfolderOption> SelectedRawDataExportSubfolderOption { get; set; }

    public ICommand BrowseTakeExportFolderCommand => null;
    public ICommand BrowseRawDataExportFolderCommand => null;

    public bool RawDataOptionRawDataChecked { get; set; }
    public bool RawDataOptionKeyMetricsChecked { get; set; }
    public bool RawDataOptionPressureDataChecked { get; set; }
    public bool RawDataOptionGroupKeyMetricsChecked { get; set; }
    public bool RawDataOptionIncludeVideoChecked { get; set; }

    public event EventHandler<SelectFolderEventArgs> SelectFolderRequested;

    #endregion

    #region Auto Import

    public bool AutoImportEnabled { get; set; }
    public string ImportWatchFolderPath { get; set; }
    public bool ShowImportNotifications { get; set; }
    public bool ImportIncludeSubfolders { get; set; }
    public bool ImportExistingFiles { get; set; }

    public ObservableCollection<TextItemVM<PostImportAction>> PostImportActionsList { get; }
    public TextItemVM<PostImportAction> SelectedPostImportAction { get; set; }
    public bool IsBusy { get; set; }

    public ICommand BrowseImportWatchFolderCommand => null;

    public ObservableCollection<IAutoExportHistoryEntryVM> HistoryEntries { get; }

    public ICommand ClearHistoryCommand => null;
    public ICommand ViewHistoryCommand => null;

    public event EventHandler<ConfirmImportExistingEventArgs> ConfirmImportExistingRequested;
    public event EventHandler ViewHistoryRequested;

    #endregion
}
