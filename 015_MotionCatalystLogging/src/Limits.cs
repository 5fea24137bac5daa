/*
 * Serializable pair of a long limit value and its last update time.
 */
namespace MotionCatalyst.Logging;

[Serializable]
public struct Limits
{
	public long Limit;
	public DateTime LastUpdate;
}
