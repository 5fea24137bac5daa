// Stand-in for SlimDX (SlimDX.DirectSound): the DirectSound device objects. There is no DirectSound here, so neither the
// playback device nor a capture device can be opened; both fail as DirectSound does for a missing driver.
using System;
using System.Threading;
using SlimDX.Multimedia;

namespace SlimDX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1,
    }

    public class DeviceInformation
    {
        public Guid DriverGuid { get; set; }

        public string Description { get; set; }
    }

    public class DirectSound : IDisposable
    {
        public DirectSound()
        {
            throw new InvalidOperationException("DSERR_NODRIVER: no sound driver is available.");
        }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel cooperativeLevel)
        {
        }

        public void Dispose()
        {
        }
    }

    public class DirectSoundCapture : IDisposable
    {
        /// <summary>The capture devices of the system: none.</summary>
        public static System.Collections.Generic.List<DeviceInformation> GetDevices()
        {
            return new System.Collections.Generic.List<DeviceInformation>();
        }

        public DirectSoundCapture(Guid driverGuid)
        {
            throw new InvalidOperationException("DSERR_NODRIVER: no sound driver is available for capture device " + driverGuid + ".");
        }

        public void Dispose()
        {
        }
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format { get; set; }

        public int BufferBytes { get; set; }
    }

    public class NotificationPosition
    {
        public int Offset { get; set; }

        public WaitHandle Event { get; set; }
    }

    /// <summary>
    /// Needs an open DirectSoundCapture, which this stand-in never gives, so none is ever created.
    /// </summary>
    public class CaptureBuffer : IDisposable
    {
        public CaptureBuffer(DirectSoundCapture capture, CaptureBufferDescription description)
        {
            if (capture == null)
                throw new ArgumentNullException(nameof(capture));
            if (description == null)
                throw new ArgumentNullException(nameof(description));
            throw new InvalidOperationException("The capture device is not open.");
        }

        public int CurrentCapturePosition { get; }

        public int CurrentReadPosition { get; }

        public void SetNotificationPositions(NotificationPosition[] positions)
        {
            throw new ObjectDisposedException(nameof(CaptureBuffer));
        }

        public void Start(bool looping)
        {
            throw new ObjectDisposedException(nameof(CaptureBuffer));
        }

        public void Stop()
        {
        }

        public void Read<T>(T[] data, int startIndex, int count, int bufferOffset) where T : struct
        {
            throw new ObjectDisposedException(nameof(CaptureBuffer));
        }

        public void Dispose()
        {
        }
    }
}
