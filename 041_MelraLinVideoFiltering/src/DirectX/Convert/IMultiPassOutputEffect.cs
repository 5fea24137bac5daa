/*
 * Describes a disposable effect built from an array of passes that are fed one input texture.
 */
using System;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Convert;

public interface IMultiPassOutputEffect : IDisposable
{
    IEffectPass[] Passes { get; }
    void SetInput(IEffectTexture srcTexture);
}
