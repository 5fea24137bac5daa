/*
 * Pressure pad connectivity built on the generic connectivity base, typed to pressure pad device
 * types, identifiers and streamers. The part shown here is its disposal, which releases the held
 * subscriptions at most once.
 */
using System.Reactive.Disposables;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Reactive;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Services.Logging;
using static MelraLin.MotionCatalyst.DomainModel.Constants.Instance;

namespace MelraLin.Collect.PressurePad
{
    public sealed class DeviceConnectivityPressurePad
        : DeviceConnectivityBase<PressurePadDeviceType, PressurePadIdentifier, IPressurePadStreamer>, IDeviceConnectivityPressurePad
    {
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _subs.Dispose();
            }
            finally
            {
                // Set in finally so that a throw while disposing the subscriptions still marks the
                // object disposed, and a later Dispose call returns early instead of trying again.
                _isDisposed = true;
            }
        }

        private readonly CompositeDisposable _subs;
        private bool _isDisposed;
    }
}
