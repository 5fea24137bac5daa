using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces.FeatureFlags;
using IMessageDialogService = TelnoRen.Model.Interfaces.Platform.IMessageDialogService;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Library;

namespace TelnoRen.ViewModel.Dialogs
{
    /// <summary>
    /// Inbox of pending share requests, fed from the local cache and refreshed from the server on
    /// demand.
    /// </summary>
    public sealed class ObvaNexInboxVM : ViewModelBase, IObvaNexInboxVM, IDisposable
    {
        public event Action AvailableRecordingsChanged = () => { };
        public event Action<IImportVideoVM> ShowImportVideoDialog = a => { };

        private readonly TelnoRenOnlineModel _onlineModel;
        private readonly OnlineCacheModel _onlineCacheModel;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private readonly GeneralSettings _generalSettings;
        private readonly IUnitOfWork _repository;
        private ICommand _acceptSelectedInboxMessageShareRequestCommand;
        private ICommand _discardSelectedInboxMessageCommand;
        private ICommand _importSelectedInboxMessageCommand;
        private readonly ReadOnlyObservableCollection<IObvaNexInboxMessageVM> _inboxMessages;
        private bool _isAnyInboxMessages;
        private bool _isInboxMessageSelected;
        private bool _isUpdating;
        private IObvaNexInboxMessageVM _selectedInboxMessage;
        private DelegateCommand _updateCommand;
        private CancellationTokenSource _updateCts = null;
        private Task _updateTask = null;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
        private readonly IFeatureFlagsModel _featureFlagsModel;
        private readonly IMessageDialogService _messageDialogService;
        private readonly DisposableGroup _cd = new DisposableGroup();

        public ObvaNexInboxVM(
            TelnoRenOnlineModel onlineModel,
            OnlineCacheModel onlineCacheModel,
            IStudentsAndGroupsModel studentsAndGroupsModel,
            GeneralSettings generalSettings,
            IUnitOfWork repository,
            IActiveStudentService activeStudentService,
            ICreateOrEditStudentVM createOrEditStudentVM,
            IFeatureFlagsModel featureFlagsModel,
            IMessageDialogService messageDialogService)
        {
            _onlineModel = onlineModel;
            _generalSettings = generalSettings;
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _onlineCacheModel = onlineCacheModel;
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _createOrEditStudentVM = createOrEditStudentVM;
            _featureFlagsModel = featureFlagsModel;
            _messageDialogService = messageDialogService;

            // The cache stream is moved to the UI thread before projection because CreateVM and
            // Bind touch UI-bound state; the list is ordered newest first by sent date, and the
            // filter passes every item.
            _cd.Add(_onlineCacheModel.InboxMessagesCache.Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Transform(CreateVM)
                .Sort(SortExpressionComparer<IObvaNexInboxMessageVM>.Descending(vm => vm.SentDate))
                .Filter(_ => true)
                .Bind(out _inboxMessages)
                .Subscribe(_ =>
                {
                    // Runs after each cache change set, so the empty-state flag follows removals
                    // as well as additions.
                    IsAnyInboxMessages = _inboxMessages.Count > 0;
                }));
        }

        /// <summary>
        /// Called again whenever the cache replaces an entry, so any download already running for
        /// the recording is looked up and its progress reattached to the new row.
        /// </summary>
        private IObvaNexInboxMessageVM CreateVM(CacheableInboxMessage message)
        {
            // A recording that is already stored as a local lesson cannot be downloaded again.
            bool canDownload = !_repository.DoReadOnly(ctx => ctx.LessonWithOnlineIdExists(message.RecordingDto.Id));
            var vm = new ObvaNexInboxMessageVM(
                this,
                message.RecordingShareRequestDto,
                message.RecordingDto,
                canDownload);

            ITask downloadTask = _onlineModel.GetActiveTaskForDtoId(message.RecordingDto.Id);
            if (downloadTask != null)
            {
                vm.IsDownloading = true;
                vm.IsIndeterminate = downloadTask.IsIndeterminate;
                // Unlike the handlers attached in ImportInboxMessage, these leave CanDownload
                // untouched.
                downloadTask.TaskCancelled += _ =>
                {
                    vm.IsDownloading = false;
                };
                downloadTask.TaskCompleted += (_, _) =>
                {
                    vm.IsDownloading = false;
                };
                downloadTask.TaskFailed += (_, _, _) =>
                {
                    vm.IsDownloading = false;
                };
                downloadTask.IsIndeterminateChanged +=  b => { vm.IsIndeterminate = b; };
                downloadTask.ProgressChanged += i2 => { vm.DownloadProgress = i2; };
            }
            return vm;
        }

