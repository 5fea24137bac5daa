using MelraLin.Video.Core;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

public sealed partial class NativeImageRefPool : IDisposable
{
    private readonly Ref<
        ObjectPool<
            NativeImage,
            INativeImageAllocator, 
            NativeImageDef>> _imagePool;

    private bool _isDisposed;

    public NativeImageRefPool(INativeImageAllocator allocator, bool checkAllReleasedOnDispose)
    {
        ArgumentNullException.ThrowIfNull(allocator);

        _imagePool = NativeImagePoolFactory.CreateBitmapPool(allocator, checkAllReleasedOnDispose).Own();
    }

    /// <summary>
    /// Wraps a pool supplied by the caller, so several instances can share one pool.
    /// </summary>
    public NativeImageRefPool(Ref<ObjectPool<NativeImage,
        INativeImageAllocator, NativeImageDef>> imagePool)
    {
        _imagePool = imagePool;
    }

    /// <summary>
    /// The final release of the returned Ref hands the image back through pool.ReleaseObject. The
    /// configuration flag only picks the counter type. A new counter already holds the returned
    /// Ref's reference, so the Ref takes no other.
    /// </summary>
    public Ref<NativeImage> GetObject(NativeImageDef imageDef)
    {
        var pooledImage = _imagePool.Value.GetObject(imageDef);

        return RefPoolingConfiguration.IsEnabled
            ? new Ref<NativeImage>(
                pooledImage,
                ReferenceCounterPoolGeneric<NativeImage, ObjectPool<NativeImage, INativeImageAllocator, NativeImageDef>>.Create(
                    pooledImage, 
                    _imagePool.Value,
                    (img, pool) => { pool.ReleaseObject(img); }),
                takeRef: false)
            : new Ref<NativeImage>(
                pooledImage, 
                ReferenceCounterNonPoolingGeneric.Create(
                    pooledImage, 
                    _imagePool.Value,
                    (img, pool) => { pool.ReleaseObject(img); }),
                takeRef: false);
    }
    /// <summary>
    /// The arguments are passed on in the opposite order, as definition then count.
    /// </summary>
    public void PreAllocate(int num, NativeImageDef imageDef)
    {
        _imagePool.Value.PreAllocate(imageDef, num);
    }

}
