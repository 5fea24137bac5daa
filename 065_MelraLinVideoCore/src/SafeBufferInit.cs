/*
 * Base for SafeBuffers over an already-allocated pointer. The constructor sizes the buffer so
 * reads and writes are bounds-checked.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Core
{
	public abstract class SafeBufferInit : SafeBuffer
	{
		/// <summary>
		/// Passing true marks the handle as owned, so ReleaseHandle runs on dispose or
		/// finalization. Initialize&lt;byte&gt; sets the byte length. Without it, SafeBuffer
		/// accessors throw InvalidOperationException.
		/// </summary>
		protected SafeBufferInit(IntPtr ptr, uint bufferSize) : base(true)
		{
			SetHandle(ptr);
			Initialize<byte>(bufferSize);
		}
	}
}
