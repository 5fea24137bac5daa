/*
 * Turns stored take records into explorer and stack take view models, and loads student and group
 * session results for the explorer. Each take view model is built from a TakeResult, either read
 * by ID or taken from a prefetched session result. The factory works out whether the take belongs
 * to the active session, orders its video clips by camera angle to pick a fallback clip and
 * thumbnail, and turns launch monitor values into unit view models for a data summary and filter
 * values. Session creation wraps prefetched results in SessionVM objects and fills each with one
 * take view model per take. The async fetch methods return lazy sequences whose per-session
 * database reads run only as the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.State;
using MotionCatalyst.Settings;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Helpers;
using Logging = MotionCatalyst.Logging;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;
#nullable enable
namespace TelnoRen.ViewModel.Library;
/// <summary>
/// Factory for creating <see cref="ExplorerTakeVM"/> and take-related view models.
/// </summary>
public sealed class TakeRelatedViewModelFactory : ITakeRelatedViewModelFactory
{
    /// <summary>
    /// Collaborators injected once and handed to every view model this factory creates, so all
    /// created view models share the same instances.
    /// </summary>
    private readonly ISettingsModel _settingsModel;
    private readonly IUnitOfWork _unitOfWork;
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
    private readonly IMessageDialogService _messageDialogService;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    private readonly IStationModel _stationModel;

    /// <summary>
    /// Each dependency is null-checked in the order of the assignments below, not parameter order,
    /// so the ArgumentNullException names the first null argument in that order.
    /// </summary>
    public TakeRelatedViewModelFactory(
        ISwingExplorerVM swingExplorerVM,
        ISettingsModel settingsModel,
        IUnitOfWork unitOfWork,
        IWorkModel workModel,
        IActiveStudentService activeStudentService,
        UnitValueVMFactory unitVMFactory,
        ITsvDataExporter tsvDataExporter,
        IDialogsVM dialogsVM,
        ISearchFiltersVM searchFiltersVM,
        IPlaybackModel playbackModel,
        IStackModel stackModel,
        IGolfClubsVM golfClubsVM,
        IMessageDialogService messageDialogService,
        IStudentsAndGroupsModel studentsAndGroupsModel,
        IStationModel stationModel)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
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
        _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
        _studentsAndGroupsModel = studentsAndGroupsModel ?? throw new ArgumentNullException(nameof(studentsAndGroupsModel));
        _stationModel = stationModel ?? throw new ArgumentNullException(nameof(stationModel));
    }

    /// <summary>
    /// Reads the take in its own read-only unit of work, then defers to the prefetched path; an
    /// unknown ID throws instead of returning null.
    /// </summary>
    internal IExplorerTakeVM CreateExplorerTakeViewModel(
        int takeID,
        ISessionVM session,
        ExplorerTakeMenuCommands? takeMenuCommands = null)
    {
        var take = _unitOfWork.DoReadOnly(db => db.GetTakeResult(takeID))
            ?? throw new InvalidOperationException($"Take with id {takeID} not found");

        return CreateExplorerTakeViewModelFromPrefetchedTake(take, session, takeMenuCommands);
    }

    /// <summary>
    /// Shared by the single-take path and both session builders, so every explorer take gets the
    /// same video, summary and filter derivation.
    /// </summary>
    private ExplorerTakeVM CreateExplorerTakeViewModelFromPrefetchedTake(
        TakeResult take,
        ISessionVM session,
        ExplorerTakeMenuCommands? takeMenuCommands = null)
    {
        // Default menu commands capture the take's own student and group session IDs, so
        // session-level export and stack actions target the session this take belongs to; session
        // builders pass shared commands instead.
        takeMenuCommands ??= new ExplorerTakeMenuCommands(
            addSessionToExportListAction: () => _swingExplorerVM.AddSessionToExportList(take.StudentSessionID, take.GroupSessionID),
            addTakeToExportListAction: _swingExplorerVM.AddTakeToExportList,
            deleteSessionAction: _swingExplorerVM.DeleteSession,
            addSessionToStackAction: () => _swingExplorerVM.AddSessionToStack(take.StudentSessionID, take.GroupSessionID));

        bool isNewlyRecorded = IsNewlyRecorded(take);
        // Clips are ordered with the preferred face-on angle first, so the first clip is the best
        // default view; with no clips, the fallback factory and thumbnail path are both null.
        var videoClips = GetVideoClipsOrderedByAngle(take, take.IsStudentLeftHanded);
        VideoClip? fallbackVideoClipFile = videoClips.FirstOrDefault();
        string? thumbnailFilePath = fallbackVideoClipFile?.ThumbnailFilePathAbsolute;
        // The lambda defers building the video source until it is invoked, and each invocation
        // creates a new VideoSourceVideoClip from the same clip.
        Func<IVideoSource>? fallBackVideoClip = fallbackVideoClipFile is null ? null : () => CreateVideoSourceFromVideoClip(fallbackVideoClipFile);

        var launchMonitorSummary = GetLaunchMonitorSummary(take);
        // The sensor plate part of the summary is always an empty placeholder value.
        var sensorPlateSummary = GetSensorPlateSummary();
        var takeDataSummary = new TakeDataSummary(launchMonitorSummary, sensorPlateSummary, take.IsStudentLeftHanded);

        var takeValuesForFiltering = GetTakeValuesForFiltering(launchMonitorSummary);

        return new ExplorerTakeVM(
            take,
            session,
            isNewlyRecorded,
            takeMenuCommands,
            fallBackVideoClip,
            thumbnailFilePath,
            takeDataSummary,
            takeValuesForFiltering,
            _workModel,
            _swingExplorerVM,
            _golfClubsVM,
            _tsvDataExporter,
            _dialogsVM,
            _playbackModel,
            _unitOfWork,
            _stackModel,
            _messageDialogService,
            _studentsAndGroupsModel,
            _stationModel);
    }

    /// <summary>
    /// Builds a playback source from a stored clip, copying its name into both Name and
    /// Originalname and carrying flip, rotation and mirror into the common settings.
    /// </summary>
    private VideoSourceVideoClip CreateVideoSourceFromVideoClip(VideoClip videoClip)
    {
        var videoSourceVideoClip = new VideoSourceVideoClip(videoClip)

            {
                Type = VideoSourceTypeEnum.SwingVisionVideoClip,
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

        // CCM configuration errors are logged and swallowed so a clip still yields a playable
        // source; the info log is written only when configuration leaves the CCM filter enabled.
        try
        {
            var ccmFilterSettings = videoSourceVideoClip.SettingsCommon.ColorCorrectionMatrixFilterSettings;
            var sensorType = videoClip.ConfigurePlaybackCcm(ccmFilterSettings, useRetroactiveCcmCorrection: _settingsModel.General.UseRetroactiveCcmCorrection);

            if (ccmFilterSettings.Enabled)
            {
                Logging.Log.VM.Info($"Applied retroactive CCM (sensor: {sensorType})");
            }
        }
        catch (Exception ex)
        {
            Logging.Log.VM.Error(ex, "Failed to apply retroactive CCM");
        }

        // Runs last, after orientation and CCM settings are in place, so the processing transforms
        // are computed from the final settings.
        videoSourceVideoClip.UpdateProcessingTransforms();

        return videoSourceVideoClip;
    }

    /// <summary>
    /// A take counts as newly recorded when it belongs to the active session: matched by student
    /// session ID when a student session is active, or by group session ID when a group session is
    /// active. Example: active SessionStudent with Id 12 and a take with StudentSessionID 12 gives
    /// true; an active group session with Id 5 and a take whose GroupSessionID is null gives false.
    /// </summary>
    private bool IsNewlyRecorded(TakeResult t)
    {
        if (_activeStudentService.ActiveSession is SessionStudent sessionStudent && sessionStudent.Id == t.StudentSessionID)
        {
            return true;
        }

        if (_activeStudentService.ActiveSession is SessionGroup sessionGroup && sessionGroup.Id == t.GroupSessionID)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With no summary, the default filter values are returned; otherwise the OriginalValue of
    /// carry, spin rate and smash factor is passed on in that order.
    /// </summary>
    private static TakeValuesForFiltering GetTakeValuesForFiltering(TakeDataSummary.LaunchMonitorSummary? launchMonitorSummary)
    {
        if (launchMonitorSummary is not { } summary)
        {
            return new TakeValuesForFiltering();
        }

        return new TakeValuesForFiltering(
            summary.Carry.OriginalValue,
            summary.SpinRate.OriginalValue,
            summary.SmashFactor.OriginalValue);
    }

    /// <summary>
    /// The session is created with an empty take list and filled afterwards, because each take view
    /// model needs the session reference. One set of menu commands is built from s.Id with no group
    /// ID and shared by every take. The vmFactory argument, not this instance, is given to the
    /// SessionVM.
    /// </summary>
    public SessionVM CreateSessionVMFromPrefetchedSession(TakeRelatedViewModelFactory vmFactory, StudentSessionResult s, bool expand)
    {
        int studentId = s.Id;
        ExplorerTakeMenuCommands takeMenuCommands = CreateExplorerTakeMenuCommands(studentId, null);

        var session = new SessionVM(
            _swingExplorerVM,
            new List<IExplorerTakeVM>(),
            isExpanded: expand,
            studentSessionId: s.Id,
            groupSessionId: null,
            type: s.Type,
            date: s.SessionDate,
            vmFactory: vmFactory,
            searchFiltersVM: _searchFiltersVM,
            unitOfWork: _unitOfWork,
            playbackModel: _playbackModel,
            stationModel: _stationModel);

        var takes = s.Takes
            .Select(take => CreateExplorerTakeViewModelFromPrefetchedTake(take, session, takeMenuCommands))
            .ToList();

        Logging.Log.VM.Debug($"Create session #{s.Id} with {takes.Count} takes.");
        // Takes are added in one call after all are built, in the same order as s.Takes.
        session.Add(takes);

        return session;
    }

    /// <summary>
    /// Takes are grouped by StudentSessionID so each student's takes share one set of menu commands
    /// bound to that student session and this group session. Takes with a null StudentSessionID
    /// form one group with a null key.
    /// </summary>
    public SessionVM CreateSessionVMFromPrefetchedSession(GroupSessionResult groupSession, bool expand)
    {
        int groupSessionId = groupSession.GroupSessionID;

        var session = new SessionVM(
            _swingExplorerVM,
            new List<IExplorerTakeVM>(),
            isExpanded: expand,
            studentSessionId: null,
            groupSessionId: groupSessionId,
            type: groupSession.Type,
            date: groupSession.GroupSessionDate,
            vmFactory: this,
            searchFiltersVM: _searchFiltersVM,
            unitOfWork: _unitOfWork,
            playbackModel: _playbackModel,
            stationModel: _stationModel);

        // GroupBy keeps the order in which keys first appear and the original order within each
        // group, so interleaved takes are regrouped: student session IDs [3, 4, 3] come out as [3,
        // 3, 4].
        var takes = groupSession.Takes
            .GroupBy(t => t.StudentSessionID)
            .SelectMany(g =>
            {
                int? studentIdForGroup = g.Key;
                ExplorerTakeMenuCommands takeMenuCommands = CreateExplorerTakeMenuCommands(studentIdForGroup, groupSessionId);

                return g.Select(t => CreateExplorerTakeViewModelFromPrefetchedTake(t, session, takeMenuCommands));
            })
            .ToList();

        session.Add(takes);

        return session;
    }

    /// <summary>
    /// The closures capture both IDs, so session export and stack actions always act on the session
    /// these commands were made for, while the take-level and delete actions are passed straight
    /// through.
    /// </summary>
    private ExplorerTakeMenuCommands CreateExplorerTakeMenuCommands(int? studentSessionId, int? groupSessionId)
    {
        return new ExplorerTakeMenuCommands(
            addSessionToExportListAction: () => _swingExplorerVM.AddSessionToExportList(studentSessionId, groupSessionId),
            addTakeToExportListAction: _swingExplorerVM.AddTakeToExportList,
            deleteSessionAction: _swingExplorerVM.DeleteSession,
            addSessionToStackAction: () => _swingExplorerVM.AddSessionToStack(studentSessionId, groupSessionId));
    }

    /// <summary>
    /// Unlike the explorer path, a missing take is logged and returns null instead of throwing. It
    /// uses the same fallback clip, thumbnail and summary derivation, but has no menu commands or
    /// filter values, and it receives the settings model.
    /// </summary>
    public IStackTakeVM? CreateStackTakeVM(int takeId)
    {
        var take = _unitOfWork.DoReadOnly(db => db.GetTakeResult(takeId));
        if (take is null)
        {
            Logging.Log.VM.Warn($"Take {takeId} no longer exists in the database, not adding it to the stack");
            return null;
        }

        bool isNewlyRecorded = IsNewlyRecorded(take);
        var videoClips = GetVideoClipsOrderedByAngle(take, take.IsStudentLeftHanded);
        VideoClip? fallbackVideoClipFile = videoClips.FirstOrDefault();
        string? thumbnailFilePath = fallbackVideoClipFile?.ThumbnailFilePathAbsolute;
        Func<IVideoSource>? fallBackVideoClip = fallbackVideoClipFile is null ? null : () => CreateVideoSourceFromVideoClip(fallbackVideoClipFile);

        var launchMonitorSummary = GetLaunchMonitorSummary(take);
        var sensorPlateSummary = GetSensorPlateSummary();
        var takeDataSummary = new TakeDataSummary(launchMonitorSummary, sensorPlateSummary, take.IsStudentLeftHanded);

        return new StackTakeVM(
            take,
            isNewlyRecorded,
            fallBackVideoClip,
            thumbnailFilePath,
            takeDataSummary,
            _workModel,
            _golfClubsVM,
            _tsvDataExporter,
            _dialogsVM,
            _playbackModel,
            _unitOfWork,
            _stackModel,
            _settingsModel);
    }

    /// <summary>
    /// The preferred order puts FaceOnLeft for a left-handed golfer (FaceOnRight otherwise) first,
    /// then TopDown. Each clip's angle is parsed from AngleOrName, and a null Name is passed to the
    /// sorter as an empty string.
    /// </summary>
    private static IList<VideoClip> GetVideoClipsOrderedByAngle(TakeResult take, bool isGolferLeftHanded)
    {
        CameraAngleEnum selectedAngle = isGolferLeftHanded ? CameraAngleEnum.FaceOnLeft : CameraAngleEnum.FaceOnRight;

        return CameraAngleSorter.SortObjectsByAngleOrderStable(
            take.VideoClips,
            a => a.AngleOrName.ParseCameraAngle(),
            a => a.Name ?? string.Empty,
            [selectedAngle, CameraAngleEnum.TopDown]);
    }

    private static TakeDataSummary.SensorPlateSummary GetSensorPlateSummary()
    {
        // An empty string is used as the placeholder's text.
        return new TakeDataSummary.SensorPlateSummary(new UnitValueEmptyVM<double>(string.Empty));
    }

    /// <summary>
    /// The helpers return null when they cannot produce spin info or a smash factor from the take's
    /// fields; a null spin info then makes the spin rate value null through ballSpinInfo?.SpinRate.
    /// All titles are empty, and smash factor is shown with two decimals.
    /// </summary>
    private TakeDataSummary.LaunchMonitorSummary GetLaunchMonitorSummary(TakeResult take)
    {
        ArgumentNullException.ThrowIfNull(take, nameof(take));

        BallSpinInfo? ballSpinInfo = LaunchMonitorDataHelper.GetBallSpinInfoOrNull(
            spinRate: take.SpinRate,
            spinAxisRoll: take.SpinAxisRoll,
            spinAxisYaw: take.SpinAxisYaw,
            backSpin: take.BackSpin,
            sideSpin: take.SideSpin);


        double? smashFactor = LaunchMonitorDataHelper.GetSmashFactorOrNull(
            smashFactor: take.SmashFactor,
            ballSpeed: take.BallSpeed,
            clubSpeed: take.ClubSpeed);

        // Club speed and ball speed use the same launch monitor speed converter.
        var clubSpeedUnitValue = _unitVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(take.ClubSpeed, title: "");
        var spinRateUnitValue = _unitVMFactory.Spin.GetSpinUnitValue(ballSpinInfo?.SpinRate, title: "");
        var smashFactorUnitValue = _unitVMFactory.Numbers.GetUnitValue(smashFactor, title: "", decimals: 2);
        var launchAngleUnitValue = _unitVMFactory.Angle.GetAngleUnitValue(take.LaunchAngle, title: "");
        var carryUnitValue = _unitVMFactory.Length.GetLaunchMonitorDistanceUnitValue(take.Carry, title: "");
        var ballSpeedUnitValue = _unitVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(take.BallSpeed, title: "");

        // The arguments go in this order: club speed, spin rate, smash factor, launch angle,
        // carry, ball speed, then the launch monitor type.
        return new TakeDataSummary.LaunchMonitorSummary(
            clubSpeedUnitValue,
            spinRateUnitValue,
            smashFactorUnitValue,
            launchAngleUnitValue,
            carryUnitValue,
            ballSpeedUnitValue,
            take.LaunchMonitorType);
    }

    /// <summary>
    /// Cancellation is checked before and after each awaited read. Session IDs are read before the
    /// student, and if the student no longer exists an empty sequence is returned even when IDs
    /// were found.
    /// </summary>
    public async Task<IEnumerable<Task<StudentSessionResult>>> GetSessionsForStudentAsync(int studentId, CancellationToken cancellationToken)
    {
        Logging.Log.VM.Debug("Fetching sessions for student #" + studentId);
        cancellationToken.ThrowIfCancellationRequested();
        IList<int> studentSessionIds = await _unitOfWork.DoReadOnlyAsync(ctx => ctx.GetStudentSessionIdsForStudentId(studentId));
        cancellationToken.ThrowIfCancellationRequested();
        Student? student = await _unitOfWork.DoReadOnlyAsync(ctx => ctx.TryGetStudent(studentId));
        cancellationToken.ThrowIfCancellationRequested();

        if (student is null)
        {
            Logging.Log.VM.Debug($"Student #{studentId} no longer exists; returning no sessions");
            return Array.Empty<Task<StudentSessionResult>>();
        }

        // The sequence is lazy: each enumeration checks cancellation per element and starts a new
        // read task per session ID. The token is not checked inside the task itself. Each task
        // loads all clubs and the session result in one read-only unit of work and reuses the
        // student read earlier.
        return studentSessionIds.Select(studentSessionId =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            return _unitOfWork.DoReadOnlyAsync(ctx =>
            {
                IList<Club> rawClubs = ctx.GetAllClubs();
                return ctx.GetStudentSessionResult(studentSessionId, rawClubs, student);
            });
        });
    }

    /// <summary>
    /// Unlike the student path, the group's existence is not checked first, so a missing group
    /// still yields one task per session ID.
    /// </summary>
    public async Task<IEnumerable<Task<GroupSessionResult>>> GetBatchedSessionsForGroupAsync(int groupId, CancellationToken ct)
    {
        Logging.Log.VM.Debug("Fetching sessions for group #" + groupId);
        ct.ThrowIfCancellationRequested();
        List<int> groupSessionIdList = await _unitOfWork.DoReadOnlyAsync(ctx => ctx.GetGroupSessionIdsForGroupId(groupId));
        ct.ThrowIfCancellationRequested();

        // Enumeration is lazy, so each enumeration checks the token per element and starts a new
        // read per group session ID.
        return groupSessionIdList.Select(groupSessionId =>
        {
            ct.ThrowIfCancellationRequested();
            // The group and the full club list are read again inside every per-session unit of
            // work. The group name passed on is null when the group is not found.
            return _unitOfWork.DoReadOnlyAsync(ctx =>
            {
                var group = ctx.GetStudentGroup(groupId);
                var clubsList = ctx.GetAllClubs().ToList();
                return ctx.GetGroupSessionResult(groupId, groupSessionId, clubsList, group?.Name);
            });
        });
    }

}//class TakeRelatedViewModelFactory
