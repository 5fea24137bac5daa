using MelraLin.Video.Core;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Planes of a native image: one buffer and one line size (stride in bytes) per plane.
    /// </summary>
    public interface INativeImage
    {
        NativeBufferBase[] Buffers { get; }

        int[] LineSizes { get; }

        /// <summary>
        /// Throws when a buffer of the image has already been released.
        /// </summary>
        void AssertBuffersAlive();
    }
}
