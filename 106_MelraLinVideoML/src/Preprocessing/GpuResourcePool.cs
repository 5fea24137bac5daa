/*
 * Declares barrier modes for DirectML work and a fence abstraction exposing a completed value and
 * completion-event signaling.
 */
using SharpDX.Direct3D12;

namespace MelraLin.Video.ML.Preprocessing;

internal enum DmlBarrierMode
{
    AliasingAndTransition,
    AliasingOnly,
    TransitionOnly,
}

// Abstraction over DirectX fences.
internal interface IDmlBarrierFence
{
    long CompletedValue { get; }
    void SetEventOnCompletion(long value, nint eventHandle);
}
