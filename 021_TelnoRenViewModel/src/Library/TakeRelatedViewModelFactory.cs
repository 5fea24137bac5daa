/*
 * Builds the view models that the swing explorer and the stack use for recorded takes and
 * sessions, and fetches the session data they are built from. Session and take data come from the
 * repository through read-only calls. Each take then goes through the same steps: pick its first
 * video clip by camera-angle preference, wrap that clip as a video source, build launch-monitor
 * and sensor-plate summaries, and check whether the take belongs to the active session. Session
 * view models are created empty and filled with their take view models afterward, because each
 * take view model is given the session it belongs to. The services passed to the constructor are
 * shared by every view model this factory produces.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnitsNet;
using static TelnoRen.ViewModel.Interfaces.TakeDataSummary;

namespace TelnoRen.ViewModel.Library;

public sealed class TakeRelatedViewModelFactory
{
    private readonly ISettingsModel _settingsModel;
    private readonly IDbRepository _repository;
    private readonly ISwingExplorerVM _swingExplorerVM;
    private readonly UnitValueVMFactory _unitVMFactory;
    private readonly ITsvDataExporter _tsvDataExporter;
    private readonly IWorkModel _workModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IDialogsVM _dialogsVM;
    private readonly ISearchFiltersVM _searchFiltersVM;
    private readonly IPlaybackModel _playbackModel;
    private readonly IStackModel _stackModel;
    private readonly IGolfClubsVM _golfClubsVM;

    /// <summary>
    /// Every dependency is required. A null argument throws ArgumentNullException, so a constructed
    /// factory never holds a null service.
    /// </summary>
    public TakeRelatedViewModelFactory(
        ISwingExplorerVM swingExplorerVM,
        ISettingsModel settingsModel,
        IDbRepository repository,
        IWorkModel workModel,
        IActiveStudentService activeStudentService,
        UnitValueVMFactory unitVMFactory,
        ITsvDataExporter tsvDataExporter,
        IDialogsVM dialogsVM,
        ISearchFiltersVM searchFiltersVM,
        IPlaybackModel playbackModel,
        IStackModel stackModel,
        IGolfClubsVM golfClubsVM)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        _unitVMFactory = unitVMFactory ?? throw new ArgumentNullException(nameof(unitVMFactory));
        _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
        _searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        _golfClubsVM = golfClubsVM ?? throw new ArgumentNullException(nameof(golfClubsVM));
    }

    /// <summary>
    /// Loads one take by id in a read-only repository call and builds its explorer view model. When
    /// no commands are supplied, they are built from the take's own session ids.
    /// </summary>
    internal IExplorerTakeVM CreateExplorerTakeViewModel(
        int takeID,
        ISessionVM session,
        ExplorerTakeMenuCommands? takeMenuCommands = null)
    {
        TakeResult take = _repository.DoReadOnly(db => db.GetTakeResult(takeID));

        return CreateExplorerTakeViewModelFromPrefetchedTake(take, session, takeMenuCommands);
    }

    private ExplorerTakeVM CreateExplorerTakeViewModelFromPrefetchedTake(
        TakeResult take,
        ISessionVM session,
        ExplorerTakeMenuCommands? takeMenuCommands = null)
    {
        // Take menu flyout commands
        if (takeMenuCommands is null)
        {
            // The default commands capture this take's student and group session ids, so exporting
            // or stacking acts on the session the take was recorded in. Export-take and
            // delete-session go straight to the explorer's own methods.
            takeMenuCommands = new ExplorerTakeMenuCommands(
                exportSession: () => { _swingExplorerVM.AddSessionToExportList(take.StudentSessionID, take.GroupSessionID); },
                exportTake: _swingExplorerVM.AddTakeToExportList,
                deleteSession: _swingExplorerVM.DeleteSession,
                stackOnly: () => { _swingExplorerVM.AddSessionToStack(take.StudentSessionID, take.GroupSessionID); });
        }

        // Is new take that was recorded this session
        bool isTakeNewlyRecorded = IsNewlyRecorded(take);

        // Take video stuff (clip(s)/thumbnail/etc.)
        var orderedArray = GetVideoClipsOrderedByAngle(take, take.IsStudentLeftHanded);
        // The first clip after angle sorting supplies both the thumbnail and the playable source.
        // A take with no clips gets null for both.
        IVideoClipInfo? firstVideoClip = orderedArray.FirstOrDefault();
        string? thumbnail = firstVideoClip?.ThumbnailFilePath;
        VideoSourceVideoClip? videoSourceVideoClip = firstVideoClip is null ? null : CreateVideoSourceFromVideoClip(firstVideoClip);

        // What data do the various boxes show? (LM, V3V, etc.)
        LaunchMonitorSummary? ballFlightData = GetLaunchMonitorSummary(take);
        var sensorPlateData = GetSensorPlateSummary();
        TakeDataSummary takeDataSummary = new TakeDataSummary(ballFlightData, sensorPlateData, take.IsStudentLeftHanded);

        // Filtering needs values (LM ones: all we have right now)
        TakeValuesForFiltering takeValuesForFiltering = GetTakeValuesForFiltering(ballFlightData);

        ExplorerTakeVM explorerTakeVM = new(
            take,
            session,
            isTakeNewlyRecorded,
            takeMenuCommands,
            videoSourceVideoClip,
            thumbnail,
            takeDataSummary,
            takeValuesForFiltering,
            workModel: _workModel,
            _swingExplorerVM,
            _golfClubsVM,
            _tsvDataExporter,
            _dialogsVM,
            _playbackModel,
            _repository,
            _stackModel);

        return explorerTakeVM;
    }

    private VideoSourceVideoClip CreateVideoSourceFromVideoClip(
        IVideoClipInfo videoClip)
    {
        // SettingsCommon uses a nested object initializer, so Flip, Rotate and Mirror are set on
        // the object the clip already holds rather than on a new one.
        VideoSourceVideoClip videoSourceVideoClip = new(videoClip)
        {
            Type = VideoSourceTypeEnum.VideoFile,
            OriginalSourceType = videoClip.SourceType,
            Name = videoClip.Name,
            Originalname = videoClip.Name,
            Angle = videoClip.Angle,
            SettingsCommon =
            {
                Flip = videoClip.Flip,
                Rotate = videoClip.Rotation,
                Mirror = videoClip.Mirror
            },
            IsMotionCaptureEnabled = videoClip.IsMotionCaptureEnabled
        };
        // This runs after the initializer, so it sees the flip, rotation and mirror values just
        // copied from the clip.
        videoSourceVideoClip.UpdateProcessingTransforms();
        return videoSourceVideoClip;
    }

    /// <summary>
    /// New take that was recorded this session
    /// </summary>
    private bool IsNewlyRecorded(TakeResult take)
    {
        // The active session can match on either its student or its group id. For example, an
        // active StudentSession with id 7 matches a take whose StudentSessionID is 7. An active
        // GroupSession with id 7 is compared against GroupSessionID instead.
        bool isStudentSessionMatch =
            _activeStudentService.ActiveSession is StudentSession studentSession &&
            studentSession.id == take.StudentSessionID;

        bool isGroupSessionMatch =
            _activeStudentService.ActiveSession is GroupSession groupSession &&
            groupSession.id == take.GroupSessionID;

        return isStudentSessionMatch || isGroupSessionMatch;
    }

    private static TakeValuesForFiltering GetTakeValuesForFiltering(
        LaunchMonitorSummary? launchMonitorSummary)
    {
        // The carry, spin-rate and smash-factor unit values are reduced to their OriginalValue for
        // filtering.
        return launchMonitorSummary is not null
            ? new TakeValuesForFiltering(
                launchMonitorSummary.Carry.OriginalValue,
                launchMonitorSummary.SpinRate.OriginalValue,
                launchMonitorSummary.SmashFactor.OriginalValue)
            : new TakeValuesForFiltering();
    }

    /// <summary>
    /// Create a session view-model given a session DTO.
    /// </summary>
    /// <param name="s">prefetched session.</param>
    /// <param name="expand">True to expand session in the UI.</param>
    public SessionVM CreateSessionVMFromPrefetchedSession(
        TakeRelatedViewModelFactory vmFactory,
        StudentSessionResult s,
        bool expand)
    {
        // Need to pass an action to action from front end to swing explorer for takes. This is a stupid extra
        // function to create a DI class but it's simpler to understand downstream than passing an MVVM Command,
        // which then has to get passed down through all of the classes, etc.
        var studentSessionId = s.Id;
        // One command set serves every take in this session. It targets the student session id
        // with no group id.
        var takeMenuCommands = CreateExplorerTakeMenuCommands(studentSessionId, null);

        // The session is built with an empty take list first because each take view model needs
        // this session instance. It stores the vmFactory argument, not this factory.
        SessionVM sessionVM = new(
            _swingExplorerVM,
            new List<IExplorerTakeVM>(),
            expand,
            s.Id,
            null,
            s.Type,
            s.SessionDate,
            vmFactory,
            _searchFiltersVM,
            _repository);

        // ToList builds all take view models before the single Add, and the logged count is the
        // number of takes in the prefetched session.
        var takes = s.Takes
            .Select(take => CreateExplorerTakeViewModelFromPrefetchedTake(take, sessionVM, takeMenuCommands))
            .ToList();

        Log.VM.Debug($"Create session #{s.Id} with {takes.Count} takes.");
        sessionVM.Add(takes);
        return sessionVM;
    }

    public SessionVM CreateSessionVMFromPrefetchedSession(
        GroupSessionResult groupSession,
        bool expand)
    {
        var groupSessionId = groupSession.GroupSessionID;

        SessionVM sessionVM = new(
            _swingExplorerVM,
            new List<IExplorerTakeVM>(),
            expand,
            null,
            groupSessionId,
            groupSession.Type,
            groupSession.GroupSessionDate,
            this,
            _searchFiltersVM,
            _repository);

        // Takes are grouped by student session so that each student's commands target that
        // student's session within the group. For example, takes from student sessions 3, 3 and 5
        // produce two command sets, (3, group) and (5, group), shared within each group.
        var takes = groupSession.Takes
            .GroupBy(t => t.StudentSessionID)
            .SelectMany(g =>
            {
                var studentSessionId = g.Key;
                var takeMenuCommands = CreateExplorerTakeMenuCommands(studentSessionId, groupSessionId);

                return g.Select(t =>
                    CreateExplorerTakeViewModelFromPrefetchedTake(t, sessionVM, takeMenuCommands));
            })
            .ToList();

        sessionVM.Add(takes);
        return sessionVM;
    }

    private ExplorerTakeMenuCommands CreateExplorerTakeMenuCommands(
        int? studentSessionId,
        int? groupSessionId)
    {
        // The lambdas capture the two ids. Export and stack calls later use whatever ids were
        // passed here, including a null group id for plain student sessions.
        return new ExplorerTakeMenuCommands(
            exportSession: () => _swingExplorerVM.AddSessionToExportList(studentSessionId, groupSessionId),
            exportTake: _swingExplorerVM.AddTakeToExportList,
            deleteSession: _swingExplorerVM.DeleteSession,
            stackOnly: () => _swingExplorerVM.AddSessionToStack(studentSessionId, groupSessionId));
    }

    /// <summary>
    /// Loads the take by id in a read-only call before building the stack view model.
    /// </summary>
    public IStackTakeVM CreateStackTakeVM(int takeId)
    {
        TakeResult take = _repository.DoReadOnly(db => db.GetTakeResult(takeId));
        return CreateStackTakeVM(take);
    }

    private IStackTakeVM CreateStackTakeVM(TakeResult take)
    {
        // This follows the explorer pipeline but takes no session, menu commands or filter values,
        // and it receives the settings model in addition.
        bool isTakeNewlyRecorded = IsNewlyRecorded(take);

        // Take video stuff (clip(s)/thumbnail/etc.)
        var orderedArray = GetVideoClipsOrderedByAngle(take, take.IsStudentLeftHanded);
        IVideoClipInfo? firstVideoClip = orderedArray.FirstOrDefault();
        string? thumbnail = firstVideoClip?.ThumbnailFilePath;
        VideoSourceVideoClip? videoSourceVideoClip = firstVideoClip is null ? null : CreateVideoSourceFromVideoClip(firstVideoClip);

        // What data do the various boxes show? (LM, V3V, etc.)
        LaunchMonitorSummary? ballFlightData = GetLaunchMonitorSummary(take);
        var sensorPlateData = GetSensorPlateSummary();
        TakeDataSummary takeDataSummary = new TakeDataSummary(ballFlightData, sensorPlateData, take.IsStudentLeftHanded);
        StackTakeVM stackTakeVM = new StackTakeVM(
            take,
            isTakeNewlyRecorded,
            videoSourceVideoClip,
            thumbnail,
            takeDataSummary,
            workModel: _workModel,
            _golfClubsVM,
            _tsvDataExporter,
            _dialogsVM,
            _playbackModel,
            _repository,
            _stackModel,
            _settingsModel);

        return stackTakeVM;
    }

    private static List<IVideoClipInfo> GetVideoClipsOrderedByAngle(
        TakeResult take,
        bool isGolferLeftHanded)
    {
        // Handedness picks the preferred face-on camera. A left-handed golfer gets FaceOnRight
        // then DownTheLine, and a right-handed golfer gets FaceOnLeft then DownTheLine.
        CameraAngleEnum[] angleOrderPreference =
        {
            isGolferLeftHanded ? CameraAngleEnum.FaceOnRight : CameraAngleEnum.FaceOnLeft,
            CameraAngleEnum.DownTheLine
        };

        // Each clip's angle is parsed from AngleOrName. A null clip name is passed to the sorter
        // as an empty string.
        var orderedArray = CameraAngleSorter.SortObjectsByAngleOrderStable(
            take.VideoClips,
            a => CameraAngleNameParseHelper.ParseCameraAngle(a.AngleOrName),
            a => a.Name ?? string.Empty,
            angleOrderPreference);
        return orderedArray;
    }

    private static SensorPlateSummary GetSensorPlateSummary()
    {
        // Sensor-plate data is not read from the take. Every summary wraps an empty double unit
        // value.
        return new SensorPlateSummary(new UnitValueEmptyVM<double>("TODO"));
    }

    private LaunchMonitorSummary GetLaunchMonitorSummary(
        TakeResult take)
    {
        // Throws ArgumentNullException on a null take. The method never returns null; it always
        // builds a summary even when the take's values are missing.
        ArgumentNullException.ThrowIfNull(take);

        // Spin info is derived from the raw spin fields by the helper. When it returns null, the
        // spin-rate unit value is built from null.
        BallSpinInfo? ballSpinInfo = LaunchMonitorDataHelper.GetBallSpinInfoOrNull(
            take.SpinRate,
            take.SpinAxisRoll,
            take.SpinAxisYaw,
            take.BackSpin,
            take.SideSpin);

        // The helper is given the stored smash factor together with ball and club speed, and it
        // may return null.
        double? smashFactorValue = LaunchMonitorDataHelper.GetSmashFactorOrNull(
            take.SmashFactor,
            take.BallSpeed,
            take.ClubSpeed);

        var clubHeadSpeedUnitValue = _unitVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(take.ClubSpeed);
        var spinRateUnitValue = _unitVMFactory.Spin.GetSpinUnitValue(ballSpinInfo?.SpinRate);
        // The smash factor is passed with an empty unit abbreviation, unlike the other values,
        // which go through their typed unit factories.
        var smashFactorUnitValue = _unitVMFactory.Numbers.GetUnitValue(smashFactorValue, unitAbbreviation: "");
        var launchAngleUnitValue = _unitVMFactory.Angle.GetAngleUnitValue(take.LaunchAngle);
        var carryDistanceUnitValue = _unitVMFactory.Length.GetLaunchMonitorDistanceUnitValue(take.Carry);
        var ballSpeedUnitValue = _unitVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(take.BallSpeed);

        // The constructor arguments are positional, so their order must match
        // LaunchMonitorSummary's parameters: club speed, spin, smash factor, launch angle, carry,
        // ball speed, then the launch monitor type.
        LaunchMonitorSummary result = new(
            clubHeadSpeedUnitValue,
            spinRateUnitValue,
            smashFactorUnitValue,
            launchAngleUnitValue,
            carryDistanceUnitValue,
            ballSpeedUnitValue,
            take.LaunchMonitorType);
        return result;
    }

    /// <summary>
    /// The two awaited queries run before returning, with cancellation checked after each one. The
    /// student is loaded once and shared by every session query. The result is a lazy Select, so no
    /// per-session query starts until the caller enumerates it, and enumerating it again starts new
    /// queries.
    /// </summary>
    public async Task<IEnumerable<Task<StudentSessionResult>>> GetSessionsForStudentAsync(
        int studentId,
        CancellationToken cancellationToken)
    {
        Log.VM.Debug($"Fetching sessions for student #{studentId}");
        cancellationToken.ThrowIfCancellationRequested();

        IList<int> studentSessionIds = await _repository.DoReadOnlyAsync(
                    ctx => ctx.GetStudentSessionIdsForStudentId(studentId));
        cancellationToken.ThrowIfCancellationRequested();

        Student student = await _repository.DoReadOnlyAsync(ctx => ctx.GetStudent(studentId));
        cancellationToken.ThrowIfCancellationRequested();

        return studentSessionIds.Select(studentSessionId =>
        {
            // This check runs at enumeration time, so cancelling stops the remaining session
            // queries from starting.
            cancellationToken.ThrowIfCancellationRequested();
            return _repository.DoReadOnlyAsync(
                ctx =>
                {
                    // The club list is read inside each session's own read-only call and passed
                    // along with the student to build that session's result.
                    var allClubs = ctx.GetAllClubs();
                    return ctx.GetStudentSessionResult(studentSessionId, allClubs, student);
                });
        });
    }

    public async Task<IEnumerable<Task<GroupSessionResult>>> GetBatchedSessionsForGroupAsync(
        int groupId,
        CancellationToken ct)
    {
        Log.VM.Debug($"Fetching sessions for group #{groupId}");
        ct.ThrowIfCancellationRequested();
        var groupSessionIds = await _repository.DoReadOnlyAsync(
            ctx => ctx.GetGroupSessionIdsForGroupId(groupId));
        ct.ThrowIfCancellationRequested();

        // As with student sessions, the returned sequence is lazy. Each enumerated element starts
        // one read-only query for one group session id.
        return groupSessionIds.Select(groupSessionId =>
        {
            ct.ThrowIfCancellationRequested();
            return _repository.DoReadOnlyAsync(ctx =>
            {
                // The group and the full club list are re-read for every session. Only the group's
                // name is passed to the result builder.
                var studentGroup = ctx.GetStudentGroup(groupId);
                var allClubs = ctx.GetAllClubs().ToList();
                return ctx.GetGroupSessionResult(
                    groupId,
                    groupSessionId,
                    allClubs,
                    studentGroup.Name);
            });
        });
    }
}
