using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Video.FFmpeg;

// Non-owning wrapper over memory owned by an AVBufferRef (frame-owned)
internal sealed unsafe class NativeBufferAVRef : NativeBuffer
{
    /// <summary>
    /// Holding our own reference keeps the frame's buffer alive after the frame itself is
    /// unreferenced.
    /// </summary>
    private AVBufferRef* _ownRef; // additional strong ref so data memory isn't freed while we use it

    public NativeBufferAVRef(AVBufferRef* avBufferRef, byte* data)
        : base(ownsHandle: true)
    {
        _ownRef = ffmpeg.av_buffer_ref(avBufferRef);
        // The handle is the data pointer, which may lie inside the referenced buffer.
        SetHandle((IntPtr)data);
        Size = _ownRef->size - (ulong)(data - _ownRef->data);
    }

    protected override bool ReleaseHandle()
    {
        // Releasing drops only our reference; FFmpeg frees the memory once the last reference is
        // gone.
        ffmpeg.av_buffer_unref(ref _ownRef);
        return true;
    }
}
