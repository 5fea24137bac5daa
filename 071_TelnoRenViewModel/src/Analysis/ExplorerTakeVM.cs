/*
 * View model for one recorded take shown in the swing explorer, extending TakeVM with an explorer
 * context menu. Menu items either call the explorer's own selection-based commands or act on this
 * take, its parent session, raw-data export, or reassigning the take to another student or
 * station. GetMenu ties each menu's labels to culture changes through a subscription held in a
 * SerialDisposable, which Dispose releases before base disposal. The reassign actions read and
 * write the take row through the unit of work and log failures instead of letting them escape the
 * command.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General;
using System.Reactive.Linq;
using TelnoRen.ViewModel.Interfaces.Analysis;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// IsSelected and IsInGroupSession are computed from shared explorer state and the base take on
    /// each read, not stored here.
    /// </summary>
    public sealed class ExplorerTakeVM : TakeVM, IExplorerTakeVM
    {
        /// <summary>
        /// True when the base take carries a group session id; session deletion passes both this id
        /// and StudentSessionId on to the menu commands.
        /// </summary>
        public bool IsInGroupSession => GroupSessionId.HasValue;
        public ISessionVM Session { get; }
        public TakeValuesForFiltering ValuesForFiltering { get; }

        private readonly ISwingExplorerVM _swingExplorerVM;
        private readonly ExplorerTakeMenuCommands _menuCommands;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private readonly IStationModel _stationModel;
        /// <summary>
        /// The same unit of work handed to the base constructor, kept here for the student lookup
        /// and the take updates done by the reassign actions.
        /// </summary>
        private readonly IUnitOfWork _unitOfWorkField;
        /// <summary>
        /// Assigning a new Disposable to a SerialDisposable disposes the one it replaces, so each
        /// GetMenu call swaps out the previous culture handler instead of stacking another one on
        /// Loc.Service.
        /// </summary>
        private readonly SerialDisposable _menuCultureSubscription = new SerialDisposable();
        /// <summary>
        /// Makes Dispose idempotent; it is set only after base.Dispose returns.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// session is null-checked inline in the base call because its TakeNotifications is read
        /// before this constructor body runs.
        /// </summary>
        public ExplorerTakeVM(
            TakeResult take,
            ISessionVM session,
            bool isNewlyRecorded,
            ExplorerTakeMenuCommands menuCommands,
            Func<IVideoSource> videoSourceFactory,
            string thumbnailUri,
            TakeDataSummary summary,
            TakeValuesForFiltering valuesForFiltering,
            IWorkModel workModel,
            ISwingExplorerVM swingExplorerVM,
            IGolfClubsVM golfClubsVM,
            ITsvDataExporter tsvDataExporter,
            IDialogsVM dialogsVM,
            IPlaybackModel playbackModel,
            IUnitOfWork unitOfWork,
            IStackModel stackModel,
            IMessageDialogService messageDialogService,
            IStudentsAndGroupsModel studentsAndGroupsModel,
            IStationModel stationModel)
            : base(take, isNewlyRecorded, videoSourceFactory, thumbnailUri, summary, workModel, golfClubsVM, tsvDataExporter, dialogsVM, playbackModel, unitOfWork, stackModel, (session ?? throw new ArgumentNullException(nameof(session))).TakeNotifications)
        {
            _messageDialogService = messageDialogService;
            ArgumentNullException.ThrowIfNull(studentsAndGroupsModel);
            ArgumentNullException.ThrowIfNull(stationModel);
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _stationModel = stationModel;
            _unitOfWorkField = unitOfWork;
            // dialogsVM and stackModel have already been passed to the base constructor by the
            // time they are checked here.
            ArgumentNullException.ThrowIfNull(dialogsVM);
            ArgumentNullException.ThrowIfNull(stackModel);
            Session = session ?? throw new ArgumentNullException(nameof(session));
            _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
            _menuCommands = menuCommands ?? throw new ArgumentNullException(nameof(menuCommands));
            ValuesForFiltering = valuesForFiltering;

        }

        /// <summary>
        /// The finally block makes base disposal run even if releasing the culture subscription
        /// throws; if base.Dispose itself throws, _isDisposed stays false and a later call tries
        /// again.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _menuCultureSubscription.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Builds a fresh menu on every call, in this order: base open items, open-selected,
        /// optional club item, open session in stack, the delete group, the export group, then the
        /// optional reassign submenus. Commands are new ReactiveCommand instances each time.
        /// </summary>
        protected override ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu()
        {
            var itemList = new List<IDelegatedMenuItem>();

            // The open items receive the negated HasMultipleTakesSelected stream, the opposite of
            // what the open-selected item below receives, so the two kinds track single versus
            // multiple selection.
            AddOpenMenuItems(ref itemList, () => _swingExplorerVM.RaiseCloseDialog(), _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));

            var openSelectedMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.OpenSelectedRecordings"), false, _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected))
            {
                Command = _swingExplorerVM.OpenSelectedTakesCommand
            };

            itemList.Add(openSelectedMenuItem);

            // A parent item without its own command; its two children are attached further down.
            var deleteGroupMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.Delete"));
            var deleteTakeMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.DeleteRecordings"))
            {
                Command = _swingExplorerVM.DeleteSelectedTakesCommand
            };

            var deleteSessionMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.DeleteSession"))
            {
                Command = ReactiveCommand.Create(DeleteSession)
            };

            var addRecordingsToExportMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.AddRecordingsToExportList"))
            {
                Command = _swingExplorerVM.AddSelectedToExportCommand
            };

            var addSessionToExportMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.AddSessionToExportList"))
            {
                Command = ReactiveCommand.Create(AddSessionToExportList)
            };

            // After the error dialog the exception is rethrown, so ReactiveUI routes it to this
            // command's ThrownExceptions.
            var exportRecordingsRawDataMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.ExportRecordingsAsRawData"))
            {
                Command = ReactiveCommand.CreateFromTask(async () =>
                {
                    try
                    {
                        await ExportRecordingsAsRawDataFilesAsync();
                    }
                    catch (Exception)
                    {
                        _messageDialogService.ShowErrorDialog("Export failed", "Export of recording as raw data files failed due to an unknown error.");
                        throw;
                    }
                })
            };


            // Unlike the recordings export, the exception is not rethrown after the dialog, so the
            // command completes normally.
            var exportSessionRawDataMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.ExportSessionAsRawData"))
            {
                Command = ReactiveCommand.CreateFromTask(async() =>
                {
                    try
                    {
                        await ExportSessionTakesAsRawDataAsync();
                    }
                    catch (Exception)
                    {
                        _messageDialogService.ShowErrorDialog("Export failed", "Export of session as raw data files failed due to an unknown error.");
                    }
                })
            };

            var exportGroupMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.Export"))
            {
                Children =
                {
                    addRecordingsToExportMenuItem,
                    addSessionToExportMenuItem,
                    exportRecordingsRawDataMenuItem,
                    exportSessionRawDataMenuItem
                }
            };

            // ShowClub comes from the base view model; the club item follows the same single-take
            // stream as the open items.
            if (ShowClub)
            {
                var golfClubDelegatedMenuItem = _golfClubsVM.CreateContextMenuItem(this, _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));
                itemList.Add(golfClubDelegatedMenuItem);
            }
            
            var openSessionInStackMenuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.OpenSessionInStack"))
            {
                Command = ReactiveCommand.Create(OpenSessionInStack)
            };

            deleteGroupMenuItem.Children.Add(deleteTakeMenuItem);
            deleteGroupMenuItem.Children.Add(deleteSessionMenuItem);

            itemList.Add(openSessionInStackMenuItem);
            itemList.Add(deleteGroupMenuItem);
            itemList.Add(exportGroupMenuItem);

            // Dynamic "Reassign To" submenu (shown when other students exist)
            var reassignMenuItem = BuildReassignToMenuItem();
            if (reassignMenuItem != null)
                itemList.Add(reassignMenuItem);

            // Dynamic "Reassign Station" submenu (shown when other stations exist)
            var reassignStationMenuItem = BuildReassignStationMenuItem();
            if (reassignStationMenuItem != null)
                itemList.Add(reassignStationMenuItem);

            // Update localized strings when culture changes at runtime
            EventHandler<System.Globalization.CultureInfo> onCultureChanged = (_, _) =>
                UpdateMenuLocalizedStrings(
                    openSelectedMenuItem, deleteGroupMenuItem, deleteTakeMenuItem, deleteSessionMenuItem,
                    exportGroupMenuItem, addRecordingsToExportMenuItem, addSessionToExportMenuItem,
                    exportRecordingsRawDataMenuItem, exportSessionRawDataMenuItem, openSessionInStackMenuItem,
                    reassignMenuItem, reassignStationMenuItem);
            Loc.Service.CultureChanged += onCultureChanged;
            _menuCultureSubscription.Disposable = Disposable.Create(() => Loc.Service.CultureChanged -= onCultureChanged);

            // The collection is a snapshot: later changes to students or stations do not add or
            // remove items until GetMenu runs again.
            return new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>(itemList));
        }

        /// <summary>
        /// Re-reads every fixed label key; child items named after students or stations are left as
        /// they are.
        /// </summary>
        private static void UpdateMenuLocalizedStrings(
            DelegatedMenuItem openSelected, DelegatedMenuItem deleteGroup, DelegatedMenuItem deleteTake,
            DelegatedMenuItem deleteSession, DelegatedMenuItem exportGroup, DelegatedMenuItem addRecordingsToExport,
            DelegatedMenuItem addSessionToExport, DelegatedMenuItem exportRecordingsRawData,
            DelegatedMenuItem exportSessionRawData, DelegatedMenuItem openSessionInStack,
            DelegatedMenuItem? reassignTo, DelegatedMenuItem? reassignStation)
        {
            openSelected.Text = Loc.Service.GetString("Explorer.Menu.OpenSelectedRecordings");
            deleteGroup.Text = Loc.Service.GetString("Explorer.Menu.Delete");
            deleteTake.Text = Loc.Service.GetString("Explorer.Menu.DeleteRecordings");
            deleteSession.Text = Loc.Service.GetString("Explorer.Menu.DeleteSession");
            exportGroup.Text = Loc.Service.GetString("Explorer.Menu.Export");
            addRecordingsToExport.Text = Loc.Service.GetString("Explorer.Menu.AddRecordingsToExportList");
            addSessionToExport.Text = Loc.Service.GetString("Explorer.Menu.AddSessionToExportList");
            exportRecordingsRawData.Text = Loc.Service.GetString("Explorer.Menu.ExportRecordingsAsRawData");
            exportSessionRawData.Text = Loc.Service.GetString("Explorer.Menu.ExportSessionAsRawData");
            openSessionInStack.Text = Loc.Service.GetString("Explorer.Menu.OpenSessionInStack");
            if (reassignTo != null) reassignTo.Text = Loc.Service.GetString("Explorer.Menu.ReassignTo");
            if (reassignStation != null) reassignStation.Text = Loc.Service.GetString("Explorer.Menu.ReassignStation");
        }

        /// <summary>
        /// Lists regular students except the one the take currently belongs to, ordered by full
        /// name. The conditional inside Where runs once per student, so with a student session set
        /// the database lookup repeats for each candidate. With no student session the comparison
        /// is against -1, and a failed lookup returns null, in both cases leaving the list
        /// unfiltered.
        /// </summary>
        private DelegatedMenuItem? BuildReassignToMenuItem()
        {
            var students = _studentsAndGroupsModel.RegularStudents.Items
                .Where(s => s.Id != (StudentSessionId.HasValue ? GetStudentIdForSession(StudentSessionId.Value) : -1))
                .OrderBy(s => s.FullName)
                .ToList();

            if (students.Count == 0)
                return null;

            // The third argument is the negated HasMultipleTakesSelected stream, the same one used
            // for the open and club items.
            var menuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.ReassignTo"),
                false,
                _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));

            foreach (var student in students)
            {
                // Copies the id into a local so each command closure holds only the id, not the
                // student object.
                var studentId = student.Id;
                var child = new DelegatedMenuItem(student.FullName)
                {
                    Command = ReactiveCommand.CreateFromTask(() => ReassignTakeToStudentAsync(studentId))
                };
                menuItem.Children.Add(child);
            }

            return menuItem;
        }

        /// <summary>
        /// Returns the student behind a session-student row, or null when the row or its Student is
        /// missing or the query throws; the exception is logged as a warning only.
        /// </summary>
        private int? GetStudentIdForSession(int studentSessionId)
        {
            try
            {
                return _unitOfWorkField.DoReadOnly(db =>
                {
                    var session = db.SessionStudents.Find(studentSessionId);
                    return session?.Student?.Id;
                });
            }
            catch (Exception ex)
            {
                Log.VM.Warn(ex, "Failed to get student ID for session {0}", studentSessionId);
                return null;
            }
        }

        /// <summary>
        /// Reloads the take with its video and data, hands it to ChangeStudentForTake for viewport
        /// A, then aligns the station. Any exception is logged and not rethrown, so the command
        /// never faults.
        /// </summary>
        private async Task ReassignTakeToStudentAsync(int studentId)
        {
            try
            {
                var take = _unitOfWorkField.DoReadOnly(db => db.GetTakeWithVideoAndData(TakeID));
                // A missing take ends the method with a warning and no station change.
                if (take == null)
                {
                    Log.VM.Warn($"Cannot reassign: take {TakeID} not found");
                    return;
                }

                // Use the existing infrastructure: StudentsAndGroupsModel.ChangeStudentForTake
                await _studentsAndGroupsModel.ChangeStudentForTake(take, TelnoRen.Model.Interfaces.ViewPort.A, studentId, true);

                // Update StationId to match the new student's station
                UpdateStationIdForPlayer(studentId);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, $"Failed to reassign take {TakeID} to student {studentId}");
            }
        }

        /// <summary>
        /// Lists every station except the take's current one; when the take has no station, all
        /// stations are offered. Stations keep the model's order.
        /// </summary>
        private DelegatedMenuItem? BuildReassignStationMenuItem()
        {
            var stations = _stationModel.Stations.Items
                .Where(s => StationId == null || s.Id != StationId)
                .ToList();

            if (stations.Count == 0)
                return null;

            var menuItem = new DelegatedMenuItem(Loc.Service.GetString("Explorer.Menu.ReassignStation"),
                false,
                _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));

            foreach (var station in stations)
            {
                var stationId = station.Id;
                var child = new DelegatedMenuItem(station.Name)
                {
                    Command = ReactiveCommand.Create(() => ReassignTakeToStation(stationId))
                };
                menuItem.Children.Add(child);
            }

            return menuItem;
        }

        /// <summary>
        /// Saves the new station id on the stored take, then logs the change to both the view model
        /// log and the station event log.
        /// </summary>
        private void ReassignTakeToStation(Guid newStationId)
        {
            try
            {
                // Read before the write so the log can name the previous station.
                var oldStationId = StationId;
                _unitOfWorkField.Do(db =>
                {
                    var take = db.GetTake(TakeID);
                    if (take == null) return;
                    take.StationId = newStationId;
                    db.Takes.UpdateAndSaveChanges(take);
                });

                // "None" means the take had no station; "Unknown" means the id is not among the
                // model's current stations.
                var oldStationName = oldStationId == null ? "None" :
                    _stationModel.Stations.Items.FirstOrDefault(s => s.Id == oldStationId.Value)?.Name ?? "Unknown";
                var newStationName = _stationModel.Stations.Items.FirstOrDefault(s => s.Id == newStationId)?.Name ?? "Unknown";

                Log.VM.Info($"Take {TakeID} reassigned from station '{oldStationName}' to '{newStationName}'");
                _stationModel.EventLog.Log(StationEventType.Info, $"Take {TakeID} reassigned from '{oldStationName}' to '{newStationName}'");
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, $"Failed to reassign take {TakeID} to station {newStationId}");
            }
        }

        /// <summary>
        /// Picks the first station whose active player is the student and writes its id to the
        /// take; with no such station the id is null and the take's station is cleared. Example:
        /// student 7 active at S2 and take on S1 gives S2; student 7 active nowhere gives null.
        /// </summary>
        private void UpdateStationIdForPlayer(int studentId)
        {
            try
            {
                var newStation = _stationModel.Stations.Items
                    .FirstOrDefault(s => s.ActivePlayer?.Id == studentId);
                var newStationId = newStation?.Id;

                _unitOfWorkField.Do(db =>
                {
                    var take = db.GetTake(TakeID);
                    // Saves only when the value changes, so matching stations cost no write.
                    if (take != null && take.StationId != newStationId)
                    {
                        take.StationId = newStationId;
                        db.Takes.UpdateAndSaveChanges(take);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed to update station for take {0}", TakeID);
            }
        }

        private bool HasTakesSelected()
        {
            return _swingExplorerVM.SelectedTakes.Count > 0;
        }

        /// <summary>
        /// True only when a session is selected and exactly one item is selected in total.
        /// </summary>
        private bool CanHandleSession()
        {
            return _swingExplorerVM.SelectedSession != null && _swingExplorerVM.TotalSelectedCount == 1;
        }

        private void AddSessionToExportList()
        {
            _menuCommands.AddParentSessionToExportList();
        }

        /// <summary>
        /// Asks for confirmation through the MVVM Light messenger; nothing is deleted here, only in
        /// the callback.
        /// </summary>
        private void DeleteSession()
        {
            var notificationMessageAction =
                new NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteSessionCallback);

            var deleteNotificationMessage =
                new TelnoRenQuestionDialogMessage("Delete session?",
                    "Are you sure you want to delete this session and all its recordings?",
                    MessageBoxButton.YesNo,
                    notificationMessageAction);
            Messenger.Default.Send(deleteNotificationMessage);
        }

        /// <summary>
        /// Runs with the dialog result; any answer other than Yes leaves everything untouched.
        /// </summary>
        private void DeleteSessionCallback(MessageBoxResult messageBoxResult)
        {
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // The explorer's session selection is cleared before the delete is requested.
                _swingExplorerVM.SelectedSession = null;
                _menuCommands.DeleteSession(StudentSessionId, GroupSessionId);
            }
        }

        /// <summary>
        /// Evaluated on every read against the explorer's current selection.
        /// </summary>
        public bool IsSelected => _swingExplorerVM.SelectedTakes.Contains(this);

        private void OpenSessionInStack()
        {
            _menuCommands.AddParentSessionToStack();
        }

        /// <summary>
        /// Uses the visible selected takes, so selected takes hidden from view are not exported; an
        /// empty list skips the export call entirely.
        /// </summary>
        private async Task ExportRecordingsAsRawDataFilesAsync()
        {
            var takeIds = _swingExplorerVM.VisibleSelectedTakes.Select(v => v.TakeID).ToList();
            if (takeIds.Count > 0)
            {
                await ExportTakesAsRawDataSafeAsync(takeIds, TsvDataTypeEnum.All).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// With no selected session an empty id list is passed on. The task is returned unawaited,
        /// so failures surface in the menu command's await.
        /// </summary>
        private Task ExportSessionTakesAsRawDataAsync()
        {
            var takeIds = _swingExplorerVM.SelectedSession?.FilteredTakes.Select(x => x.TakeID).ToList() ??
                          new List<int>();
            return ExportTakesAsRawDataSafeAsync(takeIds, TsvDataTypeEnum.All);
        }
    }
}
