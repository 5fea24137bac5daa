using System.Collections.Generic;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A frame collector whose ring buffer can be allocated up front and locked, so a driver can be
	/// handed all its buffers at once; while locked the ring buffer is not resized, cleared or released.
	/// </summary>
	public interface IVideoFrameCollectorLockable : IVideoFrameCollectorConstantSize
	{
		void Lock();

		void Unlock();

		/// <summary>
		/// Gives every slot framesize bytes, locks the collector and returns all its buffers.
		/// </summary>
		IList<MediaSample> LockAndPreallocateRingBuffer(uint framesize);
	}
}
