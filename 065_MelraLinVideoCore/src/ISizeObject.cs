/*
 * Covariant read-only size exposed by sized objects.
 */
namespace MelraLin.Video.Core
{
	public interface ISizeObject<out TSize>
	{
		TSize Size { get; }
	}
}
