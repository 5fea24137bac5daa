/*
 * Builds the full set of analyses for one take and hands them out through properties. The public
 * constructor first runs a fixed, static list of preprocessors on the take, then builds the data
 * view, person weight, bookmarks, stance, centre of pressure, torque, PelviRa and metrics in
 * dependency order, each one receiving instances created before it. The internal constructor takes
 * a prebuilt data view and person weight (plus optional wrappers), skips preprocessing and leaves
 * the frontal plane torque view empty. Static helpers search the take's videos for a Face On or
 * Three Facing mocap clip with stored calibration points and turn those points into pixels per
 * meter and plate pixel positions. Dispose releases the metrics model and the Owned-wrapped
 * components exactly once.
 */
using System.Text;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Profiling;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Bookmarks;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Analysis.KeyMetrics;
using TelnoRen.Model.Analysis.KeyMetrics.Providers;
using TelnoRen.Model.Analysis.PersonWeight;
using TelnoRen.Model.Analysis.Stance;
using TelnoRen.Model.Analysis.TakePreprocessors;
using TelnoRen.Model.Entities.DataVisuals;
using TelnoRen.Model.Extensions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities.Geometry;
using UnitsNet.Units;
using PersonWeightAnalysisFromForceData = TelnoRen.Model.Analysis.PersonWeight.PersonWeightAnalysisFromForceData;
using UnitsNet;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using IPhaseStanceAnalysisPlayback = TelnoRen.Model.Interfaces.Analysis.Stance.IPhaseStanceAnalysisPlayback;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.Model.Analysis;

public sealed class TakeAnalysis : ProtocolAnalysis, ITakeAnalysis
{
    /// <summary>
    /// The components held in Owned wrappers are the ones Dispose releases; the remaining analyses
    /// are stored as plain properties.
    /// </summary>
    private readonly Owned<IBookmarksModel> _bookmarks;
    private readonly Owned<ITakeDataView> _dataView;
    private readonly Owned<IInitialCenterOffMassAnalysis> _initialCoM;
    private readonly Owned<IPersonWeightAnalysis> _personWeight;

    private readonly Owned<IVerticalVelocityAnalysis> _verticalVelocityAnalysis;

    /// <summary>
    /// Set in Dispose's finally block, so repeated Dispose calls return immediately.
    /// </summary>
    private bool _isDisposed;

