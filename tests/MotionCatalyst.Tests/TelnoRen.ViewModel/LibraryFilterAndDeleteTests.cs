using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;
using TelnoRen.ViewModel.Library.Filters;
using Xunit;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// A library session (SessionVM) shows the recordings that pass the filters ticked in the rating and session-mode
/// filter VMs (through the shared SearchFiltersVM), and a recording deleted through its take VM (StackTakeVM, confirmed in the
/// question dialog) leaves the program's SQLite database, with its session if that is left empty, and the library list.
/// A comment typed in the library preview (ExplorerPreviewControlVM) reaches its recording when the preview closes.
/// The recordings of the filter test, the explorer, playback, station, stack and work models are recording doubles.
/// </summary>
public sealed class LibraryFilterAndDeleteTests : IDisposable
{
    private readonly TestDatabase _db;
    private readonly SearchFiltersVM _filters = new();
    private readonly IPlaybackModel _playback = Fake.Of<IPlaybackModel>(("ActivePlaybackTakeA", new ObservableProperty<PlaybackModelTakeEntry?>(null)),
                                                                        ("ActivePlaybackTakeB", new ObservableProperty<PlaybackModelTakeEntry?>(null)),
                                                                        // No recording is open in a view port.
                                                                        ("GetViewPortForTakeId", (Func<object?[], object?>)(_ => new List<DynamicData.Kernel.Optional<TelnoRen.Model.Interfaces.ViewPort>>())));

    public LibraryFilterAndDeleteTests()
    {
        VmTestEnvironment.Init();
        _db = new TestDatabase();
    }

    public void Dispose()
    {
        Messenger.Default.Unregister(this);
        _db.Dispose();
    }

    private SessionVM NewSession(int? sessionId, params IExplorerTakeVM[] takes) =>
        new(Fake.Of<ISwingExplorerVM>(), takes, true, sessionId, null, SessionTypeEnum.GeneralSession, DateTime.Today, null, _filters,
            _db.UnitOfWork, _playback,
            Fake.Of<IStationModel>(("IsMultiStationMode", new ObservableProperty<bool>(false).CastToNonBlocking()),
                                   ("ActiveStation", new ObservableProperty<IStation?>(null).CastToNonBlocking())),
            System.Reactive.Concurrency.ImmediateScheduler.Instance);

    private static IExplorerTakeVM Recording(int id, RatingEnum rating, SessionModeEnum mode) =>
        Fake.Of<IExplorerTakeVM>(("TakeID", id), ("Rating", rating), ("SessionMode", mode));

    private static int[] Shown(SessionVM session) => session.FilteredTakes.Select(t => t.TakeID).Order().ToArray();

    /// <summary>Filters of one kind narrow together (AND across kinds); switching them off shows every recording again.</summary>
    [Theory]
    [InlineData(RatingEnum.Good, null, new[] { 1, 2 })]
    [InlineData(null, SessionModeEnum.Assessment, new[] { 2 })]
    [InlineData(RatingEnum.Good, SessionModeEnum.Analysis, new[] { 1 })]
    [InlineData(RatingEnum.Bad, SessionModeEnum.Assessment, new int[0])]
    public void TickedFilters_NarrowTheSessionsRecordings(RatingEnum? rating, SessionModeEnum? mode, int[] expected)
    {
        var session = NewSession(1, Recording(1, RatingEnum.Good, SessionModeEnum.Analysis), Recording(2, RatingEnum.Good, SessionModeEnum.Assessment),
                                 Recording(3, RatingEnum.Bad, SessionModeEnum.Analysis));
        var ratingFilter = new RatingFilterVM(_filters);
        var modeFilter = new SessionModeFilterVM(_filters);

        ratingFilter.Active = rating.HasValue;
        if (rating.HasValue) ratingFilter.Rating = rating.Value;
        modeFilter.Active = mode.HasValue;
        modeFilter.IsAnalysisChecked = mode == SessionModeEnum.Analysis;
        modeFilter.IsAssessmentChecked = mode == SessionModeEnum.Assessment;

        Assert.Equal(expected, Shown(session));
        Assert.Equal(expected.Length > 0, session.IsVisible);

        ratingFilter.Active = false;
        modeFilter.Active = false;
        Assert.Equal([1, 2, 3], Shown(session));
    }

