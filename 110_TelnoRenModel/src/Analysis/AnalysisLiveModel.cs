/*
 * Turns a set of live sources (at most one pressure pad, any number of force plates) into a
 * running live analysis, and tears it down again. Start lets only one run begin at a time by
 * flipping an interlocked flag. StartAnalysis then checks the sources against the active device
 * layout, disposes whatever an earlier run left behind, builds one filtered view per source, picks
 * a stance analyser from the sensor plate version and the mix of sources, and publishes the
 * pressure view and the centre-of-pressure analysis through BehaviorSubjects, so late subscribers
 * get the current value. Stop disposes the per-run objects and clears the flag, and Dispose also
 * releases the subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.Hardware.PressurePad;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisLiveModel : IAnalysisLiveModel
    {
        private readonly ISettingsModel _settingsModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ILicensedProductModel _productModel;
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        private readonly ISensorPlateVersionModel _sensorPlateVersionModel;
        private PressureDataViewLive _filteredPressureData;
        private bool _isDisposed;
        private StanceAnalyzerLive _stanceAnalyser;
        /// <summary>
        /// Pairs each force plate source with its filtered view. StartAnalysis disposes and clears
        /// whatever is in the list before adding views for the new sources, and Stop only disposes
        /// the views.
        /// </summary>
        private readonly List<(AnalysisLiveSourceForcePlate source, ForcePlateDataViewLive forcePlateDataView)> _filteredForceData;

        /// <summary>
        /// Starts as null, so subscribers see null until a pressure pad view is published. It is
        /// reset through NullAndDisposeValue before each run and on Stop.
        /// </summary>
        private readonly BehaviorSubject<PressureDataViewLive> _pressurePressurePadView =
            new BehaviorSubject<PressureDataViewLive>(null);

        private readonly BehaviorSubject<CenterOfPressureAnalysisLive> _centerOfPressureAnalysis =
            new BehaviorSubject<CenterOfPressureAnalysisLive>(default(CenterOfPressureAnalysisLive));

        private readonly BehaviorSubject<bool> _isRunningObs = new BehaviorSubject<bool>(false);
        
        /// <summary>
        /// An int rather than a bool so Interlocked can test and set it in one step: 0 means idle
        /// and 1 means running.
        /// </summary>
        private int _isRunning;
        private DataViews.LiveAnalysisPersonWeightFromForceDataBuffer _livePersonWeightView;

        public AnalysisLiveModel(ISettingsModel settingsModel, IActiveStudentService activeStudentService,
            ISchedulers schedulerProvider, 
            ILicensedProductModel productModel,
            ISensorPlateVersionModel sensorPlateVersionModel, 
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _activeStudentService = activeStudentService ?? 
                                    throw new ArgumentNullException(nameof(activeStudentService));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            _sensorPlateVersionModel = sensorPlateVersionModel ?? throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            _filteredForceData = new List<(AnalysisLiveSourceForcePlate, ForcePlateDataViewLive)>();
        }


        public void Dispose()
        {
            // A second Dispose returns here, so the subjects are never disposed twice.
            if (_isDisposed)
                return;

            try
            {
                _isRunningObs.Dispose();
                _stanceAnalyser?.Dispose();
                _filteredPressureData?.Dispose();

                _centerOfPressureAnalysis.NullAndDisposeValue();
                _centerOfPressureAnalysis.Dispose();

                _pressurePressurePadView.NullAndDisposeValue();
                _pressurePressurePadView.Dispose();

                _livePersonWeightView?.Dispose();
            }
            finally
            {
                // Set in finally so that a throw from one of the disposals above still marks the
                // model as disposed, and a later Dispose does not retry.
                _isDisposed = true;
            }
        }

        public INonBlockingObservable<bool> IsRunning => _isRunningObs.CastToNonBlocking();
        public IObservable<PressureDataViewLive> PressurePadView => _pressurePressurePadView;
        public IObservable<CenterOfPressureAnalysisLive> CenterOfPressureAnalysis => _centerOfPressureAnalysis;

        public void Start(IReadOnlyCollection<IAnalysisLiveSource> sources)
        {
            if (sources == null)
                throw new ArgumentNullException(nameof(sources));

            // Only the caller that moves the flag from 0 to 1 goes on. A Start made while a run is
            // active returns silently, and the new sources are ignored until Stop clears the flag.
            if (Interlocked.CompareExchange(ref _isRunning, 1, 0) != 0)
                return;

            try
            {
                StartAnalysis(sources);
            }
            catch
            {
                // A Start that throws clears the flag again, so a later Start is not skipped and
                // disposes the views this one left behind.
                Interlocked.Exchange(ref _isRunning, 0);
                throw;
            }
        }

        private void StartAnalysis(IReadOnlyCollection<IAnalysisLiveSource> sources)
        {
            // The layout may be null. Validation then checks nothing, and only the dual force path
            // below rejects a null layout.
            var deviceLayout = _activeSensorPlateLayoutModel.ActiveLayout.Latest();

            // Validation runs before anything is torn down or built, so a layout mismatch throws
            // without touching the existing views or subjects.
            ValidateDeviceLayoutAgainstSources(sources, deviceLayout);

            // clean up before starting another analysis
            _centerOfPressureAnalysis.NullAndDisposeValue();
            _pressurePressurePadView.NullAndDisposeValue();

            // The old analyser is disposed but not nulled here, because both branches further down
            // assign a new one.
            _stanceAnalyser?.Dispose();
            _filteredPressureData?.Dispose();
            _filteredPressureData = null;
            _livePersonWeightView?.Dispose();
            _livePersonWeightView = null;

            if (_filteredForceData.Count > 0)
            {
                foreach (var item in _filteredForceData)
                {
                    item.forcePlateDataView?.Dispose();
                }
                _filteredForceData.Clear();
            }

            var sensorPlateVersion = _sensorPlateVersionModel.SensorPlateVersion.Latest();

            // Rejected up front because the SingleOrDefault below would otherwise throw a bare
            // InvalidOperationException for two pads.
            if (sources.OfType<AnalysisLiveSourcePressurePad>().Count() > 1)
                throw new ArgumentException($"Multiple pressurepads are not yet support");

            var filteredPressurePad = sources.OfType<AnalysisLiveSourcePressurePad>()
                .SingleOrDefault();

            var isLeftHanded = _activeStudentService.GetActiveStudentLeftHanded();

            if (filteredPressurePad != null)
            {
                _filteredPressureData = new PressureDataViewLive(
                    filteredPressurePad.Buffer,
                    filteredPressurePad.Identifier,
                    _settingsModel.Hardware.GetOrCreatePressurePadSettings(filteredPressurePad.Identifier),
                    deviceLayout,
                    sensorPlateVersion.PressurePad,
                    _settingsModel.Debug,
                    isLeftHanded);

                // Published only when a pad source exists. Otherwise the subject keeps the value
                // set by the reset above.
                _pressurePressurePadView.OnNext(_filteredPressureData);
            }

            // A lazy query over sources, so each Any, Count and foreach below evaluates it again.
            // The Take(2) further down only narrows this variable.
            var filteredForcePlates = sources.OfType<AnalysisLiveSourceForcePlate>();

            IObservable<IReadOnlyList<SynchronizedForceSamples>> synchronizedForceData = null;

            if (filteredForcePlates.Any())
            {
                foreach (var d in filteredForcePlates)
                {
                    // A view is built for every force plate source, including any beyond the first
                    // two, and all of them go into _filteredForceData.
                    _filteredForceData.Add((d, new ForcePlateDataViewLive(
                                                    d.Buffer,
                                                    _settingsModel.Hardware.GetOrCreateForcePlateSettings(d.Identifier),
                                                    deviceLayout,
                                                    isLeftHanded,
                                                    d.Identifier,
                                                    sensorPlateVersion)));
                }

                // The weight view is fed from the buffers of all force plate sources, because this
                // runs before the list is cut to two.
                var buffers = filteredForcePlates.Select(v => v.Buffer).ToArray();

                _livePersonWeightView = new LiveAnalysisPersonWeightFromForceDataBuffer(buffers);

                // For example, with three force plate sources the warning is logged and only the
                // first two count towards the synchronisation check below. The three views and the
                // weight view stay as built.
                if (filteredForcePlates.Count() > 2)
                {
                    Log.Analysis.Warn($"Too many forceplates for this sensorplate version {sensorPlateVersion}, using first 2 only");
                    filteredForcePlates = filteredForcePlates.Take(2);
                }

                // Synchronised force data exists only with at least two force plates and a
                // DualForceSensorPlateVersion. In every other case it stays null.
                if (filteredForcePlates.Count() >= 2)
                {
                    if (sensorPlateVersion is DualForceSensorPlateVersion dualForceSensorPlate)
                        synchronizedForceData = SynchronizedForcePlatesView.CreateSynchronizedForceData(
                            _filteredForceData, dualForceSensorPlate, deviceLayout);
                }
            }
            
            
            // The pressure-based stance analysis is used when a pad source exists and the version
            // reports at most one force plate. Every other case falls through to force-based
            // analysis.
            if (filteredPressurePad != null && sensorPlateVersion.GetNumForcePlates() <= 1)
            {
                var foo  = new CurrentStancePressureLiveAnalysis(sensorPlateVersion.PressurePad, _filteredPressureData, isLeftHanded);
                _stanceAnalyser = new StanceAnalyzerLive(foo.CurrentStance);
            }
            else
            {
                ICurrentStanceAnalysisLive analysisLive;

                // The dual force path needs both a layout and synchronised data, and throws if
                // either is missing.
                if (sensorPlateVersion is DualForceSensorPlateVersion dualForce)
                {
                    if (deviceLayout == null)
                        throw new ArgumentNullException("activeLayout");

                    // With a dual force version but fewer than two force plate sources there is no
                    // synchronised data, and Start fails here; Start then clears the running flag.
                    if (synchronizedForceData == null)
                        throw new ArgumentNullException(nameof(synchronizedForceData));

                    analysisLive = new CurrentStanceForceAnalysisLive(dualForce,
                        deviceLayout,
                        synchronizedForceData.Select(v => v.LastOrDefault()).WhereNotDefault(),
                        isLeftHanded) as ICurrentStanceAnalysisLive;
                }
                else
                {
                    // Any other version uses the constructor that works from the version, the
                    // product model and the active student rather than from force samples.
                    analysisLive = new CurrentStanceForceAnalysisLive(sensorPlateVersion, _productModel, _activeStudentService);
                }

                _stanceAnalyser = new StanceAnalyzerLive(analysisLive);
            }

            // Holds a single pair when a pad view was built and is empty otherwise.
            var pressureDataViews = filteredPressurePad != null && _filteredPressureData != null 
                ? new[] { (filteredPressurePad, _filteredPressureData), }
                : Enumerable.Empty<(AnalysisLiveSourcePressurePad, PressureDataViewLive)>();

            // The centre-of-pressure analysis is published only when at least one pad or force
            // plate view exists. With neither, the subject keeps its reset value.
            if (pressureDataViews.Any() || _filteredForceData.Any())
            {
                var centerOfPressureAnalysis = new CenterOfPressureAnalysisLive(_activeStudentService, _stanceAnalyser,
                    _productModel,
                    pressureDataViews,
                    _filteredForceData,
                    synchronizedForceData, deviceLayout, sensorPlateVersion);

                _centerOfPressureAnalysis.OnNext(centerOfPressureAnalysis);
            }

            // Raised only after everything has been built, so a throw anywhere above leaves
            // IsRunning at its previous value.
            _isRunningObs.OnNext(true);
        }


        /// <summary>
        /// For each layout entry, exactly one source of the matching kind must fit. A source whose
        /// LayoutDeviceId is default fits any entry. No fit throws "Unable to find". Two or more
        /// fits make SingleOrDefault throw InvalidOperationException, which is rewrapped as "Too
        /// many". For example, two layout force plates and two sources that both have default IDs
        /// give two fits for each entry, so validation fails. A null layout skips every check.
        /// </summary>
        private static void ValidateDeviceLayoutAgainstSources(IReadOnlyCollection<IAnalysisLiveSource> sources,
            DeviceLayoutSetting deviceLayout)
        {
            if (deviceLayout != null)
            {
                foreach (var deviceLayoutForcePlate in deviceLayout.ForcePlates)
                {
                    try
                    {
                        var forcePlateDevice = sources.OfType<AnalysisLiveSourceForcePlate>().SingleOrDefault(v =>
                            !v.Info.LayoutDeviceId.IsDefault() ?
                            v.Info.LayoutDeviceId == deviceLayoutForcePlate.LayoutDeviceId : true);

                        if (forcePlateDevice == null)
                        {
                            throw new LiveAnalysisException(LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem,
                                    "Unable to find device that matches force plate layout device ID")
                                .AddVar(() => deviceLayoutForcePlate.LayoutDeviceId)
                                .AddVar(() => deviceLayoutForcePlate.Name);
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        throw new LiveAnalysisException(e, LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem, "Too many force plate devices with this layout device id")
                            .AddVar(() => deviceLayoutForcePlate.LayoutDeviceId)
                            .AddVar(() => deviceLayoutForcePlate.Name);
                    }
                }

                foreach (var deviceLayoutPressurePad in deviceLayout.PressurePads)
                {
                    try
                    {
                        var pressurepadDevice = sources.OfType<AnalysisLiveSourcePressurePad>().SingleOrDefault(v =>
                            !v.Info.LayoutDeviceId.IsDefault() ?
                            v.Info.LayoutDeviceId == deviceLayoutPressurePad.LayoutDeviceId : true);

                        if (pressurepadDevice == null)
                        {
                            throw new LiveAnalysisException(LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem,
                                    "Unable to find device that matches pressurepad layout device ID")
                                .AddVar(() => deviceLayoutPressurePad.LayoutDeviceId)
                                .AddVar(() => deviceLayoutPressurePad.Name);
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        throw new LiveAnalysisException(e, LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem,
                                "Too many pressure pad devices with this layout device id")
                            .AddVar(() => deviceLayoutPressurePad.LayoutDeviceId)
                            .AddVar(() => deviceLayoutPressurePad.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Callable whether or not a run is active. The weight view is not disposed here. The next
        /// StartAnalysis disposes it.
        /// </summary>
        public void Stop()
        {
            _centerOfPressureAnalysis.NullAndDisposeValue();
            _pressurePressurePadView.NullAndDisposeValue();

            _stanceAnalyser?.Dispose();
            _filteredPressureData?.Dispose();

            foreach (var item in _filteredForceData)
            {
                item.forcePlateDataView?.Dispose();
            }

            // The flag is cleared before false is published, so a subscriber that reacts to false
            // by calling Start is not skipped.
            Interlocked.Exchange(ref _isRunning, 0);

            _isRunningObs.OnNext(false);
        }
    }
}
