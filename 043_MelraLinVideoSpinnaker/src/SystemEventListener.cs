/*
 * Forwards Spinnaker camera arrival and removal events to a connectivity service until that
 * service is detached. After Detach, events are dropped. The shared lock means Detach cannot
 * return while a callback is still running against the target.
 */
using SpinnakerNET;

namespace MelraLin.Video.Spinnaker
{
    internal sealed class SystemEventListener : ManagedInterfaceEventHandler

    {
        private HardwareSystemConnectivityServiceVideoSpinnaker? _target;

        private readonly object _targetLock = new object();

        public SystemEventListener(HardwareSystemConnectivityServiceVideoSpinnaker hardwareSystemConnectivityServiceVideoSpinnaker)
        {
            _target = hardwareSystemConnectivityServiceVideoSpinnaker;
        }

        internal bool IsAttached
        {
            get
            {
                lock (_targetLock)
                {
                    return _target != null;
                }
            }           
        }

        /// <summary>
        /// Blocks until any in-progress arrival or removal handler finishes, because those handlers
        /// run while holding the same lock.
        /// </summary>
        internal void Detach()
        {
            lock (_targetLock)
            {
                _target = null;
            }
        }

        protected override void OnDeviceArrival(IManagedCamera serialNumber)
        {
            lock (_targetLock) // Protect against concurrent Detach
            {
                // The parameter named serialNumber carries the camera object itself, which is
                // passed on unchanged.
                _target?.HandleCameraAdded(serialNumber);
            }
        }

        protected override void OnDeviceRemoval(IManagedCamera serialNumber)
        {
            lock (_targetLock) // Protect against concurrent Detach
            {
                _target?.HandleCameraRemoved(serialNumber);
            }
        }
    }
}
