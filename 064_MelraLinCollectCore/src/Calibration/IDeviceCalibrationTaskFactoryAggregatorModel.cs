/*
 * Declares a disposable entry point for zero-level calibration across devices. By default forced
 * is false and no cancellation token is used, as in the per-device factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace MelraLin.Collect.Core.Calibration {
    public interface IDeviceCalibrationTaskFactoryAggregatorModel : IDisposable {
        Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(bool forced = false, CancellationToken ct = default);
    }
}
