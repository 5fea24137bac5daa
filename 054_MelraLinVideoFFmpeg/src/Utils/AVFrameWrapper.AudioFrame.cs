using System.Runtime.InteropServices;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg.Utils;

public sealed unsafe partial class AVFrameWrapper
{
	/// <summary>
	/// Builds an AVFrame holding a copy of an audio frame: FrameSize samples per channel in the media type's sample
	/// format, rate and channel layout. Samples are read as FFmpeg lays them out for that format: interleaved for a
	/// packed format, one channel after the other for a planar one. The frame owns its buffers (av_frame_get_buffer),
	/// so the source frame may go once this returns; the pts is left to the caller.
	/// </summary>
	public AVFrameWrapper(IAudioFrame srcFrame)
		: this()
	{
		ArgumentNullException.ThrowIfNull(srcFrame);
		try
		{
			var mediaType = srcFrame.MediaType;
			var sampleFormat = mediaType.AudioFormat.GetFFmpegFormat();

			_avFrame->format = (int)sampleFormat;
			_avFrame->sample_rate = mediaType.SampleRate;
			_avFrame->nb_samples = srcFrame.FrameSize;
			FFMpegHelper.ThrowExceptionForErr(
				ffmpeg.av_channel_layout_from_mask(&_avFrame->ch_layout, mediaType.ChannelLayout.GetFFmpegFormat()), "av_channel_layout_from_mask");
			FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_frame_get_buffer(_avFrame, 0), "av_frame_get_buffer");

			var bytesPerSample = ffmpeg.av_get_bytes_per_sample(sampleFormat);
			var planes = ffmpeg.av_sample_fmt_is_planar(sampleFormat) != 0 ? mediaType.NumChannels : 1;
			var planeBytes = srcFrame.FrameSize * bytesPerSample * (mediaType.NumChannels / planes);
			if (srcFrame.Samples.Length < planeBytes * planes)
			{
				throw new ArgumentException($"The frame holds {srcFrame.Samples.Length} bytes of samples, fewer than the {planeBytes * planes} its size and format need.", nameof(srcFrame));
			}

			for (var plane = 0; plane < planes; plane++)
			{
				Marshal.Copy(srcFrame.Samples, plane * planeBytes, (nint)_avFrame->extended_data[plane], planeBytes);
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
