/*
 * Exposes a Mat's memory as a NativeBuffer of Total × ElementSize bytes; ReleaseHandle frees
 * nothing, and the Mat stays reachable through the Mat property.
 */
using Emgu.CV;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Video.Filtering.CV;

public sealed class NativeBufferMat : NativeBuffer
{
    public NativeBufferMat(Mat mat) : base(mat.DataPointer, (ulong)(mat.Total * mat.ElementSize), false) =>
        Mat = mat;

    public Mat Mat { get; }

    protected override bool ReleaseHandle() => true;
}
