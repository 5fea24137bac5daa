/*
 * Connects force plates through the shared generic device-connectivity base and, on disposal,
 * releases the subscriptions it holds in one composite.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Services.Logging;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace MelraLin.Collect.ForcePlate
{
    public sealed class DeviceConnectivityForcePlate :
        DeviceConnectivityBase<ForcePlateDeviceType, ForcePlateIdentifier, IForcePlateStreamer>,
        IDeviceConnectivityForcePlate
    {
        private readonly CompositeDisposable _subs;
        private bool _isDisposed;

        /// <summary>
        /// Disposal runs once: the flag is set in the finally block, so even if disposing the
        /// subscriptions throws, a later call returns at once.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _subs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
