/*
 * Exposes a paged, searchable lesson list with a selected lesson, open and delete commands, and
 * events asking a view to show a preview dialog or close.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface ISwingExplorerLessonsVM : IDisposable
{
    /// <summary>
    /// Nullable because no lesson may be selected; CanOpen is exposed separately for gating.
    /// </summary>
    ILessonVM? SelectedLesson { get; set; }
    
    ICommand DeleteLessonCommand  { get; } 
    ICommand OpenLessonCommand  { get; } 
    ICommand CloseCommand { get; }
    bool CanOpen { get; }

    ReadOnlyObservableCollection<ILessonVM> Lessons { get; }

    string SearchText { get; set; }
    
    event Action<ILessonPreviewDialogVM>? ShowLessonPreviewDialog;
    event Action? CloseDialog;

    bool IsBusy { get; }

    ICommand PreviousPageCommand { get; }
    ICommand NextPageCommand { get; }
    
    /// <summary>
    /// Navigation flags and page counts are read-only, while TotalNumberOfLessons and
    /// CanNavigatePages are settable from outside.
    /// </summary>
    bool CanGoToNextPage { get; }
    bool CanGoToPreviousPage { get; }
    int CurrentVisiblePage { get; }
    int NumberOfItemsOnPage { get; }
    int TotalNumberOfAvailablePages { get; }
    int TotalNumberOfLessons { get; set; }
    bool CanNavigatePages { get; set; }
    bool IsLessonsTabVisible { get; }
}
