/*
 * Presents a user's online recordings as three lists that the UI binds to: performance swings from
 * the online account, lessons, and tour swings. All three are filtered from one cache connection,
 * wrapped in recording view models, sorted newest first and updated on the UI scheduler. A
 * one-minute timer and UpdateCommand both refresh that cache from the server, and each refresh
 * cancels the one before it. Three category flags together with three selection collections decide
 * IsRecordingSelected and CanDeleteRecording. The download and delete commands act on the
 * selection of the current category, and a non-lesson download first raises ShowImportVideoDialog
 * so the user can choose a student.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Dialogs;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using System.ComponentModel;
using System.Reactive;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Library;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Dialogs;

/// <summary>
/// Owns every subscription it creates, so Dispose must run to stop the refresh timer and release
/// the bound lists and their recording view models.
/// </summary>
public sealed class ObvaNexExplorerVM : ReactiveObject, IObvaNexExplorerVM, IDisposable
{
    /// <summary>
    /// Holds the three list pipelines and the refresh timer; Dispose releases it last.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    private readonly TelnoRenOnlineModel _onlineModel;
    private readonly OnlineCacheModel _onlineCacheModel;
    private readonly ILicensedProductModel _productModel;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    private readonly GeneralSettings _generalSettings;
    private readonly IDbRepository _dbRepository;

    private DelegateCommand? _deleteSelectedRecordingsCommand;

    private DelegateCommand? _downloadSelectedRecordingsCommand;
    private bool _isAnyRecordings;
    private bool _isRecordingSelected;
    private bool _isAnyTourSwings;
    private bool _isUpdating;
    /// <summary>
    /// The three lists are assigned by Bind(out ...) in the constructor, and their contents change
    /// only on the UI scheduler.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _lessons;
    private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _recordings;
    private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _tourSwings;
    private bool _lessonsCategorySelected;
    private bool _swingsCategorySelected;
    private DelegateCommand? _updateCommand;
    /// <summary>
    /// Stays unassigned until the first Update, which replaces it on every refresh.
    /// </summary>
    private CancellationTokenSource _updateCts = default!;
    /// <summary>
    /// Null until the first Update; it is only checked to see whether an earlier refresh exists
    /// whose token must be cancelled.
    /// </summary>
    private Task _updateTask;

    private bool _isAnyLessons;
    private bool _tourSwingCategorySelected;
    private bool _canDeleteRecording;
    private bool _isDisposed;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
    private readonly ObservableAsPropertyHelper<bool> _isTourSwingsCategoryVisible;
    /// <summary>
    /// Holds only the tour-swings visibility helper, which Dispose releases before _cd.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    
    /// <summary>
    ///     Subscribe to get a notification of whenever the user wants to import a video.
    /// </summary>
    public event Action<IImportVideoVM> ShowImportVideoDialog = _ => { };
    
    public ObvaNexExplorerVM(
        TelnoRenOnlineModel onlineModel,
        OnlineCacheModel onlineCacheModel,
        ILicensedProductModel productModel,
        IStudentsAndGroupsModel studentsAndGroupsModel,
        GeneralSettings generalSettings,
        ISportActivityModel sportActivityModel,
        IDbRepository dbRepository,
        IActiveStudentService activeStudentService,
        ICreateOrEditStudentVM createOrEditStudentVM)
    {
        _generalSettings = generalSettings;
        _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _onlineModel = onlineModel;
        _onlineCacheModel = onlineCacheModel;
        _productModel = productModel;
        _studentsAndGroupsModel = studentsAndGroupsModel;
        _createOrEditStudentVM = createOrEditStudentVM;

        // This runs before the selection collections exist, so the setter's null check makes
        // IsRecordingSelected and CanDeleteRecording start as false.
        SwingsCategorySelected = true;

        // Each Subscribe below creates its own subscription to this connection, so each list gets
        // the cache's current items and then its later changes.
        var allRecordings = _onlineCacheModel.OnlineRecordingsCache.Connect();

        // Needs both Performance category and OnlineAccount source. A lesson whose source is
        // TourSwings matches both the lessons filter and the tour swings filter, so it appears in
        // two lists.
        allRecordings.Filter(dto =>
                dto.Category == RecordingCategory.Performance &&
                dto.Source == RecordingSource.OnlineAccount
            )
            .Transform(CreateRecordingVM)
            .DisposeMany()
            .Sort(SortExpressionComparer<IObvaNexRecordingVM>.Descending(vm => vm.RecordedDateTime), SortOptions.None, resetThreshold: 50)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _recordings, resetThreshold: 25)
            .Subscribe(_ =>
            {
                // Runs after every change set. An empty list clears IsRecordingSelected whichever
                // category is selected.
                IsAnyRecordings = _recordings.Any();

                if (!_recordings.Any())
                {
                    IsRecordingSelected = false;
                }
            })
            .AddTo(_cd);

        // Lessons of any source; Transform builds a fresh view model per DTO and DisposeMany
        // disposes the ones removed from the cache.
        allRecordings.Filter(dto =>
                dto.Category == RecordingCategory.Lesson
            )
            .Transform(CreateRecordingVM)
            .DisposeMany()
            .Sort(SortExpressionComparer<IObvaNexRecordingVM>.Descending(vm => vm.RecordedDateTime), SortOptions.None, resetThreshold: 50)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _lessons, resetThreshold: 25).Subscribe(_ =>
            {
                IsAnyLessons = _lessons.Any();

                if (!_lessons.Any())
                {
                    IsRecordingSelected = false;
                }
            })
            .AddTo(_cd);

        // The first tick comes one minute after construction, so no refresh happens up front
        // unless Update is called.
        Observable.Timer(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1)).Subscribe(_ => Update())
            .AddTo(_cd);
        
        // Filters on source alone, so tour swings of every category land here.
        allRecordings.Filter(dto =>
                dto.Source == RecordingSource.TourSwings
            )
            .Transform(CreateRecordingVM)
            .DisposeMany()
            .Sort(SortExpressionComparer<IObvaNexRecordingVM>.Descending(vm => vm.RecordedDateTime), SortOptions.None, resetThreshold: 50)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _tourSwings, resetThreshold: 25).Subscribe(_ =>
            {
                // Same rule as the other two lists: when this list empties, IsRecordingSelected is
                // cleared.
                IsAnyTourSwings = _tourSwings.Any();

                if (!_tourSwings.Any())
                {
                    IsRecordingSelected = false;
                }
            })
            .AddTo(_cd);

        // True only when the product flags include CoachLab and the sport is Golf. CombineLatest
        // emits nothing until both sources have emitted, so until then the property reads false.
        _isTourSwingsCategoryVisible = productModel.Product
            .CombineLatest(sportActivityModel.Sport, (product, sport) => product.HasFlag(LicenseProducts.CoachLab) && sport == SportEnum.Golf)
            .Catch((Exception e) =>
            {
                // After an error the sequence completes with no further value, so the property
                // keeps the last value it had.
                Log.VM.Error(e, "Error when determining whether the Tour Swings category is visible or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsTourSwingsCategoryVisible)
            .AddTo(_subscriptions);

        // Created after the pipelines; the category setters check these for null because
        // SwingsCategorySelected was set before this point.
        SelectedRecordings = new ObservableCollection<IObvaNexRecordingVM>();
        SelectedLessons = new ObservableCollection<IObvaNexRecordingVM>();
        
        SelectedTourSwings = new ObservableCollection<IObvaNexRecordingVM>();
        
        // Each handler recomputes the selection flags only while its own category is selected.
        SelectedRecordings.CollectionChanged += UpdateIsRecordingSelected;
        SelectedLessons.CollectionChanged += UpdateIsLessonSelected;
        SelectedTourSwings.CollectionChanged += UpdateIsTourSwingSelected;
    }

    /// <summary>
    /// Transform calls this for every DTO that enters a list, including ones re-inserted by a
    /// refresh. It looks up a download already running for the DTO's id, so a recreated view model
    /// goes on showing that download's progress.
    /// </summary>
    private IObvaNexRecordingVM CreateRecordingVM(RecordingDto recording)
    {
        var recordingVM = new ObvaNexRecordingVM(this, recording, _activeStudentService);

        var task = _onlineModel.GetActiveTaskForDtoId(recording.Id);

        if (task != null)
        {
            recordingVM.IsDownloading = true;
            recordingVM.IsIndeterminate = task.IsIndeterminate;

            // Cancellation, completion and failure all end the download state and reset progress
            // to 0.
            task.TaskCancelled += _ =>
            {
                recordingVM.IsDownloading = false;
                recordingVM.DownloadProgress = 0;
            };

            task.TaskCompleted += (_, _) =>
            {
                recordingVM.IsDownloading = false;
                recordingVM.DownloadProgress = 0;
            };

            task.TaskFailed += (_, _, _) =>
            {
                recordingVM.IsDownloading = false;
                recordingVM.DownloadProgress = 0;
            };

            task.IsIndeterminateChanged += b => recordingVM.IsIndeterminate = b;
            task.ProgressChanged += i => recordingVM.DownloadProgress = i;
        }

        return recordingVM;
    }

    /// <summary>
    /// Collection of selected Tour Swings
    /// </summary>
    public ObservableCollection<IObvaNexRecordingVM> SelectedTourSwings
    {
        get;
    }

    /// <summary>
    ///     Collection of selected lessons
    /// </summary>
    public ObservableCollection<IObvaNexRecordingVM> SelectedLessons
    {
        get;
    }

    /// <summary>
    /// Receives the number of recordings about to be deleted, and returning false cancels. With no
    /// subscriber, deletion proceeds without asking. With several subscribers, only the last one's
    /// result counts.
    /// </summary>
    public event Func<int, bool>? ShowDeleteConfirmationDialog;

    /// <summary>
    /// Selecting a category recomputes both flags from that category's selection. Deselecting
    /// changes nothing, because the setter of the category selected next overwrites the flags.
    /// </summary>
    public bool SwingsCategorySelected
    {
        get => _swingsCategorySelected;
        set
        {
            this.RaiseAndSetIfChanged(ref _swingsCategorySelected, value);

            if (_swingsCategorySelected)
            {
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

            // The lessons selection drives both flags here, just as the swings selection does in
            // the setter above.
            if (_lessonsCategorySelected)
            {
                CanDeleteRecording = IsRecordingSelected = SelectedLessons != null && SelectedLessons.Any();
            }
        }
    }

    /// <summary>
    /// Whether the TourSwings category is selected.
    /// </summary>
    public bool TourSwingsCategorySelected
    {
        get => _tourSwingCategorySelected;
        set
        {
            // Tour swings can be selected and downloaded but not deleted, so CanDeleteRecording is
            // forced false whatever the selection.
            this.RaiseAndSetIfChanged(ref _tourSwingCategorySelected, value);

            if (_tourSwingCategorySelected)
            {
                IsRecordingSelected = SelectedTourSwings != null && SelectedTourSwings.Any();
                CanDeleteRecording = false;
            }
        }
    }

    /// <summary>
    /// Determines whether a user has a license that allows them to see tour swings and is on a sport that supports them.
    /// Currently golf is the only sport with tour swings.
    /// </summary>
    public bool IsTourSwingsCategoryVisible => _isTourSwingsCategoryVisible.Value;

    /// <summary>
    /// Both commands are created on first access and then cached.
    /// </summary>
    public ICommand DownloadSelectedRecordingsCommand => _downloadSelectedRecordingsCommand ??= new DelegateCommand(DownloadSelectedRecordings);

    /// <summary>
    /// The async void lambda surfaces a failure from DeleteSelectedRecordingsAsync as an error
    /// dialog and then rethrows it; failures inside the per-recording loop are already logged there
    /// and never reach this point.
    /// </summary>
    public ICommand DeleteSelectedRecordingsCommand => _deleteSelectedRecordingsCommand ??= new DelegateCommand(async void () =>
    {
        try
        {
            await DeleteSelectedRecordingsAsync();
        }
        catch (Exception)
        {
            MessageDialog.Current.ShowErrorDialog("Deletion failed", "Deletion of recording failed due to an unknown error.");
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
    /// Set from a thread-pool thread by UpdateInternalAsync, which is why only this class can write
    /// it.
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

    public ICommand UpdateCommand => _updateCommand ??= new DelegateCommand(Update);

    /// <summary>
    /// Runs on the thread pool and returns at once. It cancels the token of any earlier refresh,
    /// then starts a new one with a fresh source. Calls from the timer and from the command run
    /// this same path.
    /// </summary>
    public void Update()
    {
        Task.Run(
                () =>
                {
                    if (_updateTask != null)
                    {
                        _updateCts.Cancel();
                    }

                    _updateCts = new CancellationTokenSource();
                    // UpdateInternalAsync runs synchronously up to its first await, so IsUpdating
                    // is already set before this assignment finishes.
                    _updateTask = UpdateInternalAsync(_updateCts.Token);
                }
            )
            .ForgetAsync();
    }

    /// <summary>
    /// Asks for confirmation with a count of 1, deletes on the server first, and only then removes
    /// the item from the cache. The cache removal is what makes the view model disappear from its
    /// bound list. Cancellation is ignored and any other failure is logged.
    /// </summary>
    public async Task DeleteRecordingAsync(IObvaNexRecordingVM vm)
    {
        try
        {
            if (ShowDeleteConfirmationDialog != null && !ShowDeleteConfirmationDialog(1))
            {
                return;
            }

            // The cast throws unless the view model is the concrete ObvaNexRecordingVM that
            // CreateRecordingVM builds.
            var dto = ((ObvaNexRecordingVM)vm).RecordingDto;

            await _onlineModel.ObvaNexRepository.DeleteRecordingAsync(dto.Id);
            _onlineCacheModel.RemoveRecordingFromCache(dto.Id);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Returns the started download task, or null when nothing was started. A lesson that already
    /// exists locally under its online id only raises a notice. Other recordings need a student
    /// picked in the import dialog.
    /// </summary>
    public ITask? DownloadRecording(IObvaNexRecordingVM vm, IActiveStudentService activeStudentService)
    {
        ArgumentNullException.ThrowIfNull(activeStudentService);
        
        var dto = ((ObvaNexRecordingVM)vm).RecordingDto;

        ITask? task;
        if (vm.RecordingType == RecordingType.Lesson)
        {
            // The lookup matches the online DTO id against lessons stored locally. A hit sends a
            // notice message and no download starts.
            if (_dbRepository.DoReadOnly(ctx => ctx.TryGetLessonFromOnlineId(dto.Id)) is not null)
            {
                Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Lesson downloaded",
                    "You have already downloaded this lesson. Find it in Explorer",
                    MessageBoxButton.Ok,
                    new NotificationMessageAction<MessageBoxResult>(null, result => { })));
                return null;
            }

            // Lessons are downloaded without choosing a student.
            task = _onlineModel.DownloadRecordingAsLesson(dto);
        }
        else
        {
            var importVideoVM =
                new ImportVideoVM(_studentsAndGroupsModel, _dbRepository, _generalSettings, activeStudentService,
                    _createOrEditStudentVM, _productModel.Features);

            // Cancelled and SelectedStudent are read straight after Invoke, so a handler must fill
            // them in before it returns.
            ShowImportVideoDialog.Invoke(importVideoVM);
            if (importVideoVM.Cancelled)
            {
                return null;
            }

            if (importVideoVM.SelectedStudent == null)
            {
                return null;
            }

            // A chosen student without an id starts no download.
            if (importVideoVM.SelectedStudent.StudentID.HasValue)
            {
                var student = _dbRepository.DoReadOnly(context => context.GetStudent(importVideoVM.SelectedStudent.StudentID.Value));
                task = _onlineModel.DownloadRecording(dto, student);
            }
            else
            {
                return null;
            }
        }

        // Only IsDownloading is cleared when the task is cancelled, completes or fails; progress
        // and indeterminate state follow the task's events.
        vm.IsDownloading = true;

        task.TaskCancelled += _ =>
        {
            vm.IsDownloading = false;
        };

        task.TaskCompleted += (_, _) =>
        {
            vm.IsDownloading = false;
        };

        task.TaskFailed += (_, _, _) =>
        {
            vm.IsDownloading = false;
        };

        task.IsIndeterminateChanged += b => vm.IsIndeterminate = b;
        task.ProgressChanged += i => vm.DownloadProgress = i;
        return task;
    }

    /// <summary>
    /// Does nothing when no user profile is logged in. In that case it returns before the try
    /// block, so IsUpdating never changes.
    /// </summary>
    private async Task UpdateInternalAsync(CancellationToken ct)
    {
        var profile = _onlineModel.LoginModel.UserProfile;

        if (profile == null)
        {
            return;
        }

        try
        {
            IsUpdating = true;

            // The token cancels only this request. The cache insert that follows is not given the
            // token.
            var response = await _onlineModel.ObvaNexRepository.GetRecordingsForUserAsync(profile.UserId, 0, 100, ct);
            await _onlineCacheModel.InsertOnlineRecordingsToCacheAsync(response.Data, profile.UserId);
        }
        catch (OperationCanceledException)
        {
        }
        catch (ApiResponseException e) when (e.ApiResponse?.ErrorException is TaskCanceledException)
        {
            Log.VM.Warn(e, "Request timed out");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed");
        }
        finally
        {
            // Reset in finally, so the busy indicator clears after success, cancellation and every
            // caught failure.
            IsUpdating = false;
        }
    }

    /// <summary>
    /// Chooses the selection to delete by category; when swings is selected its selection replaces
    /// the lessons one. With tour swings selected the list stays empty, so the dialog is asked with
    /// a count of 0 and nothing is deleted.
    /// </summary>
    private async Task DeleteSelectedRecordingsAsync()
    {
        if (SelectedRecordings == null)
        {
            return;
        }

        var selectedRecordingVm = new List<IObvaNexRecordingVM>();

        if (LessonsCategorySelected)
        {
            selectedRecordingVm = SelectedLessons.ToList();
        }

        if (SwingsCategorySelected)
        {
            selectedRecordingVm = SelectedRecordings.ToList();
        }

        if (ShowDeleteConfirmationDialog != null && !ShowDeleteConfirmationDialog(selectedRecordingVm.Count))
        {
            return;
        }

        // Deletes one recording at a time. A failure is logged and the loop moves on to the next
        // recording.
        foreach (var vm in selectedRecordingVm)
        {
            try
            {
                var dto = ((ObvaNexRecordingVM)vm).RecordingDto;

                await _onlineModel.ObvaNexRepository.DeleteRecordingAsync(dto.Id);
                _onlineCacheModel.RemoveRecordingFromCache(dto.Id);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed");
            }
        }
    }

    /// <summary>
    /// Starts downloads for every item in the current category's selection. The import dialog is
    /// shown once for the whole batch, and its student is used for every non-lesson item.
    /// </summary>
    public void DownloadSelectedRecordings()
    {
        if (SelectedRecordings == null)
        {
            return;
        }

        var importVideoVM = new ImportVideoVM(_studentsAndGroupsModel, _dbRepository, _generalSettings,
            _activeStudentService, _createOrEditStudentVM, _productModel.Features);

        // Starts from the swings selection, and a lessons or tour swings category replaces it.
        var selectedRecordingVm = SelectedRecordings.ToList();

        if (LessonsCategorySelected)
        {
            selectedRecordingVm = SelectedLessons.ToList();
        }
        
        if (TourSwingsCategorySelected)
        {
            selectedRecordingVm = SelectedTourSwings.ToList();
        }

        // An empty selection returns before any dialog is shown.
        if (selectedRecordingVm.Count == 0)
        {
            return;
        }

        //do not ask for a student if downloading lessons since they are added to all students.
        if (!LessonsCategorySelected)
        {
            ShowImportVideoDialog.Invoke(importVideoVM);
            if (importVideoVM.Cancelled)
            {
                return;
            }

            if (importVideoVM.SelectedStudent == null)
            {
                return;
            }
        }

        // Items already started stay running even if a later item returns from the method early.
        foreach (var vm in selectedRecordingVm)
        {
            var dto = ((ObvaNexRecordingVM)vm).RecordingDto;

            ITask? task;
            if (vm.RecordingType == RecordingType.Lesson)
            {
                // A duplicate lesson sends a notice and is skipped, and the loop goes on with the
                // next item.
                if (_dbRepository.DoReadOnly(ctx => ctx.TryGetLessonFromOnlineId(dto.Id)) is not null)
                {
                    Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Lesson downloaded",
                        "You have already downloaded this lesson. Find it in Explorer",
                        MessageBoxButton.Ok,
                        new NotificationMessageAction<MessageBoxResult>(null, result => { })));
                    continue;
                }

                task = _onlineModel.DownloadRecordingAsLesson(dto);
            }
            else
            {
                if (importVideoVM.SelectedStudent != null)
                {
                    // A student without an id ends the method, so no later item in the selection
                    // is started.
                    if (importVideoVM.SelectedStudent.StudentID != null)
                    {
                        var student = _dbRepository.DoReadOnly(context => context.GetStudent(importVideoVM.SelectedStudent.StudentID.Value));
                        task = _onlineModel.DownloadRecording(dto, student);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // Each started download clears IsDownloading and resets progress to 0 when it is
            // cancelled, completes or fails.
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
    /// Only while lessons is the selected category does a change to its selection update both
    /// flags.
    /// </summary>
    private void UpdateIsLessonSelected(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!LessonsCategorySelected)
        {
            return;
        }

        CanDeleteRecording = IsRecordingSelected = SelectedLessons != null && SelectedLessons.Any();
    }

    /// <summary>
    /// Same rule for the swings selection: nothing happens unless the swings category is selected.
    /// </summary>
    private void UpdateIsRecordingSelected(object? sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
        if (!SwingsCategorySelected)
        {
            return;
        }

        CanDeleteRecording = IsRecordingSelected = SelectedRecordings != null && SelectedRecordings.Any();
    }

    /// <summary>
    /// Tour swings selection can enable downloading but never deletion.
    /// </summary>
    private void UpdateIsTourSwingSelected(object? sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
        if (!TourSwingsCategorySelected)
        {
            return;
        }

        IsRecordingSelected = SelectedTourSwings != null && SelectedTourSwings.Any();
        CanDeleteRecording = false;
    }

    /// <summary>
    /// Safe to call more than once. The flag is set in finally, so a throwing disposal is not tried
    /// again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _subscriptions.Dispose();

            // Disposing the source does not cancel a refresh that is still running.
            _updateCts?.Dispose();
            _isTourSwingsCategoryVisible.Dispose(); //needs to be done before cd
            _cd.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
