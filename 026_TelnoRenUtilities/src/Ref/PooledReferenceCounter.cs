using System.Runtime.CompilerServices;
using System.Threading;

using System.Collections.Generic;

namespace TelnoRen.Utilities.Ref;

/// <summary>
/// Thread-safe reference counter optimized for allocation efficiency.
/// 
/// HOW: Combines object pooling with lock-free operations to minimize allocations:
/// - Pooling: Reuses instances to reduce GC pressure (32 instances per thread)
/// - Lock-free: Single atomic long operation bundles generation (upper 32 bits) and count (lower 32 bits)
/// - Thread-safety: Safe concurrent access across threads
/// </summary>
internal sealed class PooledReferenceCounter<T> : ReferenceCounter<T> where T : class, IDisposable
{
    [ThreadStatic]
    private static Stack<PooledReferenceCounter<T>>? _threadPool;
    
    private const int MaxPoolSize = 32;
    
    /// <summary>
    /// For example, generation 3 with count 2 packs to 0x0000000300000002.
    /// </summary>
    private long _state; // Atomic: Packs generation (upper 32) and count (lower 32) for single-op updates
    
    private static long Pack(int generation, int count)
    {
        // The cast to uint stops sign extension from the count spilling into the generation bits.
        return ((long)generation << 32) | (uint)count;
    }

    private static int GetGeneration(long state)
    {
        return (int)(state >> 32);
    }

    private static int GetCount(long state)
    {
        // The mask keeps the low 32 bits, so a count above int.MaxValue reads back as negative.
        return (int)(state & 0xFFFFFFFFL);
    }
    
    /// <summary>
    /// Static factory method that returns a pooled instance or creates new one
    /// </summary>
    public static PooledReferenceCounter<T> Create(T value, long initialValue = 1L)
    {
        ArgumentNullException.ThrowIfNull(value);
        
        // A larger value would not fit the 32-bit count field of the packed state.
        if (initialValue > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(initialValue), "Initial value must fit in 32 bits for pooled counters");
        }
            
        // The pool is per thread, so this pop needs no lock, but only counters released on this
        // thread are reused here.
        var threadPool = _threadPool;
        if (threadPool?.Count > 0)
        {
            var pooled = threadPool.Pop();
            pooled.ResetFast(value, (int)initialValue);
            return pooled;
        }
        
        return new PooledReferenceCounter<T>(value, initialValue);
    }
    
    private PooledReferenceCounter(T value, long initialValue = 1L) 
        : base(value, 0L) // Pass 0 to base constructor since we're using packed state
    {
        ArgumentOutOfRangeException.ThrowIfGreaterThan(initialValue, int.MaxValue, "initialValue");
        var packed = Pack(0, (int)initialValue);
        _state = packed;
    }
    
    // Override base properties to use packed state
    public override int Generation => GetGeneration(Volatile.Read(ref _state));
    public override long Counter => GetCount(Volatile.Read(ref _state));
    
    public override long Use()
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            var count = GetCount(old);
            // A count of zero means released, and it is never revived except through ResetFast on
            // reuse.
            if (count <= 0)
                throw new ReferenceCounterDisposedException(nameof(PooledReferenceCounter<T>));
            
            // Try to increment count atomically
            if (Interlocked.CompareExchange(ref _state, old + 1L, old) == old)
                return count + 1;
            spinner.SpinOnce();
        }
    }

    public override bool TryUse()
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            var count = GetCount(old);
            if (count <= 0)
                return false;
            
            if (Interlocked.CompareExchange(ref _state, old + 1L, old) == old)
                return true;
            spinner.SpinOnce();
        }
    }

    public override long Release()
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            var count = GetCount(old);
            // An extra Release after zero does nothing instead of wrapping the count into the
            // generation bits.
            if (count <= 0)
                return count; // Already released
            
            if (Interlocked.CompareExchange(ref _state, old - 1L, old) == old)
            {
                if (count - 1 == 0)
                {
                    // Only the thread whose CAS moved the count from 1 to 0 gets here, so the
                    // value is disposed and pooled just once.
                    Interlocked.Exchange(ref _value, null)?.Dispose();
                    MarkDisposed();
                    ReturnToPoolFast();
                }
                return count - 1;
            }
            spinner.SpinOnce();
        }
    }
    
    public override long Use(int expectedGeneration)
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            // A Ref holding a stale generation must not revive a counter that was recycled for a
            // different object.
            if (GetGeneration(old) != expectedGeneration)
                throw new ReferenceCounterDisposedException(nameof(PooledReferenceCounter<T>));
            
            var count = GetCount(old);
            if (count <= 0)
                throw new ReferenceCounterDisposedException(nameof(PooledReferenceCounter<T>));
            
            if (Interlocked.CompareExchange(ref _state, old + 1L, old) == old)
                return count + 1;
            spinner.SpinOnce();
        }
    }

    public override bool TryUse(int expectedGeneration)
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            if (GetGeneration(old) != expectedGeneration)
                return false;
            
            if (GetCount(old) <= 0)
                return false;
            
            if (Interlocked.CompareExchange(ref _state, old + 1L, old) == old)
                return true;
            spinner.SpinOnce();
        }
    }

    public override long Release(int expectedGeneration)
    {
        SpinWait spinner = default;
        while (true)
        {
            var old = Volatile.Read(ref _state);
            if (GetGeneration(old) != expectedGeneration)
                return 0; // Generation mismatch - no-op
            
            var count = GetCount(old);
            if (count <= 0)
                return count; // Already released
            
            if (Interlocked.CompareExchange(ref _state, old - 1L, old) == old)
            {
                if (count - 1 == 0)
                {
                    Interlocked.Exchange(ref _value, null)?.Dispose();
                    MarkDisposed();
                    // After this, Create on the same thread may hand the instance out again with
                    // its generation bumped.
                    ReturnToPoolFast();
                }
                return count - 1;
            }
            spinner.SpinOnce();
        }
    }
    
    /// <summary>
    /// Fast return to the current thread's pool
    /// </summary>
    private void ReturnToPoolFast()
    {
        var threadPool = _threadPool;
        var poolCount = threadPool?.Count ?? 0;
        // Past 32 instances the counter is simply dropped for the garbage collector.
        if (poolCount < MaxPoolSize)
        {
            var pool = threadPool ?? (_threadPool = new Stack<PooledReferenceCounter<T>>(MaxPoolSize));
            pool.Push(this);
        }
    }
    /// <summary>
    /// Fast reset optimized for pool reuse - skips some validation for performance
    /// </summary>
    private void ResetFast(T newValue, int newCounter)
    {
        // The value is set before the state is published, so a live count never goes with the old
        // value.
        _value = newValue;
        
        // Bump generation upper 32 bits and set new counter in lower 32 bits
        var old = Volatile.Read(ref _state);
        var generation = GetGeneration(old);
        // The generation wraps silently when it overflows the int; Refs 2^32 reuses old could
        // match again.
        Volatile.Write(ref _state, Pack(generation + 1, newCounter));
        
        // Re-enable leak detection for the recycled instance
        ReEnableLeakDetection();
    }
}
