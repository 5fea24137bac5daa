using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData.Kernel;
using MelraLin.Collect;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.Setup;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using UnitsNet.Extensions.NumberToAngle;

namespace TelnoRen.Model.Analysis.DataViews {
    /// <summary>
    /// Builds a live center-of-pressure view from at most one pressure pad and the force plates it
    /// is given. The constructor wires Rx pipelines into _cd, and every result passes through
    /// UpdateCopView, which replaces _centerOfPressure and raises DataUpdated.
    /// </summary>
    public sealed class LiveSensorPlateDataView : ILiveSensorPlateDataView, IDisposable {
        private readonly GeneralSettings  _generalSettings;
        readonly IActiveStudentService  _activeStudentService;
        readonly HardwareSettings _hardwareSettings;
        /// <summary>
        /// Serializes UpdateCopView, so replacing the view and raising DataUpdated happen as one
        /// step even when both pipelines emit from different threads.
        /// </summary>
        readonly object _syncRoot = new object();
        /// <summary>
        /// Starts as CenterOfPressureView.Empty, is replaced on each pipeline emission, and is set
        /// to null by Dispose.
        /// </summary>
        private CenterOfPressureView  _centerOfPressure;
        /// <summary>
        /// Owns every subscription made in the constructor; disposing it stops all further updates.
        /// </summary>
        readonly CompositeDisposable _cd = new CompositeDisposable();
        bool _isDisposed;
        /// <summary>
        /// Only created on the non-baseball force-plate path below; otherwise it stays null, which
        /// Dispose tolerates through the null-conditional call.
        /// </summary>
        readonly BaseStanceForceAnalysisLive _baseStanceForceAnalysisLive;
        public DeviceLayoutSetting ActiveLayout { get; }

