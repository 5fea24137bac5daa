/*
 * Compute-shader effect pass that exposes its X, Y and Z dispatch counts.
 */
namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffectComputeShaderPass : IEffect, IEffectPassDxShader, IOutput
{
    int DispatchX { get; }

    int DispatchY { get; }

    int DispatchZ { get; }
}
