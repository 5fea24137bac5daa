/*
 * Contracts for object pooling. An allocator creates disposable objects from a parameter, and a
 * heuristic decides whether a pooled object can serve a request. The pool hands out, releases,
 * preallocates and flushes objects, and it counts them as it goes.
 */
using System;

namespace TelnoRen.Utilities
{
    public interface IObjectAllocator<out TObject, in TObjectParameter> where TObject : IDisposable
    {
        TObject Alloc(TObjectParameter objectParameter);
    }

    public interface IObjectPoolReuseHeuristic<in TObject, in TParam>
    {
        bool CanReuse(TObject imageBuffer, TParam param);
    }

    public interface IObjectPool<TObject, in TSize> : IDisposable
    {
        long NumObjects { get; }

        long NumObjectsReleased { get; }

        long NumObjectsAllocated { get; }

        void FlushAll();

        TObject GetObject(TSize objectSize);

        void ReleaseAll();

        void ReleaseObject(TObject obj);

        void PreAllocate(TSize size, int num);
    }
}
