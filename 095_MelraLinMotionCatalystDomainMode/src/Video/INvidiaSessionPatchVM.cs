/*
 * Disposable toggle for patching the NVIDIA session limit, exposing any patch error text.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public interface INvidiaSessionPatchVM : IDisposable
    {
        string NvidiaPatchError { get; }        
        bool PatchNvidiaSessionLimit { get; set; }
    }
}
