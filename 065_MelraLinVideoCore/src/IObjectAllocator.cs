/*
 * Allocates a disposable object of the requested size.
 */
using System;

namespace MelraLin.Video.Core
{
	public interface IObjectAllocator<TObject, TSize>
		where TObject : IDisposable
	{
		TObject Alloc(TSize size);
	}
}
