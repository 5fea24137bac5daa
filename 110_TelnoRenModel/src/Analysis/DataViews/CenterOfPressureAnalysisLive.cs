using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;

using DynamicData.Kernel;

using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.Model.Analysis.DataViews
{
    /// <summary>
    /// Provides updated center of pressure information
    /// </summary>
    public sealed class CenterOfPressureAnalysisLive : ICenterOfPressureAnalysisLive
    {
        private readonly object _syncRoot = new object(); // For thread synchronization

        private readonly CompositeDisposable _cd = new CompositeDisposable();
        
        /// <summary>
        /// Starts with an empty value so subscribers and the non-blocking Value have something
        /// before the first analysis result arrives.
        /// </summary>
        private readonly BehaviorSubject<Optional<ICenterOfPressureView>> _copView =
            new BehaviorSubject<Optional<ICenterOfPressureView>>(null);

        private bool _isDisposed;

        /// <summary>
        /// Gets the layout settings to use for device specific coordinates
        /// </summary>
        public DeviceLayoutSetting ActiveLayout { get; }

        public CenterOfPressureAnalysisLive(IActiveStudentService activeStudentService, IStanceAnalyserLive stanceAnalyserLive, ILicensedProductModel productModel,
            IEnumerable<(AnalysisLiveSourcePressurePad, PressureDataViewLive)> pressurePads, IEnumerable<(AnalysisLiveSourceForcePlate, ForcePlateDataViewLive)> forcePlates,
            IObservable<IReadOnlyList<SynchronizedForceSamples>> synchronizedForceData, DeviceLayoutSetting activeLayout, ISensorPlateVersion sensorPlateVersion)
        {
            if (activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));
            if (stanceAnalyserLive == null) throw new ArgumentNullException(nameof(stanceAnalyserLive));
            if (productModel == null) throw new ArgumentNullException(nameof(productModel));
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));

            ActiveLayout = activeLayout;

            // Wraps the subject so readers on the UI thread get the last value without blocking.
            CenterOfPressure = _copView.CastToNonBlocking();

            var pressurePad = default((AnalysisLiveSourcePressurePad, PressureDataViewLive));

            IObservable<IPressurePadView> pressurePadObservable; // can be null (allowed null is for backwards compatibility with old test data)
            // Only the first pressure pad is used; the tuple is kept so the legacy pressure path
            // below can tell whether a pad exists by checking Item2.
            if (!pressurePads.IsDefault() && pressurePads.Any())
            {
                if (pressurePads.Count() > 1) Log.Analysis.Warn($"Too many pressurepads, we only support one, using first only");
                pressurePad = pressurePads.First();
                pressurePadObservable = Observable.FromEvent<IPressurePadView>(h => pressurePad.Item2.PressureView += h, h => pressurePad.Item2.PressureView -= h)
                                                  .StartWith(default(IPressurePadView));
            }
            else
            {
                // backwards compatibility for sensor plate versions that don't have a pressure plate
                pressurePadObservable = Observable.Return(default(IPressurePadView));
            }

            var isLeftHandedObservable = ActiveStudentServiceExtensions.GetActiveStudentLeftHanded(activeStudentService);

            // combine the last values from both the force plate and the pressure plate
            if (sensorPlateVersion.ForcePlate != null)
            {
                // Single force plate path: any sensor plate version with a force plate that is not
                // dual force ends here, and the method returns before the dual force or legacy
                // setup.
                if (!(sensorPlateVersion is DualForceSensorPlateVersion))
                {
                    var forcePlate = default((AnalysisLiveSourceForcePlate, ForcePlateDataViewLive));
                    IObservable<IForcePlateView> forcePlateObservable;
                    if (sensorPlateVersion.ForcePlate != null && !forcePlates.Any())
                    {
                        throw new ArgumentException("Missing force plate device");
                    }
                    else
                    {
                        if (forcePlates.Count() > 1)
                        {
                            Log.Analysis.Warn($"Too many forceplates for this sensorplate version {sensorPlateVersion}, using first only");
                            forcePlates = forcePlates.Take(1);
                        }
                        forcePlate = forcePlates.First();
                        // Unsubscribe looks up the first force plate again; this matches the
                        // subscribed handler only while the sequence still yields the same first
                        // element, which Take(1) above keeps.
                        forcePlateObservable = Observable.FromEvent<IForcePlateView>(h => forcePlate.Item2.DataReceived += h, h => forcePlates.First().Item2.DataReceived -= h)
                                                         .StartWith(default(IForcePlateView));
                    }

                    // CombineLatest waits for a value from every source; the StartWith(default) on
                    // both plate streams lets results appear before the other plate has produced
                    // data, so AnalyzeLive must accept a null view.
                    _cd.Add(forcePlateObservable
                           .CombineLatest(pressurePadObservable, stanceAnalyserLive.CurrentStance, stanceAnalyserLive.CurrentBaseStance, isLeftHandedObservable,
                                          (forcePlateView, pressurePadView, currentStanceOpt, baseStanceOpt, isLeftHanded) =>
                                              CenterOfPressureAnalysisForceAndPressure.AnalyzeLive
                                                  (forcePlateView, pressurePadView, currentStanceOpt.ValueOrDefault(), baseStanceOpt.ValueOrDefault(), sensorPlateVersion, isLeftHanded))
                           .WhereNotNull()
                           .Subscribe(UpdateCopView));
                    return;
                }

                // Dual force and Torbetro versions need synchronized data from the plates rather
                // than a single plate view.
                if (!forcePlates.Any()) throw new ArgumentException("Missing force plate devices (need 2)");
                if (synchronizedForceData == null) throw new ArgumentNullException(nameof(synchronizedForceData));

                var baseballSensorPlateVersion = sensorPlateVersion as BaseballSensorPlateVersion;
                if (baseballSensorPlateVersion != null)
                {
                    if (activeLayout == null) throw new ArgumentNullException(nameof(activeLayout), "Failed to do Torbetro force analysis because there is no ActiveLayout");

                    // Torbetro path: samples are flattened and regrouped so each analysis call sees
                    // at most 20 synchronized messages, keeping updates frequent regardless of how
                    // the source batches them.
                    _cd.Add(synchronizedForceData
                           .SelectMany(v => v) // spread out the data in individual messages
                           .Buffer(20) // buffer into group of at most 20 for the timing update to be fast and frequent. Usually this is one message for Dual force plates. For Torbetro old it is 2.
                           .Select(v => TorbetroForceAnalysisFactory.AnalyzeLive(sensorPlateVersion, v.AsList(), activeLayout)).WhereNotNull()
                           .CombineLatest(stanceAnalyserLive.CurrentBaseStance, isLeftHandedObservable,
                                          (torbetroAnalysisResults, baseStanceOpt, isStudentLeftHanded) =>
                                              CenterOfPressureAnalysisTorbetro.Analyze(baseballSensorPlateVersion, torbetroAnalysisResults, baseStanceOpt.ValueOrDefault(), activeLayout, isStudentLeftHanded))
                           .Subscribe(UpdateCopView));
                }
                else
                {
                    if (activeLayout == null) throw new ArgumentNullException(nameof(activeLayout), "Failed to do dual force analysis because there is no active device layout");
                    // Empty batches are dropped so the dual force analysis never runs on a list
                    // without samples.
                    _cd.Add(synchronizedForceData
                           .WhereNotNull()
                           .Where(v => v.Any())
                           .CombineLatest(stanceAnalyserLive.CurrentBaseStance, isLeftHandedObservable,
                                          (dualForceData, stanceInfo, isLeftHanded) => CenterOfPressureAnalysisDualForce.Analyze((DualForceSensorPlateVersion) sensorPlateVersion, dualForceData, stanceInfo.ValueOrDefault(), activeLayout, isLeftHanded))
                           .Subscribe(UpdateCopView));
                }
                return;
            }

            #region legacy pressure data only 

            // Legacy path, reached only when the version has no force plate; it relies on the
            // pressure pad picked above.
            if (pressurePad.Item2 != null)
            {
                // Only stances that have a value are analysed, so nothing is published until the
                // stance analyser produces one.
                _cd.Add(stanceAnalyserLive.CurrentStance.WhereHasValue()
                       .CombineLatest(stanceAnalyserLive.CurrentBaseStance, isLeftHandedObservable,
                                      (pressureStance, baseStance, isLeftHanded) => CenterOfPressureAnalysisPressure.Analyze(sensorPlateVersion, baseStance.ValueOrDefault(), new[] { pressureStance }, pressurePad.Item2.LayoutSettings.GetRectLocal(sensorPlateVersion), isLeftHanded))
                       .WhereNotNull()
                       .Subscribe(UpdateCopView));
                return;
            }

            #endregion

            // No subscription is made here, so CenterOfPressure stays at its initial empty value.
            Log.Model.Warn("The required hardware devices (sensor plates) for the current sensor plate version are not available");
        }

        /// <summary>
        /// Gets a stream of center of pressure analysis results.
        /// This is a non blocking replaying one last value observable,
        /// so you can safely access <see cref="INonBlockingObservable{T}.Value"/> on the UI thread.
        /// </summary>
        public INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }

        public void Dispose()
        {
            // Repeated calls are ignored.
            if (_isDisposed) return;

            try
            {
                // The subscriptions are disposed before the subject; the finally block marks the
                // instance disposed even if either call throws.
                _cd.Dispose();
                lock (_syncRoot)
                {
                    _copView.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Results come from several Rx sources that may run on different threads; the lock
        /// serializes OnNext so subscribers never see concurrent notifications.
        /// </summary>
        private void UpdateCopView(CenterOfPressureView copView)
        {
            lock (_syncRoot)
            {
                if (_copView.IsDisposed) return;
                _copView.OnNext(copView);
            }
        }
    }
}
