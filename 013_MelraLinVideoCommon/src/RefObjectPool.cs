/*
 * Wraps ObjectPool in reference-counted handles: the factory and optional reuse predicate become
 * the pool's allocator and heuristic. GetObject returns each pooled object inside a Ref whose
 * PoolRefObject counter starts at 1. That counter hands the object back to the pool when Release
 * brings it down to 1.
 */
using MelraLin.Utils.Utils;
using MelraLin.MotionCatalyst.DomainModel.Video;


namespace MelraLin.Video.Common;

public sealed class RefObjectPool<TObject, TObjectParameter>: IDisposable
    where TObject : class, IDisposable
{
    private readonly IRef<ObjectPool<TObject, Allocator, TObjectParameter>> _objectPool;

    public RefObjectPool(
        Func<TObjectParameter, TObject> objectFactory,
        Func<TObject, TObjectParameter, bool>? canReuseHeuristic = default,
        bool checkAllReleasedOnDispose = true)
    {
        var objectAllocator = new Allocator(objectFactory);

        // Without a predicate, every idle object is reused for any requested parameter.
        var reuseHeuristic = new ReuseHeuristic(canReuseHeuristic ?? ((_, _) => true));

        _objectPool = new ObjectPool<TObject, Allocator, TObjectParameter>(
            objectAllocator, reuseHeuristic, checkAllReleasedOnDispose).Own();
    }

    public void Dispose()
    {
        _objectPool.Dispose();
    }

    public Ref<TObject> GetObject(TObjectParameter objectParameter)
    {
        var o = _objectPool.Value.GetObject(objectParameter);

        // The PoolRefObject holds both the object and the pool, so its counter can return the
        // object later.
        var result = new Ref<TObject>(o, new PoolRefObject(o, _objectPool.Value));
        return result;
    }

    public sealed class ReuseHeuristic : IObjectPoolReuseHeuristic<TObject, TObjectParameter>
    {
        private readonly Func<TObject, TObjectParameter, bool> _canReuseHeuristic;

        public ReuseHeuristic(
            Func<TObject, TObjectParameter, bool> canReuseHeuristic)
        {
            _canReuseHeuristic = canReuseHeuristic;
        }

        public bool CanReuse(TObject obj, TObjectParameter param)
        {
            return _canReuseHeuristic(obj, param);
        }
    }

    public sealed class Allocator : IObjectAllocator<TObject, TObjectParameter>
    {
        private readonly Func<TObjectParameter, TObject> _factory;

        public Allocator(Func<TObjectParameter, TObject> factory)
        {
            _factory = factory;
        }

        public TObject Alloc(TObjectParameter objectParameter)
        {
            return _factory(objectParameter);
        }
    }

    public sealed class PoolRefObject : RefObjectBase
    {
        /// <summary>
        /// Starts at 1 for the handle made in GetObject and is changed only through Interlocked
        /// calls.
        /// </summary>
        private long _counter;

        private volatile TObject? _object;

        private readonly ObjectPool<TObject, Allocator, TObjectParameter> _objectPool;

        public PoolRefObject(TObject image,
            ObjectPool<TObject, Allocator, TObjectParameter> objectPool)
        {
            _object = image ?? throw new ArgumentNullException(nameof(image));
            _objectPool = objectPool ?? throw new ArgumentNullException(nameof(objectPool));

            _counter = 1;
        }

        public override long Use()
        {
            return Interlocked.Increment(ref _counter);
        }

        /// <summary>
        /// Example: from 2, Release yields 1 and returns the object to the pool; from 1, it yields
        /// 0 and throws, leaving the counter at 0.
        /// </summary>
        public override long Release()
        {
            var counter = Interlocked.Decrement(ref _counter);

            if (counter == 0)
            {
                throw new InvalidOperationException();
            }
            else if (counter == 1)
            {
                _objectPool.ReleaseObject(_object!);
            }

            return counter;
        }
    }
}
