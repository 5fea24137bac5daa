/*
 * SafeBuffer base that takes a raw pointer and sets its byte length during construction.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.MotionCatalyst.DomainModel.Video;

public abstract class SafeBufferInit : SafeBuffer
{
    protected SafeBufferInit(nint ptr, uint bufferSize) : base(true)
    {
        SetHandle(ptr);
        // SafeBuffer reads and writes throw until Initialize has run.
        this.Initialize<byte>(bufferSize);
    }
}
