using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Swing explorer: sessions, takes, students and selection across sessions.
/// </summary>
public interface ISwingExplorerVM : IDialogVM, IDisposable, IMultiSelectManager<IExplorerTakeVM>
{
    IExplorerMenuVM ExplorerMenu { get; }

    /// <summary>
    /// Contains all student media... And allows learning center actions...
    /// </summary>
    IStudentMediaVM StudentMedia { get; }

    /// <summary>
    /// Import dialog vm, like, import some video..
    /// </summary>
    IImportVideoVM ImportVideo { get; }

    /// <summary>
    /// Online databases... Stuff on the internet
    /// </summary>
    ISwingExplorerOnlineVM SwingExplorerOnline { get; }
    
    IExplorerPreviewControlVM PreviewControl { get; }
    
    #region Commands
    
    /// <summary>
    /// Open the currently selected take
    /// </summary>
    ICommand OpenCommand { get; }
    
    #endregion
    
    /// <summary>
    /// Show info text
    /// </summary>
    bool ShowInfoText { get; }
    string InfoText { get; }
    bool EnableFreeContent { get; }
    bool ShowFreeContent { get; }


    /// <summary>
    /// The student or group in use; the two below split it into regular and downloadable.
    /// </summary>
    IStudentOrGroupVM? SelectedStudentOrGroup { get; set; }
    
    IStudentOrGroupVM? SelectedRegularStudentOrGroup { get; set; }
    
    IStudentOrGroupVM? SelectedDownloadableStudent { get; set; }

    
    #region Multi-View Selection Properties
    
    /// <summary>
    /// Complete selection across all sessions
    /// </summary>
    ReadOnlyObservableCollection<IExplorerTakeVM> SelectedTakes { get; }

    /// <summary>
    /// Only visible selected takes across sessions
    /// </summary>
    ReadOnlyObservableCollection<IExplorerTakeVM> VisibleSelectedTakes { get; }
    
    /// <summary>
    /// The anchor a range selection starts from.
    /// </summary>
    IExplorerTakeVM? LastSelectedTake { get; set; }
    
    event Action<IExplorerTakeVM?> LastSelectedTakeChanged;
    
    /// <summary>
    /// TotalSelectedCount minus VisibleSelectedCount gives the hidden ones; HasHiddenSelections is
    /// true when that is above zero.
    /// </summary>
    int TotalSelectedCount { get; }
    int VisibleSelectedCount { get; }
    
    /// <summary>
    /// Text for the view built from the counts above.
    /// </summary>
    string SelectionCountText { get; }
    
    bool AllVisibleSelected { get; }
    bool HasHiddenSelections { get; }
    /// <summary>
    /// True with two or more selected takes.
    /// </summary>
    bool HasMultipleTakesSelected { get; }
    
    #endregion

    #region Multi-View Selection Commands
    
    ICommand SelectTakeCommand { get; }

    ICommand ToggleTakeSelectionCommand { get; }
    
    /// <summary>
    /// Range uses the filtered lists, so hidden takes between the ends are not selected.
    /// </summary>
    ICommand SelectRangeCommand { get; }
    
    ICommand ClearAllSelectionsCommand { get; }
    
    ICommand SelectAllVisibleCommand { get; }
    
    ICommand ClearVisibleSelectionCommand { get; }
    
    /// <summary>
    /// Keeps visible selections and drops hidden ones.
    /// </summary>
    ICommand ClearHiddenSelectionsCommand { get; }
    
    ICommand OpenSelectedTakesCommand { get; }
    
    ICommand DeleteSelectedTakesCommand { get; }
    
    ICommand AddSelectedToStackCommand { get; }
    
    ICommand AddSelectedToExportCommand { get; }
    
    #endregion
    
    #region Multi-View Selection Methods
    
    /// <summary>
    /// Replaces the selection with this take alone.
    /// </summary>
    void SelectTake(IExplorerTakeVM take);
    
    /// <summary>
    /// Adds or removes this take and keeps the rest.
    /// </summary>
    void ToggleTakeSelection(IExplorerTakeVM take);
    
    /// <summary>
    /// Uses the FilteredTakes from each session
    /// </summary>
    void SelectRange(IExplorerTakeVM fromTake, IExplorerTakeVM toTake);
    
    /// <summary>
    /// Clears hidden selections too.
    /// </summary>
    void ClearAllSelections();
    
    /// <summary>
    /// Uses the FilteredTakes from each session if visibleOnly == true
    /// </summary>
    void SelectAllInSession(ISessionVM session, bool visibleOnly = true);
    
    #endregion
    
    /// <summary>
    /// The currently selected session (map object for properties)
    /// </summary>
    ISessionVM? SelectedSession { get; set; }
    
    /// <summary>
    /// Each session, expandible through the UI and with all the takes..
    /// </summary>
    ReadOnlyObservableCollection<ISessionVM> SortedSessions { get; }


    /// <summary>
    /// The available students to select from to drop down and select...
    /// </summary>
    ISelectStudentOrGroupVM StudentsList { get; }

    /// <summary>
    /// Drives what each session shows in FilteredTakes.
    /// </summary>
    ISearchFilterVM SearchFilter { get; }

    /// <summary>
    /// Drop targets for the two viewports, A and B.
    /// </summary>
    ITakeDropVM TakeDropA { get; }
    ITakeDropVM TakeDropB { get; }

    /// <summary>
    /// Might be null, look for the lessons tabs and if null, just no data items to show..
    /// </summary>
    ISwingExplorerLessonsVM SwingExplorerLessons { get; }
        
    // Notification options
    INotificationSettingsVM NotificationSettings { get; }
    
    #region filter settings
    /// <summary>
    /// When true all sessions are shown expanded.
    /// </summary>
    bool ExpandAllSessions { get; set; }
    #endregion
    
    ICommand ShopTourSwingsWebsiteCommand { get; }
    ICommand UploadTakesToObvaNexCommand { get; }
    
    /// <summary>
    /// SelectedSectionChanged is raised when this changes.
    /// </summary>
    ExplorerSection SelectedSection { get; set;}
    
    bool ShowShop { get; set; }
    
    bool IsBusy { get; }
    
    /// <summary>
    /// Gates UploadTakesToObvaNexCommand.
    /// </summary>
    bool CanUploadTakesToObvaNex { get; }

    /// <summary>
    /// Consumed by concrete swing explorer...
    /// </summary>
    event Action<IStudentOrGroupVM> ScrollIntoView;

    event Action<ISessionVM?> SelectedSessionChanged;

    event Action<ILessonPreviewDialogVM>? ShowLessonPreviewDialog;

    event Action<IObvaNexLoginDialogVM>? ShowOnlineLoginDialog;
    
    event Action<IUploadToObvaNexDialogVM>? ShowOnlineUploadDialog;
    
    /// <summary>
    /// Opens the take in the given viewport.
    /// </summary>
    Task OpenTakeAsync(ViewPort viewPort, ITakeVM take);

    void Close();

    /// <summary>
    /// Pass the student session id or the group session id; the other is null.
    /// </summary>
    void DeleteSession(int? studentSessionId, int? groupSessionId);
    
    void DeleteSelectedTakes();

    event Action<ExplorerSection> SelectedSectionChanged;

    void AddTakeToExportList(ITakeVM takeVm);

    /// <summary>
    /// Same id pair as DeleteSession, naming one session.
    /// </summary>
    void AddSessionToStack(int? studentSessionId, int? groupSessionId);

    void AddSessionToExportList(int? studentSessionId, int? groupSessionId);
    
    ICommand DownloadableContentPopupCommand { get;  }
}
