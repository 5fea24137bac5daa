/*
 * Builds a video media type from a decoded AVFrame, taking its pixel format, colour range, colour
 * space, dimensions and sample aspect ratio.
 */
using static FFmpeg.libavutil;
using MelraLin.Utils.Types;
using MelraLin.Collect.Core.Video;

namespace MelraLin.Video.FFmpeg
{
    public class MediaTypeAVFrame : VideoMediaType
    {
        public unsafe MediaTypeAVFrame(AVFrame* avFrame)
            : base(
                new VideoFormat(
                    FFmpegPixelFormatHelper.GetVideoPixelFormat((AVPixelFormat)avFrame->format),
                    avFrame->color_range,
                    avFrame->colorspace
                ),
                false,
                new Size(avFrame->width, avFrame->height),
                ParseAspect(avFrame)
            )
        {
        }

        /// <summary>
        /// A numerator of 0 marks an unknown aspect ratio in FFmpeg, so it yields a default
        /// Rational; a ratio of 16/11 becomes Rational(16, 11).
        /// </summary>
        private static unsafe Rational ParseAspect(AVFrame* avFrame)
        {
            if (avFrame->sample_aspect_ratio.num != 0)
            {
                return new Rational(
                    avFrame->sample_aspect_ratio.num,
                    avFrame->sample_aspect_ratio.den
                );
            }

            return new Rational();
        }
    }
}
