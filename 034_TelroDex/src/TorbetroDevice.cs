// Stand-in for the native Torbetro device layer (TorbetroDevice.dll and its USB driver, not in the
// tree): the managed face the callers use, which finds no platform.
using System;
using System.IO;

namespace TelroDex
{
    public delegate void StatusEventHandler(StatusErrors status);

    /// <summary>
    /// Handlers fill orderArray by reference to set the device order.
    /// </summary>
    public delegate void DeviceSortEventHandler(DeviceList pInfos, ref int[] orderArray);

    /// <summary>
    /// The platforms behind one device layer: enumerates them on <see cref="Start"/>, reports status
    /// and the device order through events and streams their frames through <see cref="OnDataStream"/>.
    /// Without the native layer the enumeration finds no platform: it ends with
    /// <see cref="StatusErrors.NO_DEVICES_CONNECTED"/>, <see cref="Devices"/> stays empty and no frame
    /// is raised.
    /// </summary>
    public class TorbetroDevice : IDisposable
    {
        private bool _started;
        private bool _isDisposed;

        /// <summary>
        /// Folder the device layer writes its own log into; created when missing.
        /// </summary>
        public static void SetDeviceLogDirectory(string logDirectory)
        {
            if (!string.IsNullOrEmpty(logDirectory))
                Directory.CreateDirectory(logDirectory);
        }

        /// <summary>
        /// Whether the device layer zeroes the platforms by itself when the stream starts.
        /// </summary>
        public bool AutoZeroing { get; set; }

        public event StatusEventHandler OnStatus;
        public event DeviceSortEventHandler OnDeviceSort;
        public event DataEventHandler OnDataStream;

        /// <summary>
        /// The platforms found by the last enumeration.
        /// </summary>
        public DeviceList Devices { get; private set; } = new DeviceList(Array.Empty<DeviceInfo>());

        /// <summary>
        /// Starts the device layer and enumerates the platforms; the enumeration ends with a status event.
        /// </summary>
        public void Start()
        {
            ThrowIfDisposed();
            _started = true;
            Enumerate();
        }

        public void Stop()
        {
            _started = false;
        }

        /// <summary>
        /// Enumerates the platforms again, e.g. after a USB change.
        /// </summary>
        public void RedetectConnectedDevices()
        {
            ThrowIfDisposed();
            if (_started)
                Enumerate();
        }

        /// <summary>
        /// Frames would follow through <see cref="OnDataStream"/>; with no platform there are none.
        /// </summary>
        public void StartDataStream(DataStreamControl control)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            ThrowIfDisposed();
        }

        public void StopDataStream()
        {
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            Stop();
            _isDisposed = true;
        }

        private void Enumerate()
        {
            // No native layer: no platform answers, so there is no order to sort.
            Devices = new DeviceList(Array.Empty<DeviceInfo>());
            OnStatus?.Invoke(StatusErrors.NO_DEVICES_CONNECTED);
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(TorbetroDevice));
        }
    }
}
