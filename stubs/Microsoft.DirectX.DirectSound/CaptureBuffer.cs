// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound.dll): a capture buffer and its description.
// A buffer needs an open Capture device, which this stand-in never gives, so none is ever created.
using System;

namespace Microsoft.DirectX.DirectSound
{
    public enum LockFlag
    {
        None = 0,
        FromWriteCursor = 1,
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format { get; set; }

        public int BufferBytes { get; set; }
    }

    public class CaptureBuffer : IDisposable
    {
        /// <summary>
        /// Always throws, unlike DirectSound, which creates the buffer on the given capture device.
        /// </summary>
        public CaptureBuffer(CaptureBufferDescription description, Capture capture)
        {
            if (description == null)
                throw new ArgumentNullException(nameof(description));
            if (capture == null)
                throw new ArgumentNullException(nameof(capture));
            throw new DirectXException("The capture device is not open.");
        }

        public WaveFormat Format { get; }

        public bool Capturing { get; }

        public void GetCurrentPosition(out int currentPlayPosition, out int currentWritePosition)
        {
            throw new ObjectDisposedException(nameof(CaptureBuffer));
        }

        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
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

        public void Dispose()
        {
        }
    }
}
