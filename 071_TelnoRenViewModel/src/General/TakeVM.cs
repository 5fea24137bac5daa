using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive.Disposables;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General.Notifications;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;
using DirectoryInfo = System.IO.DirectoryInfo;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.General;

/// <summary>
/// Represents a take with its associated data and view models.
/// </summary>
public abstract partial class TakeVM : ReactiveObject, ITakeVM
{
    /// <summary>
    /// Occurs when a request is made to export one or more takes.
    /// </summary>
    public event Action<IReadOnlyList<int>>? RequestExportTakes;

    /// <summary>
    /// Gets the unique identifier for the object.
    /// </summary>
    public int TakeID { get; }

    /// <summary>
    /// Gets the date and time associated with the instance.
    /// </summary>
    public DateTime Date { get; }

    /// <summary>
    /// Gets the date and time of the session.
    /// </summary>
    protected DateTime SessionDateTime { get; }

    /// <summary>
    /// Gets or sets the title of the club.
    /// </summary>
    [Reactive] public partial string ClubTitle { get; private set; }

    /// <summary>
    /// Gets or sets the take time as a formatted string.
    /// </summary>
    [Reactive] public partial string TakeTime { get; set; }

    /// <summary>
    /// Gets or sets the text displayed on the thumbnail overlay.
    /// </summary>
    [Reactive] public partial string ThumbnailOverlayText { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the thumbnail is absent.
    /// </summary>
    [Reactive] public partial bool HasNoThumbnail { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the item is currently open.
    /// </summary>
    [Reactive] public partial bool IsOpen { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is new.
    /// </summary>
    [Reactive] public partial bool IsNew { get; set; }

    /// <summary>
    /// Gets or sets the maximum rotational force.
    /// </summary>
    [Reactive] public partial int MaximumRotationalForce { get; set; }

    /// <summary>
    /// Gets or sets the comment text.
    /// </summary>
    [Reactive] public partial string? Comment { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether the operation is broken.
    /// </summary>
    [Reactive] public partial bool IsBroken { get; set; }

    /// <summary>
    /// Gets or sets the name of the sport.
    /// </summary>
    [Reactive] public partial string? SportName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show the club.
    /// </summary>
    [Reactive] public partial bool ShowClub { get; set; }

    /// <summary>
    /// Gets or sets the type of launch monitor used.
    /// </summary>
    public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

    /// <summary>
    /// Gets or sets the rating for the take.
    /// </summary>
    public RatingEnum Rating
    {
        get => _rating;
        set
        {
            // Equal values return early, so re-setting the same rating neither writes to the
            // database nor raises a change.
            if (_rating == value)
                return;

            _rating = value;
            // The database is written before listeners are notified, so handlers reading the take
            // see the saved rating.
            _unitOfWork.Do(db => db.SaveTakeColumns(TakeID, t => t.Rating = value));

            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the object contains comments.
    /// </summary>
    public bool HasComments => !string.IsNullOrWhiteSpace(Comment);

    /// <summary>
    /// Gets the collection of menu items associated with the object.
    /// </summary>
    public ReadOnlyObservableCollection<IDelegatedMenuItem> MenuItems => _menuItems.Value;

    /// <summary>
    /// Gets the date as a short formatted string.
    /// </summary>
    public string DateString => Date.ToString("d", CultureInfo.CurrentCulture);

    /// <summary>
    /// Gets the time of day as a short formatted string.
    /// </summary>
    public string TimeOfDayString => Date.ToString("t", CultureInfo.CurrentCulture);

    /// <summary>
    /// Gets or sets the name of the student.
    /// </summary>
    [Reactive]
    public partial string? StudentName { get; set; }

    /// <summary>
    /// Gets the video source associated with this instance.
    /// </summary>
    public IVideoSource? VideoSource => _isDisposed && !_videoSource.IsValueCreated ? null : _videoSource.Value;

    /// <summary>
    /// Gets the sporting activity type for this take.
    /// </summary>
    [Reactive]
    public partial SportEnum Sport { get; private set; }

    /// <summary>
    /// Gets the activity type for this take.
    /// </summary>
    [Reactive]
    public partial ActivityEnum Activity { get; set; }

    /// <summary>
    /// Gets the session mode for this take.
    /// </summary>
    [Reactive]
    public partial SessionModeEnum SessionMode { get; set; }

    /// <summary>
    /// Gets a summary of the take data.
    /// </summary>
    public TakeDataSummary Summary { get; }

    /// <summary>
    /// Gets the currently selected club ID, if any.
    /// </summary>
    public int? SelectedClubID { get; private set; }

    /// <summary>
    /// Gets or sets the unique identifier for the object.
    /// </summary>
    public int OnlineID { get; set; }

    /// <summary>
    /// Gets the URI of the thumbnail image.
    /// </summary>
    public string? ThumbnailURI { get; }

    /// <summary>
    /// Gets the identifier of the student session.
    /// </summary>
    public int? StudentSessionId { get; }

    /// <summary>
    /// Gets the identifier of the group session.
    /// </summary>
    public int? GroupSessionId { get; }

    /// <summary>
    /// Gets the station identifier associated with the current instance.
    /// </summary>
    public Guid? StationId { get; }

    /// <summary>
    /// Gets or sets the PelviRa shaft type.
    /// </summary>
    [Reactive]
    public partial PelviRaShaftEnum? PelviRaShaft { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether motion capture data exists for this take.
    /// </summary>
    [Reactive]
    public partial bool HasMotionCapture { get; set; }

    /// <summary>
    /// Gets the name of the activity.
    /// </summary>
    public string DescriptionOfActivity => ActivityDescription.Activities[Activity].Description;

    /// <summary>
    /// Gets the short name of the activity.
    /// </summary>
    public string ShortDescriptionOfActivity => ActivityDescription.Activities[Activity].ShortDescription;

    /// <summary>
    /// A CompositeDisposable containing the Disposables to be disposed when this view-model is disposed of.
    /// </summary>
    protected readonly CompositeDisposable Disposables = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="TakeVM"/> class.
    /// </summary>
    protected TakeVM(TakeResult take, bool isNewlyRecorded, Func<IVideoSource?>? videoSourceFactory,
        string? thumbnailUri, TakeDataSummary summary, IWorkModel workModel, IGolfClubsVM golfClubsVM,
        ITsvDataExporter tsvDataExporter, IDialogsVM dialogsVM, IPlaybackModel playbackModel,
        IUnitOfWork unitOfWork, IStackModel stackModel, ITakeNotifications? takeNotifications = null)
    {
        ArgumentNullException.ThrowIfNull(take);
        ArgumentNullException.ThrowIfNull(playbackModel);

        TakeID = take.Id;
        StudentSessionId = take.StudentSessionID;
        GroupSessionId = take.GroupSessionID;
        SessionDateTime = take.SessionDate;
        SelectedClubID = take.ClubID;
        IsNew = isNewlyRecorded;
        Date = take.Date;
        TakeTime = take.Date.ToString("T", CultureInfo.CurrentCulture);
        StudentName = take.StudentName;
        _videoSource = new Lazy<IVideoSource?>(videoSourceFactory ?? (() => null));
        ThumbnailURI = thumbnailUri;
        Summary = summary ?? throw new ArgumentNullException(nameof(summary));
        Comment = take.Comments;
        _rating = (RatingEnum)take.Rating;
        Sport = take.Sport;
        Activity = take.Activity;
        SessionMode = take.SessionMode;
        // The club is shown only for golf takes.
        ShowClub = Sport == SportEnum.Golf;
        PelviRaShaft = take.PelviRaShaft;
        HasMotionCapture = take.HasMotionCapture;
        StationId = take.StationId;

        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _golfClubsVM = golfClubsVM ?? throw new ArgumentNullException(nameof(golfClubsVM));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));
        _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));

        // A sport without a description leaves SportName unchanged; in the constructor that means
        // null.
        SportDescription? sportsDesc = SportDescription.Sports.FirstOrDefault(description => description.Sport == Sport);

        if (sportsDesc != null)
            SportName = sportsDesc.Description;

        // When no shared notification source is supplied, a private hub is created and owned by
        // this instance, so it is disposed with it.
        if (takeNotifications == null)
        {
            var hub = new TakeNotificationHub(unitOfWork, playbackModel);

            Disposables.Add(hub);
            takeNotifications = hub;
        }

        // The registration is disposed with this view model, which stops take updates and viewport
        // changes arriving after Dispose.
        Disposables.Add(takeNotifications.Register(TakeID, HandleUpdatedTake,
            viewPorts =>
            {
                // The callback receives the viewports showing this take; an empty array means it
                // is open nowhere and the overlay text becomes empty.
                IsOpen = viewPorts.Length > 0;
                ThumbnailOverlayText = GetThumbnailOverlayText(viewPorts);
            }));

        // Only sets the club title when the take's club is among the loaded clubs; otherwise
        // ClubTitle keeps its default.
        OnClubChanged(golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.Id == take.ClubID));

        // Created last, after all fields are set, because building the menu may read any of them.
        _menuItems = new Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>>(BuildMenu);
    }

    /// <summary>
    /// Returns the context menu collection for this item.
    /// </summary>
    /// <remarks>
    /// Implementors must return <see cref="IDelegatedMenuItem"/> instances that implement
    /// <see cref="IDisposable"/> and that they do not keep a reference to elsewhere.
    /// </remarks>
    protected abstract ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu();

    private void HandleUpdatedTake(Take take)
    {
        // The notification's Take lacks joined values such as student and club name, so the take
        // is reloaded; a null result means it was deleted, and the update is skipped entirely.
        TakeResult? take2 = _unitOfWork.DoReadOnly(result => result.GetTakeResult(take.Id));

        if (take2 == null)
        {
            Log.VM.Debug("Skipping take update, take no longer resolves in the database");
            return;
        }

        Comment             = take.Comment;
        // Writes the backing field directly so the Rating setter does not save the value straight
        // back to the database; the change notification is raised by hand instead.
        _rating             = take.Rating;

        this.RaisePropertyChanged(nameof(Rating));

        Sport               = take.SportID;
        StudentName         = take2.StudentName;
        ShowClub            = Sport == SportEnum.Golf;

        SportDescription? sportsDesc = SportDescription.Sports.FirstOrDefault(description => description.Sport == Sport);

        if (sportsDesc is not null)
            SportName = sportsDesc.Description;

        ClubTitle           = take2.ClubName;
        SelectedClubID      = take2.ClubID;
        PelviRaShaft     = take2.PelviRaShaft;
        HasMotionCapture    = take2.HasMotionCapture;

        this.RaisePropertyChanged(nameof(DescriptionOfActivity));
        this.RaisePropertyChanged(nameof(ShortDescriptionOfActivity));

        // The old menu is kept alive rather than disposed now, because the view may still be
        // showing it until it rebinds to the new MenuItems; it is disposed at the next rebuild or
        // on Dispose.
        if (_menuItems.IsValueCreated)
        {
            // Any menu already waiting for disposal is released first, so at most one outgoing
            // menu is ever held.
            DisposeMenuItems(_outgoingMenuItems);
            _outgoingMenuItems = _menuItems.Value;
        }

        // A fresh Lazy defers building the menu until the view next reads MenuItems, so updates
        // that nobody observes cost no menu construction.
        _menuItems = new Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>>(BuildMenu);

        this.RaisePropertyChanged(nameof(MenuItems));
    }

    private ReadOnlyObservableCollection<IDelegatedMenuItem> BuildMenu()
    {
        // Building a new menu means the view has rebound, so the previously outgoing items can be
        // released here.
        DisposeMenuItems(_outgoingMenuItems);
        _outgoingMenuItems = null;

        return GetMenu();
    }

    private static void DisposeMenuItems(IEnumerable<IDelegatedMenuItem>? menuItems)
    {
        if (menuItems is null)
            return;

        foreach (IDelegatedMenuItem menuItem in menuItems)
            ((IDisposable) menuItem).Dispose();
    }

    /// <summary>
    /// Changes the club associated with the take to the specified club.
    /// </summary>
    public void ChangeClub(int clubId)
    {
        IGolfClubVM? clubToChangeTo = _golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.Id == clubId);

        if (clubToChangeTo is null)
            return;

        // An unknown club id is ignored; the displayed title is not changed here and follows from
        // the take update notification.
        _unitOfWork.Do(context => context.SaveTake(TakeID, t => t.Club = clubToChangeTo.Club));
    }

    /// <summary>
    /// Saves the comment
    /// </summary>
    public void SaveComment(string? comment)
    {
        // A null comment is ignored, while an empty string is saved and clears the comment.
        if (comment is null)
            return;

        // The database is written first, so a failed save leaves Comment unchanged.
        _unitOfWork.Do(db => db.SaveTakeColumns(TakeID, t => t.Comment = comment));
        Comment = comment;
    }

    /// <summary>
    /// Exports the take as raw data
    /// </summary>
    protected async Task ExportTakesAsRawDataSafeAsync(IList<int> takeIds, TsvDataTypeEnum typesToExport)
    {
        ArgumentNullException.ThrowIfNull(takeIds);

        // Continuations run off the UI thread, so code after these awaits must not touch UI-bound
        // state directly.
        BrowseDirectoryResult result = await _dialogsVM.ShowBrowseDirectoryDialogAsync()
            .ConfigureAwait(continueOnCapturedContext: false);

        DirectoryInfo? exportDir = result.Directory;

        // A cancelled dialog returns no directory and ends the export without an error message.
        if (exportDir is null)
        {
            Log.VM.Warn("Skip. No directory chosen.");
            return;
        }

        try
        {
            await _tsvDataExporter.ExportAsync(exportDir, takeIds, typesToExport, exportSingleKeyMetricsFile: false)
                .ConfigureAwait(continueOnCapturedContext: false);

            var sb = new StringBuilder();

            // Duplicate ids are counted once, e.g. ids 4, 4, 7 report 2 takes.
            sb.AppendLine($"Exported {takeIds.Distinct().Count()} takes successfully.");
            sb.AppendLine();
            sb.AppendLine("Do you want to open the folder?");

            TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, sb.ToString());

            Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
        }
        catch (Exception ex)
        {
            // Export failures are logged and shown to the user rather than rethrown, so callers
            // never see them.
            Log.VM.Error(ex, "Failed to export recordings as raw data");

            Messenger.Default.Send(new TelnoRenDialogMessage("Error exporting recordings", ex.Message,
                dialog: TelnoRenDialogsEnum.GenericMessage));
        }
        finally
        {
            // The exporter is cleared on success and on failure alike, so no state carries into
            // the next export.
            _tsvDataExporter.Clear();
        }
    }

