/*
 * Publishes whether the hardware is licensed, as a non-blocking observable.
 */
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.Core {
    public interface IHardwareWithLicenseState {
        INonBlockingObservable<bool> IsLicensed { get; }
    }
}
