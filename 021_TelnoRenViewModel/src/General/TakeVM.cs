/*
 * Abstract reactive view model for one recorded take. The constructor copies fields from the
 * persisted take result, and HandleUpdatedTake keeps them in step with repository updates for the
 * same take id. A subscription to the playback model's active takes works out which viewports show
 * this take and sets IsOpen and the thumbnail overlay text from that. Rating, comment and club
 * edits are written back through the repository, and subclasses supply the context menu through
 * GetMenu, which is built lazily and rebuilt after each update. Dispose unhooks the repository
 * event and disposes any built menu items and the subscriptions held in _cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.General
{
    /// <summary>
    /// Derived classes supply only GetMenu; they may add their own subscriptions to _cleanup so
    /// Dispose tears them down too.
    /// </summary>
    public abstract class TakeVM : ReactiveObject, ITakeVM
    {
        /// <summary>
        /// A Lazy is used so the abstract GetMenu never runs inside this base constructor, where a
        /// derived constructor body has not yet run. It is not readonly because HandleUpdatedTake
        /// swaps in a fresh Lazy.
        /// </summary>
        private Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>> _menuItems;

        private readonly Model.Interfaces.Persistence.DB.IDbRepository _repository;
        protected readonly IGolfClubsVM _golfClubsVM;
        private readonly IWorkModel _workModel;
        private readonly ITsvDataExporter _tsvDataExporter;
        private readonly IDialogsVM _dialogsVM;
        private readonly IStackModel _stackModel;

        /// <summary>
        /// Holds the playback subscription and anything subclasses add; disposed once in Dispose.
        /// </summary>
        protected readonly CompositeDisposable _cleanup = new CompositeDisposable();
        private bool _isDisposed;
        /// <summary>
        /// Backing field written directly at construction and on repository updates, so those paths
        /// skip the saving Rating setter.
        /// </summary>
        private RatingEnum _rating;

        protected TakeVM(
            Model.Interfaces.Persistence.DB.TakeResult take,
            bool isNewlyRecorded,
            IVideoSource videoSource,
            string thumbnailUri,
            TakeDataSummary summary,
            IWorkModel workModel,
            IGolfClubsVM golfClubsVM,
            ITsvDataExporter tsvDataExporter,
            IDialogsVM dialogsVM,
            IPlaybackModel playbackModel,
            Model.Interfaces.Persistence.DB.IDbRepository repository,
            IStackModel stackModel)
        {
            // Only take and playbackModel are checked here; most other dependencies are checked as
            // they are assigned below, while videoSource and thumbnailUri may be null.
            ArgumentNullException.ThrowIfNull(take);
            ArgumentNullException.ThrowIfNull(playbackModel);

            TakeID = take.Id;
            StudentSessionId = take.StudentSessionID;
            GroupSessionId = take.GroupSessionID;
            SessionDateTime = take.SessionDate;
            SelectedClubID = take.ClubID;
            IsNew = isNewlyRecorded;
            Date = take.Date;
            // Formatted once with the current culture; later updates to the take do not refresh
            // it.
            TakeTime = take.Date.ToLongTimeString();
            StudentName = take.StudentName;
            VideoSource = videoSource;
            ThumbnailURI = thumbnailUri;
            Summary = summary ?? throw new ArgumentNullException(nameof(summary));
            Comment = take.Comments;
            _rating = take.Rating;
            Sport = take.Sport;
            Activity = take.Activity;
            SessionMode = take.SessionMode;
            // The club column is shown only for golf takes.
            ShowClub = Sport == SportEnum.Golf;
            PelviRaShaft = take.PelviRaShaft;
            HasMotionCapture = take.HasMotionCapture;

            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _golfClubsVM = golfClubsVM ?? throw new ArgumentNullException(nameof(golfClubsVM));

            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));

            _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));
            _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));

            // Subscribe to persistence/events.
            _repository.UpdatedTake += HandleUpdatedTake;

            // Sport description.
            var sportDescription = SportDescription.Sports.FirstOrDefault(
                description => description.Sport == Sport);

            // With no matching description, SportName stays null.
            if (sportDescription != null)
            {
                SportName = sportDescription.Description;
            }

            // Subscribe for PlaybackModel changes..
            var boardUpdate = playbackModel.ActivePlaybackTakes.Select(activeTakes => activeTakes
                .Where(active => active.Take != null && active.Take.id == take.Id)
                .Distinct()
                .SelectMany(active => playbackModel.GetViewPortForTakeId(active.Take.id))
                .Where(viewPortOpt => viewPortOpt.HasValue)
                .Distinct()
                .Select(viewPortOpt => viewPortOpt.Value)
                .ToArray());

            // Each emission of active playback takes is reduced to the distinct viewports showing
            // this take. For example, if it is active only in PortB, the array is [PortB], IsOpen
            // becomes true and the overlay text is "PortB". If no viewport shows it, IsOpen is
            // false and the text is empty.
            _cleanup.Add(
                boardUpdate.Subscribe(viewPorts =>
                {
                    IsOpen = viewPorts.Length != 0;
                    ThumbnailOverlayText = GetThumbnailOverlayText(viewPorts);
                })
            );

            // If the take's club id is null or not in the club list, OnClubChanged gets null and
            // ClubTitle stays unset.
            OnClubChanged(golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.id == take.ClubID));

            // Created last so that, on first MenuItems access, GetMenu sees fully initialised
            // state.
            _menuItems = new Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>>(GetMenu);
        }

        /// <summary>
        /// Called on the first MenuItems read and again on the first read after each
        /// HandleUpdatedTake.
        /// </summary>
        protected abstract ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu();

        /// <summary>
        /// Raised only through RaiseRequestExportTakes, for a listener to carry out the export.
        /// </summary>
        public event Action<IReadOnlyList<int>>? RequestExportTakes;

        /// <summary>
        /// Failures of the export itself are caught, logged and reported rather than thrown. The
        /// directory dialog runs before the try, so its exceptions still reach the caller.
        /// </summary>
        protected async Task ExportTakesAsRawDataSafeAsync(IList<int> takeIds,
            TsvDataTypeEnum typesToExport)
        {
            ArgumentNullException.ThrowIfNull(takeIds);

            // Choose directory.
            BrowseDirectoryResult browseResult = await _dialogsVM.ShowBrowseDirectoryDialogAsync()
                .ConfigureAwait(false);

            // A null directory means the user cancelled, so nothing is exported.
            var exportDir = browseResult.Directory;
            if (exportDir == null)
            {
                Log.VM.Warn("Skip. No directory chosen.");
                return;
            }

            // Starts empty so the catch block can still count faults, giving zero, if ExportAsync
            // throws before returning any tasks.
            IEnumerable<Task> exportTakeTasks = Enumerable.Empty<Task>();
            try
            {
                exportTakeTasks = _tsvDataExporter.ExportAsync(
                    exportDir,
                    takeIds,
                    typesToExport,
                    true,
                    true);

                // WhenAll waits for every task and then rethrows a failure, so the catch below
                // sees the final faulted state of each task.
                await Task.WhenAll(exportTakeTasks.ToArray());

                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.AppendLine(
                    $"Exported {takeIds.Distinct().Count()} takes as raw data.");
                messageBuilder.AppendLine();
                messageBuilder.AppendLine("Do you want to open the folder?");

                TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, messageBuilder.ToString());

                Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
            }
            catch (Exception e)
            {
                // If ExportAsync threw before returning tasks, failCount is 0. The error is then
                // only logged and no dialog is sent.
                var failCount = exportTakeTasks.Count(x => x.IsFaulted);
                Log.VM.Error(e, $"Failed to export {failCount} of {exportTakeTasks.Count()} recordings.");

                // Notify user of error.
                if (failCount > 0)
                {
                    Messenger.Default.Send(
                        new TelnoRenDialogMessage(
                            "Error exporting recordings",
                            $"Failed to export {failCount} of {exportTakeTasks.Count()} recordings."
                        )
                    );
                }
            }
            finally
            {
                // Make sure to clear exporter queues.
                _tsvDataExporter.Clear();
            }
        }

        /// <summary>
        /// Ignores updates for other takes. Comment, rating and sport come from the event, while
        /// student name, club and capture fields are re-read from the repository in a
        /// read-committed read-only call.
        /// </summary>
        void HandleUpdatedTake(ITakeInfo take)
        {
            if (take.id != TakeID)
            {
                return;
            }

            // Refresh take result instances.
            var takeResult = _repository.DoReadOnly(
                result => result.GetTakeResult(take.id),
                Model.Interfaces.Persistence.DB.SqliteTransactionLevel.ReadCommitted);

            Comment = take.Comment;

            // Written to the field so the Rating setter does not save the same value back; the
            // change is raised by hand instead.
            _rating = take.Rating;
            this.RaisePropertyChanged(nameof(Rating));

            Sport = take.SportID;
            StudentName = takeResult.StudentName;
            ShowClub = Sport == SportEnum.Golf;

            var sportDescription = SportDescription.Sports.FirstOrDefault(
                description => description.Sport == Sport);

            // An unmatched sport keeps the previous SportName.
            if (sportDescription != null)
            {
                SportName = sportDescription.Description;
            }

            ClubTitle = takeResult.ClubName;
            SelectedClubID = takeResult.ClubID;
            PelviRaShaft = takeResult.PelviRaShaft;
            HasMotionCapture = takeResult.HasMotionCapture;

            // These are computed properties with no notification of their own, so bindings are
            // told to re-read them here.
            this.RaisePropertyChanged(nameof(DescriptionOfActivity));
            this.RaisePropertyChanged(nameof(ShortDescriptionOfActivity));

            // Replaced so the menu is rebuilt from the updated state on its next read.
            _menuItems = new Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>>(GetMenu);
            this.RaisePropertyChanged(nameof(MenuItems));
        }

        [Reactive]
        public string? ClubTitle { get; private set; }

        [Reactive]
        public string TakeTime { get; set; }

        [Reactive]
        public string? ThumbnailOverlayText { get; private set; }

        [Reactive]
        public bool HasNoThumbnail { get; set; }

        [Reactive]
        public bool IsOpen { get; set; }

        [Reactive]
        public bool IsNew { get; set; }

        [Reactive]
        public int MaximumRotationalForce { get; set; }

        [Reactive]
        public string? Comment { get; private set; }

        [Reactive]
        public bool IsBroken { get; set; }

        [Reactive]
        public string? SportName { get; set; }

        [Reactive]
        public bool ShowClub { get; set; }

        /// <summary>
        /// Gets or sets the launch monitor type.
        /// </summary>
        /// <value>
        /// The type of the launch monitor.
        /// </value>
        public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

        public int TakeID { get; }

        public DateTime Date { get; }

        protected DateTime SessionDateTime { get; }

        /// <summary>
        /// Setting a different value saves it synchronously through the repository, then notifies;
        /// an equal value does neither.
        /// </summary>
        public RatingEnum Rating
        {
            get => _rating;
            set
            {
                if (_rating == value)
                {
                    return;
                }

                _rating = value;
                _repository.Do(db =>
                {
                    db.SaveTake(TakeID, t => t.Rating = value);
                    return;
                });

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only comments all count as having no comment.
        /// </summary>
        public bool HasComments => !string.IsNullOrWhiteSpace(Comment);

        public ReadOnlyObservableCollection<IDelegatedMenuItem> MenuItems
        {
            // The first read invokes GetMenu; later reads return the same collection until
            // HandleUpdatedTake replaces the Lazy.
            get { return _menuItems.Value; }
        }

        public string DateString => Date.ToShortDateString();

        public string TimeOfDayString => Date.ToShortTimeString();

        [Reactive]
        public string? StudentName { get; set; }

        public IVideoSource VideoSource { get; }

        [Reactive]
        public SportEnum Sport { get; private set; }

        [Reactive]
        public ActivityEnum Activity { get; set; }

        [Reactive]
        public SessionModeEnum SessionMode { get; set; }

        public TakeDataSummary Summary { get; }

        public int? SelectedClubID { get; private set; }

        public int OnlineID { get; set; }

        public string ThumbnailURI { get; }

        public int? StudentSessionId { get; }

        public int? GroupSessionId { get; }

        [Reactive]
        public PelviRaShaftEnum? PelviRaShaft { get; set; }

        [Reactive]
        public bool HasMotionCapture { get; set; }

        public string DescriptionOfActivity =>
            ActivityDescription.Activities[Activity].Description;

        public string ShortDescriptionOfActivity =>
            ActivityDescription.Activities[Activity].ShortDescription;

        /// <summary>
        /// Ids not in the club list are ignored. Only the stored take changes here; ClubTitle and
        /// SelectedClubID are refreshed only in HandleUpdatedTake.
        /// </summary>
        public void ChangeClub(int clubId)
        {

            var clubToChangeTo =
                _golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.id == clubId);

            if (clubToChangeTo == null)
            {
                return;
            }

            _repository.Do(
                context =>
                {
                    context.SaveTake(
                        TakeID,
                        t =>
                        {
                            t.Club = clubToChangeTo.Club;
                        });
                });
        }

        /// <summary>
        /// Null is ignored, but an empty string is saved. Comment is set only after the save
        /// returns, so a throwing save leaves it unchanged.
        /// </summary>
        public void SaveComment(string? comment)
        {
            if (comment == null)
            {
                return;
            }

            _repository.Do(db =>
            {
                db.SaveTake(TakeID, t => t.Comment = comment);
                return;
            });

            Comment = comment;
        }

        /// <summary>
        /// Called when club changed.
        /// </summary>
        /// <param name="club">The club.</param>
        public void OnClubChanged(IGolfClubVM? club)
        {
            // A null club leaves the current ClubTitle as it is.
            if (club == null)
            {
                return;
            }

            ClubTitle = club.Name;
        }

        /// <summary>
        /// Clear the session of takes from the stack
        /// </summary>
        protected void ClearStack()
        {
            // Only asks for confirmation; RemoveItemsFromStackCallback clears the stack only when
            // the answer is Yes.
            Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                    "Remove all items from stack",
                    "Are you sure you want to remove all items from the stack?\n\nYour recordings will not be deleted and can be reopened from the Explorer.",
                    Model.Interfaces.Messages.MessageBoxButton.YesNo,
                    new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
                        string.Empty, RemoveItemsFromStackCallback), false
                ));
        }

        /// <summary>
        /// Both items share canExecute, and each invokes the optional close action before starting
        /// to open the take.
        /// </summary>
        protected void AddOpenMenuItems(ref List<IDelegatedMenuItem> list,
            Action? raiseCloseDialogAction, IObservable<bool> canExecute)
        {
            var openInViewportA = new DelegatedMenuItem("Open in Viewport A")
            {
                Command = ReactiveCommand.CreateFromTask(_ =>
                {
                    raiseCloseDialogAction?.Invoke();
                    return OpenTakeAsync(ViewPort.PortA);
                }, canExecute)
            };

            var openInViewportB = new DelegatedMenuItem("Open in Viewport B")
            {
                Command = ReactiveCommand.CreateFromTask(_ =>
                {
                    raiseCloseDialogAction?.Invoke();
                    return OpenTakeAsync(ViewPort.PortB);
                }, canExecute)
            };

            list.Add(openInViewportA);
            list.Add(openInViewportB);
        }

        protected void RaiseRequestExportTakes(IReadOnlyList<int> takeIds)
        {
            RequestExportTakes?.Invoke(takeIds);
        }

        protected Task OpenTakeAsync(ViewPort viewPort)
        {
            // Task.Run moves the open off the calling thread; the returned task unwraps and
            // completes with the work model's own task.
            return Task.Run(() => _workModel.OpenTakeAsync(viewPort, TakeID));
        }

        void RemoveItemsFromStackCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                _stackModel.Clear();
            }
        }

        /// <summary>
        /// Gets the name of the on thumb.
        /// </summary>
        /// <remarks><para>
        /// Gets the names (i.e., A, B, and/or A|B) of the Vieews this thumb is loaded
        /// into. IFF not in any, empty string.
        /// </para></remarks>
        /// <returns>string</returns>
        private static string GetThumbnailOverlayText(IEnumerable<ViewPort> openInViewPorts)
        {
            // Ports are sorted by enum value and joined with "|"; an empty input yields an empty
            // string.
            IEnumerable<string> portNames = openInViewPorts
                .OrderBy(x => x)
                .Select(x => x.ToString());

            return string.Join("|", portNames);
        }

        /// <summary>
        /// Deletes the take asynchronous.
        /// </summary>
        public Task DeleteTakeAsync()
        {
            // Deletes the take and then any sessions left empty, both inside one repository
            // callback.
            return _repository.DoAsync(ctx =>
            {
                ctx.DeleteTake(TakeID, true);
                ctx.DeleteEmptySessions();
                return;
            });
        }

        public virtual void Dispose()
        {
            // Repeated calls do nothing.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _repository.UpdatedTake -= HandleUpdatedTake;

                // Menu items are disposed only if the menu was built, so Dispose never calls
                // GetMenu just to discard its result.
                if (_menuItems.IsValueCreated)
                {
                    foreach (var item in _menuItems.Value)
                    {
                        item.Dispose();
                    }
                }

                _cleanup.Dispose();
            }
            finally
            {
                // Marked disposed even if a step above throws, so a later call will not retry the
                // teardown.
                _isDisposed = true;
            }
        }


        public override string ToString()
        {
            // For example: "Take #42, student [Sam], date [3/4/2021]", where the date part follows
            // the current culture.
            return $"Take #{TakeID}, student [{StudentName}], date [{DateString}]";
        }
    }
}
