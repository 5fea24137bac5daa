using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg.Encoder.Profiles
{
	/// <summary>
	/// Encoder profile for screen-cap recording.
	///
	/// GPU encoders (H264_QSV, H264_NVENC) are used when available for lower encode CPU cost.
	/// Software MPEG-4 Part 2 is the fallback.
	/// </summary>
	public static class FFEncoderProfile_ScreenCapture
	{
		public static FFEncoderOptions CreateForCodec(string codecName)
		{
			// Matching is exact and case-sensitive, so "H264_NVENC" is rejected.
			switch (codecName)
			{
				case "h264_nvenc":
					return CreateNvenc();
				case "h264_qsv":
					return CreateQsv();
				case "mpeg4":
					return CreateMpeg4();
				default:
					// Only the three names above are accepted; null or any other name throws with
					// the name attached to the exception data.
					throw new ArgumentException(
						"Unsupported screen capture codec: " + codecName)
						.AddData(codecName, nameof(codecName));
			}
		}

		/// <summary>
		/// Real-time NVENC settings: b=0 with rc=vbr lets cq alone drive quality, and strict_gop
		/// keeps keyframes every 60 frames.
		/// </summary>
		public static FFEncoderOptions CreateNvenc()
		{
			return new FFEncoderOptions("h264_nvenc", null, "pcm_s16le")
			{
				MinimumFrameDimension = FFEncoderProfile_H264_nvenc.MinimumFrameDimension,
				// Override preset to p1 (lowest latency) for real-time capture.
				// cq 28 is slightly lower quality than archival but OK for screen content.
				// bf=0: no B-frames.
				VideoCodecParameters =
				{
					{ "preset", "p1" },
					{ "rc",     "vbr" },
					{ "cq",     "28" },
					{ "g",      "60" },
					{ "bf",     "0" },
					{ "b",      "0" },
					{ "b_ref_mode", "disabled" },
					{ "strict_gop", "1" }
				}
			};
		}

		public static FFEncoderOptions CreateQsv()
		{
			return new FFEncoderOptions("h264_qsv", null, "pcm_s16le")
			{
				MinimumFrameDimension = FFEncoderProfile_H264_qsv.MinimumFrameDimension,
				// Override to profile=main; the main profile does support B-frames,
				// so the encoder is explicitly instructed not to use any.
				VideoCodecParameters = new Dictionary<string, string>
				{
					{ "profile", "main" },
					{ "g", "60" },
					{ "bf", "0" }
				},
				// global_quality=28 is lower quality than archival but acceptable for screen
				// content.
				LoadVideoProfile = codecContextWrapper =>
				{
					unsafe
					{
						// Set on the codec context because no dictionary option is passed for
						// global quality here.
						codecContextWrapper.CodecContext->global_quality = 28;
					}
				}
			};
		}

		/// <summary>
		/// Software fallback identified by codec ID rather than name, so no encoder lookup by
		/// string is involved.
		/// </summary>
		public static FFEncoderOptions CreateMpeg4()
		{
			// Software fallback: MPEG-4 Part 2 encoder with the fast MPEG-4 settings.
			var g_mpeg4Settings = FFEncoderProfile_Mpeg4.Settings_Fast;

			return new FFEncoderOptions(
				AVCodecID.AV_CODEC_ID_MPEG4,
				null,
				AVCodecID.AV_CODEC_ID_PCM_S16LE)
			{
				MinimumFrameDimension = FFEncoderProfile_Mpeg4.MinimumFrameDimension,
				LoadVideoProfile = (codecContextWrapper) =>
				{
					// Captured fast settings are applied when the codec context is loaded, not
					// when the options are built.
					FFEncoderProfile_Mpeg4.LoadVideoProfile(g_mpeg4Settings, codecContextWrapper);
				},
				VideoMaxTimeBase = 65535
			};
		}

		/// <summary>
		/// Maps a FFmpeg codec name to the equivalent FFmpeg CLI video codec argument string
		/// for use in externally executed FFmpeg processes.
		/// Unknown codec names fall back to the MPEG-4 arguments.
		/// </summary>
		public static string GetBrandingCliCodecArgs(string codecName)
		{
			switch (codecName)
			{
				case "h264_nvenc":
					// Keep these values in step with CreateNvenc so external transcodes match
					// in-process capture settings.
					return "-vcodec h264_nvenc " +
						   "-preset p1 -rc vbr -cq 28 -g 60 -bf 0 -b:v 0";
				case "h264_qsv":
					// Mirrors CreateQsv: global_quality 28 stands in for the value set on the
					// codec context, and main profile is not passed here.
					return "-vcodec h264_qsv " +
						   "-global_quality 28 -g 60 -bf 0";
				// Any unrecognised name, including null, lands here rather than throwing, unlike
				// CreateForCodec.
				default: // "mpeg4"
					return "-vcodec mpeg4 " +
						   "-q:v 5 " +
						   "-flags +aic+mv4 " +
						   "-trellis 1 " +
						   "-mbd 2 " +
						   "-cmp 2 -subcmp 2 " +
						   "-g 250";
			}
		}
	}
}
