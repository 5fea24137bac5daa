/*
 * Hands out pooled compressed images wrapped in reference-counted Ref<NativeImage> handles. The
 * constructor builds the pool through NativeImagePoolFactory.CreateCompressedPool and holds it in
 * an owned Ref. GetObject takes an image for the requested definition and ties its lifetime to a
 * counter whose final release calls ReleaseObject on that pool.
 */
using MelraLin.Video.Core;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

public sealed partial class NativeImageCompressedRefPool : IDisposable
{
    private readonly Ref<ObjectPool<
        NativeCompressedImage,
        INativeCompressedImageAllocator,
        NativeCompressedImageDef>> _imagePool;

    public NativeImageCompressedRefPool(INativeCompressedImageAllocator allocator, bool checkAllReleasedOnDispose)
    {
        ArgumentNullException.ThrowIfNull(allocator);

        _imagePool = NativeImagePoolFactory.CreateCompressedPool(allocator, checkAllReleasedOnDispose).Own();
    }

    public Ref<NativeImage> GetObject(NativeCompressedImageDef imageSize)
    {
        // A reused image may carry a larger compressed buffer than requested, because the
        // compressed pool's reuse check accepts any size at least as large.
        var pooledImage = _imagePool.Value.GetObject(imageSize);

        return RefPoolingConfiguration.IsEnabled
            ? new Ref<NativeImage>(pooledImage, ReferenceCounterPoolGeneric<NativeCompressedImage, ObjectPool<NativeCompressedImage, INativeCompressedImageAllocator, NativeCompressedImageDef>>.Create(pooledImage, _imagePool.Value,
                (img, pool) => { pool.ReleaseObject(img); }), takeRef: false)
            : new Ref<NativeImage>(pooledImage, ReferenceCounterNonPoolingGeneric.Create(pooledImage, _imagePool.Value,
                (img, pool) => { pool.ReleaseObject(img); }), takeRef: false);
    }
}
