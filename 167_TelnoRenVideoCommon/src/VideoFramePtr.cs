/*
 * Adds a raw image buffer pointer and its byte size to the frame properties.
 */
using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	public class VideoFramePtr : VideoFrame, IVideoFramePtr
	{
		public virtual uint ImageBufferSize { get; set; }
		public virtual IntPtr ImageBuffer { get; set; }
	}
}