    public TakeAnalysis(
        ITakeWithData take,
        ISettingsModel settingsModel,
        ISchedulers schedulers,
        IUnitOfWork unitOfWork,
        IAnalysisFactory analysisFactory,
        IMetricRegistryModel metricRegistryModel,
        IMetricProviderFactory metricProviderFactory)
    {
        // Every dependency is checked before any state is set, so a null argument throws before
        // preprocessing changes the take.
        ArgumentNullException.ThrowIfNull(take);
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(unitOfWork);
        ArgumentNullException.ThrowIfNull(analysisFactory);
        ArgumentNullException.ThrowIfNull(metricRegistryModel);
        ArgumentNullException.ThrowIfNull(metricProviderFactory);

        // TakeType is only assigned here; the internal constructor leaves it at the enum default.
        TakeId = take.Id;
        TakeType = take.Entity.Type;
        using var profilerSpan = DotNetProfiler.Span("TakeAnalysis()", false);
        Log.Analysis.Debug($"Creating analysis for take [{take.Id}].");
        // Must run before TakeDataView is built, because the preprocessors change the take (force
        // plate sync and calibration, bookmarks) that the view then reads.
        ProcessTake(take);
        // The dual plate sync tolerance, in milliseconds, comes from settings and is passed to the
        // data view.
        int dualPlateSyncTolerance = settingsModel.Hardware.SensorPlate.AxioForce.DualPlateSyncToleranceMs;
        _dataView = Owned.Give<ITakeDataView>(
            new TakeDataView(settingsModel.Debug, take, unitOfWork, dualPlateSyncTolerance));
        // Person weight is derived from the force plate views plus the sport and user weight, so
        // it has to exist before the bookmark factory that takes it.
        _personWeight = Owned.Give<IPersonWeightAnalysis>(new PersonWeightAnalysisFromForceData(
            _dataView.Object.ForceWithLayout,
            _dataView.Object.Sport,
            _dataView.Object.UserWeight,
            schedulers));

        // The sport bookmark factory needs both the data view and person weight, which fixes the
        // order data view, then person weight, then bookmarks.
        var sportBookmarkAnalysisFactory = new SportBookmarkAnalysisFactory(
            _dataView.Object,
            _personWeight.Object,
            schedulers);
        _bookmarks = Owned.Give<IBookmarksModel>(new BookmarksModel(
            take.Entity.Id,
            _dataView.Object,
            sportBookmarkAnalysisFactory,
            unitOfWork));

        // Initial centre of mass reads the take and the unit of work directly rather than the data
        // view.
        _initialCoM = Owned.Give<IInitialCenterOffMassAnalysis>(new InitialCenterOfMassAnalysis(take, unitOfWork));

        // Stance is built first because both PhaseStance and the centre of pressure analysis take
        // it as input.
        Stance = new StanceAnalysisPlayback(_dataView.Object.SensorPlateVersion, _dataView.Object.DeviceLayout,
            _dataView.Object.PressureWithLayout, _dataView.Object.SynchronizedForceView,
            _dataView.Object.IsLeftHanded);
        // Phase stance combines bookmarks with stance, so it must come after both.
        PhaseStance = new PhaseStanceAnalysisPlayback(_bookmarks.Object, _dataView.Object, Stance);
        CenterOfPressure =
            analysisFactory.CreateCenterOfPressureAnalysisPlayback(_dataView.Object, PhaseStance, Stance);

        // Create TorquePersonZAnalysis based on force plate configuration:
        // - Dual plate: use the combined force view
        // - Single plate: use the only plate together with the center of pressure
        if (_dataView.Object.CombinedForce != null)
        {
            // Dual plate mode: use the combined plate view.
            TorquePersonZAnalysis = new TorquePersonZAnalysis(_dataView.Object.CombinedForce, _dataView.Object.ForceWithLayout);
        }
        else if (_dataView.Object.ForceWithLayout.Count > 0)
        {
            // Single plate mode: use the first (only) plate with the center of pressure
            var singlePlateForceView = _dataView.Object.ForceWithLayout[0];
            // With one plate and no combined view, the torque analysis pairs that plate with the
            // centre of pressure, which is why the centre of pressure is created before this
            // block.
            TorquePersonZAnalysis = new TorquePersonZAnalysis(singlePlateForceView, CenterOfPressure);
        }
        else
        {
            // No force plate data - use empty instance
            TorquePersonZAnalysis = global::TelnoRen.Model.Analysis.TorquePersonZAnalysis.Empty;
        }

        // Golf swing uses the centre of pressure built above.
        GolfSwing = new GolfSwingAnalysis(_dataView.Object, _bookmarks.Object, CenterOfPressure);
        _verticalVelocityAnalysis = Owned.Give<IVerticalVelocityAnalysis>(
            new VerticalVelocityAnalysis(_bookmarks.Object, _dataView.Object));
        // Angular momentum needs the initial centre of mass, so _initialCoM must be set before
        // this line.
        AngularMomentum = new AngularMomentumAnalysis(_dataView.Object, _bookmarks.Object, _initialCoM.Object);

        // Create FrontalPlaneTorqueView if Face On video with calibration is available
        FrontalPlaneTorqueView = CreateFrontalPlaneTorqueView(take, _dataView.Object, unitOfWork);

        // PelviRa gets its own service built from the same bookmarks, settings, data view and
        // centre of pressure as the other analyses.
        PelviRa = analysisFactory.CreatePelviRaAnalysis(
            take.Id,
            new PelviRaService(_bookmarks.Object, settingsModel, _dataView.Object, CenterOfPressure),
            unitOfWork
        );


        // Providers are created only after PelviRa, the torque analysis and the centre of
        // pressure exist, because they receive those instances directly.
        var metricProviders = metricProviderFactory.CreateProviders(
            DataView,
            schedulers,
            PhaseStance,
            PelviRa,
            TorquePersonZAnalysis,
            CenterOfPressure
        );

        // The metrics model is created after the providers and then receives them; its registry is
        // shared, while data view and bookmarks belong to this take.
        Metrics = new MetricsModel(metricRegistryModel, _dataView.Object, _bookmarks.Object, schedulers);
        Metrics.RegisterProviders(metricProviders);

        // The reference provider reads this model's MetricsCombined, so it can only be created
        // once the model exists and is registered after the other providers.
        Metrics.RegisterProvider(new MetricReferenceProvider(Metrics.MetricsCombined));


        // Stamped last, so Created marks when construction finished.
        Created = DateTimeOffset.Now;
    }


