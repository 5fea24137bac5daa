using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;

namespace MelraLin.Video.FFmpeg.Utils;

public sealed unsafe partial class AVFrameWrapper
{
	/// <summary>
	/// Describes a video frame in the new AVFrame without copying its pixels: size, pixel format,
	/// colour range and space, pixel aspect, and the planes' data pointers and line sizes
	/// (FillDataAndLineSizes: a flipped image gets negative strides, swapUv swaps the chroma planes;
	/// a D3D11 texture is passed as its single buffer). With a time base the frame's start time
	/// becomes its pts. The Ref&lt;IVideoFrame&gt; constructor adds the buffer references that keep
	/// the planes alive while FFmpeg holds the frame.
	/// </summary>
	public AVFrameWrapper(IVideoFrame srcFrame, AVRational? timeBase = null, bool swapUv = false)
		: this()
	{
		ArgumentNullException.ThrowIfNull(srcFrame);
		try
		{
			var mediaType = ((IMediaFrame<ImageMediaType>)srcFrame).MediaType;
			var image = srcFrame.Image;

			_avFrame->width = mediaType.Size.Width;
			_avFrame->height = mediaType.Size.Height;
			_avFrame->format = (int)mediaType.ImageFormat.PixelFormat.GetFFmpegFormat();
			_avFrame->color_range = (AVColorRange)mediaType.ImageFormat.ColorRange;
			_avFrame->colorspace = (AVColorSpace)mediaType.ImageFormat.ColorSpace;
			_avFrame->sample_aspect_ratio = new AVRational { num = mediaType.PixelAR.Numerator, den = mediaType.PixelAR.Denominator };

			Span<nint> data = stackalloc nint[8];
			Span<int> lineSize = stackalloc int[8];
			if (mediaType.ImageFormat.PixelFormat.IsD3DTexture())
			{
				data[0] = (nint)image[0]!;
			}
			else
			{
				FillDataAndLineSizes(image, mediaType, ref data, ref lineSize, swapUv);
			}

			for (var i = 0; i < data.Length; i++)
			{
				_avFrame->data[(uint)i] = (byte*)data[i];
				_avFrame->linesize[(uint)i] = lineSize[i];
			}

			TimeBase = timeBase;
			if (timeBase is { } frameTimeBase)
			{
				_avFrame->pts = TimeToPts(srcFrame.MediaTimeStart, frameTimeBase);
			}
		}
		catch
		{
			// Dispose is never reached when a constructor throws, so the frame is released here.
			Dispose();
			throw;
		}
	}
}
