/*
 * Pool-size strategy that can release old entries on request.
 */
namespace MelraLin.Video.Core;

public interface IPoolSizeStrategyPurging : IPoolSizeStrategy
{
    void ReleaseOld();
}