    [Fact]
    public async Task ConfirmedDelete_RemovesTheRecording_ItsEmptiedSession_AndItsLibraryEntry()
    {
        var (kept, emptied) = _db.UnitOfWork.Do(ctx =>
        {
            var student = ctx.Students.Add(new Student { FirstName = "Ada", LastName = "Lovelace", Instructor = ctx.Instructors.First() }).Entity;
            SessionStudent NewSessionWith(int takes)
            {
                var s = new SessionStudent { Name = "Range", Student = student, Date = DateTime.Today };
                for (var i = 0; i < takes; i++) s.Takes.Add(new Take { Session = s, Date = DateTime.Today.AddMinutes(i) });
                return ctx.SessionStudents.Add(s).Entity;
            }
            var sessions = (NewSessionWith(2), NewSessionWith(1));
            ctx.SaveChanges();
            return (sessions.Item1.Id, sessions.Item2.Id);
        });
        var takeIds = _db.UnitOfWork.DoReadOnly(ctx => ctx.Takes.OrderBy(t => t.Id).Select(t => t.Id).ToArray());
        var library = NewSession(kept, Recording(takeIds[0], RatingEnum.Unrated, SessionModeEnum.Analysis),
                                 Recording(takeIds[1], RatingEnum.Unrated, SessionModeEnum.Analysis));
        // The user answers Yes to the question (the messenger is global: other tests' questions are left alone).
        var asked = 0;
        Messenger.Default.Register<TelnoRenQuestionDialogMessage>(this, m =>
        {
            if (m.Title != "Delete recording") return;
            asked++;
            m.NotificationMessage.Execute(MessageBoxResult.Yes);
        });

        foreach (var id in new[] { takeIds[0], takeIds[2] })
        {
            var take = NewTakeVM(id);
            take.DeleteTakeCommand.Execute(null);
            await Wait.Until(() => _db.UnitOfWork.DoReadOnly(ctx => ctx.Takes.Find(id)) == null);
        }

        Assert.Equal(2, asked);
        Assert.Equal([takeIds[1]], _db.UnitOfWork.DoReadOnly(ctx => ctx.Takes.Select(t => t.Id).ToArray()));
        // The session that still holds a recording stays; the emptied one is gone.
        Assert.Equal([kept], _db.UnitOfWork.DoReadOnly(ctx => ctx.SessionStudents.Where(s => s.Id == kept || s.Id == emptied).Select(s => s.Id).ToArray()));
        // The library hears of the deletes from the unit of work's events.
        await Wait.Until(() => Shown(library).Length == 1);
        Assert.Equal([takeIds[1]], Shown(library));
    }

    /// <summary>A comment typed in the library preview reaches its recording even when the preview closes before the save delay.</summary>
    [Fact]
    public void PreviewComment_IsSaved_WhenThePreviewClosesRightAfterTyping()
    {
        var take = Fake.Of<IExplorerTakeVM>();
        var preview = new ExplorerPreviewControlVM(Fake.Of<ISettingsModel>(), Fake.Of<ISwingExplorerVM>(("LastSelectedTake", take)));
        preview.Comment = "Good tempo";
        preview.Dispose();
        Assert.Contains(Fake.Of(take).Calls, c => c.Name == "SaveComment" && (string?)c.Args[0] == "Good tempo");
    }

    private StackTakeVM NewTakeVM(int takeId)
    {
        var take = _db.UnitOfWork.DoReadOnly(ctx => ctx.GetTakeResult(takeId));
        return new StackTakeVM(take, false, null, null, new TakeDataSummary(null, null, false),
                               Fake.Of<IWorkModel>(("GetSessionsInUse", Array.Empty<MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession>())),
                               Fake.Of<IGolfClubsVM>(("AllClubs", new DynamicData.SourceList<IGolfClubVM>())), Fake.Of<ITsvDataExporter>(),
                               Fake.Of<IDialogsVM>(), _playback, _db.UnitOfWork, Fake.Of<IStackModel>(), Fake.Of<ISettingsModel>());
    }
}