        /// <summary>
        /// Creates a lefthand normalized view related to signals given
        /// </summary>
        /// <param name="stanceAnalyserPressure">In input is nullable and this is because we work with torbetro type right now and in that case there is no stance analysis avalible on pressure sensor feed</param>
        /// <param name="pressurePads">May be empty</param>
        /// <param name="forcePlates">May be empty</param>
        /// <param name="activeLayout">May not be empty</param>
        public LiveSensorPlateDataView(GeneralSettings generalSettings, HardwareSettings hardwareSettings, IActiveStudentService activeStudentService, 
            IPressureDataStanceAnalyser stanceAnalyserPressure, ILicensedProductModel productModel, IActiveStudentService studentService,
            IEnumerable<(PressurePadInfo pressurePad, PressureDataBufferFiltered buffer)> pressurePads, IEnumerable<(ForcePlateInfo, ForcePlateDataBufferFiltered)> forcePlates, DeviceLayoutSetting activeLayout, 
            ISensorPlateVersion sensorPlateVersion) {
            // These arguments are rejected with ArgumentNullException before anything is
            // subscribed. activeLayout is not checked here; later code reads it with
            // null-conditional access, and the Torbetro path logs and yields nothing when it is
            // null.
            if (hardwareSettings == null) {
                throw new ArgumentNullException(nameof(hardwareSettings));
            }

            if (productModel == null) {
                throw new ArgumentNullException(nameof(productModel));
            }

            if (studentService == null) {
                throw new ArgumentNullException(nameof(studentService));
            }

            if (sensorPlateVersion == null) {
                throw new ArgumentNullException(nameof(sensorPlateVersion));
            }

            ActiveLayout           = activeLayout;
            _generalSettings       = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _hardwareSettings      = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            _activeStudentService  = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _centerOfPressure      = CenterOfPressureView.Empty;

            IObservable<IStanceInfo> baseStance;
            IObservable<IStanceInfo> currentStance;

            // Sensor plate versions 15 and 18 are treated as the baseball setup; this flag decides
            // both the stance source and whether more than one force plate is kept.
            var isBaseballSetup = sensorPlateVersion.Version == 15 || sensorPlateVersion.Version == 18;

            // The pressure analyser supplies stance unless this is the baseball setup. Otherwise
            // force plates must be present. Any other case, for example a baseball setup with only
            // a pressure pad, throws ArgumentException.
            if (stanceAnalyserPressure != null && !isBaseballSetup) {
                baseStance = stanceAnalyserPressure.CurrentBaseStance.Select(v => v.Stance);
                currentStance = stanceAnalyserPressure.CurrentStance.Select(v => v.Stance);
            } else if (forcePlates.Any()) {
                if (isBaseballSetup) {
                    // Return emits one null and completes; CombineLatest keeps that last value, so
                    // every combined result gets a null base stance.
                    baseStance = Observable.Return<IStanceInfo>(null);
                } else {
                    _baseStanceForceAnalysisLive = new BaseStanceForceAnalysisLive(hardwareSettings.SensorPlateVersion, productModel, _activeStudentService);
                    baseStance = _baseStanceForceAnalysisLive.CurrentBaseStance;
                }

                // On the force-plate path there is no separate current-stance stream, so the base
                // stance stream serves as both.
                currentStance = baseStance;
            } else {
                throw new ArgumentException("Need either pressure or force stance analyzer");
            }

            IObservable<PressureSample> pressureSamples;
            // Only the first pad is used. StartWith emits one null sample first, because
            // CombineLatest emits nothing until every source has produced a value, and pressure
            // data would otherwise hold back all force updates.
            if (!pressurePads.IsDefault() && pressurePads.Any()) {
                var pressurePad = pressurePads.First();
                pressureSamples = Observable.FromEvent<PressureSample>(h => pressurePad.buffer.ProcessedData += h,
                        h => pressurePad.buffer.ProcessedData -= h).StartWith(new PressureSample[1]);
                // Looks up the pad's placement in the active layout by matching its identifier; a
                // null layout or no match gives null.
                var pressurePad1 = activeLayout?.PressurePads.FirstOrDefault(f => f.Equals(pressurePad.pressurePad.Identifier));

                // When the sensor plate version has no pressure pad, the property keeps its
                // default value. Without a layout entry, the rect is placed at the origin with the
                // version's pad size.
                if (sensorPlateVersion.PressurePad != null) {
                    PressurePadPhysicalLayoutRect = pressurePad1 != null
                        ? pressurePad1.GetRect(sensorPlateVersion)
                        : new RectWithUnits(new Length2d(Length.Zero, Length.Zero), sensorPlateVersion.PressurePad.Size);
                }
            } else {
                // The single null lets CombineLatest proceed when there is no pressure pad.
                pressureSamples = Observable.Return<PressureSample>(null);
            }

            // Outside the baseball setup, at most one force plate is kept. The warning is logged
            // on every such construction, even with zero or one plate.
            if (sensorPlateVersion.Version != 15 && sensorPlateVersion.Version != 18) {
                forcePlates = forcePlates.Take(1);
                Log.Model.Warn("Only using one forceplate for analysis, as sensorplate setup is not baseball");
            }

            IObservable<(ForcePlateInfo fpInfo, ForcePlateSettings fpSettings, ForceSampleV2List frames)> forceFrames = null;

            // Zero plates, or three or more, produce one default tuple, which the five-argument
            // CreateCopView turns into null, so no view is emitted. Two plates use the front/back
            // pipeline and leave forceFrames null.
            switch (forcePlates.Count()) {
                case 0:
                    forceFrames = Observable.Return<(ForcePlateInfo, ForcePlateSettings, ForceSampleV2List)>(default((ForcePlateInfo, ForcePlateSettings, ForceSampleV2List)));
                    break;

                case 1:
                    var forcePlate = forcePlates.First();

                    var forcePlateDeviceSettings =
                        activeLayout?.ForcePlates.FirstOrDefault(f => f.Equals(forcePlate.Item1.Identifier));

                    // StartWith supplies a null frame list, so the combination can start at once.
                    // CreateCopView returns null for it, and WhereNotNull drops it. Each frame
                    // list is tagged with the plate info and its layout settings.
                    forceFrames = Observable.FromEvent<ForceSampleV2List>(h => forcePlates.First().Item2.DataReceived += h,
                        h => forcePlates.First().Item2.DataReceived -= h).StartWith(new ForceSampleV2List[1]).Select(v => (forcePlate.Item1, forcePlateDeviceSettings, v));
                    break;
                case 2:
                    // Plates are told apart only by their layout device IDs. A plate matching
                    // neither ID is ignored, and if two plates match the same ID, the later one
                    // wins.
                    ForcePlateDataBufferFiltered front = null, back = null;
                    foreach (var (fpInfo, filterBuffer) in forcePlates) {
                        if (fpInfo.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballFrontForcePlateId) {
                            front = filterBuffer;
                        }

                        if (fpInfo.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballBackForcePlateId) {
                            back = filterBuffer;
                        }
                    }

                    if (front == null || back == null) {
                        // Aggregate without a seed throws on an empty sequence, so DefaultIfEmpty
                        // supplies an empty string when no plate has a layout ID. The text joins
                        // each such plate info's string form.
                        var layoutIds = forcePlates.Where(p => p.Item1.LayoutDeviceId != Guid.Empty)
                            .Select(p => p.Item1)
                            .Select(g => g.ToString())
                            .DefaultIfEmpty(string.Empty)
                            .Aggregate((working, next) => working + ", " + next);
                        Log.Analysis.Error($"Could not identify either the front or back plate. Received Layout Device IDs are {layoutIds}");
                    }

                    // A missing plate becomes a single null, so the two-plate combination still
                    // has a value on each side to combine.
                    var frontFrames = (front != null) ? Observable.FromEvent<ForceSampleV2List>(f => front.DataReceived += f, f => front.DataReceived -= f).StartWith(new ForceSampleV2List[1]) : Observable.Return<ForceSampleV2List>(null);
                    var backFrames = (back != null) ? Observable.FromEvent<ForceSampleV2List>(f => back.DataReceived += f, f => back.DataReceived -= f).StartWith(new ForceSampleV2List[1]) : Observable.Return<ForceSampleV2List>(null);
                    // Each side keeps the frame batches received over the last 900 ms, and the
                    // pair is recomputed whenever either window changes.
                    var buffer = TimeSpan.FromMilliseconds(900);
                    _cd.Add(frontFrames
                        .SlidingTimeWindow(buffer)
                        .CombineLatest(backFrames.SlidingTimeWindow(buffer), (f, b) => {
                            if (f == null || b == null) {
                                return null;
                            }

                            // Null entries, such as the StartWith placeholder, are dropped before
                            // the batches are flattened into one frame list per plate.
                            var frontFrameList = f.Where(t => t != null).Select(t => t.Frames).SelectMany(i => i).ToList();
                            var backFrameList = b.Where(t => t != null).Select(t => t.Frames).SelectMany(i => i).ToList();
                            // CreateTotalSampleList needs the longer list first. For example, 30
                            // front and 45 back frames call it with the back list first and
                            // firstIsFront false, so front and back are still assigned correctly.
                            if (frontFrameList.Count < backFrameList.Count) {
                                return CreateTotalSampleList(backFrameList, frontFrameList, false);
                            }
                            return CreateTotalSampleList(frontFrameList, backFrameList, true);
                        }).WhereNotNull().Select(CreateTorbetroAnalysis).WhereNotNull().CombineLatest(baseStance, GetSensorPlateVersion(), CreateCopView)
                        .Subscribe(UpdateCopView));
                    break;
                default:
                    forceFrames = Observable.Return<(ForcePlateInfo, ForcePlateSettings, ForceSampleV2List)>(default((ForcePlateInfo, ForcePlateSettings, ForceSampleV2List)));
                    break;
            }

            // forceFrames is null only in the two-plate case, whose pipeline was already
            // subscribed above.
            if (forceFrames != null) {
                _cd.Add(forceFrames
                    .CombineLatest(pressureSamples, currentStance, baseStance, GetSensorPlateVersion(), CreateCopView)
                    .WhereNotNull()
                    .Subscribe(UpdateCopView));
            }
        }

