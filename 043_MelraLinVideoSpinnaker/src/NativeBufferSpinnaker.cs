using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Utilities.Ref;
using SpinnakerNET;

namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Exposes the image's native data pointer and buffer size as a NativeBuffer.
    /// </summary>
    internal sealed class NativeBufferSpinnaker : NativeBuffer
    {
        private readonly Ref<IManagedImage> _rawImage;

        public NativeBufferSpinnaker(Ref<IManagedImage> rawImage) : base(rawImage.Value.DataPtr, (ulong)rawImage.Value.GetBufferSize(), true)
        {
            // The Ref is kept so the managed image stays referenced while the buffer points into
            // its memory.
            _rawImage = rawImage;
        }

        /// <summary>
        /// The memory belongs to the managed image; releasing the buffer releases this buffer's
        /// reference to that image.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            _rawImage.Dispose();
            return true;
        }
    }
}
