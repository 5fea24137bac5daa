/*
 * Builds live motion-capture services, one per video source, from settings and dependencies given
 * once to the constructor. Each call creates its own person/pose detector and its own named
 * single-thread scheduler, takes the live filter configuration's default, and passes these with
 * the caller's video source, frame distributor and activity model to a new
 * MotionCaptureLiveService. The constructor rejects a null for any of its five arguments, so no
 * call meets a null field.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using MelraLin.Video.Common;
using MelraLin.Video.ML.Person;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Pose;
using MelraLin.Collect.Core.Video;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities.Threads;

namespace MelraLin.Video.ML.MotionCapture;

public sealed class MotionCaptureLiveServiceFactory : IMotionCaptureLiveServiceFactory
{
    #region Constructor

    public MotionCaptureLiveServiceFactory(
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IPersonPoseDetectorFactory personPoseDetectorFactory,
        IAnalysisLiveModel analysisLiveModel,
        ISingleThreadSchedulerFactory schedulerFactory,
        MotionCaptureSettings motionCaptureSettings)
    {
        // The settings argument is checked first, yet every argument goes through a null check
        // before any field is set.
        ArgumentNullException.ThrowIfNull(motionCaptureSettings);
        _motionCaptureSettingsModel = motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _personPoseDetectorFactory = personPoseDetectorFactory ?? throw new ArgumentNullException(nameof(personPoseDetectorFactory));
        _analysisLiveModel = analysisLiveModel ?? throw new ArgumentNullException(nameof(analysisLiveModel));
        _schedulerFactory = schedulerFactory ?? throw new ArgumentNullException(nameof(schedulerFactory));
        _motionCaptureSettings = motionCaptureSettings;
    }

    #endregion

    #region Public Methods

    public IMotionCaptureLiveService CreateMotionCaptureLiveService(
        VideoSource videoSource,
        IVideoFrameDistributor videoFrameDistributor,
        ISportActivityModel sportActivityModel)
    {

        // Only the person model comes from settings; the pose model is fixed, no access
        // coordinator is used and frames are detected one at a time with a batch size of 1.
        var personPoseDetectorService = _personPoseDetectorFactory.CreatePersonPoseDetectorService(
            PersonDetectModelDefinition.FromEnum(_motionCaptureSettings.PersonDetectModel),
            PoseDetectModelDefinition.RTMPose_X_F32,
            hasAccessCoordinator: false,
            batchSize: 1);

        // The video source goes into the scheduler name, so each service's thread can be told
        // apart; this method's own reference is disposed on return, while the service keeps the
        // one made by Share().
        using var schedulerRef = _schedulerFactory.CreateSingleThreadScheduler($"MotionCaptureLiveService - {videoSource}");

        // Every live service gets the same default filter configuration, independent of the
        // settings model.
        var filterConfig = MotionCaptureFilteringLive.LiveFilterConfig.Default;

        return new MotionCaptureLiveService(
            _motionCaptureSettingsModel,
            _analysisLiveModel,
            schedulerRef.Share(),
            personPoseDetectorService,
            videoFrameDistributor,
            filterConfig,
            sportActivityModel,
            videoSource);
    }

    #endregion
    #region Private Fields
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
    private readonly MotionCaptureSettings _motionCaptureSettings;
    private readonly IPersonPoseDetectorFactory _personPoseDetectorFactory;
    private readonly IAnalysisLiveModel _analysisLiveModel;
    private readonly ISingleThreadSchedulerFactory _schedulerFactory;
    #endregion
}
