/*
 * Wraps another pressure pad device and forwards each member to it. Listener changes go through
 * the Synchronizer's Invoke, and the start, stop, reset, initialize and zero-set commands go
 * through its BeginInvoke. Both calls take the same lock that Dispose takes. Event subscriptions
 * and read-only properties reach the device directly. The device's watchdog kicks come back
 * through Kick and are passed to the last watchdog registered here.
 */
using System;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Utilities.Threads.Synchronizer;

namespace TelnoRen.Collect.PressurePad
{

    public class PressurePadService : IPressurePadDevice, IWatchdog
    {
        private readonly IPressurePadDevice _device;
        private readonly Synchronizer _synchronizer;
        /// <summary>
        /// Makes Invoke, BeginInvoke and Dispose reach the Synchronizer one at a time, so no call
        /// enters it while DisposeHard runs.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Stays null until RegisterWatchdog is called, and until then Kick does nothing.
        /// </summary>
        private IWatchdog _watchDog;

        public PressurePadService(IPressurePadDevice device)
        {
            _synchronizer = new Synchronizer(GetType().Name);
            _device = device;
            if (_device != null)
            {
                // StateChanged and Error subscribers are attached to the device by the event
                // accessors.
                // Watchdog kicks from the device come back through Kick and are forwarded to the
                // watchdog registered here.
                _device.RegisterWatchdog(this);
            }
        }

        ~PressurePadService()
        {
            // Lets DisposeHard run when the object is collected, even if Dispose was never called.
            Dispose();
        }

        public event PressurePadStateHandler StateChanged
        {
            // Handlers are attached to the device itself, so the Synchronizer does not route them.
            // With a null device the subscription is dropped silently.
            add { if (_device != null) _device.StateChanged += value; }
            remove { if (_device != null) _device.StateChanged -= value; }
        }

        public event Action<PressurePadError> Error
        {
            add { if (_device != null) _device.Error += value; }
            remove { if (_device != null) _device.Error -= value; }
        }

        // ReSharper disable once UnusedMember.Global
        public void Kick()
        {
            if (_watchDog != null)
            {
                _watchDog.Kick();
            }
        }

        private void Invoke(Action t)
        {
            lock (_syncRoot)
            {
                _synchronizer.Invoke(t);
            }
        }

        private void BeginInvoke(Action t)
        {
            lock (_syncRoot)
            {
                _synchronizer.BeginInvoke(t);
            }
        }

        public PressurePadDeviceType PressurePadDeviceType
        {
            get { return _device.PressurePadDeviceType; }
        }

        public bool Measuring
        {
            get { return _device.Measuring; }
        }

        public bool IsConnected
        {
            get { return _device.IsConnected; }
        }

        public int[,] CalibrationMatrix()
        {
            return _device.CalibrationMatrix();
        }

        public void RegisterWatchdog(IWatchdog watchdog)
        {
            // A later registration replaces the earlier one, and only the newest watchdog receives
            // kicks.
            _watchDog = watchdog;
        }

        public void AddOutputListener(IPressurePadListener listener)
        {
            // Listener changes use Invoke, while the device commands below use BeginInvoke.
            Invoke(() => _device.AddOutputListener(listener));
        }

        public void RemoveOutputListener(IPressurePadListener listener)
        {
            Invoke(() => _device.RemoveOutputListener(listener));
        }

        public void StartMeasuring()
        {
            BeginInvoke(() => _device.StartMeasuring());
        }

        public void StopMeasuring()
        {
            BeginInvoke(() => _device.StopMeasuring());
        }

        public void ResetDevice()
        {
            BeginInvoke(() => _device.ResetDevice());
        }

        public void Initialize()
        {
            BeginInvoke(() => _device.Initialize());
        }

        public void ZeroSet()
        {
            BeginInvoke(() => _device.ZeroSet());
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                // Holding the lock here keeps any Invoke or BeginInvoke call from overlapping the
                // teardown.
                _synchronizer.DisposeHard();
            }
        }
    }
}
