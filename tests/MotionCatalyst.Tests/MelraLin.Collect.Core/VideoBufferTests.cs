/*
 * Tests native frame buffers over one unmanaged 256-byte block that each test allocates and frees.
 * BlockBuffer provides a NativeBufferBase over the block. Its views are checked for address,
 * length, bounds and closing when the buffer is disposed. CountedRef stands in for a shared
 * reference so that a window's release of its parent can be counted. The image tests check that
 * NativeImage1 and NativeImage2 dispose their planes once, compare by plane and line size, and
 * refuse plane indexes outside their count.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core.Video
{
    /// <summary>
    /// Native frame buffers: views into a buffer, windows held through a counted reference, and the
    /// planes an image owns. The memory is a plain unmanaged block, so nothing native is loaded.
    /// </summary>
    public sealed class VideoBufferTests : IDisposable
    {
        private const uint BlockSize = 256;

        /// <summary>
        /// xUnit creates the class anew for each test, so each test gets its own block, which
        /// Dispose frees.
        /// </summary>
        private readonly nint _memory = Marshal.AllocHGlobal((int)BlockSize);

        public void Dispose() => Marshal.FreeHGlobal(_memory);

        /// <summary>A buffer over the test block; releasing its handle leaves the block to the test.</summary>
        private sealed class BlockBuffer : NativeBufferBase
        {
            public BlockBuffer(nint ptr, uint size)
            {
                // The handle covers the block from ptr for size bytes; disposing the buffer closes
                // it, as a later test shows.
                Handle = new MelraLin.Video.Core.DummyHandle(ptr, size);
                Size = size;
            }
        }

        /// <summary>A counted reference that records how often it was released.</summary>
        private sealed class CountedRef(NativeBufferBase value) : IRef<NativeBufferBase>
        {
            public int Releases { get; private set; }
            public NativeBufferBase Value { get; } = value;
            /// <summary>
            /// Release only counts, which leaves the parent open so the test can see it survive.
            /// </summary>
            public void Dispose() => Releases++;
            /// <summary>
            /// Sharing throws, so a test fails if the code under test tries to share this
            /// reference.
            /// </summary>
            public IRef<NativeBufferBase> Share() => throw new NotSupportedException();
            public IRef<NativeBufferBase> TryShare() => throw new NotSupportedException();
            public IRef<Tas> ShareCast<Tas>() where Tas : class, IDisposable => throw new NotSupportedException();
            public IRef<Tas> TryShareCast<Tas>() where Tas : class, IDisposable => throw new NotSupportedException();
        }

        /// <summary>
        /// A GRAY8 full-range media type of the given size.
        /// </summary>
        private static ImageMediaType Gray(int width, int height) =>
            new(new ImageFormat(ImagePixelFormatEnum.GRAY8, ColorRange.Full, ColorSpace.RGB), new Size(width, height));

        private static NativeImageSize GraySize(int width, int height) => new(new Size(width, height), ImagePixelFormatEnum.GRAY8);

        [Theory]
        [InlineData(0, 256)]
        [InlineData(64, 192)]
        [InlineData(256, 0)] // a view at the very end is empty
        public void A_view_runs_from_its_start_to_the_end_of_the_buffer(int offset, ulong expectedLength)
        {
            using var buffer = new BlockBuffer(_memory, BlockSize);

            var byPointer = buffer.GetSubBuffer(_memory + offset);
            var byOffset = buffer.GetSubBufferOffset(offset);

            Assert.Equal(_memory + offset, byPointer.DangerousGetHandle());
            // The length is what lies between the start and the block's end: 256 − 64 = 192, and 0
            // at offset 256.
            Assert.Equal(expectedLength, byPointer.ByteLength);
            Assert.Equal(_memory + offset, byOffset.DangerousGetHandle());
            Assert.Equal(expectedLength, byOffset.ByteLength);
        }

        [Fact]
        public void A_view_outside_the_buffer_is_refused()
        {
            using var buffer = new BlockBuffer(_memory, BlockSize);

            // One byte before the start and one byte past the end are refused; the end itself is
            // allowed.
            Assert.Throws<ArgumentException>(() => buffer.GetSubBuffer(_memory - 1));
            Assert.Throws<ArgumentException>(() => buffer.GetSubBuffer(_memory + (int)BlockSize + 1));
            Assert.Throws<ArgumentException>(() => buffer.GetSubBufferOffset((int)BlockSize + 1));
        }

        [Fact]
        public void Disposing_a_buffer_releases_every_view_it_handed_out()
        {
            var buffer = new BlockBuffer(_memory, BlockSize);
            var first = buffer.GetSubBuffer(_memory + 16);
            var second = buffer.GetSubBufferOffset(32);

            buffer.Dispose();

            Assert.True(first.IsClosed);
            Assert.True(second.IsClosed);
            // The buffer's own handle closes along with both views.
            Assert.True(buffer.Handle.IsClosed);
        }

        [Fact]
        public void A_window_shows_part_of_its_parent_and_gives_the_parent_reference_back_once()
        {
            using var parent = new BlockBuffer(_memory, BlockSize);
            var parentRef = new CountedRef(parent);

            // A 16-byte window starting 32 bytes into the parent.
            var window = new NativeBufferSubOffset(parentRef, 32, 16);

            Assert.Equal(_memory + 32, window.Handle.DangerousGetHandle());
            Assert.Equal(16UL, window.Size);

            window.Dispose();
            // The second Dispose must do nothing.
            window.Dispose();

            Assert.Equal(1, parentRef.Releases);
            Assert.True(window.Handle.IsClosed);
            // The parent stays usable: only the window's view of it was released.
            Assert.False(parent.Handle.IsClosed);
        }

        [Fact]
        public void Disposing_an_image_disposes_each_of_its_planes_once()
        {
            var luma = new NativeBufferDummy(_memory, 128);
            var chroma = new NativeBufferDummy(_memory + 128, 128);
            // Two 128-byte planes over the two halves of the block, each with a line size of 16.
            var image = new NativeImage2(Gray(16, 8), luma, chroma, 16, 16, GraySize(16, 8));

            image.Dispose();
            // A second Dispose does not dispose any plane again.
            image.Dispose();

            Assert.True(image.IsDisposed);
            Assert.True(luma.IsClosed);
            Assert.True(chroma.IsClosed);
        }

        [Fact]
        public void Images_are_equal_when_they_share_planes_and_line_sizes_whatever_their_media_type()
        {
            using var plane = new NativeBufferDummy(_memory, BlockSize);
            // Both buffers cover the same memory; only the buffer object differs.
            using var other = new NativeBufferDummy(_memory, BlockSize);

            var image = new NativeImage1(Gray(16, 16), plane, 16, GraySize(16, 16));
            var sameBuffer = new NativeImage1(Gray(8, 32), plane, 16, GraySize(8, 32));
            var otherStride = new NativeImage1(Gray(16, 16), plane, 32, GraySize(16, 16));
            var otherBuffer = new NativeImage1(Gray(16, 16), other, 16, GraySize(16, 16));

            Assert.True(image.Equals(sameBuffer));
            // The media types differ (16x16 against 8x32), yet the images are equal and have equal
            // hash codes.
            Assert.Equal(image.GetHashCode(), sameBuffer.GetHashCode());
            Assert.False(image.Equals(otherStride));
            // A line size of 32, or another buffer object even over the same address, breaks
            // equality.
            Assert.False(image.Equals(otherBuffer));
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(2)]
        public void A_plane_index_outside_the_image_is_refused(int index)
        {
            using var luma = new NativeBufferDummy(_memory, 128);
            using var chroma = new NativeBufferDummy(_memory + 128, 128);
            var image = new NativeImage2(Gray(16, 8), luma, chroma, 16, 16, GraySize(16, 8));

            // A two-plane image accepts only 0 and 1, and both the buffer lookup and the line-size
            // lookup check this.
            Assert.Throws<ArgumentOutOfRangeException>(() => image.GetBuffer(index));
            Assert.Throws<ArgumentOutOfRangeException>(() => image.GetLineSize(index));
        }
    }
}