    /// <summary>
    /// Called when the club property is changed.
    /// </summary>
    /// <param name="club">The new club.</param>
    public void OnClubChanged(IGolfClubVM? club)
    {
        if (club == null)
            return;

        ClubTitle = club.Name;
    }

    /// <summary>
    /// Clears the stack.
    /// </summary>
    protected void ClearStack()
    {
        Messenger.Default
            .Send(new TelnoRenQuestionDialogMessage(
                "Remove all items from stack",
                "Are you sure you want to remove all items from the stack?\n\n" +
                "Your recordings will not be deleted and can be reopened from the Explorer.",
                MessageBoxButton.YesNo,
                new NotificationMessageAction<MessageBoxResult>(string.Empty, RemoveItemsFromStackCallback)));
    }

    /// <summary>
    /// Adds the 'Open in Viewport A' and 'Open in Viewport B' menu items to the specified list.
    /// </summary>
    protected void AddOpenMenuItems(ref List<IDelegatedMenuItem> list, Action? raiseCloseDialogAction,
        IObservable<bool>? canExecute)
    {
        var openInAMenuItem = new DelegatedMenuItem("Open in Viewport A")
        {
            Command = ReactiveCommand.CreateFromTask(_ =>
            {
                // The close action runs before opening so a dialog hosting the menu is dismissed
                // first.
                raiseCloseDialogAction?.Invoke();
                return OpenTakeAsync(ViewPort.A);
            }, canExecute)
        };

        var openInBMenuItem = new DelegatedMenuItem("Open in Viewport B")
        {
            Command = ReactiveCommand.CreateFromTask(_ =>
            {
                raiseCloseDialogAction?.Invoke();
                return OpenTakeAsync(ViewPort.B);
            }, canExecute)
        };

        list.Add(openInAMenuItem);
        list.Add(openInBMenuItem);
    }

