/*
 * Wraps a Prosilica GigE tFrame so that buffer pointer, buffer size, width and height read and
 * write straight through the stored frame, while pixel format is converted from the frame's own
 * format on every read; timestamp and Flipped stay in the base properties.
 */
using System;
using Prosilica.GigE.PvNet;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Common
{
	public class VideoFramePsGigE : VideoFramePtr
	{
		public tFrame Frame;

		public VideoFramePsGigE()
		{
			// Flipped stays false here, whatever format is assigned to the frame later.
			Frame = new tFrame();
		}

		public VideoFramePsGigE(tFrame frame)
		{
			Frame = frame;
			// Only Bayer8 frames are marked flipped; every other format keeps the default false.
			if (Frame.Format == tImageFormat.ImageFormatBayer8)
			{
				Flipped = true;
			}
		}

		#region IVideoFrame
		public override VideoPixelFormat PixelFormat
		{
			get { return PixelFormatHelper.ToVideoPixelFormat(Frame.Format); }
		}
		#endregion

		#region IVideoFramePtr
		public override IntPtr ImageBuffer
		{
			get { return Frame.ImageBuffer; }
			set { Frame.ImageBuffer = value; }
		}

		public override uint ImageBufferSize
		{
			get { return Frame.ImageBufferSize; }
			set { Frame.ImageBufferSize = value; }
		}

		public override uint Width
		{
			get { return Frame.Width; }
			set { Frame.Width = value; }
		}

		public override uint Height
		{
			get { return Frame.Height; }
			set { Frame.Height = value; }
		}
		#endregion
	}
}
