/*
 * Contract for allocating and freeing FFmpeg AVFrame structures; Free takes a pointer to the frame
 * pointer.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.Filtering;

unsafe interface IAVFrameAllocator
{
    AVFrame* Alloc();
    void Free(AVFrame** frame);
}
