/*
 * Checks that writing a frame without padding keeps every pixel byte of each row and leaves out
 * the alignment bytes. It uses an unmanaged block filled with its own offsets, so each written
 * byte shows where it was read from.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Extensions;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;
using Xunit;

namespace MotionCatalyst.Tests.Video.Common
{
    public sealed class NativeBufferExtensionsTests : IDisposable
    {
        private const int BlockSize = 64;

        private readonly nint _memory = Marshal.AllocHGlobal(BlockSize);

        private readonly string _path = Path.GetTempFileName();

        /// <summary>
        /// Frees the block and deletes the temp file once each test ends.
        /// </summary>
        public void Dispose()
        {
            Marshal.FreeHGlobal(_memory);
            File.Delete(_path);
        }

        [Fact]
        public void A_24_bit_colour_frame_is_written_with_all_pixel_bytes_of_each_row()
        {
            // 10x2 RGB24 with rows aligned to 4 bytes: 30 pixel bytes and 2 padding bytes per row.
            var bytes = Enumerable.Range(0, BlockSize).Select(i => (byte)i).ToArray();
            Marshal.Copy(bytes, 0, _memory, BlockSize);
            var size = new Size(10, 2);
            var mediaType = new ImageMediaType(new ImageFormat(ImagePixelFormatEnum.RGB24, ColorRange.Full, ColorSpace.RGB), size);
            // The 32 matches the aligned row length, so the second row starts at byte 32 and bytes
            // 30, 31, 62 and 63 are the padding that is left out.
            var image = new NativeImage1(mediaType, new NativeBufferDummy(_memory, BlockSize), 32, new NativeImageSize(size, ImagePixelFormatEnum.RGB24));
            using var frame = new VideoFrame(Ref.Own<NativeImage>(image));

            frame.WriteRawFrameWithoutPadding(_path);

            Assert.Equal(bytes[..30].Concat(bytes[32..62]), File.ReadAllBytes(_path));
        }
    }
}
