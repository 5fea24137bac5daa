/*
 * Supplies two NativeBuffer variants: one wraps a pointer it never frees, and one is backed by an
 * UnmanagedMemoryStream and disposes that stream on release, with a factory for assembly-embedded
 * resources.
 */
using MelraLin.MotionCatalyst.DomainModel;
using System.IO;
using System.Reflection;
using MelraLin.Utils;

namespace MelraLin.Video.Core;

public sealed class NativeBufferDummy(nint ptr, uint bufferSize) : NativeBuffer(ptr, bufferSize, false)
{
    protected override bool ReleaseHandle()
    {
        return true;
    }
}

/// <summary>
/// The pointer comes from PositionPointer at construction, so the buffer starts at the stream's
/// current position and spans its full Length.
/// </summary>
public sealed unsafe class NativeBufferUnmanagedMemoryStream(UnmanagedMemoryStream unmanagedMemoryStream)
    : NativeBuffer((nint)unmanagedMemoryStream.PositionPointer, (ulong)unmanagedMemoryStream.Length, true)
{
    private readonly UnmanagedMemoryStream _unmanagedMemoryStream = unmanagedMemoryStream;

    protected override bool ReleaseHandle()
    {
        _unmanagedMemoryStream.Dispose();
        return true;
    }

    /// <summary>
    /// The cast throws InvalidCastException if the resource stream is not an UnmanagedMemoryStream.
    /// </summary>
    public static NativeBuffer FromEmbeddedResource(Assembly ass, string fullResourceName)
    {
        return new NativeBufferUnmanagedMemoryStream((UnmanagedMemoryStream)EmbeddedResourceUtils.GetResourceStream(ass, fullResourceName));
    }
}
