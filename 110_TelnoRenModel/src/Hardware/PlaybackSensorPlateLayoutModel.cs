/*
 * Tracks the sensor plate version and device layout of the active analysis's data view for the two
 * playback viewports A and B, and republishes each pair through a BehaviorSubject for that
 * viewport. The constructor resolves the lazy playback model and wires one subscription per
 * viewport into a shared DisposableGroup, which Dispose ends before disposing the subjects.
 * Subscribers see null until a data view with both a version and a layout arrives, and then see
 * the latest such pair.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware
{
    public sealed class PlaybackSensorPlateLayoutModel : IPlaybackSensorPlateLayoutModel
    {
        private bool _isDisposed;
        private readonly Lazy<IAnalysisPlaybackModel> _analysisPlaybackModelLazy;
        private readonly ISchedulers _schedulers;

        /// <summary>
        /// Starts with null, so a subscriber to viewport A sees null until the first complete pair
        /// arrives, then the most recent one; the B subject below behaves the same way.
        /// </summary>
        private readonly BehaviorSubject<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayoutA =
            new BehaviorSubject<ISensorPlateVersionWithDeviceLayout>(null);

        private readonly BehaviorSubject<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayoutB =
            new BehaviorSubject<ISensorPlateVersionWithDeviceLayout>(null);

        /// <summary>
        /// Holds both viewport subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        public PlaybackSensorPlateLayoutModel(
            Lazy<IAnalysisPlaybackModel> analysisPlaybackModel,
            ISchedulers schedulers)
        {
            _analysisPlaybackModelLazy = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            // Calling this from the constructor forces _analysisPlaybackModelLazy.Value, so the
            // playback model is created when this object is created, not on first use.
            InitializeSensorPlateForPlayback(ViewPortStateEnum.A);
            InitializeSensorPlateForPlayback(ViewPortStateEnum.B);
        }
        
        void InitializeSensorPlateForPlayback(ViewPortStateEnum state)
        {
            BehaviorSubject<ISensorPlateVersionWithDeviceLayout> sensorPlateVersionWithLayout;
            IObservable<ITakeDataView> observable;
            
            var analysis = _analysisPlaybackModelLazy.Value;
            switch (state)
            {
                case ViewPortStateEnum.A:
                    observable =
                        analysis.ActiveAnalysisA
                            .SelectOpt(v => v.DataView)
                            .WhereHasValue();
                    sensorPlateVersionWithLayout = _sensorPlateVersionWithLayoutA;
                    break;
                case ViewPortStateEnum.B:
                    observable = analysis.ActiveAnalysisB
                        .SelectOpt(v => v.DataView)
                        .WhereHasValue();
                    sensorPlateVersionWithLayout = _sensorPlateVersionWithLayoutB;
                    break;
                // Only A and B are wired. Any other value logs a warning and returns without
                // subscribing, so nothing would feed a subject for it.
                default:
                    Log.Analysis.Warn($"Cannot detect force plate in playback mode with the given state {state}");
                    return;
            }


            // Work moves to the Default scheduler before the subject's OnNext, so new pairs are
            // pushed from that scheduler. Views that lack either a version or a layout are dropped
            // rather than forwarded, so the subject keeps its previous pair instead of going back
            // to null.
            observable
                .ObserveOn(_schedulers.Default)
                .Select(view => (view.SensorPlateVersion, view.DeviceLayout))
                .Where(v => v.DeviceLayout != null && v.SensorPlateVersion != null)
                .Subscribe(s => sensorPlateVersionWithLayout.OnNext(new SensorPlateVersionWithDeviceLayout(s.SensorPlateVersion, s.DeviceLayout)))
                .AddTo(_subscriptions);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The subscriptions that feed the subjects are disposed before the subjects.
                _subscriptions.Dispose();
                _sensorPlateVersionWithLayoutA?.Dispose();
                _sensorPlateVersionWithLayoutB?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The subjects stay private, and callers reach them only through CastToNonBlocking.
        /// </summary>
        public INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutA => _sensorPlateVersionWithLayoutA.CastToNonBlocking();
        public INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutB => _sensorPlateVersionWithLayoutB.CastToNonBlocking();
    }
}
