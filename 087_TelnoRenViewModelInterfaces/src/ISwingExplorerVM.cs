/*
 * The swing explorer dialog: choosing a student or group, sessions and takes, multi-selecting
 * takes, and sending them to a viewport, the stack, the export list or an online upload. It
 * extends IMultiSelectManager for explorer takes and adds its own selection state, split into all
 * selected takes and those currently visible. Child view models cover the menu, student media,
 * video import, online content, preview, search, lessons, notification settings and two take drop
 * targets. Events ask the view to scroll, react to session, section or take selection changes, or
 * show lesson preview, login and upload dialogs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces;

public interface ISwingExplorerVM : IDialogVM, IDisposable, IMultiSelectManager<IExplorerTakeVM>
{
    IExplorerMenuVM ExplorerMenu { get; }
    IStudentMediaVM StudentMedia { get; }
    IImportVideoVM ImportVideo { get; }
    ISwingExplorerOnlineVM SwingExplorerOnline { get; }
    IExplorerPreviewControlVM PreviewControl { get; }
    ICommand OpenCommand { get; }
    bool ShowInfoText { get; }
    string InfoText { get; }
    bool EnableFreeContent { get; }
    bool ShowFreeContent { get; }
    IStudentOrGroupVM SelectedStudentOrGroup { get; set; }

    /// <summary>
    ///     Gets or sets the selected student that is never a guest student vm (meaning it is a student student or a group).
    /// </summary>
    IStudentOrGroupVM SelectedRegularStudentOrGroup { get; set; }
    IStudentOrGroupVM SelectedDownloadableStudent { get; set; }
    /// <summary>
    /// Selection is exposed twice: every selected take here, and below only the subset that is
    /// visible; the counts and flags that follow describe both views.
    /// </summary>
    ReadOnlyObservableCollection<IExplorerTakeVM> SelectedTakes { get; }
    ReadOnlyObservableCollection<IExplorerTakeVM> VisibleSelectedTakes { get; }
    IExplorerTakeVM LastSelectedTake { get; set; }
    event Action<IExplorerTakeVM> LastSelectedTakeChanged;
    int TotalSelectedCount { get; }
    int VisibleSelectedCount { get; }
    string SelectionCountText { get; }
    bool AllVisibleSelected { get; }
    bool HasHiddenSelections { get; }
    bool HasMultipleTakesSelected { get; }

    /// <summary>
    /// These commands match the selection methods declared further down, giving the view bindable
    /// entry points while code can call the methods directly.
    /// </summary>
    ICommand SelectTakeCommand { get; }
    ICommand ToggleTakeSelectionCommand { get; }
    ICommand SelectRangeCommand { get; }
    ICommand ClearAllSelectionsCommand { get; }
    ICommand SelectAllVisibleCommand { get; }
    ICommand ClearVisibleSelectionCommand { get; }
    ICommand ClearHiddenSelectionsCommand { get; }
    ICommand OpenSelectedTakesCommand { get; }
    ICommand DeleteSelectedTakesCommand { get; }
    ICommand AddSelectedToStackCommand { get; }
    ICommand AddSelectedToExportCommand { get; }

    void SelectTake(IExplorerTakeVM take);
    void ToggleTakeSelection(IExplorerTakeVM take);
    void SelectRange(IExplorerTakeVM fromTake, IExplorerTakeVM toTake);
    void ClearAllSelections();
    /// <summary>
    /// visibleOnly defaults to true, so a call that omits it selects only the visible takes of the
    /// session.
    /// </summary>
    void SelectAllInSession(ISessionVM session, bool visibleOnly = true);
    ISessionVM SelectedSession { get; set; }
    ReadOnlyObservableCollection<ISessionVM> SortedSessions { get; }
    ISelectStudentOrGroupVM StudentsList { get; }
    ISearchFilterVM SearchFilter { get; }
    /// <summary>
    /// Two separate drop targets, A and B; each ITakeDropVM exposes a single Take, so each holds at
    /// most one take.
    /// </summary>
    ITakeDropVM TakeDropA { get; }
    ITakeDropVM TakeDropB { get; }
    ISwingExplorerLessonsVM SwingExplorerLessons { get; }
    INotificationSettingsVM NotificationSettings { get; }
    bool ExpandAllSessions { get; set; }
    ICommand ShopTourSwingsWebsiteCommand { get; }
    ICommand UploadTakesToObvaNexCommand { get; }
    ExplorerSection SelectedSection { get; set; }
    bool ShowShop { get; set; }
    bool IsBusy { get; }
    bool CanUploadTakesToObvaNex { get; }
    event Action<IStudentOrGroupVM> ScrollIntoView;
    event Action<ISessionVM> SelectedSessionChanged;
    /// <summary>
    /// Returns a Task, so a caller that depends on the take being open in the viewport must await
    /// it.
    /// </summary>
    Task OpenTakeAsync(ViewPort viewPort, ITakeVM take);
    void Close();
    /// <summary>
    /// A session is identified by a nullable student session id and a nullable group session id;
    /// AddSessionToStack and AddSessionToExportList take the same pair.
    /// </summary>
    void DeleteSession(int? studentSessionId, int? groupSessionId);

    /// <summary>
    ///     Deletes takes selected in the UI.
    /// </summary>
    void DeleteSelectedTakes();

    event Action<ExplorerSection> SelectedSectionChanged;
    void AddTakeToExportList(ITakeVM takeVm);
    void AddSessionToStack(int? studentSessionId, int? groupSessionId);
    void AddSessionToExportList(int? studentSessionId, int? groupSessionId);
    ICommand DownloadableContentPopupCommand { get; }

    event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;
    event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;
    event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
}
