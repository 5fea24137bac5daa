using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Interop;
using static MelraLin.Video.FFMS2.Interop.FFMS2;
using MelraLin.Video.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFMS2
{
    internal static partial class NativeImageFactoryFFMS2
    {
        /// <summary>
        /// Wraps the frame's planes without copying: the image is only valid while the native frame
        /// is, so callers copy it (e.g. into a pooled image) before decoding the next frame.
        /// </summary>
        public static unsafe NativeImage Create(ImageMediaType mediaType, FFMS_Frame* ffmsFrame)
        {
            var planes = 0;
            while (planes < ArrayWrapper_BytePtr4.Length && ffmsFrame->Data[(sbyte)planes] != null)
                planes++;

            var size = CreateSize(mediaType, ffmsFrame);
            return planes switch
            {
                1 => new NativeImage1(mediaType, CreateBuffer(ffmsFrame, 0), ffmsFrame->Linesize[0], size),
                2 => new NativeImage2(mediaType, CreateBuffer(ffmsFrame, 0), CreateBuffer(ffmsFrame, 1),
                    ffmsFrame->Linesize[0], ffmsFrame->Linesize[1], size),
                3 => new NativeImage3(mediaType, CreateBuffer(ffmsFrame, 0), CreateBuffer(ffmsFrame, 1), CreateBuffer(ffmsFrame, 2),
                    ffmsFrame->Linesize[0], ffmsFrame->Linesize[1], ffmsFrame->Linesize[2], size),
                4 => new NativeImage4(mediaType, CreateBuffer(ffmsFrame, 0), CreateBuffer(ffmsFrame, 1), CreateBuffer(ffmsFrame, 2),
                    CreateBuffer(ffmsFrame, 3), ffmsFrame->Linesize[0], ffmsFrame->Linesize[1], ffmsFrame->Linesize[2],
                    ffmsFrame->Linesize[3], size),
                _ => throw new ArgumentOutOfRangeException(nameof(ffmsFrame), planes, "A frame has 1 to 4 planes"),
            };
        }

        #region Helpers

        /// <summary>
        /// The alignment is recovered from the padding of plane 0 against its unpadded line size.
        /// </summary>
        private static unsafe NativeImageSize CreateSize(ImageMediaType mediaType, FFMS_Frame* ffmsFrame)
        {
            var unpadded = libavutil.ImageGetLineSizeMemoized.Invoke(
                ((AVPixelFormat)ffmsFrame->EncodedPixelFormat, ffmsFrame->EncodedWidth, 0));
            var align = FFNativeImageAVFrame.CalculateAlignment(unpadded, ffmsFrame->Linesize[0]);
            return new NativeImageSize(mediaType.Size, mediaType.ImageFormat.PixelFormat, align);
        }

        /// <summary>
        /// Bytes of plane i: its stride times its rows; the chroma planes 1 and 2 have the pixel
        /// format's vertically subsampled row count.
        /// </summary>
        private static unsafe int GetBufferSize(FFMS_Frame* ffmsFrame, int i)
        {
            var descriptor = libavutil.GetPixelFormatDescMemoized((AVPixelFormat)ffmsFrame->EncodedPixelFormat);
            var rows = i is 1 or 2
                ? libavutil.AV_CEIL_RSHIFT(ffmsFrame->EncodedHeight, descriptor.log2_chroma_h)
                : ffmsFrame->EncodedHeight;
            return Math.Abs(ffmsFrame->Linesize[i]) * rows;
        }

        /// <summary>
        /// Wraps plane i of the frame without copying, so the buffer is only valid while the native
        /// frame is alive.
        /// </summary>
        private static unsafe NativeBufferDummy CreateBuffer(FFMS_Frame* ffmsFrame, int i)
        {
            var buffer = ffmsFrame->Data[(sbyte)i];
            // Despite the name, this is the size returned by GetBufferSize for plane i and is
            // passed on as the buffer length.
            var bytesPerRow = GetBufferSize(ffmsFrame, i);

            return new NativeBufferDummy((nint)buffer, (uint)bytesPerRow);
        }

        #endregion
    }
}
