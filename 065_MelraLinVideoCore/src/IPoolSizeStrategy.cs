/*
 * Base pool-size strategy, which reports whether the pool is empty.
 */
namespace MelraLin.Video.Core;

public interface IPoolSizeStrategy
{
    bool IsEmpty();
}
