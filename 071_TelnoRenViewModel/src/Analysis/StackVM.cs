/*
 * Shows the take ids held by the stack model as a UI-bound list of take view models, and lets the
 * user add takes by drag and drop, clear the stack after confirming, open takes and start exports.
 * The constructor sets up three feeds. Stack model changes become view models bound on the UI
 * dispatcher. Take updates from the unit of work patch matching view models in place. Student
 * deletions remove the listed takes. A take whose view model comes back null triggers a background
 * recheck that drops the id only if the take is gone from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Joins;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Library;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.ViewModel.Analysis
{
    public class StackVM : ReactiveObject, TelnoRen.ViewModel.Interfaces.IStackVM
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ReadOnlyObservableCollection<IStackTakeVM> _takes;
        private readonly IWorkModel _workModel;
        /// <summary>
        /// Holds the binding and update subscriptions. Dispose ends them all at once, which also
        /// disposes the bound take view models through DisposeMany.
        /// </summary>
        private readonly DisposableGroup _subs = new DisposableGroup();
        private MultiViewModeEnum _currentMultiViewModeEnum;
        private IStackTakeVM _selectedTake;
        private bool _showDropZoneIndication;
        private bool _enableDropZone;
        private readonly IStackModel _stackModel;
        private readonly ISchedulers _schedulers;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IApplicationModel _applicationModel;
        private readonly ITakeRelatedViewModelFactory _takeVmFactory;
        /// <summary>
        /// Volatile because RemoveIfStillMissing reads it on the default scheduler, while Dispose
        /// may set it on another thread.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Raised with take ids only when the currently selected take raises RequestExportTakes;
        /// other takes in the stack are not subscribed.
        /// </summary>
        public event Action<IReadOnlyList<int>> StartExport;

        public StackVM(IWorkModel workModel, IUnitOfWork unitOfWork, ITakeRelatedViewModelFactory takeVmFactory,
                               IStackModel stackModel, ISchedulers schedulers, IMessageDialogService messageDialogService,
                               IApplicationModel applicationModel)
        {
            _messageDialogService = messageDialogService;
            _takeVmFactory = takeVmFactory ?? throw new ArgumentNullException(nameof(takeVmFactory));
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            // The menu command asks for confirmation through RequestClearStack instead of clearing
            // directly.
            var clearStackCmd = new DelegatedMenuItem("Clear stack")
            {
                Command = ReactiveCommand.Create(RequestClearStack)
            };
            var openPreviousSessionCmd = new DelegatedMenuItem("Open previous session")
            {
                Command = ReactiveCommand.Create(OpenPreviousSession)
            };
            ContextMenu = new List<IDelegatedMenuItem>
            {
                clearStackCmd,
                openPreviousSessionCmd
            };

            // Each id is turned into a view model, with null on failure, and nulls are filtered
            // out. DisposeMany disposes a view model when its id leaves the stack. ObserveOn makes
            // Bind update _takes on the UI thread. Bind assigns the readonly _takes here, so this
            // must stay in the constructor.
            _stackModel.StackTakes.Connect()
                       .Transform(CreateStackTakeVMOrNull)
                       .Filter(takeVm => takeVm != null)
                       .DisposeMany()
                       .ObserveOn(_schedulers.UiDispatcher)
                       .Bind(out _takes)
                       .SubCatchLog()
                       .AddTo(_subs);

            // Update any takes in the stack that have been modified
            Observable.FromEvent<Take>(action => unitOfWork.UpdatedTake += action,
                                       action => unitOfWork.UpdatedTake -= action)
                      .SubCatchLog(takeInfo =>
                      {
                          // Only takes currently shown in the stack are refreshed; updates for
                          // other takes are ignored.
                          var takeToEdit = _takes.FirstOrDefault(f => f.TakeID == takeInfo.Id);
                          if (takeToEdit == null)
                              return;
                          _unitOfWork.Do(db =>
                          {
                              // Only the Id from the event is used; the take is re-read from the
                              // database inside the unit of work.
                              var take = db.GetTake(takeInfo.Id);
                              if (take == null)
                                  return;
                              takeToEdit.Activity = take.Activity;
                              // The shaft text is parsed case-insensitively. A missing
                              // ShaftFitting gives a null string, TryParse then fails, and the
                              // property is set to null, as it is for text matching no enum name.
                              takeToEdit.PelviRaShaft =
                                  Enum.TryParse(take.ShaftFitting?.Shaft, ignoreCase: true, 
                                                out MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum shaft)
                                      ? shaft
                                      : default(MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum?);
                          });
                      })
                      .AddTo(_subs);

            // Detached again in Dispose.
            _unitOfWork.DeletedStudent += OnRepositoryStudentDeleted;
        }

        private IStackTakeVM CreateStackTakeVMOrNull(int takeId)
        {
            try
            {
                var takeVm = _takeVmFactory.CreateStackTakeVM(takeId);

                // There is a race condition in which this take id has been deleted, but the ITakeRelatedModel
                // has not yet been deleted, so CreateStackTakeVM returns null.  It should be safe to schedule 
                // an item to be removed from the stack in this case.
                if (takeVm == null)
                {
                    // The removal is scheduled, so it runs outside the Transform callback that is
                    // still processing this stack model's change set. RemoveIfStillMissing
                    // rechecks the database before removing.
                    _schedulers.Default.Schedule(() => RemoveIfStillMissing(takeId));
                }
                return takeVm;
            }
            catch (Exception ex)
            {
                // On an exception no removal is scheduled, so the id stays in the stack model but
                // has no view model in Takes.
                Log.VM.Error(ex, $"Could not show take {takeId} in the stack, skipping it");
                return null;
            }
        }

        /// <summary>
        /// Best-effort cleanup: removes the given take id from the stack only if the take really no longer
        /// exists in the database.
        /// </summary>
        private void RemoveIfStillMissing(int takeId)
        {
            if (_isDisposed)
                return;
            try
            {
                // If the take exists again by the time this runs, the id is kept and nothing
                // changes.
                var take = _unitOfWork.DoReadOnly(db => db.GetTake(takeId));
                if (take == null)
                {
                    // Removing the id makes the stack model emit a change, which flows back
                    // through the binding pipeline.
                    _stackModel.Remove(takeId);
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, $"Could not remove missing take {takeId} from the stack");
            }
        }

        public List<IDelegatedMenuItem> ContextMenu { get; set; }

        public MultiViewModeEnum CurrentMultiViewModeEnum
        {
            get => _currentMultiViewModeEnum;
            set => this.RaiseAndSetIfChanged(ref _currentMultiViewModeEnum, value);
        }

        public IStackTakeVM SelectedTake
        {
            get => _selectedTake;
            // The export handler is moved from the old selection to the new one before the
            // property changes. This keeps exactly the selected take wired to StartExport.
            set
            {
                if (_selectedTake != value)
                {
                    if (_selectedTake != null)
                        _selectedTake.RequestExportTakes -= OnRequestExportTakes;
                    if (value != null)
                        value.RequestExportTakes += OnRequestExportTakes;
                }
                this.RaiseAndSetIfChanged(ref _selectedTake, value);
            }
        }

        public bool ShowDropZoneIndication
        {
            get => _showDropZoneIndication;
            set => this.RaiseAndSetIfChanged(ref _showDropZoneIndication, value);
        }

        public bool EnableDropZone
        {
            get => _enableDropZone;
            set => this.RaiseAndSetIfChanged(ref _enableDropZone, value);
        }

        public ReadOnlyObservableCollection<IStackTakeVM> Takes => _takes;

        public void ClearStack()
        {
            _stackModel.Clear();
        }

        public void Dispose()
        {
            _isDisposed = true;
            // Setting null goes through the setter, which detaches the export handler from the
            // last selected take.
            SelectedTake = null;
            _subs.Dispose();
            _unitOfWork.DeletedStudent -= OnRepositoryStudentDeleted;
        }


        public void DragEnter(IDropInfo mDropInfo)
        {
            UpdateDropInfo(mDropInfo);
        }

        public void DragLeave(IDropInfo mDropInfo)
        {
            ShowDropZoneIndication = false;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            UpdateDropInfo(dropInfo);
        }

        public void DragStarted(IDragInfo dragInfo)
        {
            EnableDropZone = true;
        }

        public void DragStopped(IDragInfo dragInfo)
        {
            // Ending a drag clears both flags, so no drop zone stays visible after the drag stops
            // or is cancelled.
            ShowDropZoneIndication = EnableDropZone = false;
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Only payloads that are take view models are accepted; any other dropped data is
            // ignored.
            if (!(dropInfo.Data is ITakeVM takeVm))
                return;

            AddToWorkspaceStackTakesIfMissing(takeVm);
        }

        public Task OpenTakeAsync(int takeID)
        {
            // Task.Run unwraps the inner task, so the returned task completes when OpenTakeAsync
            // finishes, not when it is merely started.
            return Task.Run(() => _workModel.OpenTakeAsync(default(TelnoRen.Model.Interfaces.ViewPort), takeID, false));
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // Only stack items can be dragged out. The item itself becomes the payload, offered as
            // a copy.
            if (dragInfo.SourceItem is IStackTakeVM)
            {
                dragInfo.Data = dragInfo.SourceItem;
                dragInfo.ShowDragAdorner = true;
                dragInfo.AllowedEffects = DragDropEffects.Copy;
            }
        }

        public IProcessingPleaseWaitVM StartNewExportSession(IReadOnlyList<int> takeIds, string selectedPath)
        {
            // The worker exports the given takes as take files into selectedPath. The caller
            // receives the please-wait view model that wraps it.
            var export = new DatabaseExportWorker(new System.IO.DirectoryInfo(selectedPath),
                                                  DatabaseExportWorker.ExportAs.TakeFiles,
                                                  _unitOfWork,
                                                  takeIds.ToArray());

            var exportPleaseWaitVm = new ExportPleaseWaitVM(export, _schedulers, _messageDialogService,
                                                            _applicationModel);
            return exportPleaseWaitVm;
        }

        private void AddToWorkspaceStackTakesIfMissing(ITakeVM takeVm)
        {
            // Check if this take is already in the list before adding it.
            if (_stackModel.StackTakes.Items.Any(t => t == takeVm.TakeID))
                return;

            // The duplicate check uses the model's ids, not Takes. An id whose view model failed
            // to build therefore still counts as present, and dropping it again adds nothing.
            _stackModel.Add(takeVm.TakeID);
        }

        private bool CanClearStack()
        {
            return Takes.Count > 0;
        }

        private void OnRepositoryStudentDeleted(MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student student, List<int> takes)
        {
            // A null student makes the condition false through the null-conditional, as does a
            // student with no sessions. In both cases no takes are removed.
            if (student?.Sessions.Count > 0)
            {
                _stackModel.Remove(takes);
            }
        }

        private void OnRequestExportTakes(IReadOnlyList<int> takeIds)
        {
            // Forwards the selected take's request to whoever subscribed to StartExport.
            StartExport?.Invoke(takeIds);
        }

        private void OpenPreviousSession()
        {
            _workModel.OnOpenPreviousSession();
        }

        private void RemoveItemsFromStackCallback(MessageBoxResult result)
        {
            // Takes is checked again because the stack may have emptied while the dialog was open.
            if (result == MessageBoxResult.Yes && Takes.Count > 0)
                ClearStack();
        }

        private void RequestClearStack()
        {
            // The question is sent through the messenger, and RemoveItemsFromStackCallback
            // receives the user's answer.
            Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                                       "Remove all items from stack",
                                       "Are you sure you want to remove all items from the stack?\n\nYour recordings will not be deleted and can be reopened from the Explorer.",
                                       MessageBoxButton.YesNo,
                                       new NotificationMessageAction<MessageBoxResult>(string.Empty,
                                           RemoveItemsFromStackCallback)));
        }

        private void UpdateDropInfo(IDropInfo dropInfo)
        {
            // Effects are reset on every call, so a non-take payload or a take already in the
            // stack is refused.
            dropInfo.ActiveEffects = DragDropEffects.None;
            if (!(dropInfo.Data is ITakeVM draggedTakeVm))
            {
                ShowDropZoneIndication = false;
                return;
            }

            // The zone is offered only when the dragged id is absent from Takes. For example,
            // dragging take 7 onto a stack showing takes 3 and 7 gives false, and no highlight or
            // copy effect is set.
            ShowDropZoneIndication = Takes.All(t => t.TakeID != draggedTakeVm.TakeID);

            if (ShowDropZoneIndication)
            {
                dropInfo.DropTargetAdorner = DropTargetAdornerType.Highlight;
                dropInfo.ActiveEffects = DragDropEffects.Copy;
            }
        }
    }
}
