/*
 * A disposable native buffer with a 64-bit size and equality. It exposes its SafeBuffer, returns
 * sub-buffers for data pointers, and offers an explicit release.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Core
{
	public interface INativeBuffer : IEquatable<INativeBuffer>, ISizeObject<UInt64>, IDisposable
	{
		SafeBuffer Handle { get; }

		SafeBuffer GetSubBuffer(IntPtr dataPtr);

		SafeBuffer GetSubBufferOffset(IntPtr dataPtr);

		void ReleaseBuffer();
	}
}