        public ICommand AcceptSelectedInboxMessageShareRequestCommand => _acceptSelectedInboxMessageShareRequestCommand ?? (_acceptSelectedInboxMessageShareRequestCommand = new DelegateCommand(async () =>
                                                                                                                                      {
                                                                                                                                          try
                                                                                                                                          {
                                                                                                                                              await AcceptShareRequestAsync(SelectedInboxMessage);
                                                                                                                                          }
                                                                                                                                          catch (Exception)
                                                                                                                                          {
                                                                                                                                              _messageDialogService.ShowErrorDialog("Accepting share request failed", "Accepting share request failed due to an unknown error.");
                                                                                                                                              throw;
                                                                                                                                          }
                                                                                                                                      }));

        public ICommand DiscardSelectedInboxMessageCommand => _discardSelectedInboxMessageCommand ?? (_discardSelectedInboxMessageCommand = new DelegateCommand(async () =>
                                                                                                                                               {
                                                                                                                                                   try
                                                                                                                                                   {
                                                                                                                                                       await DeclineShareRequestAsync(SelectedInboxMessage);
                                                                                                                                                   }
                                                                                                                                                   catch (Exception)
                                                                                                                                                   {
                                                                                                                                                       _messageDialogService.ShowErrorDialog("Declining share request failed", "Declining share request failed due to an unknown error.");
                                                                                                                                                       throw;
                                                                                                                                                   }
                                                                                                                                               }));

        public ICommand ImportSelectedInboxMessageCommand => _importSelectedInboxMessageCommand ?? (_importSelectedInboxMessageCommand = new DelegateCommand(() =>
                                                                                                                                        {
                                                                                                                                            ImportInboxMessage(SelectedInboxMessage);
                                                                                                                                        }));

        public bool IsAnyInboxMessages
        {
            get => _isAnyInboxMessages;
            set => SetValue(ref _isAnyInboxMessages, value);
        }

        /// <summary>
        /// If nothing subscribes, declining proceeds without asking; a subscriber returning false
        /// cancels the decline.
        /// </summary>
        public event Func<bool> ShowDeclineShareConfirmationDialog;
        public bool IsUpdating
        {
            get => _isUpdating;
            private set => SetValue(ref _isUpdating, value);
        }

        public ReadOnlyObservableCollection<IObvaNexInboxMessageVM> InboxMessages => _inboxMessages;
        public IObvaNexInboxMessageVM SelectedInboxMessage
        {
            get => _selectedInboxMessage;
            set
            {
                SetValue(ref _selectedInboxMessage, value);
                IsInboxMessageSelected = value is not null;
            }
        }

        public bool IsInboxMessageSelected
        {
            get => _isInboxMessageSelected;
            set => SetValue(ref _isInboxMessageSelected, value);
        }

        public ICommand UpdateCommand => _updateCommand ?? (_updateCommand = new DelegateCommand(async () =>
                                                                             {
                                                                                 try
                                                                                 {
                                                                                     await UpdateAsync();
                                                                                 }
                                                                                 catch (Exception)
                                                                                 {
                                                                                     _messageDialogService.ShowErrorDialog("Update failed", "Update failed due to an unknown error.");
                                                                                     throw;
                                                                                 }
                                                                             }));

        /// <summary>
        /// Returns once the refresh has been started, not when it finishes, so callers awaiting
        /// this do not see the refreshed cache yet. Any earlier refresh is cancelled first, even if
        /// it has not begun.
        /// </summary>
        public Task UpdateAsync()
        {
            // cancel latest (even if not started yet) update
            return Task.Run(() =>
            {
                if (_updateTask is not null)
                {
                    _updateCts.Cancel();
                }

                // The previous token source is replaced without being disposed, and _updateTask is
                // assigned but never awaited; faults inside the refresh are logged in
                // UpdateInternalAsync instead.
                _updateCts = new CancellationTokenSource();
                _updateTask = UpdateInternalAsync(_updateCts.Token);
            });
        }

        /// <summary>
        /// Only the concrete row type is accepted; any other IObvaNexInboxMessageVM implementation
        /// fails the cast. A null row is silently ignored.
        /// </summary>
        public async Task AcceptShareRequestAsync(IObvaNexInboxMessageVM vm)
        {
            if (vm is null)
            {
                return;
            }

            var dto = ((ObvaNexInboxMessageVM)vm).ShareRequestDto;
            await this._onlineModel.ObvaNexRepository.AcceptRecordingShareRequest(
                dto.Id,
                default);
            await UpdateAsync();
            // Raised after the refresh is started, because the accepted recording is now owned by
            // the user and other lists may need to reload.
            AvailableRecordingsChanged();
        }

