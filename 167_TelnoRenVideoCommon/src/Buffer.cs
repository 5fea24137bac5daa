using System;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A block of unmanaged memory: its address and its size in bytes. A zero pointer means no
	/// memory.
	/// </summary>
	public class Buffer
	{
		public IntPtr BufferPtr { get; set; }
		public uint BufferSize { get; set; }
	}
}
