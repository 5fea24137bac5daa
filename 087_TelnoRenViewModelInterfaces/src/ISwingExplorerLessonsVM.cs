/*
 * Drives a paged, searchable lesson list with a selected lesson and delete, open and close
 * commands. Page navigation commands come with read-only can-navigate flags and page figures.
 * Events ask the view to show a lesson preview dialog or to close the dialog.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface ISwingExplorerLessonsVM : IDisposable
{
    ILessonVM SelectedLesson { get; set; }
    ICommand DeleteLessonCommand { get; }
    event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;
    ICommand OpenLessonCommand { get; }
    ICommand CloseCommand { get; }
    bool CanOpen { get; }
    ReadOnlyObservableCollection<ILessonVM> Lessons { get; }
    string SearchText { get; set; }
    event Action CloseDialog;
    bool IsBusy { get; }
    ICommand PreviousPageCommand { get; }
    ICommand NextPageCommand { get; }
    bool CanGoToNextPage { get; }
    bool CanGoToPreviousPage { get; }
    int CurrentVisiblePage { get; }
    int NumberOfItemsOnPage { get; }
    int TotalNumberOfAvailablePages { get; }
    /// <summary>
    /// Unlike the other page figures, the total lesson count and the navigation flag below are
    /// settable.
    /// </summary>
    int TotalNumberOfLessons { get; set; }
    bool CanNavigatePages { get; set; }
    bool IsLessonsTabVisible { get; }
}