        /// <summary>
        /// Creates a total list of samples, flipping front and backforceplate if neccesary to ensure correct frame count 
        /// </summary>
        static List<TotalSample> CreateTotalSampleList(IReadOnlyCollection<ForceSampleV2> firstPlate, IReadOnlyCollection<ForceSampleV2> secondPlate, bool firstIsFront) {
            // Pairing is driven by the shorter list, so a longer second list is rejected with
            // ArgumentException.
            if (firstPlate.Count < secondPlate.Count) {
                throw new ArgumentException($"Require number of frames for firstplate to be bigger than the number of frames in secondplate. This is now {firstPlate.Count} and {secondPlate.Count} respectively");
            }
            
            // Each frame of the shorter plate is matched with frames of the longer plate less than
            // 250 ms away, and frames with no match are dropped. Because frames is a deferred
            // query, each Any, Count and Skip scans firstPlate again.
            return secondPlate
                .Select(frame2 => {
                    return new {
                        frame2,
                        frames = firstPlate.Where(a => Math.Abs(a.Time.TotalMilliseconds - frame2.Time.TotalMilliseconds) < 250)
                    };
                }).Where(a => a.frames.Any()).Select(a => {
                    // When the longer plate is the front, the middle match is taken: for example,
                    // 5 matches skip 2 and use the third. When it is the back, the earliest match
                    // in list order is used.
                    return firstIsFront
                        ? new TotalSample(a.frames.Skip(Convert.ToInt32(a.frames.Count() / 2)).First(), a.frame2)
                        : new TotalSample(a.frame2, a.frames.First());
                }).ToList();
        }

