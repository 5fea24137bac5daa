/*
 * Backs a paged, searchable list of the active instructor's lessons, with commands to open a
 * lesson in a preview dialog and to delete one after a confirmation message. Search text changes,
 * page moves, instructor changes and lesson add or delete events all lead to RequestLessonsUpdate.
 * It builds a LessonsQuery from the instructor, page and text at that moment and hands it to a
 * coalescing queue. The queue runs UpdateLessonsAsync, which loads one page of at most 50 lessons
 * into the filtered collection and then derives the paging properties from the total the query
 * reports. Dispose unhooks the event handlers and disposes the queue, the collection and the
 * grouped subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.Utils;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Online;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using Log = MotionCatalyst.Logging.Log;
using MathHelper = MelraLin.Utils.MathHelper;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;
using TaskUtils = MelraLin.Utils.TaskUtils;

namespace TelnoRen.ViewModel.Library {

    public sealed class SwingExplorerLessonsVM : ReactiveUI.ReactiveObject, ISwingExplorerLessonsVM {

        private readonly IUnitOfWork _unitOfWork;
        private readonly TelnoRenOnlineModel _onlineModel;
        private readonly MotionCatalyst.Settings.ISettingsModel _settingsModel;
        private readonly IMailSettingsVM _mailSettingsVM;
        private readonly IApplicationPaths _applicationPaths;
        private readonly TaskModel _taskModel;

        private ICommand _deleteLessonCommand;
        private ILessonVM _selectedLesson;
        private ICommand _openLessonCommand;
        private ICommand _closeCommand;
        private bool _canOpen;
        private string _searchText;
        private readonly FilteredTransformableCollection<Lesson, ILessonVM> _collection;
        private bool _isBusy;
        private readonly int _pageSize;
        /// <summary>
        /// Zero-based page index used for the next query. It is volatile because commands, the
        /// search setter and event handlers all write it while queries are pending.
        /// </summary>
        private volatile int _currentPage;
        private bool _canGoToNextPage;
        private bool _canGoToPreviousPage;
        /// <summary>
        /// Total lessons reported by the last completed query. It stays 0 until a query finishes,
        /// and RequestLessonsUpdate reads it to decide whether to force page 0.
        /// </summary>
        private volatile int _numberOfAvailableLessons;
        private int _numberOfItemsOnPage;
        private int _totalNumberOfAvailablePages;
        private int _totalNumberOfLessons;
        private int _currentVisiblePage;
        private bool _canNavigatePages;
        /// <summary>
        /// Collects subscriptions made in the constructor so Dispose can release them together.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();
        private bool _isDisposed;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isLessonsTabVisibleProp;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
        private readonly CoalescingUpdateQueue<LessonsQuery> _updateQueue;
        private readonly IMessageDialogService _messageDialogService;

        public SwingExplorerLessonsVM(
            IUnitOfWork unitOfWork,
            TelnoRenOnlineModel onlineModel,
            MotionCatalyst.Settings.ISettingsModel settingsModel,
            IMailSettingsVM mailSettingsVM,
            IApplicationPaths applicationPaths,
            TaskModel taskModel,
            IActiveStudentService activeStudentService,
            ILicensedProductModel productModel,
            IEmailProviderFactory emailProviderFactory,
            ICollectAnalyticsFactory collectAnalyticsFactory,
            IMessageDialogService messageDialogService) {
            _messageDialogService = messageDialogService;
            _unitOfWork = unitOfWork;
            _onlineModel = onlineModel;
            _settingsModel = settingsModel;
            _mailSettingsVM = mailSettingsVM;
            _applicationPaths = applicationPaths;
            _emailProviderFactory = emailProviderFactory;
            _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));

            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _collectAnalyticsFactory = collectAnalyticsFactory;
            // The AddedLesson and DeletedLesson handlers refresh the current page with the stored
            // search text. The instructor handler restarts at page 0.
            _activeStudentService.ActiveInstructorChanged += WorkspaceOnActiveInstructorChanged;
            _unitOfWork.AddedLesson += UpdateLessons;
            _unitOfWork.DeletedLesson += UpdateLessons;

            _pageSize = 50;
            // Each loaded Lesson is wrapped by CreateVM, and the items are ordered by
            // LessonComparer, newest creation date first.
            _collection = new FilteredTransformableCollection<Lesson, ILessonVM>(CreateVM, new LessonComparer());
            _cd.Add(_collection.IsBusy.Subscribe(b => IsBusy = b));

            _updateQueue = new CoalescingUpdateQueue<LessonsQuery>(UpdateLessonsAsync);
            // Issues the first load for whichever instructor is already active, before any change
            // event arrives.
            WorkspaceOnActiveInstructorChanged(_activeStudentService.ActiveInstructorId);
            // This sets the field directly, so no change notification is raised; the real value
            // comes from the first completed query.
            _canGoToNextPage = true;
            // Going through the setter issues a second request, with page 0 and empty text, which
            // also initialises _searchText.
            SearchText = "";

            _isLessonsTabVisibleProp = productModel.Features.Lessons.IsRecordVisible
                .ToProperty(this, vm => vm.IsLessonsTabVisible)
                .AddTo(_cd);
        }

        public void Dispose() {
            if(_isDisposed) {
                return;
            }

            // The finally block marks the instance disposed even if a step throws, so a repeated
            // Dispose call returns at once instead of retrying.
            try {
                _isLessonsTabVisibleProp.Dispose();
                _cd.Dispose();
                // Unhooking these handlers stops the services from calling into this instance and
                // from queueing updates after the queue is disposed.
                _activeStudentService.ActiveInstructorChanged -= WorkspaceOnActiveInstructorChanged;
                _unitOfWork.AddedLesson -= UpdateLessons;
                _unitOfWork.DeletedLesson -= UpdateLessons;
                _updateQueue.Dispose();
                _collection.Dispose();
            }
            finally {
                _isDisposed = true;
            }
        }

        private LessonVM CreateVM(Lesson lesson) {
            return new LessonVM(lesson, _unitOfWork);
        }

        public string SearchText {
            get { return _searchText; }
            set {
                _searchText = value;
                // A new search always starts from the first page, before the request is built.
                _currentPage = 0;
                TaskUtils.RethrowExceptions(RequestLessonsUpdate(_searchText));
            }
        }

        private void UpdateLessons(Lesson obj) {
            TaskUtils.RethrowExceptions(RequestLessonsUpdate(_searchText));
        }

        /// <summary>
        /// The page is reset to the first one when the last known total fits on a single page. This
        /// keeps a deletion from leaving the list on an empty page; a new search or a new
        /// instructor resets the page before calling here. The total starts at 0, so the first
        /// request always asks for page 0.
        /// </summary>
        private Task RequestLessonsUpdate(string searchText) {
            if(_numberOfAvailableLessons <= _pageSize) {
                _currentPage = 0;
            }
            return _updateQueue.RequestAsync(new LessonsQuery(_activeStudentService.ActiveInstructorId, _currentPage, searchText));
        }

        private async Task UpdateLessonsAsync(LessonsQuery query) {
            try {
                int availableLessons = 0;
                // The lambda's out argument fills availableLessons while the read runs. It is
                // therefore copied into the field only after the await completes.
                await _collection.UpdateItemsAsync(
                    () => _unitOfWork.DoReadOnly(ctx =>
                            ctx.GetLessonsForInstructor(query.InstructorId, out availableLessons, query.Page, _pageSize, query.SearchText)
                        ));
                _numberOfAvailableLessons = availableLessons;

                CurrentVisiblePage = query.Page + 1;
                CanGoToPreviousPage = query.Page > 0;
                // Next is possible when more lessons exist than the pages up to this one hold. For
                // example, 120 lessons on page 1: 120 > 50 + 50, so true; on page 2: 120 > 150, so
                // false.
                CanGoToNextPage = availableLessons > _pageSize + _pageSize * query.Page;
                // For example, 120 lessons give ceil(2.4) = 3 pages, and 0 lessons give 0 pages.
                TotalNumberOfAvailablePages = (int)Math.Ceiling((double)availableLessons / _pageSize);
                // This caps the total at the page size and does not depend on the page. With 120
                // lessons it reports 50 on every page; with 30 lessons it reports 30.
                NumberOfItemsOnPage = availableLessons < _pageSize ? availableLessons : _pageSize;
                TotalNumberOfLessons = availableLessons;
                // Integer division by 51 is above zero only when the total exceeds one page. For
                // example, 50 / 51 = 0 gives false, and 51 / 51 = 1 gives true.
                CanNavigatePages = availableLessons / (_pageSize + 1) > 0;
            }
            catch(Exception ex) {
                // Failures from the read or the collection update are logged and not rethrown, so
                // the paging properties keep their previous values.
                Log.VM.Error(ex, "Unable to update lessons");
            }
        }

        public bool CanNavigatePages {
            get { return _canNavigatePages; }
            set { this.RaiseAndSetIfChanged(ref _canNavigatePages, value); }
        }

        /// <summary>
        /// The page index is raised without an upper bound here. RequestLessonsUpdate resets it to
        /// 0 only when the last known total fits on one page.
        /// </summary>
        public ICommand NextPageCommand =>
            ReactiveCommand.CreateFromTask(async () => {
                _currentPage++;
                try {
                    await RequestLessonsUpdate(_searchText);
                }
                catch(Exception) {
                    _messageDialogService.ShowErrorDialog("Updating lessons list failed", "Updating lessons list failed due to an unknown error.");
                    throw;
                }
            });

        public ICommand PreviousPageCommand =>
            ReactiveCommand.CreateFromTask(async () => {
                // The clamp keeps the index from going below 0 when Previous is used on the first
                // page.
                _currentPage = MathHelper.Clamp(_currentPage - 1, 0, int.MaxValue);
                try {
                    await RequestLessonsUpdate(_searchText);
                }
                catch(Exception) {
                    _messageDialogService.ShowErrorDialog("Updating lessons list failed", "Updating lessons list failed due to an unknown error.");
                    throw;
                }
            });

        public ReadOnlyObservableCollection<ILessonVM> Lessons => _collection.Items;

        private void WorkspaceOnActiveInstructorChanged(int instructorId) {
            _currentPage = 0;
            // Queries with empty search text but leaves _searchText unchanged. Later page moves
            // and add or delete refreshes therefore use the stored text.
            TaskUtils.RethrowExceptions(RequestLessonsUpdate(string.Empty));
        }

        public ILessonVM SelectedLesson {
            get { return _selectedLesson; }
            set {
                this.RaiseAndSetIfChanged(ref _selectedLesson, value);
                // Open is enabled exactly when a lesson is selected.
                CanOpen = value != null;
            }
        }

        public ICommand DeleteLessonCommand =>
            _deleteLessonCommand ?? (_deleteLessonCommand = ReactiveCommand.Create(DeleteLesson));

        public ICommand OpenLessonCommand =>
            _openLessonCommand ?? (_openLessonCommand = ReactiveCommand.Create(OpenLesson));

        public ICommand CloseCommand
            => _closeCommand ?? (_closeCommand = ReactiveCommand.Create(() => { CloseDialog?.Invoke(); }));

        public bool CanOpen {
            get { return _canOpen; }
            private set { this.RaiseAndSetIfChanged(ref _canOpen, value); }
        }

        private void OpenLesson() {
            OpenLessonPreviewDialog(SelectedLesson);
        }

        private void OpenLessonPreviewDialog(ILessonVM lesson) {
            if(lesson != null) {
                // The cast holds for items made by CreateVM. The dialog model is disposed as soon
                // as Invoke returns, so a handler must be finished with it by then.
                using(var vm = new LessonPreviewDialogVM(_activeStudentService, _onlineModel, _settingsModel, _applicationPaths, (LessonVM)lesson, _mailSettingsVM, _taskModel, _unitOfWork, _emailProviderFactory, _collectAnalyticsFactory, _messageDialogService)) {
                    ShowLessonPreviewDialog?.Invoke(vm);
                }
            }
        }

        public event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;

        public event Action CloseDialog;

        public bool IsLessonsTabVisible => _isLessonsTabVisibleProp.Value;

        public bool IsBusy {
            get { return _isBusy; }
            private set {
                this.RaiseAndSetIfChanged(ref _isBusy, value);
            }
        }

        public bool CanGoToNextPage {
            get { return _canGoToNextPage; }
            private set { this.RaiseAndSetIfChanged(ref _canGoToNextPage, value); }
        }

        public bool CanGoToPreviousPage {
            get { return _canGoToPreviousPage; }
            private set { this.RaiseAndSetIfChanged(ref _canGoToPreviousPage, value); }
        }

        public int CurrentVisiblePage {
            get { return _currentVisiblePage; }
            private set { this.RaiseAndSetIfChanged(ref _currentVisiblePage, value); }
        }

        public int NumberOfItemsOnPage {
            get { return _numberOfItemsOnPage; }
            private set { this.RaiseAndSetIfChanged(ref _numberOfItemsOnPage, value); }
        }

        public int TotalNumberOfAvailablePages {
            get { return _totalNumberOfAvailablePages; }
            private set { this.RaiseAndSetIfChanged(ref _totalNumberOfAvailablePages, value); }
        }

        public int TotalNumberOfLessons {
            get { return _totalNumberOfLessons; }
            set { this.RaiseAndSetIfChanged(ref _totalNumberOfLessons, value); }
        }

        private void DeleteLesson() {
            if(_selectedLesson != null) {
                // The id is captured now so the callback deletes the lesson selected when the
                // question was asked, even if the selection changes before the answer.
                int id = _selectedLesson.LessonID;
                string deleteTakeMessage = Loc.Service.GetString("Dialog.Confirm.DeleteLesson");
                Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Delete lesson", deleteTakeMessage, MessageBoxButton.YesNo,
                                                new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty,
                                                    messageBoxResult => DeleteTakeCallback(messageBoxResult, id))));
            }
        }

        private void DeleteTakeCallback(MessageBoxResult result, int id) {
            if(result == MessageBoxResult.Yes) {
                // No refresh is requested here. The list changes only through the DeletedLesson
                // handler wired in the constructor.
                _unitOfWork.Do(ctx => ctx.DeleteLesson(id), SessionFlushAction.FlushAlways,IsolationLevel.Unspecified);
            }
        }

        public sealed class LessonComparer : IComparer<ILessonVM> {
            public int Compare(ILessonVM x, ILessonVM y) {
                // A null on either side compares as equal, leaving such items unordered relative
                // to the rest.
                if(y == null || x == null) {
                    return 0;
                }
                return y.CreationDate.CompareTo(x.CreationDate);
            }
        }

        /// <summary>
        /// Holds the instructor, page and text captured when the request was made, so a queued
        /// query uses those values rather than the fields at run time. Being a record struct, it
        /// compares by value.
        /// </summary>
        private readonly record struct LessonsQuery(int InstructorId, int Page, string SearchText);
    }
}
