using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using Xunit;

namespace MotionCatalyst.Tests.Video.Common
{
    /// <summary>
    /// The image pool behind the copying capture buffers: an image whose last reference is released
    /// goes back to the pool instead of being freed, and is handed out again only for a request it
    /// fits.
    /// </summary>
    public sealed class NativeImagePoolTests : IDisposable
    {
        private const uint BlockSize = 1024;

        private readonly nint _memory = Marshal.AllocHGlobal((int)BlockSize);

        public void Dispose() => Marshal.FreeHGlobal(_memory);

        /// <summary>Makes gray images over the test block and counts them; any definition fits an image of the same size.</summary>
        private sealed class BlockAllocator(nint memory) : INativeImageAllocator
        {
            public int Allocated { get; private set; }

            public NativeImage Alloc(NativeImageDef def)
            {
                Allocated++;
                return new NativeImage1(def.MediaType, new NativeBufferDummy(memory, BlockSize), def.Size.Size.Width, def.Size);
            }

            public bool CanReuse(NativeImageDef a, NativeImageDef b) => a.Size == b.Size;

            public void CopyImage(NativeImage srcImage, NativeImage dst) => throw new NotSupportedException();
        }

        private static NativeImageDef Def(int width, int height, ColorRange range = ColorRange.Full)
        {
            var size = new Size(width, height);
            return new NativeImageDef(new ImageMediaType(new ImageFormat(ImagePixelFormatEnum.GRAY8, range, ColorSpace.RGB), size), new NativeImageSize(size, ImagePixelFormatEnum.GRAY8));
        }

        [Fact]
        public void A_released_image_is_handed_out_again_for_a_request_it_fits()
        {
            var allocator = new BlockAllocator(_memory);
            using var pool = new NativeImageRefPool(allocator, checkAllReleasedOnDispose: false);
            var def = Def(16, 16);

            var first = pool.GetObject(def);
            var image = first.Value;
            first.Dispose();

            Assert.False(image.IsDisposed);

            using var second = pool.GetObject(def);

            Assert.Same(image, second.Value);
            Assert.Equal(1, allocator.Allocated);
        }

        [Fact]
        public void An_image_still_held_or_of_another_media_type_is_not_handed_out()
        {
            var allocator = new BlockAllocator(_memory);
            using var pool = new NativeImageRefPool(allocator, checkAllReleasedOnDispose: false);
            var gray = Def(16, 16);

            using var held = pool.GetObject(gray);
            using var another = pool.GetObject(gray);
            Assert.NotSame(held.Value, another.Value);

            // Same pixel layout, so the allocator would take it; the media type (here its colour range) differs.
            var released = pool.GetObject(Def(32, 8));
            var releasedImage = released.Value;
            released.Dispose();
            using var otherType = pool.GetObject(Def(32, 8, ColorRange.Limited));

            Assert.NotSame(releasedImage, otherType.Value);
            Assert.Equal(4, allocator.Allocated);
        }
    }
}
