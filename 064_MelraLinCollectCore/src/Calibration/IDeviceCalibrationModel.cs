using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Rx;
using ReactiveUI;
using Splat;

namespace MelraLin.Collect.Core.Calibration
{
    /// <summary>
    /// Shared calibration contract. Each platform generation supplies its own model and decides
    /// what calibrating involves.
    /// </summary>
    public interface IDeviceCalibrationModel : IReactiveObject, IEnableLogger
    {
        /// <summary>
        /// This is a very generic definition as we have multiple generations of platforms that have very different requirements for calibration
        /// So each platform should provide its own calibration model and what exactly calibration entails. 
        /// </summary>
        INonBlockingObservable<HardwareDeviceCalibrationState> CalibrationState { get; }

        INonBlockingObservable<bool> CanCalibrate { get; }
        INonBlockingObservable<bool> IsCalibrationOk { get; }

        /// <summary>
        /// Reports success as a bool rather than throwing. skipNotificationEvents lets a caller
        /// suppress the notification events a model would otherwise raise.
        /// </summary>
        Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default);
    }
}
