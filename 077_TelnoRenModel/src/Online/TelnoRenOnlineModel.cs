/*
 * Sets up an online-service repository and a login model at construction, then turns user requests
 * into background tasks. Each of the five methods that start work first checks that the user is
 * logged in. It then builds a task object around the shared repository, registers it with the task
 * model and returns it so the caller can follow it. Uploading a take first converts its
 * launch-monitor readings, trajectory files, golf bookmarks, device data files and club into
 * transfer objects, all before the task is built. GetActiveTaskForDtoId searches the registered
 * tasks for an earlier lesson download with a given id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.IdServer;
using MelraLin.ObvaNex.Client.NetFx;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using ForceData = MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData;
using PressureData = MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData;

namespace TelnoRen.Model.Online
{
    public class TelnoRenOnlineModel
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly ITakeDataFilesService _takeDataFilesService;
        private readonly PersistenceModel _persistenceModel;
        /// <summary>
        /// Every task created in this class is handed to this model through AddTask before it is
        /// returned to the caller.
        /// </summary>
        private readonly TaskModel _tasksModel;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ISportActivityModel _sportActivityModel;
        public static readonly Uri CreateNewAccountURI = new Uri(@"http://online.example/Account/Register");
        public static Uri ForgotPasswordURI = new Uri(@"http://online.example");
        public static Uri OnlineURI = new Uri(@"http://online.example");
        private readonly ITakeStatsModel _takeStatsModel;
        private readonly IUsersFlagsModel _usersFlagsModel;

        /// <summary>
        /// Five dependencies are null-checked. The task model, persistence model, paths and stats
        /// model are stored as given, and generalSettings is read at once to choose the API
        /// address.
        /// </summary>
        public TelnoRenOnlineModel(TaskModel tasksModel, PersistenceModel persistenceModel, GeneralSettings generalSettings, IApplicationPaths applicationPaths, ITakeDataFilesService takeDataFilesService, IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ISportActivityModel sportActivityModel, ICollectAnalyticsFactory collectAnalyticsFactory, ITakeStatsModel takeStatsModel, IUsersFlagsModel usersFlagsModel)
        {
            _tasksModel = tasksModel;
            _takeStatsModel = takeStatsModel;
            _persistenceModel = persistenceModel;
            _applicationPaths = applicationPaths;
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
            _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
            _usersFlagsModel = usersFlagsModel ?? throw new ArgumentNullException(nameof(usersFlagsModel));
            // One upload-job factory serves both branches below, so file uploads are set up the
            // same way whichever API address is chosen.
            var fileUploadJobFactory = new FileUploadJobFactory(new FileUploadServiceHttpClientWin32(null));

            // The two branches differ only in the base address given to the client factory: the
            // custom URL from settings, or the fixed default address.
            if (generalSettings.UseCustomObvaNexApiUrl)
            {
                var obvaNexApiClientFactory = new ObvaNexApiClientFactory(
                    fileUploadJobFactory,
                    new RestApiServiceFactoryWin32(),
                    null,
                    generalSettings.CustomObvaNexApiUrl
                    );

                ObvaNexRepository = new ObvaNexRepository(obvaNexApiClientFactory);

            }
            else
            {
                var obvaNexApiClientFactory = new ObvaNexApiClientFactory(
                    fileUploadJobFactory,
                    new RestApiServiceFactoryWin32(),
                    null,
                    "https://online.example/api/v1/"
                );
                
                ObvaNexRepository = new ObvaNexRepository(obvaNexApiClientFactory);
            }
            // Built after the repository because it works through that same instance. The
            // IsLoggedIn state that every task method checks comes from here.
            LoginModel = new ObvaNexLoginModel(ObvaNexRepository, collectAnalyticsFactory, generalSettings);
        }

        public ObvaNexLoginModel LoginModel { get; }
        public ObvaNexRepository ObvaNexRepository { get; }

        /// <summary>
        /// Checks both arguments and then the login state before building a take-download task tied
        /// to the given student. The task is returned typed only as ITask.
        /// </summary>
        public ITask DownloadRecording(RecordingDto recordingDto, Student selectedStudent)
        {
            if (recordingDto == null) throw new ArgumentNullException(nameof(recordingDto));
            if (selectedStudent == null) throw new ArgumentNullException(nameof(selectedStudent));
            if (!LoginModel.IsLoggedIn) throw new ObvaNexModelException("Can not upload lesson if not logged in");
            var downloadRecordingTask = new TelnoRenOnlineDownloadTakeTask(_activeStudentService,
                ObvaNexRepository, _applicationPaths, recordingDto, _takeDataFilesService, selectedStudent, _unitOfWork, _usersFlagsModel);
            _tasksModel.AddTask(downloadRecordingTask);
            return downloadRecordingTask;
        }

        /// <summary>
        /// Builds a recording download that receives the persistence and sport-activity models
        /// instead of a chosen student. The result is the task type that GetActiveTaskForDtoId
        /// later searches for.
        /// </summary>
        public TelnoRenOnlineDownloadRecordingTask DownloadRecordingAsLesson(RecordingDto recordingDto)
        {
            if (!LoginModel.IsLoggedIn) throw new ObvaNexModelException("Can not upload lesson if not logged in");
            var downloadRecordingTask = new TelnoRenOnlineDownloadRecordingTask(_activeStudentService,_persistenceModel, ObvaNexRepository, _applicationPaths, recordingDto, _unitOfWork,_sportActivityModel, null);
            _tasksModel.AddTask(downloadRecordingTask);
            return downloadRecordingTask;
        }

        /// <summary>
        /// Copies the task list with ToList and keeps only lesson-download tasks. It returns the
        /// last one in that sequence whose Id equals the given value, or null when none matches.
        /// Take downloads started by DownloadRecording are a different type, so they are never
        /// returned.
        /// </summary>
        public ITask GetActiveTaskForDtoId(int recordingDtoID)
        {
            return _tasksModel.Tasks.ToList()
                .OfType<TelnoRenOnlineDownloadRecordingTask>()
                .LastOrDefault(task => task.Id == recordingDtoID);
        }

        /// <summary>
        /// Wraps an existing lesson file with its title, comment and recipients in an upload task.
        /// The file path is passed on as given.
        /// </summary>
        public TelnoRenOnlineUploadLessonTask UploadLesson(FileInfo filePath, string title, string comment, IEnumerable<UserProfileDto> shareToUsers)
        {
            if (!LoginModel.IsLoggedIn) throw new ObvaNexModelException("Can not upload lesson if not logged in");
            var uploadLessonTask = new TelnoRenOnlineUploadLessonTask(ObvaNexRepository,
                filePath, _applicationPaths, title, comment, shareToUsers);
            _tasksModel.AddTask(uploadLessonTask);
            return uploadLessonTask;
        }

        /// <summary>
        /// Shares an already uploaded lesson by its id. The recipients, comment and canShare flag
        /// go to the task unchanged.
        /// </summary>
        public TelnoRenOnlineShareTask ShareRecording(int lessonID, IEnumerable<UserProfileDto> userProfileDtos, string comment, bool canShare)
        {
            if (!LoginModel.IsLoggedIn) throw new ObvaNexModelException("Can not share lesson if not logged in");
            var shareRecordingTask = new TelnoRenOnlineShareTask(ObvaNexRepository, lessonID, userProfileDtos, comment, canShare);
            _tasksModel.AddTask(shareRecordingTask);
            return shareRecordingTask;
        }

        /// <summary>
        /// Gathers everything the upload needs synchronously, before the task exists: device data
        /// files, launch-monitor values, ball and club trajectories, and swing phases for golf
        /// only. When the take has no launch-monitor stroke data, lmData stays null and both
        /// trajectory lists stay empty.
        /// </summary>
        public TelnoRenOnlineUploadRecordingTask UploadTake(string takeTitle,
                                                                 string takeComment,
                                                                 Take take,
                                                                 IEnumerable<UserProfileDto> shareToUsers, 
                                                                 bool canShare)
        {
            if (!LoginModel.IsLoggedIn) throw new ObvaNexModelException("Can not upload lesson if not logged in");

            var dataFiles = GetDataFiles(take);

            // These start as empty lists rather than null, so the task always receives lists even
            // when no trajectory file is read.
            var ballTrajectoryPoints = new List<BallTrajectoryPointDto>();
            var clubTrajectoryPoints = new List<ClubTrajectoryPointDto>();

            LaunchMonitorDataDto lmData = null;
            // Stroke data gates the whole block, including the two trajectory file reads below.
            // Without it no trajectory is read, even if its file path is set.
            if (take.Data.LaunchMonitor?.StrokeData != null)
            {
                // Device type is set whenever stroke data exists. The three landing groups and the
                // launch data each fill their fields only when present; the other fields keep
                // their default values.
                lmData = new LaunchMonitorDataDto()
                {
                    DeviceType = take.Data.LaunchMonitor.DeviceType.ToDtoLaunchMonitorType()
                };

                // landing data
                if (take.Data.LaunchMonitor.StrokeData.LandingFlatImpact != null)
                {
                    lmData.LandingFlatImpactCarry = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Carry;
                    lmData.LandingFlatImpactHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.HorizontalAngle;
                    lmData.LandingFlatImpactSide = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Side;
                    lmData.LandingFlatImpactSpeed = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Speed;
                    lmData.LandingFlatImpactTime = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Time;
                    lmData.LandingFlatImpactValid = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.Valid;
                    lmData.LandingFlatImpactVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingFlatImpact.VerticalAngle;
                }

                if(take.Data.LaunchMonitor.StrokeData.LandingLastMeasured != null)
                {
                    lmData.LandingLastMeasuredCarry = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Carry;
                    lmData.LandingLastMeasuredHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.HorizontalAngle;
                    lmData.LandingLastMeasuredSide = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Side;
                    lmData.LandingLastMeasuredSpeed = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Speed;
                    lmData.LandingLastMeasuredTime = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Time;
                    lmData.LandingLastMeasuredValid = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.Valid;
                    lmData.LandingLastMeasuredVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingLastMeasured.VerticalAngle;
                }

                if (take.Data.LaunchMonitor.StrokeData.LandingTotal != null)
                {
                    lmData.LandingTotalCarry = take.Data.LaunchMonitor.StrokeData.LandingTotal.Carry;
                    lmData.LandingTotalHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LandingTotal.HorizontalAngle;
                    lmData.LandingTotalSide = take.Data.LaunchMonitor.StrokeData.LandingTotal.Side;
                    lmData.LandingTotalSpeed = take.Data.LaunchMonitor.StrokeData.LandingTotal.Speed;
                    lmData.LandingTotalTime = take.Data.LaunchMonitor.StrokeData.LandingTotal.Time;
                    lmData.LandingTotalValid = take.Data.LaunchMonitor.StrokeData.LandingTotal.Valid;
                    lmData.LandingTotalVerticalAngle = take.Data.LaunchMonitor.StrokeData.LandingTotal.VerticalAngle;
                }
                

                // An empty result keeps the earlier empty list. A non-empty one is copied point by
                // point into transfer objects holding time and the X, Y and Z position.
                var ballPoints = _takeDataFilesService.TryGetBallTrajectory(take.Data.LaunchMonitor.BallTrajectoryFilePathAbsolute);
                if (ballPoints.Count > 0)
                {
                    ballTrajectoryPoints = ballPoints.Select(btp => new BallTrajectoryPointDto()
                    {
                        Time = btp.Time,
                        X = btp.X,
                        Y = btp.Y,
                        Z = btp.Z
                    }).ToList();
                }

                // Club points work the same way as ball points, but they also carry offset and
                // speed.
                var clubPoints = _takeDataFilesService.TryGetClubTrajectory(take.Data.LaunchMonitor.ClubTrajectoryFilePathAbsolute);
                if (clubPoints.Count > 0)
                {
                    clubTrajectoryPoints = clubPoints.Select(ctp => new ClubTrajectoryPointDto()
                    {
                        Offset = ctp.Offset,
                        Speed = ctp.Speed,
                        Time = ctp.Time,
                        X = ctp.X,
                        Y = ctp.Y,
                        Z = ctp.Z
                    }).ToList();
                }

                // Launch values are copied field for field with no unit conversion or validation.
                if (take.Data.LaunchMonitor.StrokeData.LaunchData != null)
                {
                    lmData.AttackAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.AttackAngle;

                    lmData.BallHorizontalAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.BallHorizontalAngle;
                    lmData.BallSpeed = take.Data.LaunchMonitor.StrokeData.LaunchData.BallSpeed;
                    lmData.BallVerticalAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.BallVerticalAngle;
                    lmData.ClubPath = take.Data.LaunchMonitor.StrokeData.LaunchData.ClubPath;
                    lmData.ClubSpeed = take.Data.LaunchMonitor.StrokeData.LaunchData.ClubSpeed;
                    lmData.DynamicLoft = take.Data.LaunchMonitor.StrokeData.LaunchData.DynamicLoft;
                    lmData.FaceAngle = take.Data.LaunchMonitor.StrokeData.LaunchData.FaceAngle;
                    lmData.SmashFactor = take.Data.LaunchMonitor.StrokeData.LaunchData.SmashFactor;
                    lmData.SpinAxisHorizontal = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinAxisHorizontal;
                    lmData.SpinAxisVertical = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinAxisVertical;
                    lmData.SpinRate = take.Data.LaunchMonitor.StrokeData.LaunchData.SpinRate;
                    lmData.SwingPlaneHorizontal = take.Data.LaunchMonitor.StrokeData.LaunchData.SwingPlaneHorizontal;
                    lmData.SwingPlaneVertical = take.Data.LaunchMonitor.StrokeData.LaunchData.SwingPlaneVertical;
                    lmData.SidespinMagnitude = take.Data.LaunchMonitor.StrokeData.LaunchData.SidespinMagnitude;
                    lmData.BackspinMagnitude = take.Data.LaunchMonitor.StrokeData.LaunchData.BackspinMagnitude;
                    lmData.DCOR = take.Data.LaunchMonitor.StrokeData.LaunchData.DCOR;
                    lmData.ImpactElevation = take.Data.LaunchMonitor.StrokeData.LaunchData.ImpactElevation;
                }
            }

            // This golf check matters because the helper throws for any other activity. Non-golf
            // takes upload with an empty swing-phase list.
            var swingPhaseDtos = take.Activity == ActivityEnum.Golf ?
                GetSwingPhaseDtosFromBookmarks(take) : new List<SwingPhaseDto>();

            // Handedness is always sent as undefined. The student comes from the take's session
            // and is null when the take has no session.
            var uploadRecordingTask = new TelnoRenOnlineUploadRecordingTask(ObvaNexRepository,
                 _applicationPaths, takeTitle, takeComment, Handedness.Undefined, GetClupType(take),
                 dataFiles, shareToUsers, take.Session?.Student, ballTrajectoryPoints, clubTrajectoryPoints, swingPhaseDtos, lmData, take, _takeStatsModel, canShare);
            _tasksModel.AddTask(uploadRecordingTask);
            return uploadRecordingTask;
        }

        /// <summary>
        /// Turns three golf bookmarks into at most two phases, in swing order. Example: take-away
        /// start at 1.2, top at 2.0 and impact at 2.3 give a take-away phase that starts at 1.2 and
        /// lasts 0.8, then a downswing that starts at 2.0 and lasts 0.3. Without a top-of-swing
        /// bookmark neither phase is made. A missing start or impact drops only its own phase.
        /// </summary>
        private static List<SwingPhaseDto> GetSwingPhaseDtosFromBookmarks(Take take)
        {
            if (take.Activity != ActivityEnum.Golf)
                throw new ArgumentException("Take activity must be a golf swing")
                    .AddData(take.Activity, "take.Activity");

            BookmarkList bookmarkList = take.GetBookmarks();
            List<SwingPhaseDto> swingPhases = new List<SwingPhaseDto>();

            //Top of Swing
            bool swingTopExists = bookmarkList.TryGet(GolfSwing3PointsPreset.TopOfSwing, out Bookmark bookmarkEnd);

            //Start of Tack away to Top Of Swing
            if (bookmarkList.TryGet(GolfSwing3PointsPreset.StartOfTakeAway, out Bookmark bookmarkStart) && swingTopExists)
            {
                swingPhases.Add(new SwingPhaseDto()
                {
                    Duration = bookmarkEnd.Time - bookmarkStart.Time,
                    Start = bookmarkStart.Time,
                    SwingPhase = DtoSwingPhases.TakeAway // BackToTop: 052's DtoSwingPhases has no such member; take-away to top
                });
            }

            //Impact
            if (swingTopExists && bookmarkList.TryGet(GolfSwing3PointsPreset.Impact, out Bookmark bookmarkImpact))
            {
                swingPhases.Add(new SwingPhaseDto()
                {
                    Duration = bookmarkImpact.Time - bookmarkEnd.Time,
                    Start = bookmarkEnd.Time,
                    SwingPhase = DtoSwingPhases.DownSwing
                });
            }
            // Returns an empty list, never null, when the needed bookmarks are absent.
            return swingPhases;
        }

        /// <summary>
        /// Builds one entry per recorded device file, in a fixed order: force plates, then pressure
        /// pads, then motion captures. Devices with a null or empty path are skipped, so a take
        /// with no stored files gives an empty list.
        /// </summary>
        private List<DataFileDto> GetDataFiles(Take take)
        {
            var dataFiles = new List<DataFileDto>();

            foreach(ForceData forceData in take.Data.ForcePlates)
            {
                if (!String.IsNullOrEmpty(forceData.FilePathAbsolute))
                {
                    // Force-plate and pressure entries carry both the device id and the layout
                    // device id. Motion-capture entries below carry only the file and its type.
                    dataFiles.Add(new DataFileDto()
                    {
                        DataFileType = DataFileType.ForcePlate,
                        File = new FileInfo(forceData.FilePathAbsolute),
                        DeviceId = forceData.ForcePlateId,
                        LayoutDeviceId = forceData.LayoutDeviceId
                    });
                }
            }

            foreach(PressureData pressureData in take.Data.PressurePads)
            {
                if (!String.IsNullOrEmpty(pressureData.FilePathAbsolute))
                {
                    dataFiles.Add(new DataFileDto()
                    {
                        DataFileType = DataFileType.Pressure,
                        File = new FileInfo(pressureData.FilePathAbsolute),
                        DeviceId = pressureData.PressurePadId,
                        LayoutDeviceId = pressureData.LayoutDeviceId
                    });
                }
            }

            foreach(MotionCapture motionCapture in take.Data.MotionCaptures)
            {
                if (!String.IsNullOrEmpty(motionCapture.DataFilePathAbsolute))
                {
                    dataFiles.Add(new DataFileDto()
                    {
                        DataFileType = DataFileType.MotionCapture,
                        File = new FileInfo(motionCapture.DataFilePathAbsolute)
                    });
                }
            }

            return dataFiles;
        }

        /// <summary>
        /// Maps the local club category onto the service's club types. Wedge and Pitching both
        /// become a pitching wedge, and a fairway wood becomes a 3 wood. A missing club, or a club
        /// without a type, reaches the default branch. Irons are resolved further from the club
        /// name.
        /// </summary>
        private ClubType GetClupType(Take take)
        {
            switch (take.Club?.Type)
            {
                case MelraLin.DomainModel.Core.ClubTypeEnum.Driver:
                    return ClubType.Driver;
                case MelraLin.DomainModel.Core.ClubTypeEnum.FairwayWood:
                    return ClubType.Wood3;
                case MelraLin.DomainModel.Core.ClubTypeEnum.Hybrid:
                    return ClubType.Other; // Hybrid3: 052's ClubType has no hybrid
                case MelraLin.DomainModel.Core.ClubTypeEnum.Iron:
                    return HandleIronClubType(take);
                case MelraLin.DomainModel.Core.ClubTypeEnum.Pitching:
                    return ClubType.PitchWedge;
                case MelraLin.DomainModel.Core.ClubTypeEnum.SwedgeLobLob:
                    return ClubType.SandWedge;
                case MelraLin.DomainModel.Core.ClubTypeEnum.Wedge:
                    return ClubType.PitchWedge;
                default:
                    return ClubType.Unknown; // LocalOnly: 052's ClubType has no such member
            }
        }
        /// <summary>
        /// Picks the iron number by checking the club name for the digits 1 to 9 in ascending order
        /// and returning at the first one found, so the lowest digit present wins. Example: for "7
        /// Iron" the checks for 1 to 6 fail and the check for '7' returns Iron7. A name with no
        /// digit falls through to Iron1.
        /// </summary>
        private static ClubType HandleIronClubType(Take take)
        {
            if (take.Club?.Name.Contains('1') ?? false)
                return ClubType.Iron1;
            else if (take.Club?.Name.Contains('2') ?? false)
                return ClubType.Iron2;
            else if (take.Club?.Name.Contains('3') ?? false)
                return ClubType.Iron3;
            else if (take.Club?.Name.Contains('4') ?? false)
                return ClubType.Iron4;
            else if (take.Club?.Name.Contains('5') ?? false)
                return ClubType.Iron5;
            else if (take.Club?.Name.Contains('6') ?? false)
                return ClubType.Iron6;
            else if (take.Club?.Name.Contains('7') ?? false)
                return ClubType.Iron7;
            else if (take.Club?.Name.Contains('8') ?? false)
                return ClubType.Iron8;
            else if (take.Club?.Name.Contains('9') ?? false)
                return ClubType.Iron9;
            else
                return ClubType.Iron1;
        }
    }
}
