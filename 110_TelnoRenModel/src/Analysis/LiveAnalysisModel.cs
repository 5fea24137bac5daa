/*
 * Builds live analysis from the force plates and pressure pads passed to Start, and publishes the
 * resulting views as analysis entries. Start picks which devices to use: the two known baseball
 * plates for baseball layouts, otherwise the first pad and the first plate. It wraps each raw
 * buffer in a filtered buffer and stacks the stance analyser, pad view, weight view and combined
 * plate view on top of those buffers. An interlocked flag pairs Start with Stop, so only one Start
 * takes effect until Stop or a failed Start clears it, and the running state is also pushed
 * through an observable. Dispose tears down the list, the subject and the views.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Hardware.PressurePad;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.Setup;
using TelnoRen.Model.Hardware;

namespace TelnoRen.Model.Analysis
{
    public class LiveAnalysisModel : ILiveAnalysisModel, IAnalysisEntriesModel, IDisposable
    {
        readonly ISettingsModel _settingsModel;
        readonly IActiveStudentService _activeStudentService;
        readonly ILicensedProductModel _productModel;

        /// <summary>
        /// Holds subscriptions that must end with the model, currently the DisposeMany subscription
        /// made in the constructor.
        /// </summary>
        readonly CompositeDisposable _cd = new CompositeDisposable();
        /// <summary>
        /// Backing list for Entries; each entry is added with CancellationToken.None, so its
        /// lifetime is governed only by removal from this list.
        /// </summary>
        readonly SourceList<AnalysisEntryWithToken> _analysisEntries = new SourceList<AnalysisEntryWithToken>();

        PressureDataBufferFiltered _filteredPressureData;
        bool _isDisposed;
        PressureDataStanceAnalyser _stanceAnalysisPressure;
        LiveAnalysisPersonWeightFromForceDataBuffer _livePersonWeightView;
        /// <summary>
        /// One pair per selected force plate, rebuilt on every Start and shared by the weight view
        /// and the combined plate view.
        /// </summary>
        private readonly List<(ForcePlateInfo plateInfo, ForcePlateDataBufferFiltered plateFiltered)> _filteredForceData;
        /// <summary>
        /// 0 means idle and 1 means running; it is changed only through Interlocked, so two
        /// concurrent Start calls cannot both get past the guard.
        /// </summary>
        int _isRunning;
        /// <summary>
        /// Starts false so subscribers see a value at once; Start pushes true after publishing
        /// entries and Stop pushes false.
        /// </summary>
        readonly BehaviorSubject<bool> _isRunningObs = new BehaviorSubject<bool>(false);
        readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        readonly ISensorPlateVersionModel _sensorPlateVersionModel;
        PressurePadViewLive _pressurePadViewLive;

        public LiveAnalysisModel(ISettingsModel settingsModel,
                                 IActiveStudentService activeStudentService,
                                 ITakeDataFilesService takeDataFilesService,
                                 ISchedulers schedulerProvider,
                                 ILicensedProductModel productModel,
                                 ISensorPlateVersionModel sensorPlateVersionModel,
                                 IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            if (takeDataFilesService == null)
                throw new ArgumentNullException(nameof(takeDataFilesService));

            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));

            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ??
                                            throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            _sensorPlateVersionModel = sensorPlateVersionModel ??
                                       throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            _filteredForceData = new List<(ForcePlateInfo plateInfo, ForcePlateDataBufferFiltered plateFiltered)>();

            // DisposeMany disposes each entry when it leaves the list, so clearing the list in
            // Stop also disposes the entry objects.
            _cd.Add(_analysisEntries.Connect().DisposeMany().Subscribe());
        }

        public IObservableList<AnalysisEntryWithToken> Entries => _analysisEntries;

        public void Dispose()
        {
            // Repeated calls return here; the finally block sets the flag even if one of the
            // disposals throws, so a failed teardown is not retried.
            if (_isDisposed)
                return;

            try
            {
                _isRunningObs.Dispose();
                _analysisEntries.Dispose();
                // Ending _cd also ends the DisposeMany subscription set up in the constructor.
                _cd.Dispose();

                _stanceAnalysisPressure?.Dispose();
                _filteredPressureData?.Dispose();
                _liveMotionPlateDataView?.Dispose();
                _pressurePadViewLive?.Dispose();
                _livePersonWeightView?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Backed by a BehaviorSubject, so a new subscriber immediately receives the current
        /// running state.
        /// </summary>
        public INonBlockingObservable<bool> IsRunning => _isRunningObs.CastToNonBlocking();

        LiveSensorPlateDataView _liveMotionPlateDataView;

        public void Start(
            IEnumerable<(ForcePlateInfo plateInfo, IForcePlateDataBuffer plateData)> forcePlates,
            IEnumerable<(PressurePadInfo padInfoId, PressurePadIdentifier padIdentifer, IPressureDataBuffer bufferData)> pressurePads)
        {
            if (forcePlates == null)
                throw new ArgumentNullException(nameof(forcePlates));

            // The flag is set to 1 only if it was 0; a non-zero previous value means a run is
            // active, and the call returns without touching any views.
            if (Interlocked.CompareExchange(ref _isRunning, 1, 0) != 0)
                return;

            var obs = _settingsModel.Hardware.SensorPlateVersion;
            // TryCreate can yield null, and in that case the generic selection branch below is
            // used.
            var deviceLayoutSetting = DeviceLayoutSettingFactory.TryCreate(obs);

            (PressurePadInfo padInfoId, PressurePadIdentifier padIdentifer, IPressureDataBuffer bufferData)? specificPressurePad = null;
            var usedPlates = new List<(ForcePlateInfo plateInfo, IForcePlateDataBuffer plateData)>();

            // The baseball branch needs more than one plate: with three plates and a baseball
            // layout, the back and front plates are picked by LayoutDeviceId, while a single plate
            // with a baseball layout falls through to the else branch.
            if (forcePlates.Count() > 1 && deviceLayoutSetting != null && (
                    deviceLayoutSetting.DeviceLayoutId == DeviceLayoutSettingFactory.BaseballWithPressureDeviceLayoutId ||
                    deviceLayoutSetting.DeviceLayoutId == DeviceLayoutSettingFactory.BaseballDevicelayoutId))
            {
                // In the case of the baseball, we know exactly which two plates to bring in....this is required because we 
                // have more than 2 plates available.

                specificPressurePad = pressurePads?.FirstOrDefault();
                // FirstOrDefault on a value-tuple sequence returns a default tuple whose plateInfo
                // is null when nothing matches, which the check below detects.
                var backPlate = forcePlates.FirstOrDefault(v => v.plateInfo.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballBackForcePlateId);
                var backPlateInfo = backPlate.plateInfo;
                var backPlateCollectorData = backPlate.plateData;

                var frontPlate = forcePlates.FirstOrDefault(v => v.plateInfo.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballFrontForcePlateId);
                var frontPlateInfo = frontPlate.plateInfo;
                var frontPlateCollectorData = frontPlate.plateData;

                if (backPlateInfo == null || frontPlateInfo == null)
                {
                    // The flag is cleared before throwing so a later Start can try again once the
                    // layout is configured.
                    Interlocked.Exchange(ref _isRunning, 0);
                    throw new LiveAnalysisException(LiveAnalysisFailureEnum.DeviceLayoutNotConfigured);
                }

                // The back plate is added before the front plate, and this order carries into
                // _filteredForceData and the weight view's list.
                usedPlates.Add((backPlateInfo, backPlateCollectorData));
                usedPlates.Add((frontPlateInfo, frontPlateCollectorData));
            }
            else
            {
                // Otherwise, we just take the first pressure stuff and the first motion plate...
                if (pressurePads != null && pressurePads.Any())
                {
                    specificPressurePad = pressurePads.FirstOrDefault();
                }

                // ReSharper disable once PossibleMultipleEnumeration
                if (forcePlates.Any())
                {
                    // ReSharper disable once PossibleMultipleEnumeration
                    usedPlates.Add(forcePlates.FirstOrDefault());
                }
            }

            // Views from an earlier run are disposed before rebuilding, starting with the
            // consumers and ending with the analyser and the filtered buffer they read.
            _liveMotionPlateDataView?.Dispose();
            _liveMotionPlateDataView = null;
            _pressurePadViewLive?.Dispose();
            _pressurePadViewLive = null;
            _stanceAnalysisPressure?.Dispose();
            _stanceAnalysisPressure = null;
            _filteredPressureData?.Dispose();
            _filteredPressureData = null;
            if (_filteredForceData.Count > 0)
            {
                foreach (var plateData in _filteredForceData)
                {
                    plateData.plateFiltered?.Dispose();
                }

                _filteredForceData.Clear();
            }

            // Latest takes the current value of each observable once, so later changes to the
            // version or layout do not reach the views built in this run.
            var sensorPlateVersion = _sensorPlateVersionModel.SensorPlateVersion.Latest();
            var deviceLayoutSetting1 = _activeSensorPlateLayoutModel.ActiveLayout.Latest();

            // The pressure chain is built only when the pad has both an identifier and a buffer;
            // the handedness lambda runs on each call, so changing the active student affects
            // filtering without a restart.
            if (specificPressurePad?.padIdentifer != null && specificPressurePad.Value.bufferData != null)
            {
                _filteredPressureData = new PressureDataBufferFiltered(specificPressurePad.Value.bufferData, _settingsModel.Hardware, _settingsModel.Debug,
                                                                       () => _activeStudentService.ActiveStudent?.IsLeftHanded ?? false,
                                                                       specificPressurePad.Value.padIdentifer);
                // The analyser reads the filtered buffer, and the pad view receives the analyser,
                // the filtered buffer and the raw buffer.
                _stanceAnalysisPressure = new PressureDataStanceAnalyser(sensorPlateVersion.PressurePad, _filteredPressureData);
                _pressurePadViewLive = new PressurePadViewLive(specificPressurePad.Value.padIdentifer, sensorPlateVersion, _settingsModel.Hardware, _stanceAnalysisPressure, _filteredPressureData,
                                                               specificPressurePad.Value.bufferData, deviceLayoutSetting1);
            }

            // Each selected plate gets its own filtered buffer with the same live handedness
            // lookup; the weight view then combines all of them.
            if(usedPlates.Count > 0)
            {
                foreach (var plateData in usedPlates)
                {
                    _filteredForceData.Add((plateData.plateInfo, new ForcePlateDataBufferFiltered(plateData.plateData, () => _activeStudentService.ActiveStudent?.IsLeftHanded ?? false)));
                }

                var list = new List<ForcePlateDataBufferFiltered>(); 

                foreach (var plate in _filteredForceData)
                {
                    list.Add(plate.plateFiltered);
                }
                _livePersonWeightView = new LiveAnalysisPersonWeightFromForceDataBuffer(list);
            }

            LiveSensorPlateDataView liveSensorPlateDataView = null;

            // The combined view is created when at least one plate or a pad was selected. The pad
            // pair is passed only if filtering was set up and the pad info is non-null, otherwise
            // an empty sequence is used, and the stance analyser may be null here.
            if (_filteredForceData.Count > 0 || specificPressurePad != null)
            {
                // ReSharper disable once PossibleMultipleEnumeration
                liveSensorPlateDataView = new LiveSensorPlateDataView(_settingsModel.General, _settingsModel.Hardware, _activeStudentService, _stanceAnalysisPressure, _productModel, _activeStudentService,
                                                                      specificPressurePad == null || _filteredPressureData == null || specificPressurePad.Value.padInfoId == null
                                                                          ? Enumerable.Empty<(PressurePadInfo, PressureDataBufferFiltered)>()
                                                                          : new[] { (specificPressurePad.Value.padInfoId, _filteredPressureData) }, 
                                                                      _filteredForceData, deviceLayoutSetting1, sensorPlateVersion);
                _liveMotionPlateDataView = liveSensorPlateDataView;
            }

            // Edit applies both additions as one change set; the combined entry is added before
            // the pad debug entry.
            _analysisEntries.Edit(l =>
            {
                if (liveSensorPlateDataView != null)
                {
                    var gvm = new AnalysisEntryPressureAndStanceLive(liveSensorPlateDataView, _pressurePadViewLive);
                    l.Add(new AnalysisEntryWithToken(gvm, CancellationToken.None));
                }
                if (_pressurePadViewLive != null)
                {
                    var padDebug = new AnalysisEntryPressureDebugLive(_pressurePadViewLive);
                    l.Add(new AnalysisEntryWithToken(padDebug, CancellationToken.None));
                }
            });

            // Running is signalled only after the entries are published, so subscribers reacting
            // to true can already find them.
            _isRunningObs.OnNext(true);
        }

        public void Stop()
        {
            // Clearing the list removes the entries first, and DisposeMany disposes them before
            // the views they wrap are disposed below.
            _analysisEntries.Clear();
            _liveMotionPlateDataView?.Dispose();
            _pressurePadViewLive?.Dispose();
            _stanceAnalysisPressure?.Dispose();
            _filteredPressureData?.Dispose();

            foreach (var plateData in _filteredForceData)
            {
                plateData.plateFiltered?.Dispose();
            }

            // Clearing the flag lets the next Start rebuild everything; the false value is pushed
            // afterwards.
            Interlocked.Exchange(ref _isRunning, 0);

            _isRunningObs.OnNext(false);
        }
    }
}
