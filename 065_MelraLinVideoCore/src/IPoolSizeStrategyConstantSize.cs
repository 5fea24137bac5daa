/*
 * Fixed-count pool strategy that can be resized and release old entries.
 */
namespace MelraLin.Video.Core;

public interface IPoolSizeStrategyConstantSize : IPoolSizeStrategyPurging
{
    uint Size { get; }
    void Resize(uint bufferFrames);
}
