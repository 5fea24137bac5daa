/*
 * Exposes a single read-only boolean, IsDiskFull, for callers to query.
 */
namespace MotionCatalyst.Logging;

public interface IDiskFullIndicator
{
	bool IsDiskFull { get; }
}
