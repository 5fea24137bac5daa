/*
 * Shows the active instructor's lessons as a searchable list, 50 at a time, newest first. Lessons
 * come from the repository query GetLessonsForInstructor and go into a
 * FilteredTransformableCollection, which wraps each Lesson in a LessonVM through CreateVM and
 * sorts it with LessonComparer. Search text changes, instructor changes, repository add and delete
 * events and the page commands all reload through UpdateLessonsAsync. That method reads the shared
 * _currentPage and _numberOfAvailableLessons fields and recomputes every paging property from
 * them. Deleting asks for confirmation through the Messenger before it touches the repository, and
 * opening a lesson builds a preview dialog view model and raises ShowLessonPreviewDialog.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Events;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Services;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Online;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Utils;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Dialogs;

namespace TelnoRen.ViewModel.Library
{
    public sealed class SwingExplorerLessonsVM : ReactiveObject, ISwingExplorerLessonsVM
    {
        /// <summary>
        /// Sorts lessons by CreationDate in descending order, because y is compared to x, so a
        /// later date comes first. When either side is null the pair compares as equal.
        /// </summary>
        public sealed class LessonComparer : IComparer<ILessonVM>
        {
            public int Compare(ILessonVM x, ILessonVM y)
            {
                if (y == null || x == null)
                {
                    return 0;
                }

                return y.CreationDate.CompareTo(x.CreationDate);
            }
        }

        private readonly IDbRepository _repository;
        private readonly TelnoRenOnlineModel _onlineModel;
        private readonly ISettingsModel _settingsModel;
        private readonly IMailSettingsVM _mailSettingsVM;
        private readonly IApplicationPaths _applicationPaths;
        private readonly TaskModel _taskModel;
        private ICommand _deleteLessonCommand;
        private ILessonVM _selectedLesson;
        private ICommand _openLessonCommand;
        private ICommand _closeCommand;
        private bool _canOpen;
        private string _searchText;
        /// <summary>
        /// Holds the LessonVM wrappers for the current page and reports, through IsBusy, whether a
        /// reload is still running.
        /// </summary>
        private readonly FilteredTransformableCollection<Lesson, ILessonVM> _collection;
        private bool _isBusy;
        private readonly int _pageSize;
        /// <summary>
        /// Groups the subscriptions that are disposed together in Dispose.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();
        /// <summary>
        /// Zero-based page index. CurrentVisiblePage shows it one-based.
        /// </summary>
        private int _currentPage;
        private bool _canGoToNextPage;
        private bool _canGoToPreviousPage;
        /// <summary>
        /// The repository query writes the total number of matching lessons into this field through
        /// a ref argument, and every paging property is derived from it.
        /// </summary>
        private int _numberOfAvailableLessons;
        private int _numberOfItemsOnPage;
        private int _totalNumberOfAvailablePages;
        private int _totalNumberOfLessons;
        private int _currentVisiblePage;
        private bool _canNavigatePages;
        private bool _isDisposed;

        private readonly IActiveStudentService _activeStudentService;
        private readonly ObservableAsPropertyHelper<bool> _isLessonsTabVisibleProp;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;

        /// <summary>
        /// Only taskModel and activeStudentService are checked for null. The other dependencies are
        /// stored as given.
        /// </summary>
        public SwingExplorerLessonsVM(
            IDbRepository repository, 
            TelnoRenOnlineModel onlineModel, 
            ISettingsModel settingsModel, 
            IMailSettingsVM mailSettingsVM, 
            IApplicationPaths applicationPaths, 
            TaskModel taskModel, 
            IActiveStudentService activeStudentService,
            ILicensedProductModel productModel,
            IEmailProviderFactory emailProviderFactory,
            ICollectAnalyticsFactory collectAnalyticsFactory)
        {
            _repository = repository;
            _onlineModel = onlineModel;
            _settingsModel = settingsModel;
            _mailSettingsVM = mailSettingsVM;
            _applicationPaths = applicationPaths;
            _emailProviderFactory = emailProviderFactory;
            _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _collectAnalyticsFactory = collectAnalyticsFactory;

            // The handlers attached here and on the repository events below are removed again in
            // Dispose.
            _activeStudentService.ActiveInstructorChanged += WorkspaceOnActiveInstructorChanged;

            _repository.AddedLesson += UpdateLessons;
            _repository.DeletedLesson += UpdateLessons;

            _pageSize = 50;
            _collection = new FilteredTransformableCollection<Lesson, ILessonVM>(CreateVM, new LessonComparer());

            // Mirrors the collection's busy state so the view can show loading progress.
            _cd.Add(_collection.IsBusy.Subscribe(b => IsBusy = b));

            // Starts the first load for the current instructor with an empty search.
            WorkspaceOnActiveInstructorChanged(_activeStudentService.ActiveInstructorId);

            // Written straight to the field, so no change notification is raised. The first
            // completed load overwrites it.
            _canGoToNextPage = true;

            // Going through the property setter starts a second load with the empty search, in
            // addition to the one started above.
            SearchText = "";

            // IsLessonsTabVisible follows the product feature observable and raises change
            // notifications when it changes. The helper is added to _cd.
            _isLessonsTabVisibleProp = productModel.Features.Lessons.IsRecordVisible
                .ToProperty(this, vm => vm.IsLessonsTabVisible)
                .AddTo(_cd);
        }

        public void Dispose()
        {
            // Repeated calls return here. Because the flag is set in a finally block, a Dispose
            // that throws partway is not retried either.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _isLessonsTabVisibleProp.Dispose();
                _cd.Dispose();
                _activeStudentService.ActiveInstructorChanged -= WorkspaceOnActiveInstructorChanged;

                _repository.AddedLesson -= UpdateLessons;
                _repository.DeletedLesson -= UpdateLessons;

                _collection.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Factory that the collection calls to wrap each loaded Lesson.
        /// </summary>
        private LessonVM CreateVM(Lesson lesson)
        {
            return new LessonVM(lesson, _repository);
        }
        
        public string SearchText
        {
            get
            {
                return _searchText;
            }

            // Any assignment resets to the first page and starts a reload, even when the text is
            // unchanged. The load is not awaited here.
            set
            {
                _searchText = value;
                _currentPage = 0;

                TaskUtils.RethrowExceptions(UpdateLessonsAsync(_searchText));
            }
        }

        /// <summary>
        /// Handles the repository's AddedLesson and DeletedLesson events. It ignores the lesson
        /// passed in and reloads the current page with the current search text.
        /// </summary>
        private void UpdateLessons(Lesson obj)
        {
            TaskUtils.RethrowExceptions(UpdateLessonsAsync(_searchText));
        }

        private async Task UpdateLessonsAsync(string searchText)
        {
            try
            {
                // The count checked here is the one left by the previous query, so the page resets
                // to the first one when the last result fitted on a single page. A new search or a
                // new instructor resets the page to the first one before the load starts.
                if (_numberOfAvailableLessons <= _pageSize)
                {
                    _currentPage = 0;
                }

                // The query runs inside the repository's read-only context. The lambda is handed
                // to the collection, which replaces its items with the result.
                await _collection.UpdateItemsAsync(() =>
                    _repository.DoReadOnly(context =>
                        context.GetLessonsForInstructor(
                            _activeStudentService.ActiveInstructorId, 
                            ref _numberOfAvailableLessons, 
                            _currentPage, 
                            _pageSize, searchText)));

                // Example with 120 matching lessons on _currentPage 1: the visible page is 2,
                // previous is enabled, next is enabled because 120 > 50 + 50, the page count is
                // Ceiling(2.4) = 3, and the item count is 50.
                CurrentVisiblePage = _currentPage + 1;
                CanGoToPreviousPage = _currentPage > 0;
                CanGoToNextPage = _numberOfAvailableLessons > _pageSize + (_pageSize * _currentPage);
                TotalNumberOfAvailablePages = (int)Math.Ceiling(((double)_numberOfAvailableLessons / _pageSize));
                // This is the smaller of the total and the page size, so it does not depend on
                // which page is shown.
                NumberOfItemsOnPage = _numberOfAvailableLessons < _pageSize ? _numberOfAvailableLessons : _pageSize;
                TotalNumberOfLessons = _numberOfAvailableLessons;
                // Integer division by 51 is nonzero only from 51 lessons up. For example, 50 gives
                // false and 51 gives true.
                CanNavigatePages = _numberOfAvailableLessons / (_pageSize + 1) > 0;
            }
            catch (Exception exception)
            {
                // The failure is logged and swallowed, so the paging properties keep their
                // previous values and the awaiting callers see no exception.
                Log.VM.Error(exception, "Unable to update lessons");
            }
        }

        public bool CanNavigatePages
        {
            get => _canNavigatePages;
            set => this.RaiseAndSetIfChanged(ref _canNavigatePages, value);
        }

        public ICommand NextPageCommand
        {
            get
            {
                // A new command is built on each read of this property, unlike the cached commands
                // further down.
                return new DelegateCommand(
                    async () =>
                    {
                        // The page index is raised before the load, and this command does not
                        // check CanGoToNextPage itself.
                        _currentPage++;
                        try
                        {
                            await UpdateLessonsAsync(_searchText);
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Updating lessons list failed", "Updating lessons list failed due to an unknown error.");
                            throw;
                        }
                    });
            }
        }

        public ICommand PreviousPageCommand
        {
            get
            {
                return new DelegateCommand(
                    async () =>
                    {
                        // The pre-decrement already writes to the field, and the clamp then lifts
                        // a result of -1 back to 0. For example, page 0 stays 0.
                        _currentPage = MathHelper.Clamp(--_currentPage, 0, int.MaxValue);

                        try
                        {
                            await UpdateLessonsAsync(_searchText);
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Updating lessons list failed", "Updating lessons list failed due to an unknown error.");
                            throw;
                        }
                    });
            }
        }
 
        /// <summary>
        /// Exposes the collection's read-only item list, which every reload refreshes.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<ILessonVM> Lessons => _collection.Items;
        
        private void WorkspaceOnActiveInstructorChanged(int instructorId)
        {
            _currentPage = 0;
            // The reload uses an empty search, but _searchText keeps its old value, so later
            // reloads from paging or repository events use the old text again.
            TaskUtils.RethrowExceptions(UpdateLessonsAsync(string.Empty));
        }

        public ILessonVM SelectedLesson
        {
            get => _selectedLesson;
            set
            {
                // CanOpen follows whether a lesson is selected.
                this.RaiseAndSetIfChanged(ref _selectedLesson, value);
                CanOpen = value != null;
            }
        }

        /// <summary>
        /// This command and the two below are created on first use and then cached.
        /// </summary>
        public ICommand DeleteLessonCommand => _deleteLessonCommand ?? (_deleteLessonCommand = new DelegateCommand(DeleteLesson));

        public ICommand OpenLessonCommand => _openLessonCommand ?? (_openLessonCommand = new DelegateCommand(OpenLesson));

        public event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;
        public event Action CloseDialog;

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(() => CloseDialog?.Invoke()));

        public bool CanOpen
        {
            get => _canOpen;
            private set => this.RaiseAndSetIfChanged(ref _canOpen, value);
        }

        public bool IsLessonsTabVisible => _isLessonsTabVisibleProp.Value;

        private void OpenLesson()
        {
            OpenLessonPreviewDialog(SelectedLesson);
        }

        /// <summary>
        /// A null lesson does nothing. The cast requires a LessonVM, which is what CreateVM
        /// produces.
        /// </summary>
        private void OpenLessonPreviewDialog(ILessonVM lesson)
        {
            if (lesson != null)
            {
                // The dialog view model is disposed as soon as the ShowLessonPreviewDialog
                // handlers return, so the handlers have to finish with it before then.
                using (ILessonPreviewDialogVM dialogVM = new LessonPreviewDialogVM(_activeStudentService, _onlineModel, _settingsModel, _applicationPaths, (LessonVM)lesson, _mailSettingsVM, _taskModel, _repository, _emailProviderFactory, _collectAnalyticsFactory))
                {
                    ShowLessonPreviewDialog?.Invoke(dialogVM);
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        public bool CanGoToNextPage
        {
            get => _canGoToNextPage;
            private set => this.RaiseAndSetIfChanged(ref _canGoToNextPage, value);
        }

        public bool CanGoToPreviousPage
        {
            get => _canGoToPreviousPage;
            private set => this.RaiseAndSetIfChanged(ref _canGoToPreviousPage, value);
        }

        public int CurrentVisiblePage
        {
            get => _currentVisiblePage;
            private set => this.RaiseAndSetIfChanged(ref _currentVisiblePage, value);
        }

        public int NumberOfItemsOnPage
        {
            get => _numberOfItemsOnPage;
            private set => this.RaiseAndSetIfChanged(ref _numberOfItemsOnPage, value);
        }

        public int TotalNumberOfAvailablePages
        {
            get => _totalNumberOfAvailablePages;
            private set => this.RaiseAndSetIfChanged(ref _totalNumberOfAvailablePages, value);
        }

        public int TotalNumberOfLessons
        {
            get => _totalNumberOfLessons;
            set => this.RaiseAndSetIfChanged(ref _totalNumberOfLessons, value);
        }

        private void DeleteLesson()
        {
            if (_selectedLesson != null)
            {
                // The id is captured before the question is sent, so the callback deletes the
                // lesson that was selected when the user was asked, even if the selection changes
                // afterwards.
                int id = _selectedLesson.LessonID;

                Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                    "Delete lesson",
                    "Are you sure you want to delete this lesson?",
                    MessageBoxButton.YesNo,
                    new NotificationMessageAction<MessageBoxResult>(string.Empty, messageBoxResult => DeleteTakeCallback(messageBoxResult, id))));
            }
        }

        private void DeleteTakeCallback(MessageBoxResult result, int id)
        {
            // Only a Yes answer deletes the lesson. The list reloads if the repository then raises
            // DeletedLesson, which UpdateLessons handles.
            if (result == MessageBoxResult.Yes)
            {
                _repository.Do(ctx => ctx.DeleteLesson(id));
            }
        }
    }
}
