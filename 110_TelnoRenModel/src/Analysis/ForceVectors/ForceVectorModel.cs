/*
 * Turns force-plate samples into 3D arrow end points and centre-of-pressure samples for two
 * playback takes (A and B) and for live capture, and publishes them with the force-vector display
 * settings as observable properties. The constructor wires every Rx pipeline. System state, the
 * licensed feature flag and either the capture sources or the loaded takes decide IsEnabled, and
 * the sensor plate version decides whether per-foot (front/back) vectors can be offered. Playback
 * pipelines find the sample whose time matches the timeline position and push converted vectors.
 * The live pipeline is rebuilt each time the live model starts or stops. Dispose tears down the
 * subscriptions and then every property, once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.State;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Analysis.ForceVectors
{
    /// <summary>
    /// Every computed value lives in an ObservableProperty, so consumers read the current value and
    /// also get later changes; the private update methods only push into these properties and
    /// return nothing.
    /// </summary>
    public sealed class ForceVectorModel : IForceVectorModel
    {
        private readonly ISchedulers _schedulers;

        private readonly IPlaybackModel _playbackModel;
        private readonly IAnalysisPlaybackModel _analysisPlaybackModel;
        private readonly IAnalysisLiveModel _liveModel;

        /// <summary>
        /// Arrow end points per source (A, B, Live) and per part (combined, front, back); they
        /// start at the origin and ResetForceVectors puts them back there.
        /// </summary>
        private readonly ObservableProperty<Point3D> _endPositionCombinedA = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionFrontA = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionBackA = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionCombinedB = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionFrontB = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionBackB = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionCombinedLive = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionFrontLive = new ObservableProperty<Point3D>(new Point3D());
        private readonly ObservableProperty<Point3D> _endPositionBackLive = new ObservableProperty<Point3D>(new Point3D());
        /// <summary>
        /// Start as null; the live one is only replaced when a live CoP batch actually contains a
        /// sample, so it can keep an older value.
        /// </summary>
        private readonly ObservableProperty<CopSample> _copSampleA = new ObservableProperty<CopSample>(null);
        private readonly ObservableProperty<CopSample> _copSampleB = new ObservableProperty<CopSample>(null);
        private readonly ObservableProperty<CopSample> _copSampleLive = new ObservableProperty<CopSample>(null);
        /// <summary>
        /// Stays false until one of the state pipelines in the constructor emits.
        /// </summary>
        private readonly ObservableProperty<bool> _isEnabled = new ObservableProperty<bool>(false);
        /// <summary>
        /// These settings-backed properties are created in the constructor from the stored
        /// settings, and each has a matching setter further down.
        /// </summary>
        private readonly ObservableProperty<bool> _showForceVectors;
        private readonly ObservableProperty<bool> _showForcesPerFoot;
        /// <summary>
        /// Unlike the others, this one is later driven by the plate version rather than by a user
        /// setting.
        /// </summary>
        private readonly ObservableProperty<bool> _isForcesPerFootAvailable;
        private readonly ObservableProperty<bool> _showForcesCombined;
        private readonly ObservableProperty<bool> _showCoordinateSystem;
        private readonly ObservableProperty<Color> _vectorCombinedColor;
        private readonly ObservableProperty<Color> _vectorFrontColor;
        private readonly ObservableProperty<Color> _vectorBackColor;
        private readonly ObservableProperty<ForceVectorArrowSizeEnum> _arrowSize;
        private readonly ObservableProperty<ForceVectorBehaviorEnum> _behavior;
        /// <summary>
        /// Plate version plus device layout per source, null until take data or the live model
        /// supplies one; the A/B pair feeds the playback dual-plate check.
        /// </summary>
        private readonly ObservableProperty<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayoutA = new ObservableProperty<ISensorPlateVersionWithDeviceLayout>(null);
        private readonly ObservableProperty<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayoutB = new ObservableProperty<ISensorPlateVersionWithDeviceLayout>(null);
        private readonly ObservableProperty<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayoutLive = new ObservableProperty<ISensorPlateVersionWithDeviceLayout>(null);
        private readonly ISettingsModel _settingsModel;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Kept outside _subscriptions because it is replaced every time live running state
        /// changes, while the composite holds the pipelines that last for the object's lifetime.
        /// </summary>
        private IDisposable? _liveSub;
        private bool _isDisposed;
        /// <summary>
        /// Used by TimeIsEqual to match timeline positions against sample times, so small timing
        /// differences do not make a lookup fail.
        /// </summary>
        private readonly ImpreciseComparerTimeSpan _impreciseComparerTimeSpan;
        /// <summary>
        /// Scale from newtons to arrow length: each 1000 N becomes one unit, so a 750 N vertical
        /// force draws an arrow 0.75 long.
        /// </summary>
        private const int NewtonsPerMeter = 1000;
        
        public ForceVectorModel(
            ISettingsModel settingsModel,
            IPlaybackModel playbackModel,
            IAnalysisPlaybackModel analysisPlaybackModel,
            IAnalysisLiveModel liveModel,
            ISchedulers schedulers,
            ILicensedProductModel productModel,
            ISystemStateModel systemStateModel,
            ICaptureSources captureSources,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            // The settings model is read straight away below to seed every display property, so it
            // is required here.
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

            _playbackModel = playbackModel;
            _analysisPlaybackModel = analysisPlaybackModel;
            _liveModel = liveModel;
            _schedulers = schedulers;
            // The comparer is built with a 1 ms value, which is what TimeIsEqual then compares
            // against.
            _impreciseComparerTimeSpan = new ImpreciseComparerTimeSpan(MelraLin.Utils.Types.Extensions.TimeSpanExtensions.ms(1));

            // Each display property starts from the stored setting, so the view shows the saved
            // state before any pipeline has run.
            _showForceVectors = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForceVectors);
            _showForcesPerFoot = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesPerFoot);
            // Seeded from the per-foot setting until the first plate version arrives;
            // HandleForcesBySensorPlateVersion then sets it from the actual plate.
            _isForcesPerFootAvailable = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesPerFoot);
            _showForcesCombined = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesCombined);
            _showCoordinateSystem = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowCoordinateSystem);
            _vectorCombinedColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorCombinedColor);
            _vectorFrontColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorFrontColor);
            _vectorBackColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorBackColor);
            _arrowSize = new ObservableProperty<ForceVectorArrowSizeEnum>(_settingsModel.General.ForceVectors.ForceVectorArrowSizeEnum);
            _behavior = new ObservableProperty<ForceVectorBehaviorEnum>(_settingsModel.General.ForceVectors.Behavior);

            // CombineLatest emits only after both the live plate version and the active layout
            // have produced a value, and again on every change of either.
            liveModel.SensorPlateVersion.CombineLatest(activeSensorPlateLayoutModel.ActiveLayout, (version, layout) => (version, layout))
                .Subscribe(v => _sensorPlateVersionWithLayoutLive.OnNext(new SensorPlateVersionWithDeviceLayout(v.version, v.layout)))
                .AddTo(_subscriptions);

            // In Idle and Live, force vectors are enabled when the feature is on and at least one
            // capture source is a sensor plate. Other states are filtered out, so _isEnabled keeps
            // whatever the last pipeline set.
            systemStateModel.SystemStateObservable
                .CombineLatest(productModel.Features.Analysis.IsForceVectorsEnabled, captureSources.Sources.Connect().ToCollection(),
                    (state, enabledInSettings, sources) => (state, enabledInSettings, sources))
                .Where(v => v.state == SystemStateEnum.Idle || v.state == SystemStateEnum.Live)
                .Select(v => IsEnabledCapture(v.enabledInSettings, v.sources))
                .Subscribe(v => _isEnabled.Value = v)
                .AddTo(_subscriptions);

            // In Playback the flag depends on the loaded takes instead: the feature must be on and
            // at least one take must carry force data.
            systemStateModel.SystemStateObservable
                .CombineLatest(productModel.Features.Analysis.IsForceVectorsEnabled, playbackModel.ActivePlaybackTakeA,
                    playbackModel.ActivePlaybackTakeB,
                    (state, enabledInSettings, takeA, takeB) => (state, enabledInSettings, takeA, takeB))
                .Where(v => v.state == SystemStateEnum.Playback)
                .Select(v => IsEnabledPlayback(v.enabledInSettings, v.takeA, v.takeB))
                .Subscribe(v => _isEnabled.Value = v)
                .AddTo(_subscriptions);

            // Because the Where sits before CombineLatest, this pipeline starts after the first
            // Playback state, but later plate changes still re-evaluate it from the last Playback
            // value. A null version fails the type test, so a missing plate counts as single.
            systemStateModel.SystemStateObservable
                .Where(state => state == SystemStateEnum.Playback)
                .CombineLatest(SensorPlateVersionWithLayoutA, SensorPlateVersionWithLayoutB,
                    (_, sensorPlateA, sensorPlateB) => (sensorPlateA?.Version, sensorPlateB?.Version))
                .Select(sensorPlatesVersion => sensorPlatesVersion.Item1 is IDualForceSensorPlateVersion is true
                                               || sensorPlatesVersion.Item2 is IDualForceSensorPlateVersion is true)
                .Subscribe(HandleForcesBySensorPlateVersion)
                .AddTo(_subscriptions);

            // Same check for live capture: a dual-force plate makes per-foot vectors available.
            systemStateModel.SystemStateObservable
                .Where(state => state == SystemStateEnum.Live)
                .CombineLatest(SensorPlateVersionWithLayoutLive,
                    (_, plateLive) => plateLive?.Version)
                .Select(sensorPlate => sensorPlate is IDualForceSensorPlateVersion is true)
                .Subscribe(HandleForcesBySensorPlateVersion)
                .AddTo(_subscriptions);

            // Playback pipelines for both takes are set up once here and stay for the object's
            // lifetime.
            InitializeForceVectorsPlayback(ForceVectorStateEnum.A);
            InitializeForceVectorsPlayback(ForceVectorStateEnum.B);

            // Each change of the live running flag disposes the previous live pipeline and, when
            // running, builds a new one on the default scheduler.
            _liveModel.IsRunning.ObserveOn(_schedulers.Default).Subscribe(InitializeForceVectorsLive).AddTo(_subscriptions);
        }

        private void HandleForcesBySensorPlateVersion(bool isDualPlate)
        {
            _showForcesPerFoot.OnNext(isDualPlate && _settingsModel.General.ForceVectors.ShowForcesPerFoot);
            _isForcesPerFootAvailable.OnNext(isDualPlate);
            _showForcesCombined.OnNext(!_showForcesPerFoot.Value || _settingsModel.General.ForceVectors.ShowForcesCombined);
        }

        /// <summary>
        /// A null take makes the lifted comparison `null &gt; 0` false, so missing takes count as
        /// having no force data; both takes missing gives false.
        /// </summary>
        private static bool IsEnabledPlayback(bool enabledInSettings, PlaybackModelTakeEntry takeA,
            PlaybackModelTakeEntry takeB)
        {
            return enabledInSettings
                && (takeA.Take?.DataFromFiles.ForceDataList.Count > 0
                    || takeB.Take?.DataFromFiles.ForceDataList.Count > 0);
        }

        /// <summary>
        /// An empty source list gives false.
        /// </summary>
        private static bool IsEnabledCapture(bool enabledInSettings, IEnumerable<ICaptureModelSource> captureSources)
        {
            return enabledInSettings && captureSources.Any(c => c.DeviceType == DeviceType.Sensorplate);
        }

        /// <summary>
        /// Binds one take's data view, CoP view, timeline and plate-version property to that take's
        /// output properties. Any state other than A or B logs a warning and sets nothing up.
        /// </summary>
        private void InitializeForceVectorsPlayback(ForceVectorStateEnum state)
        {
            IObservable<ITakeDataView> takeData;
            IObservableProperty<TimeLineState> timeline;
            IObservable<ICenterOfPressureView> cop;
            ObservableProperty<ISensorPlateVersionWithDeviceLayout> sensorPlateVersionWithLayout;

            switch (state)
            {
                case ForceVectorStateEnum.A:
                    takeData = _analysisPlaybackModel.ActiveAnalysisA.SelectOpt(v => v.DataView)
                        .WhereHasValue();
                    cop = _analysisPlaybackModel.ActiveAnalysisA.SelectOpt(v => v.CenterOfPressure.CenterOfPressure.Latest()).WhereHasValue();
                    timeline = _playbackModel.StateTakeA;
                    sensorPlateVersionWithLayout = _sensorPlateVersionWithLayoutA;
                    break;
                case ForceVectorStateEnum.B:
                    takeData = _analysisPlaybackModel.ActiveAnalysisB.SelectOpt(v => v.DataView)
                        .WhereHasValue();
                    cop = _analysisPlaybackModel.ActiveAnalysisB.SelectOpt(v => v.CenterOfPressure.CenterOfPressure.Latest()).WhereHasValue();
                    timeline = _playbackModel.StateTakeB;
                    sensorPlateVersionWithLayout = _sensorPlateVersionWithLayoutB;
                    break;
                default:
                    Log.Analysis.Warn($"Cannot initialize force vectors in playback mode with the given state {state}");
                    return;
            }

            // Pairs the latest take data with the latest CoP view; it emits only once both have
            // produced a value.
            var even = takeData.CombineLatest(cop, (t, c) => (take: t, cop: c));

            // When data or CoP changes, recompute at the current timeline position, except while
            // the timeline is Playing; during playback the timeline pipeline below drives the
            // updates.
            even.WithLatestFrom(timeline).ObserveOn(_schedulers.Default)
                .Where(v => v.Item1.State != TimeLineStates.Playing)
                .Subscribe(v => UpdateEndPositionPlayback(v.Item1.Pos, v.Item2.take, state, v.Item2.cop))
                .AddTo(_subscriptions);

            // Every timeline change first resets the take's vectors to the origin. If no sample
            // matches the new position, the update returns early and the arrows show zero instead
            // of a stale value; the CoP sample is not reset.
            timeline.WithLatestFrom(even).ObserveOn(_schedulers.Default)
                .Subscribe(v =>
                    {
                        ResetForceVectors(state);
                        UpdateEndPositionPlayback(v.Item2.Pos, v.Item1.take, state, v.Item1.cop);
                    }
                )
                .AddTo(_subscriptions);

            // Publishes each take's plate version and layout, which feeds the dual-plate check in
            // the constructor.
            takeData.ObserveOn(_schedulers.Default)
                .Subscribe(s =>
                    sensorPlateVersionWithLayout.OnNext(new SensorPlateVersionWithDeviceLayout(s.SensorPlateVersion, s.DeviceLayout))
                )
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Disposing first guarantees at most one live pipeline at a time, including when the flag
        /// repeats the same value.
        /// </summary>
        private void InitializeForceVectorsLive(bool isRunning)
        {
            _liveSub?.Dispose();
            // Flattens the live CoP analysis into its CoP views, skipping emissions with no CoP
            // object.
            var cop2 = _liveModel.CenterOfPressureAnalysis.Where(o => o?.CenterOfPressure is not null)
                .SelectMany(o => o.CenterOfPressure).WhereHasValue();

            if (isRunning)
            {
                // The dual-force stream takes precedence over the single one when both exist. With
                // neither, no live pipeline is created while running.
                if (_liveModel.DualForceDataObs is not null)
                {
                    // WithLatestFrom drops force batches until cop2 has emitted at least once, and
                    // the Count > 0 filter keeps the [0] access in the update methods from failing
                    // on empty batches.
                    _liveSub = _liveModel.DualForceDataObs.WithLatestFrom(cop2)
                        .ObserveOn(_schedulers.Default)
                        .Where(sample =>
                        {
                            var (value, _) = sample;
                            return value is { Count: > 0 };
                        })
                        .Subscribe(v => UpdateEndPositionLiveDual(v.Item1, v.Item2));
                }
                else if (_liveModel.ForceDataObs is not null)
                {
                    _liveSub = _liveModel.ForceDataObs.WithLatestFrom(cop2)
                        .ObserveOn(_schedulers.Default)
                        .Where(sample =>
                        {
                            var (value, _) = sample;
                            return value is { Count: > 0 };
                        })
                        .Subscribe(v => UpdateEndPositionLiveSingle(v.Item1, v.Item2));
                }
            }
            else
            {
                // On stop, live arrows go back to the origin; the live CoP sample keeps its last
                // value.
                ResetForceVectors(ForceVectorStateEnum.Live);
            }
        }

        /// <summary>
        /// Undefined is accepted as a no-op, and any other unknown value throws.
        /// </summary>
        private void ResetForceVectors(ForceVectorStateEnum state)
        {
            Log.Analysis.Trace($"Resetting force vectors for state: {state}");

            switch (state)
            {
                case ForceVectorStateEnum.A:
                    _endPositionCombinedA.OnNext(new Point3D());
                    _endPositionFrontA.OnNext(new Point3D());
                    _endPositionBackA.OnNext(new Point3D());
                    break;
                case ForceVectorStateEnum.B:
                    _endPositionCombinedB.OnNext(new Point3D());
                    _endPositionFrontB.OnNext(new Point3D());
                    _endPositionBackB.OnNext(new Point3D());
                    break;
                case ForceVectorStateEnum.Live:
                    _endPositionCombinedLive.OnNext(new Point3D());
                    _endPositionFrontLive.OnNext(new Point3D());
                    _endPositionBackLive.OnNext(new Point3D());
                    break;
                case ForceVectorStateEnum.Undefined:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, "Failed to reset force vectors");
            }
        }

        /// <summary>
        /// Dispatches on the number of force streams. One goes to the single path. Two use the dual
        /// path only when the version is the concrete DualForceSensorPlateVersion, otherwise
        /// nothing is updated. Any other count also leaves the properties unchanged.
        /// </summary>
        private void UpdateEndPositionPlayback(TimeSpan timeLinePos, ITakeDataView dataView,
            ForceVectorStateEnum state, ICenterOfPressureView copView)
        {
            switch (dataView.ForceWithLayout.Count)
            {
                case 1:
                    UpdateEndPositionPlaybackSingle(timeLinePos, dataView, state, copView);
                    break;

                case 2:
                    if (dataView.SensorPlateVersion is DualForceSensorPlateVersion dualVersion)
                        UpdateEndPositionPlaybackDual(timeLinePos, dataView, dualVersion, state, copView);
                    break;
            }
        }

        /// <summary>
        /// Any state other than A is treated as B here, so only A and B should reach this method.
        /// </summary>
        private void UpdateEndPositionPlaybackSingle(TimeSpan timeLinePos, ITakeDataView dataView,
            ForceVectorStateEnum state, ICenterOfPressureView copView)
        {
            var endPosCombined = state == ForceVectorStateEnum.A
                ? _endPositionCombinedA
                : _endPositionCombinedB;

            var copSample = state == ForceVectorStateEnum.A
                ? _copSampleA
                : _copSampleB;

            var samples = dataView.ForceWithLayout[0].Data;
            // The index found among the force samples is reused for CopSamples, so CoP samples
            // must line up one-to-one with force samples.
            var sampleIndex = GetSampleIndex(timeLinePos, samples);
            if (sampleIndex < 0)
            {
                Log.Analysis.Warn($"Found no force sample that matched the timeline position: {timeLinePos}");
                return;
            }

            var sample = samples[sampleIndex];
            var copSampleForTime = copView.CopSamples[sampleIndex];

            endPosCombined.OnNext((Point3D)GetNewPositionFromForceSample(sample));
            copSample.OnNext(copSampleForTime);
        }

        /// <summary>
        /// Uses the synchronized view, which holds front and back samples on a shared time base, so
        /// one index selects both feet.
        /// </summary>
        private void UpdateEndPositionPlaybackDual(TimeSpan timeLinePos, ITakeDataView dataView,
            IDualForceSensorPlateVersion dualVersion, ForceVectorStateEnum state, ICenterOfPressureView copView)
        {
            if (dataView.SynchronizedForceView == null)
            {
                Log.Analysis.Error("SynchronizedForceView is null. Can't use data from dual plate forces.");
                return;
            }

            var syncedSamples = dataView.SynchronizedForceView.Samples;

            var sampleIndex = GetSampleIndex(timeLinePos, syncedSamples);

            if (sampleIndex < 0)
            {
                Log.Analysis.Warn($"Found no force sample that matched the timeline position: {timeLinePos}");
                return;
            }

            // Splits the synchronized sample into front and back parts according to the dual plate
            // version.
            var syncedSample = SynchronizedDualForceSample.FromSynchronizedSample(syncedSamples[sampleIndex], dualVersion);
            var copSampleForTime = copView.CopSamples[sampleIndex];

            UpdateEndPositionFromDualForceSample(syncedSample, state, copSampleForTime);
        }

        /// <summary>
        /// Picks A's or B's properties, with anything not A meaning B, then pushes the summed,
        /// front and back arrows and the CoP sample.
        /// </summary>
        private void UpdateEndPositionFromDualForceSample(SynchronizedDualForceSample sample, ForceVectorStateEnum state, CopSample copSample)
        {
            var endPosCombined = state == ForceVectorStateEnum.A
                ? _endPositionCombinedA
                : _endPositionCombinedB;
            var endPosFront = state == ForceVectorStateEnum.A
                ? _endPositionFrontA
                : _endPositionFrontB;
            var endPosBack = state == ForceVectorStateEnum.A
                ? _endPositionBackA
                : _endPositionBackB;
            var copSampleVar = state == ForceVectorStateEnum.A
                ? _copSampleA
                : _copSampleB;

            endPosCombined.OnNext((Point3D)GetNewPositionFromDualForceSample(sample));
            endPosFront.OnNext((Point3D)GetNewPositionFromForceSample(sample.Front));
            endPosBack.OnNext((Point3D)GetNewPositionFromForceSample(sample.Back));
            copSampleVar.OnNext(copSample);
        }

        /// <summary>
        /// Linear scan returning the first sample whose time matches, or -1 for no match or an
        /// empty list; the cost grows with take length on each lookup.
        /// </summary>
        private int GetSampleIndex(TimeSpan timeLinePos, IReadOnlyList<ITimeSample> forceSamples)
        {
            for (var i = 0; i < forceSamples.Count; i++)
            {
                if (TimeIsEqual(timeLinePos, forceSamples[i].Time))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Same scan as the overload above, for synchronized dual-plate samples.
        /// </summary>
        private int GetSampleIndex(TimeSpan timeLinePos, IReadOnlyList<SynchronizedForceSamples> forceSamples)
        {
            for (var i = 0; i < forceSamples.Count; i++)
            {
                if (TimeIsEqual(timeLinePos, forceSamples[i].Time))
                    return i;
            }

            return -1;
        }

        private bool TimeIsEqual(TimeSpan timeLinePos, TimeSpan sampleTime)
        {
            return _impreciseComparerTimeSpan.Compare(timeLinePos, sampleTime) == 0;
        }

        /// <summary>
        /// Maps plate axes to scene axes: force X goes to scene X, vertical Fz to scene Y (up) and
        /// Fy to scene Z, each scaled by NewtonsPerMeter. Example: Fx 100, Fy -50, Fz 700 gives
        /// (0.1, 0.7, -0.05), which becomes (-0.1, 0.7, 0.05) after the sign flip.
        /// </summary>
        private static Vector3D GetNewPositionFromForceSample(ForceSample force)
        {
            return ToGroundReactionForceVector(new Vector3D(
                force.Fx.Newtons / NewtonsPerMeter,
                force.Fz.Newtons / NewtonsPerMeter,
                force.Fy.Newtons / NewtonsPerMeter
            ));
        }

        /// <summary>
        /// Sums front and back per axis before scaling. Example: front Fz 400 N and back Fz 300 N
        /// give Y = 0.7.
        /// </summary>
        private static Vector3D GetNewPositionFromDualForceSample(SynchronizedDualForceSample force)
        {
            return ToGroundReactionForceVector(new Vector3D(
                (force.Front.Fx.Newtons + force.Back.Fx.Newtons) / NewtonsPerMeter,
                (force.Front.Fz.Newtons + force.Back.Fz.Newtons) / NewtonsPerMeter,
                (force.Front.Fy.Newtons + force.Back.Fy.Newtons) / NewtonsPerMeter
            ));
        }

        /// <summary>
        /// Negates the horizontal components and keeps the vertical one.
        /// </summary>
        private static Vector3D ToGroundReactionForceVector(Vector3D vector) => new(-vector.X, vector.Y, -vector.Z);

        /// <summary>
        /// Only the first sample of each live batch is drawn and the rest are ignored; with no CoP
        /// sample in the view, the previous live CoP value stays.
        /// </summary>
        private void UpdateEndPositionLiveSingle(IReadOnlyList<ForceSample> forceSample, ICenterOfPressureView copView)
        {
            var forceSample1 = forceSample[0];
            var copSample = copView.CopSamples.FirstOrDefault();

            _endPositionCombinedLive.OnNext((Point3D)GetNewPositionFromForceSample(forceSample1));

            if (copSample != null)
            {
                _copSampleLive.OnNext(copSample);
            }
        }

        /// <summary>
        /// Same as the single case, but also pushes front and back arrows built from the two halves
        /// of the first synchronized sample.
        /// </summary>
        private void UpdateEndPositionLiveDual(IReadOnlyList<SynchronizedDualForceSample> forceSample, ICenterOfPressureView copView)
        {
            var forceSample1 = forceSample[0];
            var copSample = copView.CopSamples.FirstOrDefault();

            _endPositionCombinedLive.OnNext((Point3D)GetNewPositionFromDualForceSample(forceSample1));
            _endPositionFrontLive.OnNext((Point3D)GetNewPositionFromForceSample(forceSample1.Front));
            _endPositionBackLive.OnNext((Point3D)GetNewPositionFromForceSample(forceSample1.Back));

            if (copSample != null)
            {
                _copSampleLive.OnNext(copSample);
            }
        }

        /// <summary>
        /// Read-only views of the private properties; callers change settings only through the Set
        /// methods.
        /// </summary>
        public IObservableProperty<Point3D> EndPositionCombinedA => _endPositionCombinedA;
        public IObservableProperty<Point3D> EndPositionFrontA => _endPositionFrontA;
        public IObservableProperty<Point3D> EndPositionBackA => _endPositionBackA;
        public IObservableProperty<Point3D> EndPositionCombinedB => _endPositionCombinedB;
        public IObservableProperty<Point3D> EndPositionFrontB => _endPositionFrontB;
        public IObservableProperty<Point3D> EndPositionBackB => _endPositionBackB;
        public IObservableProperty<Point3D> EndPositionCombinedLive => _endPositionCombinedLive;
        public IObservableProperty<Point3D> EndPositionFrontLive => _endPositionFrontLive;
        public IObservableProperty<Point3D> EndPositionBackLive => _endPositionBackLive;
        public IObservableProperty<CopSample> CopSampleA => _copSampleA;
        public IObservableProperty<CopSample> CopSampleB => _copSampleB;
        public IObservableProperty<CopSample> CopSampleLive => _copSampleLive;
        public IObservableProperty<bool> IsEnabled => _isEnabled;
        public IObservableProperty<bool> ShowForceVectors => _showForceVectors;
        /// <summary>
        /// Each setter writes the setting through the settings model first, then updates the
        /// property so subscribers see the new value.
        /// </summary>
        public void SetShowForceVectors(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForceVectors, value);
            _showForceVectors.Value = value;
        }
        public IObservableProperty<bool> ShowForcesPerFoot => _showForcesPerFoot;

        /// <summary>
        /// Availability is not checked here, so the next emission from
        /// HandleForcesBySensorPlateVersion can override this value.
        /// </summary>
        public void SetShowForcesPerFoot(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForcesPerFoot, value);
            _showForcesPerFoot.Value = value;
        }
        public IObservableProperty<bool> IsForcesPerFootAvailable => _isForcesPerFootAvailable;
        public IObservableProperty<bool> ShowForcesCombined => _showForcesCombined;
        /// <summary>
        /// HandleForcesBySensorPlateVersion can also force this back on when per-foot vectors are
        /// off.
        /// </summary>
        public void SetShowForcesCombined(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForcesCombined, value);
            _showForcesCombined.Value = value;
        }
        public IObservableProperty<bool> ShowCoordinateSystem => _showCoordinateSystem;
        public void SetShowCoordinateSystem(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowCoordinateSystem, value);
            _showCoordinateSystem.Value = value;
        }

        public IObservableProperty<Color> VectorCombinedColor => _vectorCombinedColor;
        public void SetVectorCombinedColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorCombinedColor, value);
            _vectorCombinedColor.Value = value;
        }

        public IObservableProperty<Color> VectorFrontColor => _vectorFrontColor;
        public void SetVectorFrontColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorFrontColor, value);
            _vectorFrontColor.Value = value;
        }

        public IObservableProperty<Color> VectorBackColor => _vectorBackColor;
        public void SetVectorBackColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorBackColor, value);
            _vectorBackColor.Value = value;
        }

        public IObservableProperty<ForceVectorArrowSizeEnum> ArrowSize => _arrowSize;
        public void SetForceVectorArrowSize(ForceVectorArrowSizeEnum value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ForceVectorArrowSizeEnum, value);
            _arrowSize.Value = value;
        }
        public IObservableProperty<ForceVectorBehaviorEnum> Behavior => _behavior;
        public void SetBehavior(ForceVectorBehaviorEnum value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.Behavior, value);
            _behavior.Value = value;
        }

        public IObservableProperty<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutA => _sensorPlateVersionWithLayoutA;

        public IObservableProperty<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutB => _sensorPlateVersionWithLayoutB;

        public IObservableProperty<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutLive => _sensorPlateVersionWithLayoutLive;

        /// <summary>
        /// Disposing subscriptions first stops pipelines from pushing into properties as they are
        /// disposed. The finally block marks the object disposed even if one Dispose throws, so a
        /// second call never retries.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            
            try
            {
                _subscriptions.Dispose();
                _liveSub?.Dispose();
                _endPositionCombinedA.Dispose();
                _endPositionFrontA.Dispose();
                _endPositionBackA.Dispose();
                _endPositionCombinedB.Dispose();
                _endPositionFrontB.Dispose();
                _endPositionBackB.Dispose();
                _endPositionCombinedLive.Dispose();
                _endPositionFrontLive.Dispose();
                _endPositionBackLive.Dispose();
                _copSampleA.Dispose();
                _copSampleB.Dispose();
                _copSampleLive.Dispose();
                _showForceVectors.Dispose();
                _showForcesPerFoot.Dispose();
                _isForcesPerFootAvailable.Dispose();
                _showForcesCombined.Dispose();
                _vectorCombinedColor.Dispose();
                _vectorFrontColor.Dispose();
                _vectorBackColor.Dispose();
                _arrowSize.Dispose();
                _behavior.Dispose();
                _sensorPlateVersionWithLayoutA.Dispose();
                _sensorPlateVersionWithLayoutB.Dispose();
                _sensorPlateVersionWithLayoutLive.Dispose();
                _isEnabled.Dispose();
                _showCoordinateSystem.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
