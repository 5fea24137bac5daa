/*
 * Presents one take's launch-monitor readings in a data box as display-ready unit values, spin
 * values, a curve classification and a ball-trajectory graph. The constructor combines the entry's
 * bookmarks, launch-monitor data and playback state, and each combined emission runs
 * OnPlaybackData. That method sets Impact and Model, then fills the club, spin, shot-result and
 * trajectory properties in a fixed order, because later steps read what earlier ones set. A
 * separate subscription to the playback position rebuilds only the graph data from the stored
 * points and impact time. Most raw numbers pass through LaunchMonitorDataHelper range checks
 * before the UnitValueVMFactory builds them. All subscriptions live in one group that Dispose
 * releases.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using DynamicData.Kernel;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using UnitsNet;
using Range = TelnoRen.ViewModel.Interfaces.Range;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxLaunchMonitorVM : BaseDataBoxVM, IDataBoxLaunchMonitorVM
{
	/// <summary>
	/// Collects the constructor's subscriptions so Dispose can release them together.
	/// </summary>
	private readonly DisposableGroup _cds = new();

	private readonly ISettingsModel _settingsModel;

	private readonly IPlaybackModel _playbackModel;

	private readonly ITakeDataFilesService _takeDataFiles;

	private readonly UnitValueVMFactory _unitValueVMFactory;

	/// <summary>
	/// Guards Dispose so that a second call does nothing.
	/// </summary>
	private bool _isDisposed;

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

	/// <summary>
	/// Both device-type fields are set from the same DeviceType value in OnPlaybackData.
	/// UpdateBallSpin checks DeviceType, and UpdateLaunchData checks LaunchMonitorType.
	/// </summary>
	private LaunchMonitorTypeEnum _deviceType;

	private IUnitValueVM<Angle> _dynamicLoft;

	private IUnitValueVM<Angle> _faceAngle;

	private IUnitValueVM<Angle> _faceToPath;

	private bool _hasSpinData;

	private TimeSpan _impact;

	private IUnitValueVM<Angle> _landingHorizontalAngle;

	private IUnitValueVM<Speed> _landingSpeed;

	private IUnitValueVM<Length> _landingTotal;

	private IUnitValueVM<Angle> _landingVerticalAngle;

	private LaunchMonitorTypeEnum _launchMonitorType;

	/// <summary>
	/// Backing field for Model. It becomes null when the data stream reports no launch-monitor
	/// data.
	/// </summary>
	private LaunchMonitorData? _rawData;

	private IUnitValueVM<Length> _roll;

	private IUnitValueVM<Length> _side;

	private IUnitValueVM<RotationalSpeed> _sideSpin;

	private IUnitValueVM _smashFactor;

	private IUnitValueVM<Angle> _spinAngle;

	/// <summary>
	/// Wraps the entry's title stream to supply Name, and is disposed in Dispose.
	/// </summary>
	private readonly ObservableAsPropertyHelper<string> _nameProp;

	private Transform _spinAxisTransform;

	private IUnitValueVM<RotationalSpeed> _spinRate;

	private IUnitValueVM<Angle> _swingPlaneHorizontal;

	private IUnitValueVM<Angle> _swingPlaneVertical;

	private string _trajectoryCurveClassification;

	public IUnitValueVM<Angle> AttackAngle
	{
		get
		{
			return _attackAngle;
		}
		set
		{
			// HasClubData is computed from five club values, so each of their setters raises it to
			// make bindings read it again.
			this.RaiseAndSetIfChanged(ref _attackAngle, value, "AttackAngle");
			this.RaisePropertyChanged("HasClubData");
		}
	}

	public IUnitValueVM<RotationalSpeed> BackSpin
	{
		get
		{
			return _backSpin;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _backSpin, value, "BackSpin");
		}
	}

	public IUnitValueVM<Angle> BallHorizontalAngle
	{
		get
		{
			return _ballHorizontalAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _ballHorizontalAngle, value, "BallHorizontalAngle");
		}
	}

	public IUnitValueVM<Speed> BallSpeed
	{
		get
		{
			return _ballSpeed;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _ballSpeed, value, "BallSpeed");
		}
	}

	public BallTrajectoryGraphData BallTrajectoryGraphData
	{
		get
		{
			return _ballTrajectoryGraphData;
		}
		private set
		{
			this.RaiseAndSetIfChanged(ref _ballTrajectoryGraphData, value, "BallTrajectoryGraphData");
		}
	}

	public IReadOnlyList<BallTrajectoryPoint> BallTrajectoryPoints
	{
		get
		{
			return _ballTrajectoryPoints;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _ballTrajectoryPoints, value, "BallTrajectoryPoints");
			// HasBallTrajectoryData is derived from this list and has no setter, so its change is
			// raised here.
			this.RaisePropertyChanged("HasBallTrajectoryData");
		}
	}

	public IUnitValueVM<Angle> BallVerticalAngle
	{
		get
		{
			return _ballVerticalAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _ballVerticalAngle, value, "BallVerticalAngle");
		}
	}

	public IUnitValueVM<Length> Carry
	{
		get
		{
			return _carry;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _carry, value, "Carry");
		}
	}

	public IUnitValueVM<Angle> ClubPath
	{
		get
		{
			return _clubPath;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _clubPath, value, "ClubPath");
			this.RaisePropertyChanged("HasClubData");
		}
	}

	public IClubPathVM ClubPathTab { get; }

	public IUnitValueVM<Speed> ClubSpeed
	{
		get
		{
			return _clubSpeed;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _clubSpeed, value, "ClubSpeed");
			this.RaisePropertyChanged("HasClubData");
		}
	}

	public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectoryPoints
	{
		get
		{
			return _clubTrajectoryPoints;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _clubTrajectoryPoints, value, "ClubTrajectoryPoints");
		}
	}

	public LaunchMonitorTypeEnum DeviceType
	{
		get
		{
			return _deviceType;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _deviceType, value, "DeviceType");
		}
	}

	public IUnitValueVM<Angle> DynamicLoft
	{
		get
		{
			return _dynamicLoft;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _dynamicLoft, value, "DynamicLoft");
			this.RaisePropertyChanged("HasClubData");
		}
	}

	public IUnitValueVM<Angle> FaceAngle
	{
		get
		{
			return _faceAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _faceAngle, value, "FaceAngle");
			this.RaisePropertyChanged("HasClubData");
		}
	}

	public IUnitValueVM<Angle> FaceToPath
	{
		get
		{
			return _faceToPath;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _faceToPath, value, "FaceToPath");
		}
	}

	/// <summary>
	/// Written by UpdateStatsFromBallTrajectory as seconds and tenths followed by " s".
	/// </summary>
	public string FlightTime { get; set; }

	public bool HasBallTrajectoryData
	{
		get
		{
			// Both a null list, as before any data arrives, and an empty list report false.
			IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints = _ballTrajectoryPoints;
			if (ballTrajectoryPoints != null)
			{
				return ballTrajectoryPoints.Count > 0;
			}
			return false;
		}
	}

	public bool HasClubData
	{
		get
		{
			// True when at least one of face angle, dynamic loft, club path, attack angle or club
			// speed has an original value other than its default. All five properties must already
			// be set, which UpdateLaunchData does.
			return !FaceAngle.OriginalValue.IsDefault() || !DynamicLoft.OriginalValue.IsDefault() || !ClubPath.OriginalValue.IsDefault() || !AttackAngle.OriginalValue.IsDefault() || !ClubSpeed.OriginalValue.IsDefault();
		}
	}

	public override bool HasHelp => true;

	public bool HasSpinData
	{
		get
		{
			return _hasSpinData;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _hasSpinData, value, "HasSpinData");
		}
	}

	public bool HasTotalDistance
	{
		get
		{
			if (LandingTotal != null)
			{
				// A missing original value reads as zero metres here, so it gives false, just as a
				// zero or negative total does.
				return LandingTotal.OriginalValue.GetValueOrDefault().Meters > 0.0;
			}
			return false;
		}
	}

	public TimeSpan Impact
	{
		get
		{
			return _impact;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _impact, value, "Impact");
		}
	}

	public IUnitValueVM<Angle> LandingHorizontalAngle
	{
		get
		{
			return _landingHorizontalAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _landingHorizontalAngle, value, "LandingHorizontalAngle");
		}
	}

	public IUnitValueVM<Speed> LandingSpeed
	{
		get
		{
			return _landingSpeed;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _landingSpeed, value, "LandingSpeed");
		}
	}

	public IUnitValueVM<Length> LandingTotal
	{
		get
		{
			return _landingTotal;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _landingTotal, value, "LandingTotal");
			this.RaisePropertyChanged("HasTotalDistance");
		}
	}

	public IUnitValueVM<Angle> LandingVerticalAngle
	{
		get
		{
			return _landingVerticalAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _landingVerticalAngle, value, "LandingVerticalAngle");
		}
	}

	public LaunchMonitorTypeEnum LaunchMonitorType
	{
		get
		{
			return _launchMonitorType;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _launchMonitorType, value, "LaunchMonitorType");
		}
	}

	public IUnitValueVM<Length> MaxHeight { get; set; } = null!;

	public LaunchMonitorData? Model
	{
		get
		{
			return _rawData;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _rawData, value, "Model");
		}
	}

	public override string Name => _nameProp.Value;

	public IUnitValueVM<Length> Roll
	{
		get
		{
			return _roll;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _roll, value, "Roll");
		}
	}

	public IUnitValueVM<Length> Side
	{
		get
		{
			return _side;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _side, value, "Side");
		}
	}

	public IUnitValueVM<RotationalSpeed> SideSpin
	{
		get
		{
			return _sideSpin;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _sideSpin, value, "SideSpin");
		}
	}

	public IUnitValueVM SmashFactor
	{
		get
		{
			return _smashFactor;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _smashFactor, value, "SmashFactor");
		}
	}

	public IUnitValueVM<Angle> SpinAngle
	{
		get
		{
			return _spinAngle;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _spinAngle, value, "SpinAngle");
		}
	}

	public Transform SpinAxisTransform
	{
		get
		{
			return _spinAxisTransform;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _spinAxisTransform, value, "SpinAxisTransform");
		}
	}

	public IUnitValueVM<RotationalSpeed> SpinRate
	{
		get
		{
			return _spinRate;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _spinRate, value, "SpinRate");
		}
	}

	public IUnitValueVM<Angle> SwingPlaneHorizontal
	{
		get
		{
			return _swingPlaneHorizontal;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _swingPlaneHorizontal, value, "SwingPlaneHorizontal");
		}
	}

	public IUnitValueVM<Angle> SwingPlaneVertical
	{
		get
		{
			return _swingPlaneVertical;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _swingPlaneVertical, value, "SwingPlaneVertical");
		}
	}

	/// <summary>
	/// Read from the playback model on every access. DurationChanged raises its change so that
	/// bindings refresh.
	/// </summary>
	public TimeSpan TotalDuration => _playbackModel.Duration.Value;

	public string TrajectoryCurveClassification
	{
		get
		{
			return _trajectoryCurveClassification;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _trajectoryCurveClassification, value, "TrajectoryCurveClassification");
		}
	}

	public IUnitValueVM<Length> TrajectoryGraphEndLabel { get; set; } = null!;

	public IUnitValueVM<Length> TrajectoryGraphMidLabel { get; set; } = null!;

	public UnitSystemType UnitSystem => _settingsModel.General.Units;

	public DataBoxLaunchMonitorVM(Ref<IAnalysisEntryLaunchMonitor> analysisEntry, ISettingsModel settingsModel, IPlaybackModel playbackModel, UnitValueVMFactory unitValueVMFactory, ITakeDataFilesService takeDataFiles, IObservable<DataBoxLayout> layoutObs, MelraLin.Utils.Rx.ISchedulers schedulers)
		: base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
	{
		_settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
		_playbackModel = playbackModel ?? throw new ArgumentNullException("playbackModel");
		_unitValueVMFactory = unitValueVMFactory ?? throw new ArgumentNullException("unitValueVMFactory");
		_takeDataFiles = takeDataFiles ?? throw new ArgumentNullException("takeDataFiles");
		// Errors in the title stream are logged and replaced by an empty sequence, so the error
		// never reaches ToProperty and Name keeps its last value.
		_nameProp = ((IAnalysisEntry)analysisEntry.Value).Title.Catch(delegate(Exception e)
		{
			Log.VM.Error(e, "Error when getting the databox name");
			return Observable.Empty<string>();
		}).ToProperty(this, (DataBoxLaunchMonitorVM v) => v.Name);
		_cds.Add(_playbackModel.Duration.SubCatchLog(DurationChanged));
		// CombineLatest emits only after bookmarks, launch-monitor data and playback state have
		// each produced a value. From then on it emits on every change of any of them, so
		// OnPlaybackData sees the latest of all three.
		_cds.Add(Observable.CombineLatest(analysisEntry.Value.Bookmarks, analysisEntry.Value.LaunchMonitorData, ((IAnalysisEntryPlayback)analysisEntry.Value).State, (BookmarkList bookmarks, Optional<LaunchMonitorData> launchMonitorData, TimeLineState state) => new { bookmarks, launchMonitorData, state }).Subscribe(v =>
		{
			OnPlaybackData(v.bookmarks, v.launchMonitorData, v.state);
		}));
		ClubPathTab = new ClubPathVM(this);
		// Each new position from the playback state rebuilds the graph data from the stored points
		// and the current impact time.
		_cds.Add(Observable.Select(((IAnalysisEntryPlayback)analysisEntry.Value).State, (TimeLineState v) => v.Pos).Subscribe(OnPlaybackPositionChanged));
	}

	public override void Dispose()
	{
		if (!_isDisposed)
		{
			try
			{
				_nameProp.Dispose();
				_cds.Dispose();
			}
			finally
			{
				// Runs in finally so that the base class is released and the flag is set even if
				// disposing the name helper or the subscriptions throws.
				base.Dispose();
				_isDisposed = true;
			}
		}
	}

	private void OnPlaybackPositionChanged(TimeSpan time)
	{
		TimeSpan totalDuration = TotalDuration;
		// Uses the rebased points stored by UpdateBallTrajectory together with the current Impact
		// and the playback duration.
		BallTrajectoryGraphData = new BallTrajectoryGraphData(BallTrajectoryPoints, time, Impact, totalDuration);
	}

	/// <summary>
	/// Shifts every point by the first point's coordinates so the trajectory starts at the origin,
	/// leaving times unchanged. For example, with a first point of (2, 1, 3), a point at (12, 5, 3)
	/// becomes (10, 4, 0). Null or empty input yields an empty array, which later Count checks rely
	/// on.
	/// </summary>
	private static IReadOnlyList<BallTrajectoryPoint> GetBallTrajectoryWithOriginStart(IReadOnlyList<BallTrajectoryPoint> trajectory)
	{
		if (trajectory.IsNullOrEmpty())
		{
			return Array.Empty<BallTrajectoryPoint>();
		}
		BallTrajectoryPoint firstPoint = trajectory[0];
		return trajectory.Select((BallTrajectoryPoint point) => new BallTrajectoryPoint(point.Time, point.X - firstPoint.X, point.Y - firstPoint.Y, point.Z - firstPoint.Z)).ToList();
	}

	/// <summary>
	/// Maps the spin-axis angle to a curve name using magnitude bands with bounds at 0.5, 2, 5 and
	/// 10 degrees; sign and handedness choose the side. A band's lower bound belongs to that band,
	/// so 0.5 gives a Slight result. For example, -3.2 has magnitude 3.2, which falls in the 2-to-5
	/// band: negative and right-handed gives Draw, while left-handed gives Fade. A magnitude below
	/// 0.5 is Straight for either hand.
	/// </summary>
	private static string GetTrajectoryCurveClassification(double spinAxisDegrees, bool isLeftHanded)
	{
		bool isPositive = spinAxisDegrees > 0.0;
		double magnitude = Math.Abs(spinAxisDegrees);
		if (!(magnitude < 0.5))
		{
			if (!(magnitude < 2.0))
			{
				if (!(magnitude < 5.0))
				{
					if (!(magnitude < 10.0))
					{
						// At 10 degrees or more, a negative angle is Hook for right-handed players
						// and Slice for left-handed players, and a positive angle is the reverse.
						if (!isPositive)
						{
							if (!isLeftHanded)
							{
								return "Hook";
							}
							return "Slice";
						}
						if (!isLeftHanded)
						{
							return "Slice";
						}
						return "Hook";
					}
					if (!isPositive)
					{
						if (!isLeftHanded)
						{
							return "Strong Draw";
						}
						return "Strong Fade";
					}
					if (!isLeftHanded)
					{
						return "Strong Fade";
					}
					return "Strong Draw";
				}
				if (!isPositive)
				{
					if (!isLeftHanded)
					{
						return "Draw";
					}
					return "Fade";
				}
				if (!isLeftHanded)
				{
					return "Fade";
				}
				return "Draw";
			}
			if (!isPositive)
			{
				if (!isLeftHanded)
				{
					return "Slight Draw";
				}
				return "Slight Fade";
			}
			if (!isLeftHanded)
			{
				return "Slight Fade";
			}
			return "Slight Draw";
		}
		return "Straight";
	}

	/// <summary>
	/// Only forwards the notification; TotalDuration reads the playback model itself, so the value
	/// passed in is not stored.
	/// </summary>
	private void DurationChanged(TimeSpan totalDuration)
	{
		this.RaisePropertyChanged("TotalDuration");
	}

	/// <summary>
	/// Builds carry from the flat-impact landing, showing a value below zero metres as an empty
	/// unit value instead of a negative distance. The caller must already have checked that
	/// LandingFlatImpact is not null.
	/// </summary>
	private IUnitValueVM<Length> GetCarry(DBStrokeData strokeData)
	{
		IUnitValueVM<Length> carry = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(strokeData.LandingFlatImpact.Carry, "Carry");
		if (carry.OriginalValue < Length.Zero)
		{
			return new UnitValueEmptyVM<Length>();
		}
		return carry;
	}

	private void OnPlaybackData(BookmarkList bookmarks, Optional<LaunchMonitorData> lmData, TimeLineState state)
	{
		// Impact comes from the golf-swing impact bookmark. Without that bookmark it falls back to
		// TimeSpan.Zero, which the graph data then uses as the impact time.
		Bookmark bookmark = bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact.TypeID);
		Impact = ((bookmark != null) ? bookmark.Time : TimeSpan.Zero);
		// Model is set before the early return, so a take without data clears it. In that case
		// IsReady turns false and the other readings keep their previous values.
		LaunchMonitorData launchMonitorData = (Model = lmData.ValueOrDefault());
		if (!lmData.HasValue)
		{
			IsReady = false;
			return;
		}
		// Spin info is built from the raw launch data before the try block. It stays null when
		// there is no launch data, and UpdateBallSpin then clears the spin values.
		BallSpinInfo ballSpinInfo = null;
		if (launchMonitorData?.StrokeData?.LaunchData != null)
		{
			DBLaunchData launchData = launchMonitorData.StrokeData.LaunchData;
			ballSpinInfo = LaunchMonitorDataHelper.GetBallSpinInfoOrNull(launchData.SpinRate, launchData.SpinAxisVertical, launchData.SpinAxisHorizontal, launchData.BackspinMagnitude, launchData.SidespinMagnitude);
		}
		try
		{
			// Both type properties are set before the updates: UpdateLaunchData reads
			// LaunchMonitorType and UpdateBallSpin reads DeviceType.
			DeviceType = lmData.Value.DeviceType;
			LaunchMonitorType = lmData.Value.DeviceType;
			DBStrokeData strokeData = lmData.Value.StrokeData;
			if (strokeData != null)
			{
				// UpdateLaunchData runs before UpdateBallSpin because UpdateBallSpin reads
				// HasClubData, which is built from the club values set here.
				UpdateLaunchData(strokeData.LaunchData);
				UpdateBallSpin(ballSpinInfo);
				UpdateShotResults(strokeData);
			}
			TimeSpan pos = state.Pos;
			// The trajectory must be loaded before UpdateStatsFromBallTrajectory, which reads the
			// BallTrajectoryPoints stored here.
			UpdateBallTrajectory(lmData.Value, pos);
			ClubTrajectoryPoints = _takeDataFiles.TryGetClubTrajectory(lmData.Value.ClubTrajectoryFilePath);
			UpdateStatsFromBallTrajectory(BallTrajectoryPoints);
			// IsReady becomes true only after every step succeeds. If a step throws, the exception
			// is logged and IsReady keeps its previous value.
			IsReady = true;
		}
		catch (Exception ex)
		{
			Log.VM.Error(ex, "Error occured.");
		}
	}

	private void UpdateBallSpin(BallSpinInfo ballSpinInfo)
	{
		if (ballSpinInfo != null)
		{
			// Spin counts as present when back spin, side spin or total spin is above zero. If all
			// three are zero or negative, there is no spin.
			bool hasSpinData = ballSpinInfo.BackSpin > RotationalSpeed.Zero || ballSpinInfo.SideSpin > RotationalSpeed.Zero || ballSpinInfo.SpinRate > RotationalSpeed.Zero;
			HasSpinData = hasSpinData;
			// For this device type, spin is hidden when there is no club data. The local
			// hasSpinData, not the property, still drives the curve classification below.
			if (DeviceType == LaunchMonitorTypeEnum.ForesightGC3 && !HasClubData)
			{
				HasSpinData = false;
			}
			double degrees = ballSpinInfo.SpinAxisRollAngle.Degrees;
			double backSpinRpm = ballSpinInfo.BackSpin.RevolutionsPerMinute;
			double sideSpinRpm = ballSpinInfo.SideSpin.RevolutionsPerMinute;
			double spinRateRpm = ballSpinInfo.SpinRate.RevolutionsPerMinute;
			// Spin magnitudes are checked against 0 to 20000 after taking absolute values, so
			// direction is carried only by the spin-axis angle. Back spin and spin rate pass an
			// extra 0.0 argument that side spin does not.
			Range range = new Range(0.0, 20000.0);
			SpinAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(degrees, "Spin Axis");
			BackSpin = _unitValueVMFactory.Spin.GetSpinUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(backSpinRpm), range, 0.0), "Back Spin");
			SideSpin = _unitValueVMFactory.Spin.GetSpinUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(sideSpinRpm), range), "Side Spin");
			SpinRate = _unitValueVMFactory.Spin.GetSpinUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(Math.Abs(spinRateRpm), range, 0.0), "Spin Rate");
			// Relies on Model having been set earlier in OnPlaybackData. Without spin, the
			// classification shows a dash.
			TrajectoryCurveClassification = (hasSpinData ? GetTrajectoryCurveClassification(degrees, Model.HardwareData.IsLeftHanded) : "-");
			// The rotation is twice the spin-axis angle, so 3 degrees gives 6. Freezing makes the
			// WPF transform read-only, so bindings can share it.
			RotateTransform rotation = new RotateTransform(2.0 * degrees);
			rotation.Freeze();
			SpinAxisTransform = rotation;
		}
		else
		{
			// With no spin info, this branch clears the spin flag, back spin, side spin, spin
			// axis, classification and transform.
			HasSpinData = false;
			BackSpin = null;
			SideSpin = null;
			SpinAngle = null;
			TrajectoryCurveClassification = null;
			SpinAxisTransform = null;
		}
	}

	private void UpdateBallTrajectory(LaunchMonitorData data, TimeSpan playbackPosition)
	{
		// Graph labels are distance unit values built from the fixed inputs 150 and 300, with
		// empty titles.
		TrajectoryGraphMidLabel = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(150.0, "");
		TrajectoryGraphEndLabel = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(300.0, "");
		// A missing or empty trajectory becomes an empty list, so the graph and stats steps
		// receive a list rather than null.
		IReadOnlyList<BallTrajectoryPoint> ballTrajectoryWithOriginStart = GetBallTrajectoryWithOriginStart(_takeDataFiles.TryGetBallTrajectory(data.BallTrajectoryFilePath));
		BallTrajectoryPoints = ballTrajectoryWithOriginStart;
		BallTrajectoryGraphData = new BallTrajectoryGraphData(ballTrajectoryWithOriginStart, playbackPosition, Impact, TotalDuration);
	}

	private void UpdateLaunchData(DBLaunchData launch)
	{
		if (launch == null)
		{
			return;
		}
		// Speeds are checked against 0 to 500 and angles against -180 to 180 by
		// GetValidValueOrNull, and the factory receives its nullable result.
		IUnitValueVM<Speed> ballSpeed = _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.BallSpeed, new Range(0.0, 500.0), 0.0), "Ball Speed");
		IUnitValueVM<Speed> clubSpeed = _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.ClubSpeed, new Range(0.0, 500.0), 0.0), "Club Speed");
		BallSpeed = ballSpeed;
		ClubSpeed = clubSpeed;
		Range range = new Range(-180.0, 180.0);
		IUnitValueVM<Angle> swingPlaneHorizontal = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneHorizontal, range, 0.0), "Swing Plane Direction");
		IUnitValueVM<Angle> swingPlaneVertical = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneVertical, range, 0.0), "Swing Plane");
		// A BriteTixKit without a valid club path falls back to the horizontal swing plane, so
		// face-to-path and HasClubData still have a path value.
		double? clubPathDegrees = LaunchMonitorDataHelper.GetValidValueOrNull(launch.ClubPath, range, 0.0);
		if (!clubPathDegrees.HasValue && LaunchMonitorType == LaunchMonitorTypeEnum.BriteTixKit)
		{
			clubPathDegrees = LaunchMonitorDataHelper.GetValidValueOrNull(launch.SwingPlaneHorizontal, range, 0.0);
		}
		double? attackAngleDegrees = LaunchMonitorDataHelper.GetValidValueOrNull(launch.AttackAngle, range, 0.0);
		double? dynamicLoftDegrees = LaunchMonitorDataHelper.GetValidValueOrNull(launch.DynamicLoft, range, 0.0);
		IUnitValueVM<Angle> attackAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(attackAngleDegrees, "Attack Angle");
		IUnitValueVM<Angle> faceAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(LaunchMonitorDataHelper.GetValidValueOrNull(launch.FaceAngle, range, 0.0), "Club Face");
		IUnitValueVM<Angle> clubPath = _unitValueVMFactory.Angle.GetAngleUnitValue(clubPathDegrees, "Club Path");
		IUnitValueVM<Angle> dynamicLoft = _unitValueVMFactory.Angle.GetAngleUnitValue(dynamicLoftDegrees, "Dynamic Loft");
		// Each of these club setters raises HasClubData. ClubPath is assigned last, after
		// FaceToPath and SmashFactor have been computed.
		AttackAngle = attackAngle;
		SwingPlaneHorizontal = swingPlaneHorizontal;
		SwingPlaneVertical = swingPlaneVertical;
		BallHorizontalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(launch.BallHorizontalAngle, "Launch Direction");
		BallVerticalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(launch.BallVerticalAngle, "Launch Angle");
		DynamicLoft = dynamicLoft;
		FaceAngle = faceAngle;
		// Face to path is face angle minus club path; a 2 degree face with a -3 degree path gives
		// 5 degrees. On the fallback device type, the path taken from the horizontal swing plane
		// feeds this difference.
		FaceToPath = _unitValueVMFactory.Angle.GetAngleUnitValue(faceAngle.OriginalValue - clubPath.OriginalValue, "Face to Path");
		// Ball and club speeds become Speed values read as metres per second, and each stays null
		// when its raw value is missing.
		double? smashFactor = LaunchMonitorDataHelper.GetSmashFactorOrNull(launch.SmashFactor, launch.BallSpeed.HasValue ? new Speed?(Speed.FromMetersPerSecond(launch.BallSpeed.Value)) : null, launch.ClubSpeed.HasValue ? new Speed?(Speed.FromMetersPerSecond(launch.ClubSpeed.Value)) : null);
		SmashFactor = _unitValueVMFactory.Numbers.GetUnitValue(smashFactor, "Smash Factor", 2);
		SmashFactor = _unitValueVMFactory.Numbers.GetUnitValue(smashFactor, "Smash Factor", 2);
		ClubPath = clubPath;
	}

	private void UpdateShotResults(DBStrokeData strokeData)
	{
		if (strokeData.LandingTotal != null)
		{
			// The total distance comes from the carry field of the LandingTotal entry.
			LandingTotal = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(strokeData.LandingTotal.Carry, "Distance");
			// Roll is total carry minus flat-impact carry, so 250 minus 230 gives 20. A missing
			// flat impact or a missing total carry makes it null.
			double? val = strokeData.LandingTotal.Carry - strokeData.LandingFlatImpact?.Carry;
			Roll = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(val, "Roll");
			LandingHorizontalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(strokeData.LandingTotal.HorizontalAngle, "Landing Direction");
			LandingVerticalAngle = _unitValueVMFactory.Angle.GetAngleUnitValue(strokeData.LandingTotal.VerticalAngle, "Landing Angle");
		}
		// Carry, landing speed and side all need the flat-impact landing; without it they keep
		// their earlier values.
		if (strokeData.LandingFlatImpact == null)
		{
			return;
		}
		Carry = GetCarry(strokeData);
		LandingSpeed = _unitValueVMFactory.Speed.GetLaunchMonitorSpeedUnitValue(strokeData.LandingFlatImpact.Speed, "Landing Speed");
		double? side = strokeData.LandingFlatImpact.Side;
		// Side keeps only its magnitude and puts the direction in the suffix: -4.5 becomes 4.5
		// with " L", while zero, positive or missing values get " R".
		string suffixUnit = " " + ((side.GetValueOrDefault() >= 0.0 || !side.HasValue) ? "R" : "L");
		Side = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(side.HasValue ? new double?(Math.Abs(side.Value)) : ((double?)null), "Offline Carry", null, suffixUnit);
	}

	private void UpdateStatsFromBallTrajectory(IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints)
	{
		// An empty list leaves FlightTime and MaxHeight unchanged.
		if (ballTrajectoryPoints.Count == 0)
		{
			return;
		}
		// Flight time is the last point's time in seconds, formatted as the seconds component with
		// one truncated decimal; 6.37 gives "6.3 s".
		TimeSpan timeSpan = TimeSpan.FromSeconds(ballTrajectoryPoints[ballTrajectoryPoints.Count - 1].Time);
		FlightTime = timeSpan.ToString("%s\\.f") + " s";
		// Max height is the largest Y after rebasing, so it is measured from the first trajectory
		// point.
		double height = ballTrajectoryPoints.Select((BallTrajectoryPoint p) => p.Y).Max();
		MaxHeight = _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(height, "Max Height");
	}
}
