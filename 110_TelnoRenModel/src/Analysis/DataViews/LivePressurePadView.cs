/*
 * Publishes live pressure-pad data as observables: filtered and raw frames bridged from two buffer
 * events, the analyser's current stance sample, and a center-of-pressure view built from that
 * stance plus the base stance. Each event bridge attaches its handler when subscribed and detaches
 * it when the subscription ends. Only the center-of-pressure stream is shared and replays its
 * latest value. Dispose can be called more than once.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.DataViews
{
    public sealed class LivePressurePadView : ILivePressurePadView, IDisposable
    {
        private readonly CompositeDisposable _cd = new CompositeDisposable();

        public LivePressurePadView(
            ProgramSettings.Hardware.HardwareSettings hwSettings,
            IPressureDataStanceAnalyser pressureDataStanceAnalyser,
            PressureDataBufferFiltered filteredPressureData,
            IPressureDataBuffer pressureDataBuffer)
        {
            // All four dependencies are checked before any stream is built, so a null argument
            // fails at construction rather than on first subscription.
            if (pressureDataStanceAnalyser == null)
            {
                throw new ArgumentNullException(nameof(pressureDataStanceAnalyser));
            }
            if (filteredPressureData == null)
            {
                throw new ArgumentNullException(nameof(filteredPressureData));
            }
            if (pressureDataBuffer == null)
            {
                throw new ArgumentNullException(nameof(pressureDataBuffer));
            }
            if (null == hwSettings)
            {
                throw new ArgumentNullException(nameof(hwSettings));
            }

            // FromEvent attaches the handler to ProcessedData when subscribed and removes it when
            // the subscription is disposed.
            _filteredFrame =
                Observable.FromEvent<PressureSample>(h => filteredPressureData.ProcessedData += h,
                    h => filteredPressureData.ProcessedData -= h).ToOptional();

            _rawFrame =
                Observable.FromEvent<PressureSample>(h => pressureDataBuffer.LastDataSample += h,
                    h => pressureDataBuffer.LastDataSample -= h).ToOptional();

            _stanceSample =
                pressureDataStanceAnalyser.WhenAnyValue(v => v.CurrentStance)
                    .ToOptional();

            // Maps the base stance to its Stance inside the Optional wrapper, giving the foot
            // outlines that each stance sample is measured against.
            var footPrints =
                pressureDataStanceAnalyser.WhenAnyValue(v => v.CurrentBaseStance)
                    .ToOptional()
                    .SelectOpt(v => v.Stance);

            // CombineLatest emits nothing until both the stance and the footprints have produced a
            // value, then emits again whenever either one changes.
            _centerOfPressure = _stanceSample.CombineLatest(footPrints, (s, b) => new
            {
                s,
                b
            }).Select(v =>
                      {
                          // If either side is missing, None is emitted, so subscribers never see a
                          // view built from only one input.
                          if (!v.s.HasValue || !v.b.HasValue)
                          {
                              return Optional<ICenterOfPressureView>.None;
                          }
                          // The plate version is read on every emission, so a change to
                          // SensorPlateVersion is picked up by the next stance update.
                          var plateVersion =
                              MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersions.GetFromVersionNumber(
                                  hwSettings.SensorPlateVersion);
                          // Replay(1).RefCount shares one upstream subscription, and a late
                          // subscriber gets the last view at once.
                          return CenterOfPressureViewFactory.FromPressurePad(plateVersion, v.b.Value, new[] { v.s.Value });
                      }).Replay(1).RefCount();
        }

        private readonly IObservable<Optional<ICenterOfPressureView>> _centerOfPressure;
        public IObservable<Optional<ICenterOfPressureView>> CenterOfPressure => _centerOfPressure;

        private readonly IObservable<Optional<PressureSample>> _filteredFrame;
        public IObservable<Optional<PressureSample>> FilteredFrame => _filteredFrame;

        private readonly IObservable<Optional<PressureSample>> _rawFrame;
        public IObservable<Optional<PressureSample>> RawFrame => _rawFrame;

        private readonly IObservable<Optional<PressureSampleWithStanceInfo>> _stanceSample;
        public IObservable<Optional<PressureSampleWithStanceInfo>> StanceSample => _stanceSample;

        #region Disposable

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The finally block marks the view disposed even if disposing the composite
                // throws, so a repeat call does nothing.
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion
    }
}
