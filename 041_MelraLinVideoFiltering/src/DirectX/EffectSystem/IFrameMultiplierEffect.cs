using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
/// Effect that outputs multiple frames per input frame (for topfield/bottomfield deinterlacing).
/// Uses a ring buffer architecture where Render() and RenderOutputFrame() are called separately.
/// </summary>
public interface IFrameMultiplierEffect : IEffect
{
    /// <summary>
    /// Number of output frames this effect can produce per input frame.
    /// Returns 1 for standard effects, 2 for frame multiplier effects.
    /// </summary>
    int OutputFrameCount { get; }

    /// <summary>
    /// Configure input and output textures for this effect.
    /// </summary>
    void SetInputOutput(IEffectTexture srcTexture, IEffectTexture dstTexture);

    /// <summary>
    /// Render a specific output frame by index (0 or 1 for multiplier effects).
    /// Called after all effects' Render() calls are complete.
    /// </summary>
    void RenderOutputFrame(int outputIndex, SharpDX.Direct3D11.DeviceContext ctx);

    /// <summary>
    /// Reset the effect's internal frame buffer. Called when timeline position changes.
    /// </summary>
    void ResetFrameBuffer();

    /// <summary>
    /// Update prev/next frame textures for temporal analysis (e.g., YADIF temporal mode).
    /// Called before Render() with the surrounding frames.
    /// prev/next may be null if at start/end of timeline.
    /// </summary>
    void SetTemporalContext(IEffectTexture? prevTexture, IEffectTexture? nextTexture);

    /// <summary>
    /// Set per-frame metadata from the frame extraction thread to avoid races.
    /// Called from the frame extraction thread, not the processing thread.
    /// </summary>
    void SetFrameMetadata(InterlaceOptions options);

    /// <summary>
    /// Returns true when the effect is fully initialized and ready to produce output frames.
    /// Effects with a deferred initialization step (e.g., buffering initial frames) return
    /// false until that step completes, preventing callers from calling RenderOutputFrame()
    /// prematurely.
    /// </summary>
    bool CanOutput { get; }
}