    /// <summary>
    /// Raises the request export takes event.
    /// </summary>
    protected void RaiseRequestExportTakes(IReadOnlyList<int> takeIds) => RequestExportTakes?.Invoke(takeIds);

    /// <summary>
    /// Opens the take asynchronously.
    /// </summary>
    /// <param name="viewPort">The viewport to open the take in.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    protected Task OpenTakeAsync(ViewPort viewPort) =>
        Task.Run(() => _workModel.OpenTakeAsync((TelnoRen.Model.Interfaces.ViewPort)viewPort, TakeID));

    /// <summary>
    /// Disposes the resources used by the object.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set in finally so a failing dispose is never repeated on a second call.
        try
        {
            DisposeMenuItems(_outgoingMenuItems);
            _outgoingMenuItems = null;

            // Reading Value on an unbuilt Lazy would build a menu only to dispose it, so it is
            // checked first.
            if (_menuItems.IsValueCreated)
                DisposeMenuItems(_menuItems.Value);

            Disposables.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <inheritdoc />
    public override string ToString() => $"Take #{TakeID}, student [{StudentName}], date [{DateString}]";

    /// <summary>
    /// Sorting gives a stable text regardless of order, e.g. viewports B and A give "A|B".
    /// </summary>
    private static string GetThumbnailOverlayText(IEnumerable<ViewPort> openInViewPorts) =>
        string.Join("|",
            openInViewPorts
                .OrderBy(x => x)
                .Select(x => x.ToString()));

    private void RemoveItemsFromStackCallback(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
            _stackModel.Clear();
    }

    /// <summary>
    /// Deletes the take from the database, and deletes any sessions which now have no takes in them.
    /// </summary>
    public Task DeleteTakeAsync()
    {
        return _unitOfWork.DoAsync(ctx =>
        {
            ctx.DeleteTake(TakeID);
            // Runs in the same unit of work as the delete; sessions reported in use by the work
            // model are passed along with the request.
            ctx.DeleteEmptySessions(_workModel.GetSessionsInUse());
        });
    }

    #region private: Backing Fields, Objects, & Methods

    private readonly IUnitOfWork                _unitOfWork;
    protected readonly IGolfClubsVM             _golfClubsVM;
    private readonly IWorkModel                 _workModel;
    private readonly ITsvDataExporter           _tsvDataExporter;
    private readonly IDialogsVM                 _dialogsVM;
    private readonly IStackModel                _stackModel;
    private          Lazy<ReadOnlyObservableCollection<IDelegatedMenuItem>> _menuItems;
    private          ReadOnlyObservableCollection<IDelegatedMenuItem>?      _outgoingMenuItems;
    private          bool                        _isDisposed;
    private          RatingEnum                  _rating;

    private readonly Lazy<IVideoSource?> _videoSource;

    #endregion
}
