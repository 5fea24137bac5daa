/*
 * Builds object pools for uncompressed and compressed native images. Each pool gets a reuse rule
 * that decides whether a pooled image can serve a new request, and checkAllReleasedOnDispose
 * passes through to the pool unchanged.
 */
using MelraLin.Video.Core;
using TelnoRen.Utilities;

namespace MelraLin.Video.Common;

public static class NativeImagePoolFactory
{
    public static ObjectPool<NativeImage, INativeImageAllocator, NativeImageDef> CreateBitmapPool(INativeImageAllocator nativeImageAllocator, bool checkAllReleasedOnDispose)
    {
        return new ObjectPool<NativeImage, INativeImageAllocator, NativeImageDef>(nativeImageAllocator, new NativeImageReuseHeuristic(nativeImageAllocator), checkAllReleasedOnDispose);
    }

    public sealed class NativeImageReuseHeuristic : IObjectPoolReuseHeuristic<NativeImage, NativeImageDef>
    {
        private readonly INativeImageAllocator _allocator;

        public NativeImageReuseHeuristic(INativeImageAllocator allocator)
        {
            _allocator = allocator;
        }

        public bool CanReuse(NativeImage imageBuffer, NativeImageDef param)
        {
            // Reuse needs an equal media type and the allocator's own CanReuse. Because the media
            // type is checked first, the allocator is asked only about matching types.
            return imageBuffer.MediaType == param.MediaType && _allocator.CanReuse(imageBuffer, param);
        }
    }

    /// <summary>
    /// Being private, this rule is used only by pools from CreateCompressedPool.
    /// </summary>
    private sealed class LongReuseHeuristic : IObjectPoolReuseHeuristic<NativeCompressedImage, NativeCompressedImageDef>
    {
        public bool CanReuse(NativeCompressedImage? imageBuffer, NativeCompressedImageDef param)
        {
            // The size test is "at least", not "equal": a 4096-byte buffer serves a 3000-byte
            // request but not a 5000-byte one. A null buffer is never reused.
            return imageBuffer is not null && imageBuffer.MediaType == param.MediaType && imageBuffer.CompressedSize.BufferSize >= param.Size.BufferSize;
        }
    }

    public static ObjectPool<NativeCompressedImage, INativeCompressedImageAllocator, NativeCompressedImageDef> CreateCompressedPool(INativeCompressedImageAllocator allocator, bool checkAllReleasedOnDispose)
    {
        return new ObjectPool<NativeCompressedImage, INativeCompressedImageAllocator, NativeCompressedImageDef>(allocator, new LongReuseHeuristic(), checkAllReleasedOnDispose);
    }
}
