/*
 * Wraps an existing pointer as a SafeBuffer whose release does nothing, so the memory is never
 * freed here.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public sealed class DummyHandle :  SafeBufferInit
    {
        public DummyHandle(nint ptr, uint bufferSize) : base(ptr, bufferSize)
        {
        }

        protected override bool ReleaseHandle()
        {
            return true;
        }
    }
}
