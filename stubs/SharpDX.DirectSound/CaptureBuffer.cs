// Stand-in for SharpDX.DirectSound: a capture buffer of a DirectSound capture device. Nothing is recorded: the
// positions stay at 0 and a read gives silence.
using System;

namespace SharpDX.DirectSound
{
    public class CaptureBuffer : IDisposable
    {
        private readonly int _bufferBytes;

        public CaptureBuffer(DirectSoundCapture capture, CaptureBufferDescription description)
        {
            ArgumentNullException.ThrowIfNull(capture);
            ArgumentNullException.ThrowIfNull(description);
            _bufferBytes = description.BufferBytes;
        }

        public bool Capturing { get; private set; }

        public int CurrentCapturePosition => 0;

        public int CurrentRealPosition => 0;

        public void Start(bool looping)
        {
            Capturing = true;
        }

        public void Stop()
        {
            Capturing = false;
        }

        /// <summary>Copies count samples from bufferOffset into data at startIndex: silence.</summary>
        public void Read(short[] data, int startIndex, int count, int bufferOffset, LockFlags flags)
        {
            ArgumentNullException.ThrowIfNull(data);
            if (bufferOffset < 0 || bufferOffset + count * sizeof(short) > _bufferBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferOffset));
            }

            Array.Clear(data, startIndex, count);
        }

        public void Dispose()
        {
            Capturing = false;
        }
    }
}
