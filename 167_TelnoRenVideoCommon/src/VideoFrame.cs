/*
 * Property holder for a frame's size, pixel format, timestamp and flip flag; subclasses may
 * override the four virtual properties.
 */
using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	public class VideoFrame : IVideoFrame
	{
		public virtual uint Width { get; set; }
		public virtual uint Height { get; set; }
		public virtual VideoPixelFormat PixelFormat { get; set; }
		public virtual TimeSpan TimeStamp { get; set; }
		public bool Flipped { get; set; }

		public override string ToString()
		{
			// Prints only the timestamp; size and format are left out.
			return TimeStamp.ToString();
		}
	}
}