        public async Task DeclineShareRequestAsync(IObvaNexInboxMessageVM vm)
        {
            // The confirmation runs before any server call; declining with no selection does
            // nothing.
            if (vm is null
                || ShowDeclineShareConfirmationDialog is not null && !ShowDeclineShareConfirmationDialog())
            {
                return;
            }

            var dto = ((ObvaNexInboxMessageVM)vm).ShareRequestDto;
            await this._onlineModel.ObvaNexRepository.DeclineShareRequest(
                dto.Id,
                default);
            await UpdateAsync();
        }

        /// <summary>
        /// Returns the started download task, or null when nothing was started: no row, the dialog
        /// was cancelled, or no stored student was picked.
        /// </summary>
        public ITask ImportInboxMessage(IObvaNexInboxMessageVM vm)
        {
            if (vm is null)
            {
                return null;
            }

            var recordingDto = ((ObvaNexInboxMessageVM)vm).RecordingDto;
            ITask downloadTask;
            // Lessons download directly; every other category first asks which student the
            // recording belongs to.
            if (recordingDto.Category == RecordingCategory.Lesson)
            {
                downloadTask = _onlineModel.DownloadRecordingAsLesson(recordingDto);
            }
            else
            {
                var importVideoVM = new ImportVideoVM(_studentsAndGroupsModel, _repository, _generalSettings, _activeStudentService, _createOrEditStudentVM, _featureFlagsModel);
                // The dialog is expected to be modal: its result is read right after the event
                // returns.
                ShowImportVideoDialog(importVideoVM);
                if (importVideoVM.Cancelled)
                {
                    return null;
                }

                if (importVideoVM.SelectedStudent is null)
                {
                    // No student chosen keeps the row downloadable.
                    vm.CanDownload = true;
                    return null;
                }

                // A selected entry without a StudentID is not backed by a stored student, so the
                // import is abandoned.
                if (importVideoVM.SelectedStudent.StudentID is not null)
                {
                    var student = _repository.DoReadOnly(context => context.GetStudent(importVideoVM.SelectedStudent.StudentID.Value));
                    downloadTask = _onlineModel.DownloadRecording(recordingDto, student);
                }
                else
                {
                    return null;
                }
            }

            // Disabled at once so a second click cannot start a duplicate download; cancel or
            // failure re-enables it, while completion keeps it off because the lesson now exists
            // locally.
            vm.CanDownload = false;
            // ProgressChanged is subscribed twice (here and below), so each progress report sets
            // DownloadProgress twice with the same value.
            downloadTask.ProgressChanged += i => { vm.DownloadProgress = i; };
            vm.IsDownloading = true;
            downloadTask.TaskCancelled += _ =>
            {
                vm.IsDownloading = false;
                vm.CanDownload = true;
            };
            downloadTask.TaskCompleted += (_, _) =>
            {
                vm.IsDownloading = false;
                vm.CanDownload = false;
            };
            downloadTask.TaskFailed += (_, _, _) =>
            {
                vm.IsDownloading = false;
                vm.CanDownload = true;
            };
            downloadTask.IsIndeterminateChanged +=  b => { vm.IsIndeterminate = b; };
            downloadTask.ProgressChanged += i => { vm.DownloadProgress = i; };

            return downloadTask;
        }

        /// <summary>
        /// Pulls up to 100 pending requests starting at offset 0; requests beyond that are not
        /// fetched in one refresh.
        /// </summary>
        private async Task UpdateInternalAsync(CancellationToken token)
        {
            IsUpdating = true;

            try
            {
                var cacheableInboxMessages = new List<CacheableInboxMessage>();
                var result = await _onlineModel.ObvaNexRepository.GetPendingShareRequestsAsync(_onlineModel.LoginModel.UserProfile.UserId, offset: 0, limit: 100, token);
                // A recording whose details cannot be fetched is logged and skipped, so one bad
                // request does not block the rest of the inbox.
                foreach (var dto in result.Data)
                {
                    try
                    {
                        var recordingDto = await _onlineModel.ObvaNexRepository.GetRecordingInformation(dto.AttachedRecordingId, token);
                        cacheableInboxMessages.Add(new CacheableInboxMessage(dto, recordingDto));
                    }
                    catch (Exception e)
                    {
                        Log.VM.Error(e, "Unable to get recording info");
                    }
                }

                // Skipped when the refresh is cancelled or fails earlier, leaving the previous
                // cache content in place.
                await _onlineCacheModel.InsertInboxMessagesToCacheAsync(cacheableInboxMessages, _onlineModel.LoginModel.UserProfile.UserId);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed");
            }
            finally
            {
                // Overlapping refreshes can clear this while a newer one is still running, because
                // each refresh resets it on exit.
                IsUpdating = false;
            }
        }

        public void Dispose()
        {
            _cd.Dispose();
        }
    }
}
