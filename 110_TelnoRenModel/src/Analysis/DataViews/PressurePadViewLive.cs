/*
 * Turns one pressure pad's live data sources into observable streams: filtered frames, raw frames,
 * stance samples and a center of pressure derived from them. The constructor validates its inputs,
 * resolves the pad version and its physical placement, and builds every stream lazily, so no event
 * handler is attached until something subscribes. The center of pressure joins the latest stance
 * sample with the latest base stance and is shared among all its subscribers.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.DataViews
{
    /// <summary>
    /// Exposes a pad's identity, version, physical rectangle and live streams; Dispose only
    /// disposes an internal CompositeDisposable.
    /// </summary>
    public sealed class PressurePadViewLive : IPressurePadViewLive, IDisposable
    {
        private readonly IObservable<Optional<ICenterOfPressureView>> _centerOfPressure;
        private readonly IObservable<Optional<PressureSample>> _filteredFrame;
        private readonly IObservable<Optional<PressureSample>> _rawFrame;
        private readonly IObservable<Optional<PressureSampleWithStanceInfo>> _stanceSample;
        private bool _isDisposed;
        private readonly CompositeDisposable _cd = new CompositeDisposable();

        public PressurePadViewLive(PressurePadIdentifier deviceIdentifier,
            ISensorPlateVersion sensorPlateVersion,
            HardwareSettings hwSettings,
            IPressureDataStanceAnalyser pressureDataStanceAnalyser,
            PressureDataBufferFiltered filteredPressureData,
            IPressureDataBuffer pressureDataBuffer,
            DeviceLayoutSetting activeLayout)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException("sensorPlateVersion");
            if (hwSettings == null) throw new ArgumentNullException("hwSettings");
            if (pressureDataStanceAnalyser == null) throw new ArgumentNullException("pressureDataStanceAnalyser");
            if (filteredPressureData == null) throw new ArgumentNullException("filteredPressureData");
            if (pressureDataBuffer == null) throw new ArgumentNullException("pressureDataBuffer");

            DeviceIdentifier = deviceIdentifier ?? throw new ArgumentNullException("deviceIdentifier");
            // A sensor plate version without a pressure pad fails here, so DeviceVersion is never
            // null.
            DeviceVersion = sensorPlateVersion.PressurePad ??
                            throw new ArgumentException("Given sensorplate version does not have a pressurepad")
                                .AddVar(() => sensorPlateVersion);

            // Null when there is no active layout or no pad setting in it matches this identifier.
            PressurePadSettings pressurePadLayout = activeLayout?.PressurePads.FirstOrDefault(f => f.Equals(DeviceIdentifier));

            // Without a matching layout entry, the pad is placed at the origin with the pad
            // version's own size.
            PhysicalLayoutRect = pressurePadLayout?.GetRect(sensorPlateVersion) ??
                                 new RectWithUnits(UnitsNet.Length2d.Zero, sensorPlateVersion.PressurePad.Size);

            // FromEvent attaches a handler to the buffer's event on each subscription and detaches
            // it when that subscription ends.
            _filteredFrame =
                Observable.FromEvent<PressureSample>(
                    h => filteredPressureData.ProcessedData += h,
                    h => filteredPressureData.ProcessedData -= h).ToOptional();

            _rawFrame =
                Observable.FromEvent<PressureSample>(
                    h => pressureDataBuffer.LastDataSample += h,
                    h => pressureDataBuffer.LastDataSample -= h).ToOptional();

            _stanceSample =
                pressureDataStanceAnalyser.CurrentStance.ToOptional();

            var baseStance = pressureDataStanceAnalyser.CurrentBaseStance.ToOptional().SelectOpt(v => v.Stance);

            // CombineLatest emits nothing until both the stance and the base stance have produced
            // a value, then emits again on every new value of either.
            _centerOfPressure = _stanceSample
                .CombineLatest(baseStance, (s, b) => new {s, b})
                .Select(v =>
                {
                    // A missing stance or base stance yields None rather than a partial center of
                    // pressure.
                    if (!v.s.HasValue || !v.b.HasValue)
                    {
                        return Optional.None<ICenterOfPressureView>();
                    }

                    var sensorPlate = sensorPlateVersion;
                    var baseStanceInfo = v.b.Value;

                    var sample = v.s.Value;

                    // The center of pressure is computed from just the newest stance sample,
                    // wrapped in a one-element array.
                    return (ICenterOfPressureView)CenterOfPressureViewFactory.FromPressurePad(sensorPlate, baseStanceInfo, new[] {sample});
                }).Replay(1).RefCount();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (_isDisposed) return;

            try
            {
                _cd.Dispose();
            }
            finally
            {
                // Set in finally so a throwing dispose is still not attempted a second time.
                _isDisposed = true;
            }
        }

        #endregion

        public PressurePadIdentifier DeviceIdentifier { get; }
        public PressurePadVersion DeviceVersion { get; }
        public RectWithUnits PhysicalLayoutRect { get; }
        public IObservable<Optional<ICenterOfPressureView>> CenterOfPressure => _centerOfPressure;
        public IObservable<Optional<PressureSample>> FilteredFrame => _filteredFrame;
        public IObservable<Optional<PressureSample>> RawFrame => _rawFrame;
        public IObservable<Optional<PressureSampleWithStanceInfo>> StanceSample => _stanceSample;
    }
}
