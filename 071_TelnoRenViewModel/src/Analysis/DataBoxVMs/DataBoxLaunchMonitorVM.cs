/*
 * Builds the display values for one launch monitor data box from a take's launch monitor record,
 * bookmarks and timeline state. The constructor combines the entry's bookmarks, data and state
 * streams, and each emission runs OnPlaybackData. That method sets Impact from the impact
 * bookmark, then the launch values, spin, shot results, the ball trajectory read from file, the
 * club trajectory and finally flight time and height. Later steps read values set by earlier ones
 * (Impact, DeviceType, LaunchMonitorType, HasClubData, BallTrajectoryPoints), so the order of
 * those calls matters. A second subscription to the timeline position rebuilds only the trajectory
 * graph data. Dispose tears down the subscriptions kept in _cds together with the name helper.
 */
using DynamicData;
using DynamicData.Kernel;
using DynamicData.Binding;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.UnitValue;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;
using UnitsNet;
using Range = TelnoRen.ViewModel.Interfaces.Range;
using StrokeData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.StrokeData;
using LaunchData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData;
using static MelraLin.Utils.Extensions.ObservableExtensions;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using static MotionCatalyst.Logging.Log;

// ReSharper disable SimplifyLinqExpression
namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxLaunchMonitorVM : BaseDataBoxVM, IDataBoxLaunchMonitorVM
{
    /// <summary>
    /// Spin magnitudes are checked against this range after Math.Abs, so a negative reading is
    /// judged by its size alone.
    /// </summary>
    private static readonly Range s_validSpinRpmRange = new(0, 20000);
    /// <summary>
    /// Used for ball and club speed, whose raw values the smash factor call treats as meters per
    /// second.
    /// </summary>
    private static readonly Range s_validSpeedRange = new(0, 500);
    /// <summary>
    /// Used for swing plane, club path, attack angle, dynamic loft and face angle; ball launch
    /// angles and landing angles are passed on without this check.
    /// </summary>
    private static readonly Range s_validAngleRange = new(-180, 180);
    /// <summary>
    /// Holds the constructor's subscriptions so that Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    private readonly IPlaybackModel _playbackModel;
    private readonly ISettingsModel _settingsModel;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly UnitValueVMFactory _unitValueVMFactory;
    /// <summary>
    /// Backs Name from the entry's Title stream; a failing stream is logged and completed, so Name
    /// keeps its last value.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _nameProp;
    private IUnitValueVM<Angle> _attackAngle;
    private IUnitValueVM<RotationalSpeed> _backSpin;
    private IUnitValueVM<Angle> _ballHorizontalAngle;
    private IUnitValueVM<Speed> _ballSpeed;
    private BallTrajectoryGraphData _ballTrajectoryGraphData;
    private IReadOnlyList<BallTrajectoryPoint> _ballTrajectoryPoints;
    private IUnitValueVM<Angle> _ballVerticalAngle;
    private IUnitValueVM<Length> _carry;
    private IUnitValueVM<Angle> _clubPath;
    private IUnitValueVM<Speed> _clubSpeed;
    private IReadOnlyList<ClubTrajectoryPoint> _clubTrajectoryPoints;
    private LaunchMonitorTypeEnum _deviceType;
    private IUnitValueVM<Angle> _dynamicLoft;
    private IUnitValueVM<Angle> _faceAngle;
    private IUnitValueVM<Angle> _faceToPath;
    private bool _hasSpinData;
    private bool _isDisposed;
    /// <summary>
    /// Time of the impact bookmark, or zero when the bookmark list has none; the trajectory graph
    /// data is built relative to it.
    /// </summary>
    private TimeSpan _impact;
    private IUnitValueVM<Angle> _landingHorizontalAngle;
    private IUnitValueVM<Speed> _landingSpeed;
    private IUnitValueVM<Length> _landingTotal;
    private IUnitValueVM<Angle> _landingVerticalAngle;
    private LaunchMonitorTypeEnum _launchMonitorType;
    private LaunchMonitorData _rawData;
    private IUnitValueVM<Length> _roll;
    private IUnitValueVM<Length> _side;
    private IUnitValueVM<RotationalSpeed> _sideSpin;
    private IUnitValueVM _smashFactor;
    private IUnitValueVM<Angle> _spinAngle;
    private Transform _spinAxisTransform;
    private IUnitValueVM<RotationalSpeed> _spinRate;
    private IUnitValueVM<Angle> _swingPlaneHorizontal;
    private IUnitValueVM<Angle> _swingPlaneVertical;
    private string _trajectoryCurveClassification;
    private IUnitValueVM<Length> _trajectoryGraphEndLabel;
    private IUnitValueVM<Length> _trajectoryGraphMidLabel;

    public DataBoxLaunchMonitorVM(
        Ref<IAnalysisEntryLaunchMonitor> analysisEntry,
        ISettingsModel settingsModel,
        IPlaybackModel playbackModel,
        UnitValueVMFactory unitValueVMFactory,
        ITakeDataFilesService takeDataFiles,
        IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers) :
        base(
            analysisEntry.Cast<IAnalysisEntry>(),
            layoutObs,
            schedulers)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _unitValueVMFactory = unitValueVMFactory ?? throw new ArgumentNullException(nameof(unitValueVMFactory));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));

        // Errors in the title stream are logged and swapped for an empty sequence, so the property
        // helper never faults.
        _nameProp =
            analysisEntry.Value.Title
                .Catch((Exception e) =>
                {
                    VM.Error(e, "Error when getting the databox name");
                    return Observable.Empty<string>();
                })
                .ToProperty(this, v => v.Name);

        // The duration value itself is read live from the playback model; this handler only raises
        // the change notification for TotalDuration.
        _cds.Add(_playbackModel.Duration.SubCatchLog(DurationChanged));

        // Track Playback Updates
        _cds.Add(
            analysisEntry.Value.Bookmarks
                .CombineLatest(
                    analysisEntry.Value.LaunchMonitorData,
                    analysisEntry.Value.State,
                    (bookmarks, launchMonitorData, state) => (bookmarks, launchMonitorData, state))
                .Subscribe(v => OnPlaybackData(v.bookmarks, v.launchMonitorData, v.state)));


        ClubPathTab = new ClubPathVM(this);

        // Position changes only rebuild the graph data from the points and Impact already loaded
        // by the last OnPlaybackData call.
        _cds.Add(analysisEntry.Value.State
            .Select(v => v.Pos)
            .Subscribe(OnPlaybackPositionChanged));
    }

    public IUnitValueVM<Angle> AttackAngle
    {
        get => _attackAngle;
        set
        {
            // HasClubData is computed from five club values, so each of their setters also raises
            // its change.
            this.RaiseAndSetIfChanged(ref _attackAngle, value);
            this.RaisePropertyChanged(nameof(HasClubData));
        }
    }

    public IUnitValueVM<RotationalSpeed> BackSpin
    {
        get => _backSpin;
        set => this.RaiseAndSetIfChanged(ref _backSpin, value);
    }

    public IUnitValueVM<Angle> BallHorizontalAngle
    {
        get => _ballHorizontalAngle;
        set => this.RaiseAndSetIfChanged(ref _ballHorizontalAngle, value);
    }

    public IUnitValueVM<Speed> BallSpeed
    {
        get => _ballSpeed;
        set => this.RaiseAndSetIfChanged(ref _ballSpeed, value);
    }

    public BallTrajectoryGraphData BallTrajectoryGraphData
    {
        get => _ballTrajectoryGraphData;
        private set => this.RaiseAndSetIfChanged(ref _ballTrajectoryGraphData, value);
    }

    public IReadOnlyList<BallTrajectoryPoint> BallTrajectoryPoints
    {
        get => _ballTrajectoryPoints;
        set
        {
            this.RaiseAndSetIfChanged(ref _ballTrajectoryPoints, value);
            this.RaisePropertyChanged(nameof(HasBallTrajectoryData));
        }
    }

    public IUnitValueVM<Angle> BallVerticalAngle
    {
        get => _ballVerticalAngle;
        set => this.RaiseAndSetIfChanged(ref _ballVerticalAngle, value);
    }

    public IUnitValueVM<Length> Carry
    {
        get => _carry;
        set => this.RaiseAndSetIfChanged(ref _carry, value);
    }

    public IUnitValueVM<Angle> ClubPath
    {
        get => _clubPath;
        set
        {
            this.RaiseAndSetIfChanged(ref _clubPath, value);
            this.RaisePropertyChanged(nameof(HasClubData));
        }
    }

    public IClubPathVM ClubPathTab { get; }

    public IUnitValueVM<Speed> ClubSpeed
    {
        get => _clubSpeed;
        set
        {
            this.RaiseAndSetIfChanged(ref _clubSpeed, value);
            this.RaisePropertyChanged(nameof(HasClubData));
        }
    }

    public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectoryPoints
    {
        get => _clubTrajectoryPoints;
        set => this.RaiseAndSetIfChanged(ref _clubTrajectoryPoints, value);
    }

    public LaunchMonitorTypeEnum DeviceType
    {
        get => _deviceType;
        set => this.RaiseAndSetIfChanged(ref _deviceType, value);
    }

    public IUnitValueVM<Angle> DynamicLoft
    {
        get => _dynamicLoft;
        set
        {
            this.RaiseAndSetIfChanged(ref _dynamicLoft, value);
            this.RaisePropertyChanged(nameof(HasClubData));
        }
    }

    public IUnitValueVM<Angle> FaceAngle
    {
        get => _faceAngle;
        set
        {
            this.RaiseAndSetIfChanged(ref _faceAngle, value);
            this.RaisePropertyChanged(nameof(HasClubData));
        }
    }

    public IUnitValueVM<Angle> FaceToPath
    {
        get => _faceToPath;
        set => this.RaiseAndSetIfChanged(ref _faceToPath, value);
    }

    /// <summary>
    /// Plain auto-property: assigning it raises no change notification, unlike most of the
    /// neighbouring properties.
    /// </summary>
    public string FlightTime { get; set; }

    /// <summary>
    /// False for a null list as well as for an empty one.
    /// </summary>
    public bool HasBallTrajectoryData => _ballTrajectoryPoints is { Count: > 0 };

    /// <summary>
    /// True when any of face angle, dynamic loft, club path, attack angle or club speed has a
    /// non-default original value. UpdateBallSpin reads this, so it reflects what UpdateLaunchData
    /// set earlier in the same pass.
    /// </summary>
    public bool HasClubData =>
        !FaceAngle.OriginalValue.IsDefault() ||
        !DynamicLoft.OriginalValue.IsDefault() ||
        !ClubPath.OriginalValue.IsDefault() ||
        !AttackAngle.OriginalValue.IsDefault() ||
        !ClubSpeed.OriginalValue.IsDefault();

    public override bool HasHelp => true;

    public bool HasSpinData
    {
        get => _hasSpinData;
        set => this.RaiseAndSetIfChanged(ref _hasSpinData, value);
    }

    /// <summary>
    /// A null LandingTotal makes the comparison false, and a missing value defaults to zero meters,
    /// which is also false.
    /// </summary>
    public bool HasTotalDistance => LandingTotal?.OriginalValue.GetValueOrDefault().Meters > 0;

    public TimeSpan Impact
    {
        get => _impact;
        set => this.RaiseAndSetIfChanged(ref _impact, value);
    }

    public IUnitValueVM<Angle> LandingHorizontalAngle
    {
        get => _landingHorizontalAngle;
        set => this.RaiseAndSetIfChanged(ref _landingHorizontalAngle, value);
    }

    public IUnitValueVM<Speed> LandingSpeed
    {
        get => _landingSpeed;
        set => this.RaiseAndSetIfChanged(ref _landingSpeed, value);
    }

    public IUnitValueVM<Length> LandingTotal
    {
        get => _landingTotal; set
        {
            this.RaiseAndSetIfChanged(ref _landingTotal, value);
            this.RaisePropertyChanged(nameof(HasTotalDistance));
        }
    }

    public IUnitValueVM<Angle> LandingVerticalAngle
    {
        get => _landingVerticalAngle;
        set => this.RaiseAndSetIfChanged(ref _landingVerticalAngle, value);
    }

    public LaunchMonitorTypeEnum LaunchMonitorType
    {
        get => _launchMonitorType;
        set => this.RaiseAndSetIfChanged(ref _launchMonitorType, value);
    }

    /// <summary>
    /// Plain auto-property, set from the trajectory's highest point without a change notification.
    /// </summary>
    public IUnitValueVM<Length> MaxHeight { get; set; }

    public LaunchMonitorData Model
    {
        get => _rawData;
        set => this.RaiseAndSetIfChanged(ref _rawData, value);
    }

    public override string Name => _nameProp.Value;

    public IUnitValueVM<Length> Roll
    {
        get => _roll;
        set => this.RaiseAndSetIfChanged(ref _roll, value);
    }

    public IUnitValueVM<Length> Side
    {
        get => _side;
        set => this.RaiseAndSetIfChanged(ref _side, value);
    }

    public IUnitValueVM<RotationalSpeed> SideSpin
    {
        get => _sideSpin;
        set => this.RaiseAndSetIfChanged(ref _sideSpin, value);
    }

    public IUnitValueVM SmashFactor
    {
        get => _smashFactor;
        set => this.RaiseAndSetIfChanged(ref _smashFactor, value);
    }

    public IUnitValueVM<Angle> SpinAngle
    {
        get => _spinAngle;
        set => this.RaiseAndSetIfChanged(ref _spinAngle, value);
    }

    public Transform SpinAxisTransform
    {
        get => _spinAxisTransform;
        set => this.RaiseAndSetIfChanged(ref _spinAxisTransform, value);
    }

    public IUnitValueVM<RotationalSpeed> SpinRate
    {
        get => _spinRate;
        set => this.RaiseAndSetIfChanged(ref _spinRate, value);
    }

    public IUnitValueVM<Angle> SwingPlaneHorizontal
    {
        get => _swingPlaneHorizontal;
        set => this.RaiseAndSetIfChanged(ref _swingPlaneHorizontal, value);
    }

    public IUnitValueVM<Angle> SwingPlaneVertical
    {
        get => _swingPlaneVertical;
        set => this.RaiseAndSetIfChanged(ref _swingPlaneVertical, value);
    }

    /// <summary>
    /// Read live from the playback model; DurationChanged raises its notification.
    /// </summary>
    public TimeSpan TotalDuration => _playbackModel.Duration.Value;

    public string TrajectoryCurveClassification
    {
        get => _trajectoryCurveClassification;
        set => this.RaiseAndSetIfChanged(ref _trajectoryCurveClassification, value);
    }

    /// <summary>
    /// Set with each shot's trajectory; the change is raised so the trajectory's distance scale shows the new labels.
    /// </summary>
    public IUnitValueVM<Length> TrajectoryGraphEndLabel
    {
        get => _trajectoryGraphEndLabel;
        set => this.RaiseAndSetIfChanged(ref _trajectoryGraphEndLabel, value);
    }

    public IUnitValueVM<Length> TrajectoryGraphMidLabel
    {
        get => _trajectoryGraphMidLabel;
        set => this.RaiseAndSetIfChanged(ref _trajectoryGraphMidLabel, value);
    }

    /// <summary>
    /// Read from the settings on every access rather than cached.
    /// </summary>
    public UnitSystemType UnitSystem => _settingsModel.General.Units;

    /// <summary>
    /// The flag makes repeated calls no-ops. The finally block still disposes the base and sets the
    /// flag if disposing the subscriptions throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _nameProp.Dispose();
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Combines the last loaded points and impact time with the new position, so the graph follows
    /// playback without reloading data.
    /// </summary>
    private void OnPlaybackPositionChanged(TimeSpan time)
    {
        BallTrajectoryGraphData = new BallTrajectoryGraphData(BallTrajectoryPoints, time, Impact, TotalDuration);
    }

    /// <summary>
    /// Shifts every point by the first point so the path starts at the origin, and keeps each time
    /// unchanged; for example a first point (2, 1, 0) turns (12, 5, 3) into (10, 4, 3). A null or
    /// empty input gives an empty list.
    /// </summary>
    private static IReadOnlyList<BallTrajectoryPoint> GetBallTrajectoryWithOriginStart(IReadOnlyList<BallTrajectoryPoint> trajectory)
    {
        if (trajectory.IsNullOrEmpty()) return [];

        var firstPoint = trajectory[0];
        return trajectory
            .Select(point =>
                new BallTrajectoryPoint(
                    point.Time,
                    point.X - firstPoint.X,
                    point.Y - firstPoint.Y,
                    point.Z - firstPoint.Z))
            .ToList();
    }

    /// <summary>
    /// Chooses the tier by the absolute spin axis angle: below 0.5 is straight, below 2 slight,
    /// below 5 plain, below 10 strong, and anything above is a hook or slice. For a right-handed
    /// player a positive angle gives the fade side and a negative one the draw side, and a
    /// left-handed player gets the mirror image. For example, 3.2 degrees right-handed gives
    /// "Fade", −3.2 gives "Draw", and exactly 2.0 already falls in the plain tier. Zero counts as
    /// not positive but returns "Straight" first.
    /// </summary>
    private static string GetTrajectoryCurveClassification(double spinAxisDegrees, bool isLeftHanded)
    {
        var isPositive = spinAxisDegrees > 0;
        var absoluteDegrees = Math.Abs(spinAxisDegrees);

        if (absoluteDegrees < 0.5) return "Straight";

        if (absoluteDegrees < 2.0)
        {
            return isPositive ? (isLeftHanded ? "Slight Draw" : "Slight Fade") :
                            (isLeftHanded ? "Slight Fade" : "Slight Draw");
        }

        if (absoluteDegrees < 5.0)
        {
            return isPositive ? (isLeftHanded ? "Draw" : "Fade") :
                            (isLeftHanded ? "Fade" : "Draw");
        }

        if (absoluteDegrees < 10.0)
        {
            return isPositive ? (isLeftHanded ? "Strong Draw" : "Strong Fade") :
                            (isLeftHanded ? "Strong Fade" : "Strong Draw");
        }

        return isPositive ? (isLeftHanded ? "Hook" : "Slice") :
                        (isLeftHanded ? "Slice" : "Hook");
    }

    private void DurationChanged(TimeSpan totalDuration)
    {
        this.RaisePropertyChanged(nameof(TotalDuration));
    }

    /// <summary>
    /// A negative carry is replaced by an empty value with an empty title; a null carry is passed
    /// to the factory as is, and its result is returned because the comparison with zero is false
    /// for null.
    /// </summary>
    private IUnitValueVM<Length> GetCarry(StrokeData strokeData)
    {
        var carryPart1 = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(
            meters: strokeData.LandingFlatImpact?.Carry,
            title: "Carry");

        if (carryPart1.OriginalValue < Length.Zero)
        {
            var carryPart2 = new UnitValueEmptyVM<Length>(string.Empty);
            return carryPart2;
        }

        return carryPart1;
    }

    /// <summary>
    /// The impact time is set first because UpdateBallTrajectory builds graph data from it. Model
    /// is assigned before the early return, so when no data is present Model becomes default and
    /// IsReady false, while the other display values keep their previous contents.
    /// </summary>
    private void OnPlaybackData(
        BookmarkList bookmarks,
        Optional<LaunchMonitorData> lmData,
        MelraLin.TimeLine.TimeLineState state)
    {
        // Set Bookmark info
        {
            var impactBookmark = bookmarks.TryGetBookmarkFromTypeID(GolfSwing3PointsPreset.Impact.TypeID);
            Impact = impactBookmark?.Time ?? TimeSpan.Zero;
        }

        // Set Data Info
        Model = lmData.ValueOrDefault();
        BallSpinInfo ballSpinInfo = null;

        if (lmData.HasValue == false)
        {
            IsReady = false;
            return; // We don't do anything more.
        }
        else if (lmData.Value.StrokeData?.LaunchData is { } launch)
        {
            ballSpinInfo = LaunchMonitorDataHelper.GetBallSpinInfoOrNull(
                launch.SpinRate,
                launch.SpinAxisVertical,
                launch.SpinAxisHorizontal,
                launch.BackspinMagnitude,
                launch.SidespinMagnitude);
        }

        try
        {
            // This always needs to be done.
            DeviceType = lmData.Value.DeviceType;
            LaunchMonitorType = lmData.Value.DeviceType;

            // Updated Launch Info
            if (lmData.Value.StrokeData is { } strokeData)
            {
                UpdateLaunchData(strokeData.LaunchData);
                // Runs after UpdateLaunchData because it reads HasClubData, which depends on the
                // club values set there.
                UpdateBallSpin(ballSpinInfo);
                UpdateShotResults(strokeData);
            }

            // Ball trajectory
            UpdateBallTrajectory(lmData.Value, state.Pos);

            // Key update: Update club trajectory
            ClubTrajectoryPoints = _takeDataFiles.TryGetClubTrajectory(lmData.Value.ClubTrajectoryFilePathAbsolute);

            // Last
            UpdateStatsFromBallTrajectory(BallTrajectoryPoints);

            // Reached only when every step has succeeded; an exception is logged and leaves
            // IsReady as it was.
            IsReady = true;
        }
        catch (Exception e)
        {
            VM.Error(e, "Error occured.");
        }
    }

    private void UpdateBallSpin(BallSpinInfo ballSpinInfo)
    {
        if (ballSpinInfo != null)
        {
            // Spin counts as present when any of back spin, side spin or total spin rate is above
            // zero.
            var hasSpinData = ballSpinInfo.BackSpin > RotationalSpeed.Zero || ballSpinInfo.SideSpin > RotationalSpeed.Zero || ballSpinInfo.SpinRate > RotationalSpeed.Zero;
            HasSpinData = hasSpinData;

            // For ShotScopeV3 without club data the flag is forced off. The classification below
            // still uses the local value, so it is computed in this case too.
            if (DeviceType == LaunchMonitorTypeEnum.ShotScopeV3 && !HasClubData)
            {
                HasSpinData = false;
            }

            // The rotation is twice the axis angle, so a 4 degree axis turns the graphic by 8
            // degrees; Freeze makes the WPF transform unmodifiable so it can be shared across
            // threads.
            var axisRollAngle = ballSpinInfo.SpinAxisRollAngle.Degrees;
            var backSpinRpm = ballSpinInfo.BackSpin.RevolutionsPerMinute;
            var sideSpinRpm = ballSpinInfo.SideSpin.RevolutionsPerMinute;
            var spinRateRpm = ballSpinInfo.SpinRate.RevolutionsPerMinute;

            SpinAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(axisRollAngle, "Spin Axis");
            // Math.Abs drops the sign before the range check, so −2500 rpm is shown as 2500; the
            // direction is carried only by the spin axis.
            BackSpin = _unitValueVMFactory.Spin.GetSpinUnitValue(
                        LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(backSpinRpm), s_validSpinRpmRange, 0),
                        "Back Spin");
            SideSpin = _unitValueVMFactory.Spin.GetSpinUnitValue(
                        LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(sideSpinRpm), s_validSpinRpmRange),
                        "Side Spin");
            SpinRate = _unitValueVMFactory.Spin.GetSpinUnitValue(
                        LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(spinRateRpm), s_validSpinRpmRange, 0),
                        "Spin Rate");
            // Handedness comes from the hardware data and is taken as right-handed when that is
            // missing; without spin data the text is "-".
            TrajectoryCurveClassification = hasSpinData ? GetTrajectoryCurveClassification(axisRollAngle, Model.HardwareData?.IsLeftHanded ?? false) : "-";
            SpinAxisTransform = new RotateTransform(2 * axisRollAngle).Tap(v => v.Freeze());
        }
        else
        {
            // Without spin information the spin flag, back spin, side spin, axis angle,
            // classification and axis transform are cleared.
            HasSpinData = false;
            BackSpin = default;
            SideSpin = default;
            SpinAngle = default;
            TrajectoryCurveClassification = default;
            SpinAxisTransform = default;
        }
    }

    private void UpdateBallTrajectory(LaunchMonitorData data, TimeSpan playbackPosition)
    {
        // The scale labels are fixed at 150 m and 300 m and are converted by the factory into the
        // display units.
        TrajectoryGraphMidLabel = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(meters: 150, title: "");
        TrajectoryGraphEndLabel = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(meters: 300, title: "");

        // The file result goes through the origin shift, which also turns a null or empty result
        // into an empty list.
        var ballTrajectory = GetBallTrajectoryWithOriginStart(_takeDataFiles.TryGetBallTrajectory(data.BallTrajectoryFilePathAbsolute));
        BallTrajectoryPoints = ballTrajectory;
        // Built with the position passed in, so the graph matches the state that triggered this
        // update.
        BallTrajectoryGraphData = new BallTrajectoryGraphData(ballTrajectory, playbackPosition, Impact, TotalDuration);
    }

    /// <summary>
    /// A null launch record leaves every launch value from the previous pass in place.
    /// </summary>
    private void UpdateLaunchData(LaunchData launch)
    {
        if (launch == null)
            return;

        var ballSpeed = _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.BallSpeed, s_validSpeedRange, 0), "Ball Speed");
        var clubSpeed = _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.ClubSpeed, s_validSpeedRange, 0), "Club Speed");
        BallSpeed = ballSpeed;
        ClubSpeed = clubSpeed;

        var swingPlaneHorizontalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneHorizontal, s_validAngleRange, 0), "Swing Plane Direction");
        var swingPlaneVerticalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneVertical, s_validAngleRange, 0), "Swing Plane");

        var clubPathRaw = LaunchMonitorDataHelper.GetValidValueOrNull(launch.ClubPath, s_validAngleRange, 0);

        // For Rapsodo, a club path that is missing or rejected by the range check falls back to
        // the horizontal swing plane value.
        if (clubPathRaw == null && LaunchMonitorType == LaunchMonitorTypeEnum.Rapsodo)
        {
            clubPathRaw = LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneHorizontal, s_validAngleRange, 0);
        }

        var attackAngle = LaunchMonitorDataHelper.GetValidValueOrNull(launch.AttackAngle, s_validAngleRange, 0);
        var dynamicLoft = LaunchMonitorDataHelper.GetValidValueOrNull(launch.DynamicLoft, s_validAngleRange, 0);
        var attackAngleVM = _unitValueVMFactory.Angle.GetAngleUnitValue(attackAngle, "Attack Angle");
        var faceAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.FaceAngle, s_validAngleRange, 0), "Club Face");
        var clubPath = _unitValueVMFactory.Angle.GetAngleUnitValue(clubPathRaw, "Club Path");
        var dynamicLoftVM = _unitValueVMFactory.Angle.GetAngleUnitValue(dynamicLoft, "Dynamic Loft");

        // Face to path is face angle minus club path; for example a 2 degree face with a −3 degree
        // path gives 5 degrees.
        var faceToPath = _unitValueVMFactory.Angle.GetAngleUnitValue(
            faceAngle.OriginalValue - clubPath.OriginalValue, "Face to Path");

        // The club values are assigned through their setters, and each of those setters raises
        // HasClubData again.
        AttackAngle = attackAngleVM;
        SwingPlaneHorizontal = swingPlaneHorizontalAngle;
        SwingPlaneVertical = swingPlaneVerticalAngle;

        // Launch direction and launch angle are passed on without a range check.
        BallHorizontalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(launch.BallHorizontalAngle, "Launch Direction");
        BallVerticalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(launch.BallVerticalAngle, "Launch Angle");
        DynamicLoft = dynamicLoftVM;
        FaceAngle = faceAngle;
        FaceToPath = faceToPath;

        // Built from the reported smash factor and both speeds converted from meters per second; a
        // missing speed is passed as null rather than zero.
        SmashFactor = _unitValueVMFactory.Numbers.GetUnitValue(
            LaunchMonitorDataHelper.GetSmashFactorOrNull(
                launch.SmashFactor,
                launch.BallSpeed.HasValue ? Speed.FromMetersPerSecond(launch.BallSpeed.Value) : null,
                launch.ClubSpeed.HasValue ? Speed.FromMetersPerSecond(launch.ClubSpeed.Value) : null),
            "Smash Factor", 2);

        ClubPath = clubPath;
    }

    /// <summary>
    /// The total and flat-impact blocks run independently, so a missing part keeps its earlier
    /// values.
    /// </summary>
    private void UpdateShotResults(StrokeData strokeData)
    {
        if (strokeData.LandingTotal != null)
        {
            // The total landing's carry is shown as the full distance.
            LandingTotal = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(
                meters: strokeData.LandingTotal.Carry,
                title: "Distance");

            // Roll is total minus flat carry, for example 230 − 210 = 20 m; without a flat impact
            // the null-conditional gives null, and so does the difference.
            var roll = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(
                meters: strokeData.LandingTotal.Carry - strokeData.LandingFlatImpact?.Carry,
                title: "Roll");

            Roll = roll;

            var landingHorizontalAngle =
                _unitValueVMFactory.Angle.GetAngleUnitValue(strokeData.LandingTotal.HorizontalAngle, "Landing Direction");
            LandingHorizontalAngle = landingHorizontalAngle;

            var landingAngle =
                _unitValueVMFactory.Angle.GetAngleUnitValue(strokeData.LandingTotal.VerticalAngle, "Landing Angle");
            LandingVerticalAngle = landingAngle;
        }

        if (strokeData.LandingFlatImpact != null)
        {
            var carry = GetCarry(strokeData);

            Carry = carry;

            var landingSpeed =
                _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(strokeData.LandingFlatImpact.Speed,
                    "Landing Speed");

            LandingSpeed = landingSpeed;

            // Only a negative side gets " L"; zero and a missing side both get " R". The magnitude
            // is shown through Math.Abs, so −12.4 is shown as 12.4 with " L".
            var offlineSideString = (strokeData.LandingFlatImpact.Side < 0 ? " L" : " R");
            var offlineCarry = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(
                meters: strokeData.LandingFlatImpact.Side.HasValue ? Math.Abs(strokeData.LandingFlatImpact.Side.Value) : null,
                title: "Offline Carry",
                unitSuffix: offlineSideString);

            Side = offlineCarry;
        }
    }

    private void UpdateStatsFromBallTrajectory(IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints)
    {
        if (ballTrajectoryPoints.Count == 0)
            return;

        // The last point's time becomes the flight time; the format writes the seconds component
        // and tenths, so 6.47 s is shown as "6.4 s".
        var flightTime = TimeSpan.FromSeconds(ballTrajectoryPoints[^1].Time);
        FlightTime = flightTime.ToString(@"%s\.f") + " s";

        // Because the points were shifted to start at the origin, the height is measured from the
        // first point rather than from the raw file coordinates.
        var maxY = ballTrajectoryPoints.Select(p => p.Y).Max();
        MaxHeight = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(
            meters: maxY,
            title: "Max Height");
    }
}
