/*
 * Gives implementers' callers access to a single Akavache IBlobCache.
 */
using Akavache;

namespace MelraLin.MotionCatalyst.DomainModel;

public interface IBlobPersistence
{
	IBlobCache BlobCache { get; }
}
