/*
 * Declares a disposable helper that is initialized with a stored zero level or without one, and
 * that measures a zero level asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace MelraLin.Collect.Core.Calibration {
    public interface IZeroSetHelper<TValue> : IDisposable {
        void Initialize(TValue storedZeroLevel);
        void InitializeWithoutInitialZeroLevel();

        Task<ZeroSetResult<TValue>> PerformZeroLevelMeasurementAsync(CancellationToken ct = default);
    }
}