        /// <summary>
        /// Pairs one front-plate sample with one back-plate sample close to it in time.
        /// </summary>
        class TotalSample {
            public TotalSample(ForceSampleV2 front, ForceSampleV2 back) {
                Front = front;
                Back = back;
            }

            public ForceSampleV2 Front {
                get;
            }

            public ForceSampleV2 Back {
                get;
            }
        }
        public RectWithUnits PressurePadPhysicalLayoutRect { get; }
        /// <summary>
        /// Returns whatever UpdateCopView last stored, without taking the lock. That is Empty
        /// before the first update and null after Dispose.
        /// </summary>
        public ICenterOfPressureView CenterOfPressure => _centerOfPressure;

        /// <summary>
        /// Returns null when either side has no samples, when either side has fewer than 20
        /// samples, or when there is no active layout. For example, 25 front and 18 back frames log
        /// a warning for the back plate and return null.
        /// </summary>
        List<TorbetroForceAnalysisResult> CreateTorbetroAnalysis(IList<TotalSample> samples) { 
            if (samples.All(b => b.Back == null) || samples.All(f => f.Front == null)) {
                return null;
            }
            var frontFrames = samples.Where(sample => sample.Front != null).Select(sample => sample.Front).ToList();
            var backFrames = samples.Where(sample => sample.Back != null).Select(sample => sample.Back).ToList();
            if (!frontFrames.Any() || !backFrames.Any()) { 
                //when there are no frame frames the XS - recorder (that is used for e.g. the baseball functionality tests) throws an exception, thus we check here for not empty / not null
                return null;
            }

            if (frontFrames.Count < 20) {
                Log.Model.Warn($"Too few force samples from the front plate ({frontFrames.Count}), 20 is required");
            }

            if (backFrames.Count < 20) {
                Log.Model.Warn($"Too few force samples from the back plate ({backFrames.Count}), 20 is required");
            }

            if (frontFrames.Count < 20 || backFrames.Count < 20) {
                return null;
            }
            var res = TorbetroForceAnalysisFactory.Create(frontFrames, backFrames);
            if(ActiveLayout == null) {
                Log.Analysis.Warn("Failed to do Torbetro force analysis because there is no ActiveLayout");
                return null;
            }

            return res;
        }

