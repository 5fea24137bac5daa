/*
 * Wraps an existing native pointer as a bounds-checked SafeBuffer. ReleaseHandle only reports
 * success and never frees the memory, so ownership stays with whoever allocated it.
 */
using System;

namespace MelraLin.Video.Core
{
	public sealed class DummyHandle : SafeBufferInit
	{
		public DummyHandle(IntPtr ptr, uint bufferSize)
			: base(ptr, bufferSize)
		{
		}

		protected override bool ReleaseHandle()
		{
			return true;
		}
	}
}
