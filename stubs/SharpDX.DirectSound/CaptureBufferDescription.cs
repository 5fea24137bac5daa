// Stand-in for SharpDX.DirectSound: the format and size of a capture buffer to create.
using SharpDX.Multimedia;

namespace SharpDX.DirectSound
{
    public class CaptureBufferDescription
    {
        public WaveFormat Format { get; set; }

        /// <summary>Size of the capture buffer in bytes.</summary>
        public int BufferBytes { get; set; }
    }
}