        /// <summary>
        /// Used by the two-plate pipeline and needs the active layout to place both plates. It
        /// returns null when there is no layout.
        /// </summary>
        CenterOfPressureView CreateCopView(List<TorbetroForceAnalysisResult> analysisResults, IStanceInfo baseStance, ISensorPlateVersion sensorPlateVersion) {
            if (ActiveLayout == null) {
                Log.Analysis.Warn("Failed to do Torbetro force analysis because there is no ActiveLayout");
                return null;
            }
            return CenterOfPressureViewFactory.FromTorbetroForcePlateAnalysis(sensorPlateVersion, analysisResults, Optional<IStanceInfo>.Create(baseStance), ActiveLayout);
        }

        /// <summary>
        /// DataUpdated handlers run while the lock is held and on whichever thread produced the
        /// emission.
        /// </summary>
        void UpdateCopView(CenterOfPressureView copView) {
            lock (_syncRoot) {
                _centerOfPressure = copView;
                DataUpdated?.Invoke(this);
            }
        }
        /// <summary>
        /// Repeated calls do nothing. The finally block marks the instance disposed even if
        /// disposing the stance analysis or the subscriptions throws.
        /// </summary>
        public void Dispose() {
            if (_isDisposed) {
                return;
            }

            try {
                _baseStanceForceAnalysisLive?.Dispose();
                _centerOfPressure = null;
                _cd.Dispose();
            } finally {
                _isDisposed = true;
            }
        }
        /// <summary>
        /// Raised after every replacement of the center-of-pressure view, with this instance as the
        /// argument.
        /// </summary>
        public event Action<ILiveSensorPlateDataView> DataUpdated;

        CenterOfPressureView CreateCopView((ForcePlateInfo fpInfo, ForcePlateSettings fpSettings, ForceSampleV2List frames) fp,
             PressureSample pressure, IStanceInfo currentStance, IStanceInfo baseStance, ISensorPlateVersion sensorPlateVersion) {
            CenterOfPressureView copView = null;

            // A default tuple, from zero or unsupported plate counts, skips the block and returns
            // null. So do a null or empty frame list.
            if (!fp.IsDefault()) {
                if (fp.frames.IsNullOrEmpty()) {
                    return null;
                }

                IStanceInfo[] stanceInfos = null;
                // The current stance is passed as a one-element array only when it is set;
                // otherwise the factory receives null.
                if (!currentStance.IsDefault()) {
                    stanceInfos = new[] { currentStance };
                }

                var fpDevSettings = fp.fpSettings;

                // Without layout settings, the plate is placed at the origin with the version's
                // force plate dimensions.
                RectWithUnits rect = fpDevSettings?.GetRect(sensorPlateVersion) ?? new RectWithUnits(Length2d.Zero, sensorPlateVersion.ForcePlate.Dimensions);

                //Create a Forceplate
                ForcePlateView plate = new ForcePlateView(fp.frames, fp.fpInfo.Identifier, fp.fpSettings?.LayoutDeviceId ?? Guid.Empty, fp.fpSettings?.Name ?? string.Empty, rect, false);
                copView = CenterOfPressureViewFactory.FromMotionPlate(sensorPlateVersion, plate, baseStance, stanceInfos);
            }

            return copView;
        }

        /// <summary>
        /// Emits a rotated sensor plate version once for the current active student and again on
        /// each student change. A null student counts as not left-handed.
        /// </summary>
        private IObservable<ISensorPlateVersion> GetSensorPlateVersion() {
            // The rotation comes from the first configured force plate, or 0 when there is none.
            // It is read once when this method is called, while the plate version and sport are
            // read again on each emission.
            var rotateForcePlateDegreesCcw = 0;

            if (_hardwareSettings.ForcePlates.Any()) {
                rotateForcePlateDegreesCcw = _hardwareSettings.ForcePlates.First().RotateCcw;
            }

            return Observable.FromEvent<IStudentInfo>(h => _activeStudentService.ActiveStudentChanged += h,
                    h => _activeStudentService.ActiveStudentChanged -= h)
                .StartWith(_activeStudentService.ActiveStudent)
                .Select(v => v?.IsLeftHanded ?? false)
                .Select(v => SensorPlateUtils.GetRotatedSensorPlateVersion(_hardwareSettings.SensorPlateVersion,
                    _generalSettings.Sport, v, ((float)rotateForcePlateDegreesCcw).Degrees()));
        }
    }
}
