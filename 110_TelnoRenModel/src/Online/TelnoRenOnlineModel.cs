/*
 * Builds client-side tasks that move golf recordings between local storage and an online ObvaNex
 * service, and queues them on the shared TaskModel. The constructor picks an API base address from
 * GeneralSettings and creates one ObvaNexRepository; the job factory, the login model and every
 * task created later share that repository. Each public task creator checks LoginModel.IsLoggedIn,
 * builds one task, adds it to the task model and returns it. UploadTake also turns a Take into
 * transfer objects first: data file entries, launch monitor values, ball and club trajectories and
 * swing phases from bookmarks. DataReceiveProgress totals the progress of several named downloads
 * into one value.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.IdServer;
using MelraLin.ObvaNex.Client.Jobs;
using MelraLin.ObvaNex.Client.NetFx;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TelnoRen.Model.Online
{
    /// <summary>
    /// Fixed snapshot of combined download progress, made by adding up several per-item progress
    /// objects.
    /// </summary>
    public sealed class DataReceiveProgress : IDataReceiveProgress
    {
        /// <summary>
        /// The three totals are computed once here and never updated, so a caller must build a new
        /// instance to see later progress. Null values are skipped and an empty dictionary gives
        /// zero for all three totals. For example, entries reporting 100 and 50 bytes received plus
        /// one null entry give BytesReceived 150. LINQ's Sum over long runs in a checked context,
        /// so a total above long.MaxValue throws OverflowException.
        /// </summary>
        public DataReceiveProgress(IReadOnlyDictionary<string, IDataReceiveProgress> readOnlyDictionary)
        {
            BytesReceived = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.BytesReceived);
            TotalBytesReceived = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.TotalBytesReceived);
            TotalBytesExpectedToReceive = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.TotalBytesExpectedToReceive);
        }

        public long BytesReceived { get; }
        public long TotalBytesReceived { get; }
        public long TotalBytesExpectedToReceive { get; }
    }
    
    
    /// <summary>
    /// Creates and queues ObvaNex upload, download and share tasks, and owns the single repository,
    /// job factory and login model they use.
    /// </summary>
    public class TelnoRenOnlineModel
    {
        private readonly TaskModel _tasksModel;
        private readonly PersistenceModel _persistenceModel;
        private readonly IApplicationPaths _applicationPaths;
        private readonly ITakeDataFilesService _takeDataFilesService;
        private readonly IDbRepository _repository;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ISportActivityModel _sportActivityModel;
        private readonly ITakeStatsModel _takeStatsModel;
        private readonly IUsersFlagsModel _usersFlagsModel;

        /// <summary>
        /// generalSettings, collectAnalyticsFactory, tasksModel, persistenceModel, applicationPaths
        /// and takeStatsModel are not null-checked here. A null generalSettings fails with
        /// NullReferenceException when UseCustomObvaNexApiUrl is read, and a null tasksModel only
        /// fails when the first task is queued.
        /// </summary>
        public TelnoRenOnlineModel(
            TaskModel tasksModel, 
            PersistenceModel persistenceModel, 
            GeneralSettings generalSettings, 
            IApplicationPaths applicationPaths, 
            ITakeDataFilesService takeDataFilesService, 
            IDbRepository repository, 
            IActiveStudentService activeStudentService, 
            ISportActivityModel sportActivityModel,
            ICollectAnalyticsFactory collectAnalyticsFactory,
            ITakeStatsModel takeStatsModel,
            IUsersFlagsModel usersFlagsModel)
        {
            _tasksModel = tasksModel;
            _takeStatsModel = takeStatsModel;
            _persistenceModel = persistenceModel;
            _applicationPaths = applicationPaths;
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
            _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
            _usersFlagsModel = usersFlagsModel ?? throw new ArgumentNullException(nameof(usersFlagsModel));

            // One upload job factory is built before the branch, and the same factory goes to the
            // API client factory whichever address is chosen.
            var fileUploadJobFactory = new FileUploadJobFactory(new FileUploadServiceHttpClientWin32(null));

            // The custom API address from settings replaces the default one only when
            // UseCustomObvaNexApiUrl is set.
            if (generalSettings.UseCustomObvaNexApiUrl)
            {
                // CustomObvaNexApiUrl is passed through without validation, so it must be a usable
                // base address for the REST client.
                var obvaNexApiClientFactory = new ObvaNexApiClientFactory(fileUploadJobFactory, new RestApiServiceFactoryWin32(), null, generalSettings.CustomObvaNexApiUrl);
                ObvaNexRepository = new ObvaNexRepository(obvaNexApiClientFactory);
            }
            else
            {
                var obvaNexApiClientFactory = new ObvaNexApiClientFactory(fileUploadJobFactory, new RestApiServiceFactoryWin32(), null, "https://online.golfanalysis.example/api/v1/");
                ObvaNexRepository = new ObvaNexRepository(obvaNexApiClientFactory);
            }

            // Assigned after ObvaNexRepository, because the job factory and the login model below
            // both take the repository and would get null if this order changed.
            ObvaNexJobFactory = new ObvaNexJobFactory(ObvaNexRepository);

            // The login model keeps its own reference to generalSettings. Every task creator below
            // reads its IsLoggedIn state before queueing anything.
            LoginModel = new ObvaNexLoginModel(ObvaNexRepository, collectAnalyticsFactory, generalSettings);
        }

        /// <summary>
        /// Only this URI is readonly. ForgotPasswordURI and OnlineURI are public static fields, so
        /// any code can replace them for the whole process.
        /// </summary>
        public static readonly Uri CreateNewAccountURI = new Uri("http://online.golfanalysis.example/Account/Register");
        public static Uri ForgotPasswordURI = new Uri("http://online.golfanalysis.example");
        public static Uri OnlineURI = new Uri("http://online.golfanalysis.example");

        public ObvaNexLoginModel LoginModel { get; }
        public ObvaNexJobFactory ObvaNexJobFactory { get; }
        public ObvaNexRepository ObvaNexRepository { get; }

        /// <summary>
        /// Queues a download that turns a remote recording into a take for the given student. The
        /// task is returned as ITask, so it cannot be found later through GetActiveTaskForDtoId.
        /// </summary>
        public ITask DownloadRecording(RecordingDto recordingDto, IStudentInfo selectedStudent)
        {
            // Unlike the other creators, this one also rejects null arguments with
            // ArgumentNullException. That check runs before the login check, so a null argument is
            // reported even when logged out.
            ArgumentNullException.ThrowIfNull(recordingDto);
            ArgumentNullException.ThrowIfNull(selectedStudent);

            // Every public task creator throws ObvaNexModelException before queueing when not
            // logged in, so no task ever exists for a logged-out user.
            if (!LoginModel.IsLoggedIn)
            {
                throw new ObvaNexModelException("Can not upload lesson if not logged in");
            }

            // The task gets the repository, file service, database repository and user flags. It
            // also gets selectedStudent, the student the take is downloaded for.
            var downloadRecordingAsTakeTask = new TelnoRenOnlineDownloadTakeTask(_activeStudentService, ObvaNexRepository, _applicationPaths, recordingDto, _takeDataFilesService, selectedStudent, _repository, _usersFlagsModel);
            _tasksModel.AddTask(downloadRecordingAsTakeTask);

            return downloadRecordingAsTakeTask;
        }

        /// <summary>
        /// Queues a download of a remote recording as a lesson. recordingDto is not null-checked
        /// here, so a null value goes straight to the task constructor.
        /// </summary>
        public TelnoRenOnlineDownloadRecordingTask DownloadRecordingAsLesson(RecordingDto recordingDto)
        {
            if (!LoginModel.IsLoggedIn)
            {
                throw new ObvaNexModelException("Can not upload lesson if not logged in");
            }

            // Unlike the take download, this task also gets the persistence model and the sport
            // activity model, and no student argument. The task itself must handle the null passed
            // as the final argument.
            var downloadLessonTask = new TelnoRenOnlineDownloadRecordingTask(_activeStudentService, _persistenceModel, ObvaNexRepository, _applicationPaths, recordingDto, _repository, _sportActivityModel, null);
            _tasksModel.AddTask(downloadLessonTask);

            return downloadLessonTask;
        }

        /// <summary>
        /// Looks up a queued lesson download by recording id. It returns null when none matches.
        /// </summary>
        public ITask GetActiveTaskForDtoId(int recordingDtoID)
        {
            ITask retTask = null;
            // Only TelnoRenOnlineDownloadRecordingTask instances are searched, so a take download
            // queued by DownloadRecording is never returned here.
            foreach (var onlineDownloadRecordingTask in _tasksModel.Tasks.OfType<TelnoRenOnlineDownloadRecordingTask>().Where(task1 => task1.Id == recordingDtoID))
            {
                // The loop does not stop at the first match, so when several tasks share the id,
                // the last one in _tasksModel.Tasks order wins. For example, with ids 5, 7 and 5
                // queued, a call for 5 returns the second task with id 5.
                retTask = onlineDownloadRecordingTask;
            }

            return retTask;
        }

        /// <summary>
        /// Queues an upload of an existing lesson file, shared with the given users after the
        /// upload. The file, title and comment are handed to the task as they are, without checks
        /// here.
        /// </summary>
        public TelnoRenOnlineUploadLessonTask UploadLesson(
            FileInfo filePath,
            string title,
            string comment,
            IEnumerable<UserProfileDto> shareToUsers)
        {
            if (!LoginModel.IsLoggedIn)
            {
                throw new ObvaNexModelException("Can not upload lesson if not logged in");
            }

            var uploadLessonTask = new TelnoRenOnlineUploadLessonTask(ObvaNexRepository, ObvaNexJobFactory, filePath, _applicationPaths, title, comment, shareToUsers);
            _tasksModel.AddTask(uploadLessonTask);

            return uploadLessonTask;
        }

        /// <summary>
        /// Queues a share of a lesson that already exists online, identified by lessonID. No local
        /// file is involved. canShare is passed to the task as given.
        /// </summary>
        public TelnoRenOnlineShareTask ShareRecording(int lessonID, IEnumerable<UserProfileDto> userProfileDtos, string comment, bool canShare)
        {
            if (!LoginModel.IsLoggedIn)
            {
                throw new ObvaNexModelException("Can not share lesson if not logged in");
            }

            var shareLessonTask = new TelnoRenOnlineShareTask(ObvaNexRepository, lessonID, userProfileDtos, comment, canShare);
            _tasksModel.AddTask(shareLessonTask);

            return shareLessonTask;
        }


        /// <summary>
        /// Converts the take into transfer objects and queues an upload task for it. take must not
        /// be null, and take.Data with its device collections must be set, because GetDataFiles
        /// reads them before any null check.
        /// </summary>
        public TelnoRenOnlineUploadRecordingTask UploadTake(string takeTitle, string takeComment, Take take, IEnumerable<UserProfileDto> shareToUsers, bool canShare)
        {
            if (!LoginModel.IsLoggedIn)
            {
                throw new ObvaNexModelException("Can not upload lesson if not logged in");
            }

            // Data file entries are collected first. Trajectories start as empty lists and stay
            // empty unless launch monitor stroke data exists and the trajectory files can be read.
            var dataFileDtos = GetDataFiles(take);
            var ballTrajectoryDtos = new List<BallTrajectoryPointDto>();
            var clubTrajectoryPointDtos = new List<ClubTrajectoryPointDto>();

            // Stays null when the take has no launch monitor or no stroke data. The task then gets
            // a null LaunchMonitorData and empty trajectory lists.
            LaunchMonitorDataDto launchMonitorDataDto = null;

            if (take.Data.LaunchMonitor?.StrokeData != null)
            {
                launchMonitorDataDto = new LaunchMonitorDataDto();
                launchMonitorDataDto.DeviceType = take.Data.LaunchMonitor.DeviceType;

                // Each landing group (flat impact, last measured, total) is copied only when
                // present. A missing group leaves those DTO fields at their defaults, and the
                // other groups are still filled.
                if (take.Data.LaunchMonitor.StrokeData.LandingFlatImpact != null)
                {
                    launchMonitorDataDto.LandingFlatImpactCarry = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Carry;
                    launchMonitorDataDto.LandingFlatImpactHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.HorizontalAngle;
                    launchMonitorDataDto.LandingFlatImpactSide = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Side;
                    launchMonitorDataDto.LandingFlatImpactSpeed = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Speed;
                    launchMonitorDataDto.LandingFlatImpactTime = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Time;
                    launchMonitorDataDto.LandingFlatImpactValid = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Valid;
                    launchMonitorDataDto.LandingFlatImpactVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.VerticalAngle;
                }

                if (take.Data.LaunchMonitor.StrokeData.LandingLastMeasured != null)
                {
                    launchMonitorDataDto.LandingLastMeasuredCarry = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Carry;
                    launchMonitorDataDto.LandingLastMeasuredHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.HorizontalAngle;
                    launchMonitorDataDto.LandingLastMeasuredSide = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Side;
                    launchMonitorDataDto.LandingLastMeasuredSpeed = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Speed;
                    launchMonitorDataDto.LandingLastMeasuredTime = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Time;
                    launchMonitorDataDto.LandingLastMeasuredValid = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Valid;
                    launchMonitorDataDto.LandingLastMeasuredVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.VerticalAngle;
                }

                if (take.Data.LaunchMonitor.StrokeData.LandingTotal != null)
                {
                    launchMonitorDataDto.LandingTotalCarry = take.Data.LaunchMonitor.StrokeData.LandingTotal.Carry;
                    launchMonitorDataDto.LandingTotalHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingTotal.HorizontalAngle;
                    launchMonitorDataDto.LandingTotalSide = take.Data.LaunchMonitor.StrokeData.LandingTotal.Side;
                    launchMonitorDataDto.LandingTotalSpeed = take.Data.LaunchMonitor.StrokeData.LandingTotal.Speed;
                    launchMonitorDataDto.LandingTotalTime = take.Data.LaunchMonitor.StrokeData.LandingTotal.Time;
                    launchMonitorDataDto.LandingTotalValid = take.Data.LaunchMonitor.StrokeData.LandingTotal.Valid;
                    launchMonitorDataDto.LandingTotalVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingTotal.VerticalAngle;
                }

                // Trajectory files are read only inside the stroke data branch. A take with
                // trajectory files but no stroke data uploads no trajectories. A null result from
                // the Try call keeps the empty list.
                var ballTrajectoryPoints = _takeDataFilesService.TryGetBallTrajectory(take.Data.LaunchMonitor.BallTrajectoryFilePath);

                if (ballTrajectoryPoints != null)
                {
                    // Each ball point is copied field by field, keeping its time and X, Y, Z
                    // position. The list order follows the order returned by the file service.
                    ballTrajectoryDtos = ballTrajectoryPoints.Select(btp => new BallTrajectoryPointDto
                    {
                        Time = btp.Time,
                        X = btp.X,
                        Y = btp.Y,
                        Z = btp.Z,
                    }).ToList();
                }


                var clubTrajectoryPoints = _takeDataFilesService.TryGetClubTrajectory(take.Data.LaunchMonitor.ClubTrajectoryFilePath);

                if (clubTrajectoryPoints != null)
                {
                    // Club points carry Offset and Speed in addition to time and position.
                    clubTrajectoryPointDtos = clubTrajectoryPoints.Select(ctp => new ClubTrajectoryPointDto
                    {
                        Offset = ctp.Offset,
                        Speed = ctp.Speed,
                        Time = ctp.Time,
                        X = ctp.X,
                        Y = ctp.Y,
                        Z = ctp.Z,
                    }).ToList();
                }

                // Launch data is copied last but goes into the same DTO as the landing groups.
                // When it is null, only DeviceType and any landing fields are sent.
                if (take.Data.LaunchMonitor.StrokeData.LaunchData != null)
                {
                    launchMonitorDataDto.AttackAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.AttackAngle;
                    launchMonitorDataDto.BallHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.BallHorizontalAngle;
                    launchMonitorDataDto.BallSpeed = take.Data.LaunchMonitor.StrokeData.LaunchData.BallSpeed;
                    launchMonitorDataDto.BallVerticalAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.BallVerticalAngle;
                    launchMonitorDataDto.ClubPath = take.Data.LaunchMonitor.StrokeData.LaunchData.ClubPath;
                    launchMonitorDataDto.ClubSpeed = take.Data.LaunchMonitor.StrokeData.LaunchData.ClubSpeed;
                    launchMonitorDataDto.DynamicLoft = take.Data.LaunchMonitor.StrokeData.LaunchData.DynamicLoft;
                    launchMonitorDataDto.FaceAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.FaceAngle;
                    launchMonitorDataDto.SmashFactor = take.Data.LaunchMonitor.StrokeData.LaunchData.SmashFactor;
                    launchMonitorDataDto.SpinAxisHorizontal = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinAxisHorizontal;
                    launchMonitorDataDto.SpinAxisVertical = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinAxisVertical;
                    launchMonitorDataDto.SpinRate = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinRate;
                    launchMonitorDataDto.SwingPlaneHorizontal = take.Data.LaunchMonitor.StrokeData.LaunchData.SwingPlaneHorizontal;
                    launchMonitorDataDto.SwingPlaneVertical = take.Data.LaunchMonitor.StrokeData.LaunchData.SwingPlaneVertical;
                    launchMonitorDataDto.SidespinMagnitude = take.Data.LaunchMonitor.StrokeData.LaunchData.SidespinMagnitude;
                    launchMonitorDataDto.BackspinMagnitude = take.Data.LaunchMonitor.StrokeData.LaunchData.BackspinMagnitude;
                    launchMonitorDataDto.DCOR = take.Data.LaunchMonitor.StrokeData.LaunchData.DCOR;
                    launchMonitorDataDto.ImpactElevation = take.Data.LaunchMonitor.StrokeData.LaunchData.ImpactElevation;
                }
            }

            List<SwingPhaseDto> swingPhaseDtos;

            // This check has to come first, because GetSwingPhaseDtosFromBookmarks throws for any
            // activity other than GolfSwing. All other activities upload an empty phase list.
            if (take.Activity == ActivityEnum.GolfSwing)
            {
                swingPhaseDtos = GetSwingPhaseDtosFromBookmarks(take);
            }
            else
            {
                swingPhaseDtos = new List<SwingPhaseDto>();
            }

            // Handedness is always passed as Right, whatever the take holds. Student is null when
            // the take has no session.
            var downloadTask = new TelnoRenOnlineUploadRecordingTask(
                ObvaNexRepository,
                ObvaNexJobFactory,
                _applicationPaths,
                takeTitle,
                takeComment,
                Handedness.Right,
                GetClupType(take),
                dataFileDtos,
                shareToUsers,
                Student: take.Session?.Student,
                BallTrajectoryDtos: ballTrajectoryDtos,
                ClubTrajectoryPointDtos: clubTrajectoryPointDtos,
                SwingPhaseDtos: swingPhaseDtos,
                LaunchMonitorData: launchMonitorDataDto,
                take: take,
                takeStatsModel: _takeStatsModel,
                canShare: canShare
            );

            _tasksModel.AddTask(downloadTask);

            return downloadTask;
        }


        /// <summary>
        /// Builds at most two consecutive phases from the three golf swing bookmarks. It returns
        /// zero, one or two entries depending on which bookmarks exist.
        /// </summary>
        private static List<SwingPhaseDto> GetSwingPhaseDtosFromBookmarks(Take take)
        {
            if (take.Activity != ActivityEnum.GolfSwing)
            {
                // The activity is attached to the exception through AddData under the key
                // "take.Activity".
                throw new ArgumentException("Take activity must be a golf swing").AddData(take.Activity, "take.Activity");
            }

            var bookmarkList = take.GetBookmarks();

            var swingPhaseDtos = new List<SwingPhaseDto>();

            // The top-of-swing lookup is done once and reused, because top of swing is shared by
            // both phases: it ends the backswing and starts the downswing.
            var topOfSwingFound = bookmarkList.TryGet(GolfSwing3PointsPreset.TopOfSwing, out var topOfSwingBookmark);
            if (bookmarkList.TryGet(GolfSwing3PointsPreset.StartOfTakeAway, out var startOfTakeAwayBookmark) && topOfSwingFound)
            {
                // Example: take-away at 1.0 and top at 1.8 give a Backswing starting at 1.0 with
                // duration 0.8, in the bookmarks' own time units. No check makes the duration
                // positive if the bookmarks are out of order.
                swingPhaseDtos.Add(new SwingPhaseDto
                {
                    Duration = topOfSwingBookmark.Time - startOfTakeAwayBookmark.Time,
                    Start = startOfTakeAwayBookmark.Time,
                    SwingPhase = DtoSwingPhases.Backswing,
                });
            }

            // Because of the short-circuit, the impact bookmark is looked up only when top of
            // swing was found. Continuing the example, impact at 2.1 gives DownswingAndImpact
            // starting at 1.8 with duration 0.3.
            if (topOfSwingFound && bookmarkList.TryGet(GolfSwing3PointsPreset.Impact, out var impactBookmark))
            {
                swingPhaseDtos.Add(new SwingPhaseDto
                {
                    Duration = impactBookmark.Time - topOfSwingBookmark.Time,
                    Start = topOfSwingBookmark.Time,
                    SwingPhase = DtoSwingPhases.DownswingAndImpact,
                });
            }

            return swingPhaseDtos;
        }


        /// <summary>
        /// Lists the take's recorded data files grouped by kind: force plates first, then pressure
        /// pads, then motion captures. Entries with a null or empty path are skipped.
        /// </summary>
        private List<DataFileDto> GetDataFiles(Take take)
        {
            var dataFileDtos = new List<DataFileDto>();

            foreach (var forcePlateTake in take.Data.ForcePlates)
            {
                if (!string.IsNullOrEmpty(forcePlateTake.FilePath))
                {
                    // Force and pressure entries keep both the device id and the layout device id,
                    // so each file can be matched to its device. Building a FileInfo does not
                    // check that the file exists.
                    dataFileDtos.Add(new DataFileDto
                    {
                        DataFileType = DataFileType.Force,
                        File = new FileInfo(forcePlateTake.FilePath),
                        DeviceId = forcePlateTake.ForcePlateId,
                        LayoutDeviceId = forcePlateTake.LayoutDeviceId
                    });
                }
            }

            foreach (var pressureTake in take.Data.PressurePads)
            {
                if (!string.IsNullOrEmpty(pressureTake.FilePath))
                {
                    dataFileDtos.Add(new DataFileDto
                    {
                        DataFileType = DataFileType.Pressure,
                        File = new FileInfo(pressureTake.FilePath),
                        DeviceId = pressureTake.PressurePadId,
                        LayoutDeviceId = pressureTake.LayoutDeviceId
                    });
                }
            }

            foreach (var motionCaptureTake in take.Data.MotionCaptures)
            {
                if (!string.IsNullOrEmpty(motionCaptureTake.DataFilePath))
                {
                    // Motion capture files are sent as the Video type and carry no device ids.
                    dataFileDtos.Add(new DataFileDto
                    {
                        DataFileType = DataFileType.Video,
                        File = new FileInfo(motionCaptureTake.DataFilePath),
                    });
                }
            }

            return dataFileDtos;
        }

        /// <summary>
        /// Maps the local club category to the service's club type. Putter, Unknown and any
        /// unlisted value all map to ClubType.Unknown, and irons are resolved by name in
        /// HandleIronClubType.
        /// </summary>
        private ClubType GetClupType(Take take)
        {
            switch (take.Club.Type)
            {
                case ClubTypeEnum.Driver:
                    return ClubType.Driver;
                case ClubTypeEnum.Wood:
                    return ClubType.Wood100;
                case ClubTypeEnum.Hybrid:
                    return ClubType.Hybrid500;
                case ClubTypeEnum.Iron:
                    return HandleIronClubType(take);
                case ClubTypeEnum.Wedge:
                    return ClubType.PitchingWedge;
                case ClubTypeEnum.SandWedge:
                    return ClubType.SandWedge;
                case ClubTypeEnum.Putter:
                    return ClubType.Unknown;
                case ClubTypeEnum.Unknown:
                    return ClubType.Unknown;
                default:
                    return ClubType.Unknown;
            }
        }

        /// <summary>
        /// Picks the iron type from the first digit 1 to 9 found in the club name, checked in
        /// ascending order. For example, "7 Iron" gives Iron206, and "3/4 Iron" gives Iron202
        /// because '3' is tested before '4'. A name with no such digit also falls back to Iron200.
        /// Club.Name must not be null.
        /// </summary>
        private static ClubType HandleIronClubType(Take take)
        {
            if (take.Club.Name.Contains('1'))
            {
                return ClubType.Iron200;
            }

            if (take.Club.Name.Contains('2'))
            {
                return ClubType.Iron201;
            }

            if (take.Club.Name.Contains('3'))
            {
                return ClubType.Iron202;
            }

            if (take.Club.Name.Contains('4'))
            {
                return ClubType.Iron203;
            }

            if (take.Club.Name.Contains('5'))
            {
                return ClubType.Iron204;
            }

            if (take.Club.Name.Contains('6'))
            {
                return ClubType.Iron205;
            }

            if (take.Club.Name.Contains('7'))
            {
                return ClubType.Iron206;
            }

            if (take.Club.Name.Contains('8'))
            {
                return ClubType.Iron207;
            }

            if (take.Club.Name.Contains('9'))
            {
                return ClubType.Iron208;
            }

            // Reached only when the name contains none of the digits 1 to 9. The result is then
            // the same as for a name containing '1'.
            return ClubType.Iron200;
        }
    }

}