    /// <summary>
    /// Builds an analysis from an existing data view and person weight. Unlike the public
    /// constructor it runs no preprocessors, sets no TakeType, leaves FrontalPlaneTorqueView empty
    /// and registers no MetricReferenceProvider; a supplied vertical velocity wrapper is used
    /// instead of building one.
    /// </summary>
    internal TakeAnalysis(
        int takeId,
        Owned<ITakeDataView> dataView,
        Owned<IBookmarksModel>? bookmarks,
        ISettingsModel settingsModel,
        IAnalysisFactory analysisFactory,
        IUnitOfWork unitOfWork,
        Owned<IPersonWeightAnalysis> personWeightAnalysis,
        Owned<IInitialCenterOffMassAnalysis>? initialCoM,
        ISchedulers schedulers,
        IMetricRegistryModel metricRegistryModel,
        IMetricProviderFactory metricProviderFactory
        , Owned<IVerticalVelocityAnalysis>? verticalVelocityAnalysis = null)
    {
        // dataView and personWeightAnalysis are null-checked below through the ?? throw
        // expressions.
        ArgumentNullException.ThrowIfNull(schedulers);

        _bookmarks = bookmarks;
        _initialCoM = initialCoM;
        TakeId = takeId;

        _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));
        _personWeight = personWeightAnalysis ?? throw new ArgumentNullException(nameof(personWeightAnalysis));

        using var profilerSpan = DotNetProfiler.Span("TakeAnalysis()", false);
        Log.Analysis.Info($"Creating analysis for take [{takeId}].");

        Stance = new StanceAnalysisPlayback(_dataView.Object.SensorPlateVersion, _dataView.Object.DeviceLayout,
            _dataView.Object.PressureWithLayout, _dataView.Object.SynchronizedForceView, _dataView.Object.IsLeftHanded);
        // dataView.Object and _dataView.Object are the same instance here, since _dataView was
        // assigned from dataView above.
        PhaseStance = new PhaseStanceAnalysisPlayback(_bookmarks.Object, dataView.Object, Stance);
        CenterOfPressure =
            analysisFactory.CreateCenterOfPressureAnalysisPlayback(_dataView.Object, PhaseStance, Stance);

        // Same plate selection as the public constructor: combined view first, then the first
        // plate with the centre of pressure, then the shared Empty instance.
        if (_dataView.Object.CombinedForce != null)
        {
            // Dual plate mode: prefer CombinedForce.
            TorquePersonZAnalysis = new TorquePersonZAnalysis(_dataView.Object.CombinedForce, _dataView.Object.ForceWithLayout);
        }
        else if (_dataView.Object.ForceWithLayout.Count > 0)
        {
            // Single plate mode:
            var singlePlateForceView = _dataView.Object.ForceWithLayout[0];
            TorquePersonZAnalysis = new TorquePersonZAnalysis(singlePlateForceView, CenterOfPressure);
        }
        else
        {
            TorquePersonZAnalysis = global::TelnoRen.Model.Analysis.TorquePersonZAnalysis.Empty;
        }

        GolfSwing = new GolfSwingAnalysis(dataView.Object, _bookmarks.Object, CenterOfPressure);
        // A caller-provided wrapper takes priority; otherwise one is built from the bookmarks and
        // data view, as in the public constructor.
        _verticalVelocityAnalysis = verticalVelocityAnalysis
                                    ?? Owned.Give<IVerticalVelocityAnalysis>(
                                        new VerticalVelocityAnalysis(_bookmarks.Object, dataView.Object));
        AngularMomentum = new AngularMomentumAnalysis(dataView.Object, _bookmarks.Object, _initialCoM.Object);

        // No frontal plane torque view is built on this path, so consumers always see the empty
        // view.
        FrontalPlaneTorqueView = DataViews.FrontalPlaneTorqueView.Empty;

        // PelviRa is keyed by the data view's TakeId here, not by the takeId parameter.
        PelviRa = analysisFactory.CreatePelviRaAnalysis(dataView.Object.TakeId, new PelviRaService(_bookmarks.Object, settingsModel, _dataView.Object, CenterOfPressure), unitOfWork);

        var metricProviders = metricProviderFactory.CreateProviders(
            DataView,
            schedulers,
            PhaseStance,
            PelviRa,
            TorquePersonZAnalysis,
            CenterOfPressure
        );

        // Only the factory-created providers are registered on this path.
        Metrics = new MetricsModel(metricRegistryModel, _dataView.Object, _bookmarks.Object, schedulers);
        Metrics.RegisterProviders(metricProviders);

        Created = DateTimeOffset.Now;
    }

    /// <summary>
    /// Metrics and PelviRa have setters, so they can be replaced after construction; the other
    /// analyses are fixed once built.
    /// </summary>
    public IMetricsModel Metrics { get; set; }
    public IPelviRaAnalysis PelviRa { get; set; }
    public IAngularMomentumAnalysis AngularMomentum { get; }
    public IPhaseStanceAnalysisPlayback PhaseStance { get; }
    /// <summary>
    /// These pass through to the wrapped objects, so reading them after Dispose returns whatever
    /// the disposed wrappers still hold.
    /// </summary>
    public IBookmarksModel Bookmarks => _bookmarks.Object;
    public IStanceAnalysisPlayback Stance { get; }
    public ICenterOfPressureAnalysis CenterOfPressure { get; }
    public DateTimeOffset Created { get; }
    public ITakeDataView DataView => _dataView.Object;
    public IGolfSwingAnalysis GolfSwing { get; }
    public IInitialCenterOffMassAnalysis InitialCenterOfMass => _initialCoM.Object;
    public IPersonWeightAnalysis PersonWeight => _personWeight.Object;
    public int TakeId { get; }
    /// <summary>
    /// Settable; defaults to the enum's zero value when the internal constructor is used.
    /// </summary>
    public TakeTypeEnum TakeType { get; set; }
    public IVerticalVelocityAnalysis VerticalVelocity => _verticalVelocityAnalysis.Object;
    public ITorquePersonZAnalysis TorquePersonZAnalysis { get; }
    public IFrontalPlaneTorqueView FrontalPlaneTorqueView { get; }

    public bool IsDisposed => _isDisposed;

    public void Dispose()
    {
        // A second call returns immediately, so Dispose can be called more than once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            (Metrics as IDisposable)?.Dispose();
            _initialCoM.Dispose();
            _bookmarks.Dispose();
            _verticalVelocityAnalysis.Dispose();
            _personWeight.Dispose();
            // The data view goes last, since every other wrapped component was constructed from
            // it.
            _dataView.Dispose();
        }
        finally
        {
            // The flag is set even if one of the Dispose calls throws, so a later call does not
            // retry.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Multi-line summary with take id, data view text and creation time; the data view's text is
    /// appended without a line break of its own.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("--- TakeAnalysis instance ---");
        sb.AppendLine($"Take ID: {TakeId}");
        sb.Append($"Data view: {DataView}");
        sb.AppendLine($"Created: {Created}");
        sb.AppendLine("--- END TakeAnalysis instance ---");

        return sb.ToString();
    }

    /// <summary>
    /// Static and shared by every instance; each constructor run applies all four preprocessors to
    /// its own take in this list order, so bookmark reordering runs after default legacy bookmarks
    /// are added.
    /// </summary>
    private static readonly List<ITakePreprocessor> _takePreprocessors =
        new()
        {
            new LegacySyncOfForcePlateDataV0(),
            new ForcePlateCalibrationV1(),
            new SetDefaultLegacyBookmarksIfNone(),
            new ReorderBookmarks(),
        };


    /// <summary>
    /// Changes the take in place; nothing is returned, and an exception from any preprocessor
    /// aborts construction.
    /// </summary>
    private static void ProcessTake(ITakeWithData take)
    {
        foreach (var preprocessor in _takePreprocessors)
        {
            preprocessor.Process(take);
        }
    }

    /// <summary>
    /// Creates the FrontalPlaneTorqueView for the analysis.
    /// Returns empty view if Face On mocap with calibration is not available.
    /// </summary>
    private static IFrontalPlaneTorqueView CreateFrontalPlaneTorqueView(
        ITakeWithData take,
        ITakeDataView dataView,
        IUnitOfWork unitOfWork)
    {
        // ForceWithLayout[0] further down relies on this check having returned when there are no
        // plates.
        if (dataView.ForceWithLayout.Count == 0)
        {
            Log.Analysis.Debug("TakeAnalysis: No force data available, using empty FrontalPlaneTorqueView");
            return DataViews.FrontalPlaneTorqueView.Empty;
        }

        var mocapDataList = take.DataFromFiles.MotionCaptureDataList;
        if (mocapDataList == null || mocapDataList.Count == 0)
        {
            Log.Analysis.Debug("TakeAnalysis: No mocap data available, using empty FrontalPlaneTorqueView");
            // Each way out returns an empty view; the missing-mocap and calibration cases carry a
            // reason, while no force data and no body mass use the plain Empty instance.
            return DataViews.FrontalPlaneTorqueView.CreateEmpty(FptUnavailableReason.NoMocapData);
        }

        // Find the Face On mocap data (check all mocap data, not just FaceOn type)
        // Because file naming might not include "face on", we need to search video clips
        var (faceOnMocap, faceOnVideoClip) = FindFaceOnMocapData(take, mocapDataList, unitOfWork);
        // Either both values are null or both are set, so checking one would do, but both are
        // checked.
        if (faceOnMocap == null || faceOnVideoClip == null)
        {
            Log.Analysis.Debug("TakeAnalysis: No Face On mocap data with calibration available, using empty FrontalPlaneTorqueView");
            return DataViews.FrontalPlaneTorqueView.CreateEmpty(FptUnavailableReason.NoCalibration);
        }

        // Get body mass: try take.Entity.UserWeight first, then session student's UserWeight
        var bodyMassKg = take.Entity.UserWeight?.Kilograms;
        var student = take.Entity.Session?.Student;
        // The pattern is not > 0 treats null, zero and negative weights as missing, so a take
        // weight of 0 falls back to the student's weight.
        if (bodyMassKg is not > 0)
        {
            bodyMassKg = student?.UserWeight?.Kilograms;
        }

        if (bodyMassKg is not > 0)
        {
            Log.Analysis.Debug("TakeAnalysis: No valid body mass available, using empty FrontalPlaneTorqueView");
            return DataViews.FrontalPlaneTorqueView.Empty;
        }

        // Get gender
        var gender = student?.Gender ?? GenderEnum.Male;

        // Get the calibration parameters from the video clip
        var calibrationParams = GetCalibrationParams(faceOnVideoClip, dataView, unitOfWork);
        // Calibration is read again here even though FindFaceOnMocapData already checked it; this
        // call also needs the plate layout and a nonzero pixel span.
        if (calibrationParams is null)
        {
            Log.Analysis.Debug("TakeAnalysis: No valid calibration data available, using empty FrontalPlaneTorqueView");
            return DataViews.FrontalPlaneTorqueView.CreateEmpty(FptUnavailableReason.NoCalibration);
        }

        // Pixels per meter scales plate meters into the image; the centre X and bottom Y anchor
        // the plate's position in pixel space.
        var (pixelsPerMeter, plateCenterX_px, plateBottomY_px) = calibrationParams.Value;

        // Derive camera angle from video clip
        var cameraAngle = CameraAngleNameParseHelper.ParseCameraAngle(faceOnVideoClip.Angle);

        // The cast gives both sides of ?? a common type; a combined dual plate view wins,
        // otherwise the first plate is used, which exists because of the Count check above.
        var forcePlateView = (IForcePlateViewBase)dataView.CombinedForce ?? dataView.ForceWithLayout[0];

        // Create the FrontalPlaneTorqueView with CoMModel for dynamic CoM
        var comModel = new MotionCaptureCenterOfMassModel();

        // The camera angle is converted between two enum types from different namespaces by
        // underlying value, so both enums must keep matching numbers.
        return new FrontalPlaneTorqueView(
            forcePlateView,
            faceOnMocap,
            comModel,
            bodyMassKg.Value,
            gender,
            pixelsPerMeter: pixelsPerMeter,
            plateCenterPixelX: plateCenterX_px,
            plateBottomPixelY: plateBottomY_px,
            cameraAngle: (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)cameraAngle);
    }

    /// <summary>
    /// Gets the pixels/meter calibration from the mocap data's associated video clip.
    /// </summary>
    private static double? GetPixelsPerMeterFromCalibration(
        ITakeWithData take,
        ITakeDataView dataView,
        MotionCaptureData mocapData,
        IUnitOfWork unitOfWork)
    {
        // Find the video clip that matches this mocap data
        var videoClip = FindVideoClipForMocapData(take, mocapData);
        // No matching clip means no calibration can be looked up, so null is returned rather than
        // a guessed scale.
        if (videoClip is null)
        {
            return null;
        }

        // Get the calibration for this video clip
        var calibration = unitOfWork.DoReadOnly(_ => _.GetForceVectorCalibration(videoClip.Id));
        // Fewer than four stored points is treated as no calibration, the same threshold used by
        // every calibration lookup here.
        if (calibration is null || calibration.Points.Count < 4)
        {
            Log.Analysis.Debug($"TakeAnalysis: No ForceVectorCalibration found for video clip {videoClip.Id}");
            return null;
        }

        // Get the plate layout
        if (dataView.SensorPlateVersion is null || dataView.DeviceLayout is null)
        {
            Log.Analysis.Debug("TakeAnalysis: SensorPlateVersion or DeviceLayout not available");
            return null;
        }

        // Derive camera angle from video clip
        var cameraAngle = CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle);

        // Points are ordered by Id before conversion so the list has a fixed order.
        return CalculatePixelsPerMeter(
            calibration.Points.OrderBy(p => p.Id).Select(p => new MelraLin.Utils.Types.PointF(p.PointX, p.PointY)).ToList(),
            dataView,
            cameraAngle);
    }

    /// <summary>
    /// Finds the video clip that corresponds to the given mocap data.
    /// </summary>
    private static VideoClip? FindVideoClipForMocapData(ITakeWithData take, MotionCaptureData mocapData)
    {
        // Returns the first clip whose file name without extension equals the mocap's
        // VideoFileName, ignoring case; for example a clip file Swing01.MP4 matches VideoFileName
        // swing01.
        var videos = take.Entity.Data.Videos;
        if (videos.Count == 0)
        {
            Log.Analysis.Debug("TakeAnalysis: No video clips in take");
            return null;
        }

        // An empty VideoFileName would never match a clip name, so it returns early with a log
        // entry.
        if (string.IsNullOrEmpty(mocapData.VideoFileName))
        {
            Log.Analysis.Debug("TakeAnalysis: Mocap data has no VideoFileName");
            return null;
        }

        // Match by video filename
        return videos.FirstOrDefault(v =>
            v.VideoFilePath != null &&
            Path.GetFileNameWithoutExtension(v.VideoFilePath)
                .Equals(mocapData.VideoFileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Finds Face On mocap data with valid calibration by searching video clips.
    /// This handles cases where the MCP filename doesn't contain "face on".
    /// </summary>
    private static (MotionCaptureData? mocapData, VideoClip? videoClip) FindFaceOnMocapData(
        ITakeWithData take,
        IReadOnlyList<MotionCaptureData> mocapDataList,
        IUnitOfWork unitOfWork)
    {
        // Without any clips no mocap entry can be paired, so the list is not scanned.
        var videos = take.Entity.Data.Videos;
        if (videos.Count == 0)
        {
            Log.Analysis.Debug("TakeAnalysis: No video clips in take for Face On search");
            return (null, null);
        }

        // Search each mocap file's associated video clip for Face On angle
        foreach (var mocap in mocapDataList)
        {
            // Mocap entries with no VideoFileName cannot be tied to a clip and are skipped.
            if (string.IsNullOrEmpty(mocap.VideoFileName))
            {
                continue;
            }

            // Find the video clip that matches this mocap file
            var videoClip = videos.FirstOrDefault(v =>
                v.VideoFilePath != null &&
                Path.GetFileNameWithoutExtension(v.VideoFilePath)
                    .Equals(mocap.VideoFileName, StringComparison.OrdinalIgnoreCase));

            // Mocap files whose name matches no clip are skipped, not treated as a failure.
            if (videoClip is null)
            {
                continue;
            }
            // The angle comes from the clip's Angle text, not from the mocap file name, so files
            // whose names lack a Face On marker can still be found.
            var videoAngle = CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle);

            // Check if this video clip's angle is Face On (or compatible)
            if (videoAngle is CameraAngleEnum.FaceOn
                or CameraAngleEnum.ThreeFacing)
            {
                // We need this to pair video clip with calibration
                var calibration = unitOfWork.DoReadOnly(_ => _.GetForceVectorCalibration(videoClip.Id));
                // A Face On clip without usable calibration is skipped so a later mocap entry can
                // still supply a calibrated one.
                if (calibration is null || calibration.Points.Count < 4)
                {
                    Log.Analysis.Debug(
                        $"TakeAnalysis: Face On video clip {videoClip.Id} has no calibration, skipping");
                    continue;
                }

                Log.Analysis.Debug(
                    $"TakeAnalysis: Found Face On mocap from video clip {videoClip.Id}, angle='{videoClip.Angle}'");
                // The clip is returned with the mocap because the caller reads its calibration and
                // angle again.
                return (mocap, videoClip);
            }
        }

        // Reached when no entry qualifies; callers check for (null, null).
        Log.Analysis.Debug("TakeAnalysis: No Face On mocap data with calibration found");
        return (null, null);
    }

    /// <summary>
    /// Gets the pixels/meter calibration from a video clip.
    /// </summary>
    private static double? GetPixelsPerMeterFromVideoClip(
        VideoClip videoClip,
        ITakeDataView dataView,
        IUnitOfWork unitOfWork)
    {
        // Same checks as GetPixelsPerMeterFromCalibration, but starts from a known clip instead of
        // matching by file name.
        var calibration = unitOfWork.DoReadOnly(_ => _.GetForceVectorCalibration(videoClip.Id));
        if (calibration is null || calibration.Points.Count < 4)
        {
            Log.Analysis.Debug($"TakeAnalysis: Video clip {videoClip.Id} has no valid calibration");
            return null;
        }

        // The plate size used for scaling comes from the version and layout, so both are required.
        if (dataView.SensorPlateVersion is null || dataView.DeviceLayout is null)
        {
            Log.Analysis.Debug("TakeAnalysis: SensorPlateVersion or DeviceLayout not available");
            return null;
        }

        var cameraAngle = CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle);

        // Returns null whenever CalculatePixelsPerMeter rejects the plate size or the point
        // spread.
        return CalculatePixelsPerMeter(
            calibration.Points.OrderBy(p => p.Id).Select(p => new MelraLin.Utils.Types.PointF(p.PointX, p.PointY)).ToList(),
            dataView,
            cameraAngle);
    }

    /// <summary>
    /// Gets the calibration parameters (pixelsPerMeter, plateCenterX_px, plateBottomY_px) for a video clip.
    /// </summary>
    private static (double pixelsPerMeter, double plateCenterX_px, double plateBottomY_px)? GetCalibrationParams(
        VideoClip videoClip,
        ITakeDataView dataView,
        IUnitOfWork unitOfWork)
    {
        // Reads calibration by clip id; fewer than four points returns null, and the caller then
        // shows an empty view with reason NoCalibration.
        var calibration = unitOfWork.DoReadOnly(_ => _.GetForceVectorCalibration(videoClip.Id));
        if (calibration is null || calibration.Points.Count < 4)
        {
            Log.Analysis.Debug($"TakeAnalysis: Video clip {videoClip.Id} has no valid calibration for GetCalibrationParams");
            return null;
        }

        // Checked here so the failure is logged with this method's name; CalculatePixelsPerMeter
        // checks the same again.
        if (dataView.SensorPlateVersion is null || dataView.DeviceLayout is null)
        {
            Log.Analysis.Debug("TakeAnalysis: SensorPlateVersion or DeviceLayout not available for GetCalibrationParams");
            return null;
        }

        var cameraAngle = CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle);

        // Get the points ordered by ID
        var points = calibration.Points.OrderBy(p => p.Id).Select(p => new MelraLin.Utils.Types.PointF(p.PointX, p.PointY)).ToList();

        // Calculate pixelsPerMeter
        var pixelsPerMeter = CalculatePixelsPerMeter(points, dataView, cameraAngle);
        // A null scale makes the whole result null, so callers never get a position without a
        // scale.
        if (!pixelsPerMeter.HasValue)
        {
            return null;
        }

        // Calculate plate position in pixel space
        // plateCenterX_px = average of all x-coordinates (center of plate)
        // plateBottomY_px = bottom of plate in pixels (max y of all points)
        double sumX = 0;
        // Starts at double.MinValue so the first point's Y always replaces it; at least four
        // points exist at this point.
        var maxY = double.MinValue;
        for (int i = 0; i < points.Count; i++)
        {
            sumX += points[i].X;
            var y = points[i].Y;
            if (y > maxY) maxY = y;
        }

        // Example: X values 100, 700, 680 and 120 sum to 1600, giving a centre of 400; Y values
        // 200, 210, 400 and 390 give a bottom of 400, since image Y grows downward.
        var plateCenterX_px = sumX / points.Count;
        var plateBottomY_px = maxY;

        Log.Analysis.Debug(
            $"TakeAnalysis: Calibration params - pixelsPerMeter={pixelsPerMeter.Value:F1}, " +
            $"plateCenterX={plateCenterX_px:F1}, plateBottomY={plateBottomY_px:F1}");

        return (pixelsPerMeter.Value, plateCenterX_px, plateBottomY_px);
    }

    /// <summary>
    /// Calculates pixels per meter from the horizontal pixel span of the calibration points.
    /// Face On and Three Facing use the plate's X size, other angles use its Y size.
    /// </summary>
    private static double? CalculatePixelsPerMeter(
        List<MelraLin.Utils.Types.PointF> points,
        ITakeDataView dataView,
        CameraAngleEnum cameraAngle)
    {
        // Both are needed to get the plate rectangle; without them no scale can be computed.
        var plateVersion = dataView.SensorPlateVersion;
        var deviceLayout = dataView.DeviceLayout;
        if (plateVersion is null || deviceLayout is null)
        {
            return null;
        }

        // The rectangle spans all devices in the layout, so a dual plate layout gives the combined
        // size.
        var rectWithUnits = deviceLayout.GetRectGlobalAllDevices(plateVersion);
        var plateSize = rectWithUnits.Size;
        // Meters axis: face-on/three-facing use X, everything else uses Y.
        var plateMeters = cameraAngle is CameraAngleEnum.FaceOn or CameraAngleEnum.ThreeFacing
            ? plateSize.X.Meters
            : plateSize.Y.Meters;
        // A zero or negative plate size would divide by zero or give a negative scale, so it
        // returns null.
        if (plateMeters <= 0)
        {
            Log.Analysis.Debug("TakeAnalysis: Invalid plate dimensions");
            return null;
        }

        // Starts from MaxValue and MinValue so any real point tightens both bounds.
        double minX = double.MaxValue;
        double maxX = double.MinValue;
        for (int i = 0; i < points.Count; i++)
        {
            double x = points[i].X;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
        }

        double pixelSpan = maxX - minX;
        // All points sharing one X, or an empty list where max stays below min, gives a span of
        // zero or less and returns null.
        if (pixelSpan <= 0)
        {
            Log.Analysis.Debug("TakeAnalysis: Invalid calibration points - zero pixel span");
            return null;
        }

        // Example: X values from 100 to 700 give a span of 600; a 0.6 m plate width then yields
        // 1000 pixels per meter.
        var pixelsPerMeter = pixelSpan / plateMeters;
        Log.Analysis.Debug(
            $"TakeAnalysis: Calculated pixelsPerMeter={pixelsPerMeter:F1} " +
            $"(pixelSpan={pixelSpan:F1}, meters={plateMeters:F3}, angle={cameraAngle})");

        return pixelsPerMeter;
    }
}
