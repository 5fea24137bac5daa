/*
 * Presents cloud recordings held in an online cache as three newest-first lists bound on the UI
 * thread: cloud-recorder swings, lessons and tour swings. It also tracks which category tab and
 * which rows are selected, and runs refresh, delete and download on them. Update fetches
 * recordings for the logged-in user on a pool thread and writes them into the cache. The cache's
 * change stream then feeds three DynamicData pipelines, which wrap each DTO in a recording VM and
 * attach any download already running for it. Update and Dispose share _updateLock, _updateCts and
 * _isDisposed. Delete and download read the category flags to decide which selection collection to
 * act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Library;
using static MotionCatalyst.Logging.Log;
using static TelnoRen.Utilities.Threads.ThreadingDiscipline;
using SportEnum = MelraLin.DomainModel.Core.SportEnum;
using RecordingType = TelnoRen.ViewModel.Interfaces.RecordingType;

namespace TelnoRen.ViewModel.Dialogs
{
    /// <summary>
    /// Owns a one-minute refresh timer and three cache subscriptions, all released only by Dispose,
    /// so whoever creates this view model must dispose it.
    /// </summary>
    public sealed class ObvaNexExplorerVM
        : ReactiveObject, IObvaNexExplorerVM, IDisposable
    {
        private readonly OnlineCacheModel _onlineCacheModel;

        private readonly ILicensedProductModel _productModel;

        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;

        private readonly TelnoRenOnlineModel _onlineModel;

        private readonly GeneralSettings _generalSettings;

        private readonly IUnitOfWork _unitOfWork;

        private ReactiveCommand<Unit, Unit> _deleteSelectedRecordingsCommand;
        private ReactiveCommand<Unit, Unit> _downloadSelectedRecordingsCommand;

        private bool _isAnyRecordings;
        private bool _isRecordingSelected;

        private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _lessons;
        private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _recordings;
        private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _tourSwings;

        private bool _lessonsCategorySelected;
        private bool _swingsCategorySelected;

        /// <summary>
        /// Guards _updateCts and _isDisposed so a refresh starting on a pool thread and a
        /// concurrent Dispose cannot both replace or cancel the token source.
        /// </summary>
        private readonly object _updateLock = new();
        private CancellationTokenSource _updateCts;
        private Task _updateTask;
        private ReactiveCommand<Unit, Unit> _updateCommand;
        private bool _isAnyLessons;
        private bool _tourSwingCategorySelected;
        private bool _isAnyTourSwings;
        private bool _canDeleteRecording;
        private bool _isDisposed;
        /// <summary>
        /// Holds the three cache pipelines and the refresh timer; Dispose releases them last.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        /// <summary>
        /// The handler receives how many recordings are about to be deleted and returns whether to
        /// go ahead; with no handler attached, deletion proceeds without asking.
        /// </summary>
        public event Func<int, bool> ShowDeleteConfirmationDialog;

        /// <summary>
        /// Starts as a no-op so invoking it never hits a null delegate; callers read Cancelled and
        /// SelectedStudent straight after invoking, so a handler must finish its dialog before
        /// returning.
        /// </summary>
        public event Action<IImportVideoVM> ShowImportVideoDialog = _ => { };

        private readonly IActiveStudentService _activeStudentService;

        private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
        private readonly ObservableAsPropertyHelper<bool> _isTourSwingsCategoryVisible;

        private readonly IMessageDialogService _messageDialogService;

        private bool _isUpdating;

        /// <summary>
        /// Only unitOfWork and activeStudentService are null-checked; the other dependencies are
        /// stored and used as given.
        /// </summary>
        public ObvaNexExplorerVM(TelnoRenOnlineModel onlineModel, OnlineCacheModel onlineCacheModel, ILicensedProductModel productModel, IStudentsAndGroupsModel studentsAndGroupsModel, GeneralSettings generalSettings, ISportActivityModel sportActivityModel, IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ICreateOrEditStudentVM createOrEditStudentVM, IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            _generalSettings = generalSettings;
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

            _onlineModel = onlineModel;
            _onlineCacheModel = onlineCacheModel;
            _productModel = productModel;
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _createOrEditStudentVM = createOrEditStudentVM;

            // Runs before SelectedRecordings is created, so the setter's null check makes
            // IsRecordingSelected and CanDeleteRecording start out false.
            SwingsCategorySelected = true;

            // Each of the three pipelines below subscribes to this change stream on its own.
            var observable = _onlineCacheModel.OnlineRecordingsCache.Connect();

            // Keeps swings from the cloud recorder only; each DTO becomes a recording VM, removed
            // VMs are disposed, rows are sorted newest first, and changes move to the UI scheduler
            // before Bind because the view reads the bound collection.
            observable.Filter(dto => dto.Category == RecordingCategory.Swing
                                     && dto.Source == RecordingSource.CloudRecorder)
                .Transform(CreateRecordingVM)
                .DisposeMany()
                .Sort(SortExpressionComparer<IObvaNexRecordingVM>
                    .Descending(vm => vm.RecordedDateTime))
                .ObserveOn(UiScheduler)
                .Bind(out _recordings)
                .Subscribe(_ =>
                {
                    // Runs after every change set; an empty list clears IsRecordingSelected even
                    // when another tab is the active one.
                    IsAnyRecordings = _recordings.Any();
                    if (!(_recordings.Any()))
                    {
                        IsRecordingSelected = false;
                    }
                })
                .AddTo(_cd);

            // Filters on category alone, so lessons from any source appear here.
            observable.Filter(dto => dto.Category == RecordingCategory.Lesson)
                .Transform(CreateRecordingVM)
                .DisposeMany()
                .Sort(SortExpressionComparer<IObvaNexRecordingVM>
                    .Descending(vm => vm.RecordedDateTime))
                .ObserveOn(UiScheduler)
                .Bind(out _lessons)
                .Subscribe(_ =>
                {
                    IsAnyLessons = _lessons.Any();
                    if (!(_lessons.Any()))
                    {
                        IsRecordingSelected = false;
                    }
                })
                .AddTo(_cd);

            // The first tick fires after one minute and then every minute; nothing in the
            // constructor refreshes at once, so the lists show whatever the cache already holds
            // until then or until UpdateCommand runs.
            _cd.Add(Observable.Timer(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1)).Subscribe(_ => Update()));

            // Filters on source alone, so a GolfTour recording whose category is Lesson shows up
            // both here and in the lessons list.
            observable.Filter(dto => dto.Source == RecordingSource.GolfTour)
                .Transform(CreateRecordingVM)
                .DisposeMany()
                .Sort(SortExpressionComparer<IObvaNexRecordingVM>
                    .Descending(vm => vm.RecordedDateTime))
                .ObserveOn(UiScheduler)
                .Bind(out _tourSwings)
                .Subscribe(_ =>
                {
                    IsAnyTourSwings = _tourSwings.Any();
                    if (!(_tourSwings.Any()))
                    {
                        IsRecordingSelected = false;
                    }
                })
                .AddTo(_cd);

            // True only when the licensed products include the golf flag and the current sport is
            // Golf; CombineLatest emits only after both sources have produced a value.
            _isTourSwingsCategoryVisible = Observable.CombineLatest<MotionCatalystLicense.LicenseProducts, SportEnum, bool>(
                    _productModel.Product, sportActivityModel.Sport,
                    (product, sport) =>
                        product.HasFlag(MotionCatalystLicense.LicenseProducts.MotionCatalystGolf) && sport == SportEnum.Golf)
                .Catch<bool, Exception>(e =>
                {
                    // After an error the stream completes empty, so the property keeps the last
                    // value it had.
                    VM.Error(e, "Error when determining whether the Tour Swings category is visible or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsTourSwingsCategoryVisible)
                .AddTo(_subscriptions);


            // Created after the pipelines; each CollectionChanged handler recomputes the selection
            // flags only while its own tab is active.
            SelectedRecordings = [];
            SelectedLessons = [];
            SelectedTourSwings = [];
            SelectedRecordings.CollectionChanged += UpdateIsRecordingSelected;
            SelectedLessons.CollectionChanged += UpdateIsLessonSelected;
            SelectedTourSwings.CollectionChanged += UpdateIsTourSwingSelected;

            // Ends the constructor explicitly because the local function follows.
            return;

            // If the online model already has a download running for this id, for example when the
            // row is rebuilt after a cache change, the new VM takes over its state and listens to
            // it, resetting progress to 0 when the task ends in any way.
            IObvaNexRecordingVM CreateRecordingVM(RecordingDto recording)
            {
                var vm = new ObvaNexRecordingVM(this, recording, _activeStudentService, _messageDialogService);
                var task = _onlineModel.GetActiveTaskForDtoId(recording.Id);
                if (task != null)
                {
                    vm.IsDownloading = true;
                    vm.IsIndeterminate = task.IsIndeterminate;
                    task.TaskCancelled += _ => { vm.IsDownloading = false; vm.DownloadProgress = 0; };
                    task.TaskCompleted += (_, _) => { vm.IsDownloading = false; vm.DownloadProgress = 0; };
                    task.TaskFailed += (_, _, _) => { vm.IsDownloading = false; vm.DownloadProgress = 0; };
                    task.IsIndeterminateChanged += b => vm.IsIndeterminate = b;
                    task.ProgressChanged += i => vm.DownloadProgress = i;
                }
                return vm;
            }
        }

        public ObservableCollection<IObvaNexRecordingVM> SelectedTourSwings { get; }
        public ObservableCollection<IObvaNexRecordingVM> SelectedLessons { get; }

        /// <summary>
        /// Selecting this tab recomputes both selection flags from SelectedRecordings; clearing it
        /// changes nothing, and other tab flags are not reset here.
        /// </summary>
        public bool SwingsCategorySelected
        {
            get => _swingsCategorySelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _swingsCategorySelected, value);
                if (_swingsCategorySelected)
                {
                    // The chained assignment gives CanDeleteRecording the same value as
                    // IsRecordingSelected.
                    CanDeleteRecording = IsRecordingSelected = SelectedRecordings != null && SelectedRecordings.Any();
                }
            }
        }

        public bool LessonsCategorySelected
        {
            get => _lessonsCategorySelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _lessonsCategorySelected, value);
                if (_lessonsCategorySelected)
                {
                    CanDeleteRecording = IsRecordingSelected = SelectedLessons != null && SelectedLessons.Any();
                }
            }
        }

        /// <summary>
        /// Tour swings can be selected but never deleted from this view, so CanDeleteRecording is
        /// forced false whatever the selection.
        /// </summary>
        public bool TourSwingsCategorySelected
        {
            get => _tourSwingCategorySelected;
            set
            {
                this.RaiseAndSetIfChanged(ref _tourSwingCategorySelected, value);
                if (_tourSwingCategorySelected)
                {
                    IsRecordingSelected = SelectedTourSwings != null && SelectedTourSwings.Any();
                    CanDeleteRecording = false;
                }
            }
        }

        /// <summary>
        /// Reads false until both the license and sport sources have emitted.
        /// </summary>
        public bool IsTourSwingsCategoryVisible => _isTourSwingsCategoryVisible.Value;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand DownloadSelectedRecordingsCommand => _downloadSelectedRecordingsCommand ??= ReactiveCommand.Create(DownloadSelectedRecordings);

        /// <summary>
        /// Shows an error dialog and rethrows, so the failure still surfaces through the command's
        /// ThrownExceptions.
        /// </summary>
        public ICommand DeleteSelectedRecordingsCommand => _deleteSelectedRecordingsCommand ??= ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                await DeleteSelectedRecordingsAsync();
            }
            catch (Exception)
            {
                _messageDialogService.ShowErrorDialog("Deletion failed",
                    "Deletion of recording failed due to an unknown error.");
                throw;
            }
        });

        public bool IsAnyRecordings
        {
            get => _isAnyRecordings;
            set => this.RaiseAndSetIfChanged(ref _isAnyRecordings, value);
        }

        public bool IsAnyLessons
        {
            get => _isAnyLessons;
            set => this.RaiseAndSetIfChanged(ref _isAnyLessons, value);
        }

        public bool IsAnyTourSwings
        {
            get => _isAnyTourSwings;
            set => this.RaiseAndSetIfChanged(ref _isAnyTourSwings, value);
        }

        public bool IsRecordingSelected
        {
            get => _isRecordingSelected;
            set => this.RaiseAndSetIfChanged(ref _isRecordingSelected, value);
        }

        public bool CanDeleteRecording
        {
            get => _canDeleteRecording;
            set => this.RaiseAndSetIfChanged(ref _canDeleteRecording, value);
        }

        /// <summary>
        /// Set from a pool thread inside UpdateInternalAsync, not from the UI thread.
        /// </summary>
        public bool IsUpdating
        {
            get => _isUpdating;
            private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
        }

        public ReadOnlyObservableCollection<IObvaNexRecordingVM> Lessons => _lessons;

        public ReadOnlyObservableCollection<IObvaNexRecordingVM> Recordings => _recordings;

        public ReadOnlyObservableCollection<IObvaNexRecordingVM> TourSwings => _tourSwings;

        public ObservableCollection<IObvaNexRecordingVM> SelectedRecordings { get; }

        /// <summary>
        /// Created once on first access; each execution calls Update.
        /// </summary>
        public ICommand UpdateCommand => _updateCommand ?? (_updateCommand = ReactiveCommand.Create(Update));

        /// <summary>
        /// Returns at once; the refresh runs on a pool thread. Each call cancels the previous run's
        /// token, so when calls overlap only the newest run keeps a live token.
        /// </summary>
        public void Update()
        {
            Task.Run(() =>
            {
                CancellationToken localToken;
                lock (_updateLock)
                {
                    // After Dispose no new refresh is started.
                    if (_isDisposed) return;

                    // cancel the previous refresh as soon as a new one starts
                    _updateCts?.Cancel();
                    // Disposing right after cancelling leaves the old run holding only its token,
                    // which stays cancelled.
                    _updateCts?.Dispose();
                    _updateCts = new CancellationTokenSource();
                    localToken = _updateCts.Token;
                }
                // UpdateInternalAsync runs synchronously up to its first await, on this pool
                // thread.
                _updateTask = UpdateInternalAsync(localToken);
            }).ForgetAsync();
        }

        /// <summary>
        /// Asks for confirmation with a count of 1, deletes on the server and then removes the
        /// entry from the cache; the pipeline drops the row in turn. Cancellation is ignored and
        /// other errors are logged, not rethrown.
        /// </summary>
        public async Task DeleteRecordingAsync(IObvaNexRecordingVM vm)
        {
            try
            {
                if (ShowDeleteConfirmationDialog != null && !ShowDeleteConfirmationDialog.Invoke(1))
                    return;

                // The cast requires the VM to be the concrete ObvaNexRecordingVM created by this
                // class.
                var dto = ((ObvaNexRecordingVM)vm).RecordingDto;
                await _onlineModel.ObvaNexRepository.DeleteRecordingAsync(dto.Id);
                // Reached only after the server delete succeeded; if that call throws, the row
                // stays in the list.
                _onlineCacheModel.RemoveRecordingFromCache(dto.Id);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                VM.Error(e, "Failed");
            }
        }

        /// <summary>
        /// Returns the started ITask, or null when nothing started: lesson already stored locally,
        /// dialog cancelled, no student chosen, or the chosen student has no id. Lessons skip the
        /// student choice; the passed service, not the field, goes to the import dialog.
        /// </summary>
        public ITask DownloadRecording(IObvaNexRecordingVM vm, IActiveStudentService activeStudentService)
        {
            ArgumentNullException.ThrowIfNull(activeStudentService);

            var dto = ((ObvaNexRecordingVM)vm).RecordingDto;
            ITask task;
            if (vm.RecordingType == RecordingType.Lesson)
            {
                // Looks up a local lesson by its online id; if one exists, the user is told
                // through the messenger and no download starts.
                if (_unitOfWork.DoReadOnly(ctx => ctx.Lessons.TryGetLessonFromOnlineId(dto.Id)) != null)
                {
                    Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Lesson downloaded",
                        "You have already downloaded this lesson. Find it in Explorer", MessageBoxButton.OK,
                        new NotificationMessageAction<MessageBoxResult>(null, _ => { }), false));
                    return null;
                }

                task = _onlineModel.DownloadRecordingAsLesson(dto);
            }
            else
            {
                var importVideoVm = new ImportVideoVM(_studentsAndGroupsModel, _unitOfWork,
                    _generalSettings, activeStudentService, _createOrEditStudentVM, _productModel.Features);

                // The dialog must have finished here, since its result is read on the next line.
                ShowImportVideoDialog(importVideoVm);
                if (importVideoVm.Cancelled)
                {
                    // abort, user did not select a student
                    return null;
                }

                if (importVideoVm.SelectedStudent == null)
                {
                    return null;
                }

                // A chosen student without a StudentID starts no download.
                if (importVideoVm.SelectedStudent.StudentID.HasValue)
                {
                    var selectedStudent =
                        _unitOfWork.DoReadOnly(context => context.GetStudent(importVideoVm.SelectedStudent.StudentID.Value));
                    task = _onlineModel.DownloadRecording(dto, selectedStudent);
                }
                else
                {
                    return null;
                }
            }

            // These handlers clear IsDownloading when the task ends but leave DownloadProgress at
            // its last value.
            vm.IsDownloading = true;
            task.TaskCancelled += _ => vm.IsDownloading = false;
            task.TaskCompleted += (_, _) => vm.IsDownloading = false;
            task.TaskFailed += (_, _, _) => vm.IsDownloading = false;
            task.IsIndeterminateChanged += b => vm.IsIndeterminate = b;
            task.ProgressChanged += i => vm.DownloadProgress = i;

            return task;
        }

        /// <summary>
        /// Does nothing without a logged-in profile. Otherwise it fetches the user's recordings
        /// with the token from Update and writes them into the cache, which feeds the three lists.
        /// </summary>
        private async Task UpdateInternalAsync(CancellationToken ct)
        {
            var userProfile = _onlineModel.LoginModel.UserProfile;
            if (userProfile == null)
            {
                return;
            }

            try
            {
                IsUpdating = true;
                var result = await _onlineModel.ObvaNexRepository.GetRecordingsForUserAsync(userProfile.UserId, 0, 100, ct);
                try
                {
                    // A cache disposed while the fetch was in flight is logged at info level, and
                    // the rest of the method continues normally.
                    await _onlineCacheModel.InsertOnlineRecordingsToCacheAsync(result.Data, userProfile.UserId,
                        ct);
                }
                catch (ObjectDisposedException e)
                {
                    VM.Info(e, "Online cache was disposed before the refresh finished; skipping the write");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (ApiResponseException e) when (e.ApiResponse?.ErrorException is TaskCanceledException)
            {
                // A request timeout arrives as an ApiResponseException wrapping
                // TaskCanceledException; it is logged as a warning rather than an error.
                VM.Warn(e, "Request timed out");
            }
            catch (Exception e)
            {
                VM.Error(e, "Failed");
            }
            finally
            {
                // Clears the flag on every path that set it, including cancellation; the early
                // return for a missing profile never sets it.
                IsUpdating = false;
            }
        }

        /// <summary>
        /// Chooses the selection by tab: the swings flag is checked last, so it wins if both flags
        /// are set, and with neither set the list stays empty. Items are deleted one by one; a
        /// failing item is logged and the loop moves on.
        /// </summary>
        private async Task DeleteSelectedRecordingsAsync()
        {
            if (SelectedRecordings == null)
                return;

            var selectedRecordings = new List<IObvaNexRecordingVM>();

            if (LessonsCategorySelected)
                selectedRecordings = SelectedLessons.ToList();

            if (SwingsCategorySelected)
                selectedRecordings = SelectedRecordings.ToList();

            // The handler sees the count of the chosen list, for example 3 when three lessons are
            // selected on the lesson tab.
            if (ShowDeleteConfirmationDialog != null && !ShowDeleteConfirmationDialog.Invoke(selectedRecordings.Count))
                return;

            foreach (var vm in selectedRecordings)
            {
                try
                {
                    // Every row VM comes from CreateRecordingVM, so the cast to the concrete type
                    // holds for items in the bound lists.
                    var dto = ((ObvaNexRecordingVM)vm).RecordingDto;
                    await _onlineModel.ObvaNexRepository.DeleteRecordingAsync(dto.Id);
                    _onlineCacheModel.RemoveRecordingFromCache(dto.Id);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    VM.Error(e, "Failed");
                }
            }
        }

        /// <summary>
        /// Starts from SelectedRecordings; the lesson tab then overrides it, and the tour tab
        /// overrides both. One student choice applies to every non-lesson item, and the lesson tab
        /// skips the dialog entirely.
        /// </summary>
        public void DownloadSelectedRecordings()
        {
            if (SelectedRecordings == null) return;

            var importVideoVm = new ImportVideoVM(_studentsAndGroupsModel, _unitOfWork,
                _generalSettings, _activeStudentService, _createOrEditStudentVM, _productModel.Features);

            var selectedRecordings = SelectedRecordings.ToList();

            if (LessonsCategorySelected)
                selectedRecordings = SelectedLessons.ToList();

            if (TourSwingsCategorySelected)
                selectedRecordings = SelectedTourSwings.ToList();

            // With nothing selected, returns before any dialog is shown.
            if (selectedRecordings.Count == 0) return;

            if (!LessonsCategorySelected)
            {
                ShowImportVideoDialog(importVideoVm);
                if (importVideoVm.Cancelled)
                {
                    // abort, user did not select a student
                    return;
                }

                if (importVideoVm.SelectedStudent == null)
                {
                    return;
                }
            }

            // Each item gets its own task; already-downloaded lessons are skipped with a message
            // and the loop continues.
            foreach (var recording in selectedRecordings)
            {
                var dto = ((ObvaNexRecordingVM)recording).RecordingDto;
                var vm = recording;
                ITask task;
                if (recording.RecordingType == RecordingType.Lesson)
                {
                    if (_unitOfWork.DoReadOnly(ctx => ctx.Lessons.TryGetLessonFromOnlineId(dto.Id)) != null)
                    {
                        Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Lesson downloaded",
                            "You have already downloaded this lesson. Find it in Explorer", MessageBoxButton.OK,
                            new NotificationMessageAction<MessageBoxResult>(null, _ => { }), false));
                        continue;
                    }

                    task = _onlineModel.DownloadRecordingAsLesson(dto);
                }
                else if (importVideoVm.SelectedStudent != null && importVideoVm.SelectedStudent.StudentID.HasValue)
                {
                    // The student is read once per item from the same StudentID chosen in the
                    // dialog.
                    var selectedStudent =
                        _unitOfWork.DoReadOnly(context => context.GetStudent(importVideoVm.SelectedStudent.StudentID.Value));
                    task = _onlineModel.DownloadRecording(dto, selectedStudent);
                }
                else
                {
                    // Stops the whole loop; items not yet reached start nothing, while tasks
                    // already started keep running.
                    return;
                }

                // Unlike DownloadRecording, these handlers also reset DownloadProgress to 0 when
                // the task ends.
                vm.IsDownloading = true;
                task.TaskCancelled += _ =>
                {
                    vm.IsDownloading = false;
                    vm.DownloadProgress = 0;
                };
                task.TaskCompleted += (_, _) =>
                {
                    vm.IsDownloading = false;
                    vm.DownloadProgress = 0;
                };
                task.TaskFailed += (_, _, _) =>
                {
                    vm.IsDownloading = false;
                    vm.DownloadProgress = 0;
                };
                task.IsIndeterminateChanged += b => vm.IsIndeterminate = b;
                task.ProgressChanged += i => vm.DownloadProgress = i;
            }
        }

        /// <summary>
        /// Ignores changes while the lesson tab is inactive; otherwise both flags follow whether
        /// any lesson is selected.
        /// </summary>
        private void UpdateIsLessonSelected(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!LessonsCategorySelected)
                return;
            CanDeleteRecording = IsRecordingSelected = SelectedLessons is { Count: > 0 };
        }

        private void UpdateIsRecordingSelected(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (!SwingsCategorySelected)
                return;
            CanDeleteRecording = IsRecordingSelected = SelectedRecordings is { Count: > 0 };
        }

        /// <summary>
        /// Tour swing selection enables actions that read IsRecordingSelected but never deletion.
        /// </summary>
        private void UpdateIsTourSwingSelected(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (!TourSwingsCategorySelected)
                return;
            IsRecordingSelected = SelectedTourSwings is { Count: > 0 };
            CanDeleteRecording = false;
        }

        /// <summary>
        /// Safe to call twice. Setting the flag and cancelling under the lock means a concurrent
        /// Update either sees the flag or gets its token cancelled; the subscriptions and timer are
        /// released afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            lock (_updateLock)
            {
                _isDisposed = true;
                _updateCts?.Cancel();
                _updateCts?.Dispose();
                _updateCts = null;
            }

            _subscriptions.Dispose();
            _isTourSwingsCategoryVisible.Dispose();
            _cd.Dispose();
        }
    }
}
