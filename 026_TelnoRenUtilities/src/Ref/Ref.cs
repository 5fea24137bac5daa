using System.Diagnostics;

namespace TelnoRen.Utilities.Ref;

/// <summary>
/// A copyable handle to a shared disposable; every copy that took a reference must be disposed
/// exactly once.
/// </summary>
[DebuggerDisplay("Ref({ReferenceCounter.Counter}) {Value}")]
public struct Ref<T> : IDisposable where T : class, IDisposable
{
    readonly private ReferenceCounterBase _referenceCounter;
    readonly private T _value;
    readonly private int _generation;
    
    // NB create and init readonly fields with the given values on construction.
    public Ref(T value, ReferenceCounterBase referenceCounter, bool takeRef = true)
    {
        _value = value ?? throw new ArgumentNullException(nameof(value));
        _referenceCounter = referenceCounter ?? throw new ArgumentNullException(nameof(referenceCounter));
        // The generation is captured here so a counter reused from a pool after this Ref's release
        // can tell the stale handle apart.
        _generation = referenceCounter.Generation;
        if (takeRef)
        {
            ReferenceCounter.Use(_generation);
        }
    }
    
    internal Ref(T value, ReferenceCounterBase referenceCounter, int generation, bool takeRef)
    {
        _value = value ?? throw new ArgumentNullException(nameof(value));
        _referenceCounter = referenceCounter ?? throw new ArgumentNullException(nameof(referenceCounter));
        _generation = generation;
        if (takeRef)
        {
            ReferenceCounter.Use(_generation);
        }
    }

    public readonly ReferenceCounterBase ReferenceCounter => _referenceCounter;

    public readonly void Dispose()
    {
        // Note that if 'this' is default (i.e., referenceCounter is null) then 'ReferenceCounter?' evaluates to null and the rest is not executed.
        // 'ReferenceCounter?' is a safe guard against client error since copies of Refs are created like ints all over this codebase.
        // Someone would notice thrown exceptions on disposal of default Ref's, i.e. false positivies, which is tedious and might cause people to downgrade this to not be a Ref
        ReferenceCounter?.Release(_generation);
    }
    
    // NB non-mutable access
    public T Value => _value;
    
    public bool HasValue => _value!=null;

    /// <summary>
    /// Returns a new reference that shares ownership with 'this' object.
    /// </summary>
    /// <returns></returns>
    [DebuggerStepThrough]
    public Ref<T> Share()
    {
        // Keeps this Ref's captured generation rather than reading the counter's current one, so
        // sharing a stale handle fails instead of joining a reused counter.
        return new Ref<T>(_value, ReferenceCounter, _generation, takeRef: true);
    }

    
    [DebuggerStepThrough]
    public Ref<TAs> ShareCast<TAs>() where TAs : class, IDisposable
    {
        // Takes a new reference, so the returned Ref must be disposed on its own.
        if (Value is TAs cast)
        {
            return new Ref<TAs>(cast, ReferenceCounter, _generation, takeRef: true);
        }
        throw new InvalidCastException();
    }
    
    [DebuggerStepThrough]
    public bool CanCast<TAs>() where TAs : class, IDisposable
    {
        return Value is TAs;
    }
    
    [DebuggerStepThrough]
    public Ref<TAs> Cast<TAs>() where TAs : class, IDisposable
    {
        if (Value is TAs cast)
        {
            // Takes no reference: the result aliases this Ref's share, so dispose only one of the
            // two.
            return new Ref<TAs>(cast, ReferenceCounter, _generation, takeRef: false);
        }
        throw new InvalidCastException();
    }
    
    /// <summary>
    /// Returns a new reference that owns the given object with a new reference counter.
    /// </summary>
    /// <param name="value">The object to own.</param>
    /// <returns></returns>
    [DebuggerStepThrough]
    public static Ref<T> Own(T value)
    {
        // The new counter starts at 1, which is this Ref's own reference.
        return new Ref<T>(value, CreateReferenceCounter(value), takeRef: false);
        // takeRef is set to false above because creating a new reference counter sets the initial
        // at 1 which, in effect, is Use()'ing.
    }

    /// <summary>
    /// Create a new reference counter that owns a single object.
    /// The object is disposed when this reference counter hits zero.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="initialValue"></param>
    /// <returns></returns>
    [DebuggerStepThrough]
    static private ReferenceCounterBase CreateReferenceCounter<TO>(TO value, long initialValue = 1)
        where TO : class, IDisposable
    {
        return ReferenceCounter<TO>.Create(value, initialValue);
    }

    /// <summary>
    /// Create a new reference counter that owns two objects.
    /// *They are disposed in this order* when this reference counter hits zero.
    /// </summary>
    /// <param name="v0"></param>
    /// <param name="v1"></param>
    /// <param name="initialValue"></param>
    /// <returns></returns>
    [DebuggerStepThrough]
    private static ReferenceCounterBase CreateReferenceCounter<TO,T1>(TO v0, T1 v1, long initialValue = 1L)
        where TO : class, IDisposable
        where T1 : class, IDisposable
    {
        return new ReferenceCounter2<TO,T1>(v0,v1, initialValue);
    }

    /// <summary>
    /// Create a new reference counter for an object that owns another Ref.
    /// The caller passes their own Ref in. v1 must be a Ref that owns a share of T0's dependency,
    /// so that when our reference counter disposes of v1, it really
    /// only decrements the shared reference counter (still held by the caller).
    /// The returned object and then the dependency are disposed, in this order,
    /// when this reference counter hits zero.
    /// </summary>
    /// <param name="v0"></param>
    /// <param name="v1"></param>
    /// <param name="initialValue"></param>
    /// <returns></returns>
    [DebuggerStepThrough]
    private static ReferenceCounterBase CreateReferenceCounter<TO, T1>(TO v0, Ref<T1> v1, long initialValue = 1L)
        where TO : class, IDisposable
        where T1 : class, IDisposable
    {
        return new ReferenceCounterRef<TO, T1>(v0, v1, initialValue);
    }

    /// <summary>
    /// Create a new reference for an object that depends on a shared dependency.
    /// The dependency is shared so therefore still owned by the caller before, and after this call.
    /// The returned reference counter owns the returned object *and then* the dependency object.
    /// *They are thus disposed in this order* when this reference counter hits zero.
    /// </summary>
    /// <param name="value">The object to own.</param>
    /// <param name="dependency">The dependency to share.</param>
    /// <returns></returns>
    [DebuggerStepThrough]
    public static Ref<T> OwnWithDep<TDep>(T value, Ref<TDep> dependency)
        where TDep : class, IDisposable
    {
        ArgumentNullException.ThrowIfNull(value);
        // The dependency is shared here, so the caller still owns and must dispose its own Ref;
        // the counter releases only its share.
        var referenceCounter = CreateReferenceCounter(value, dependency.Share());
        return new Ref<T>(value, referenceCounter, takeRef: false);
    }
    
    
    [DebuggerStepThrough]
    public static Ref<T> OwnWith(T value, IDisposable dependency)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(dependency);
        var referenceCounter = CreateReferenceCounter(value, dependency);
        return new Ref<T>(value, referenceCounter, takeRef: false);
    }
    
    /// <summary>
    /// Create a new reference counter for an object that owns multiple dependencies.
    /// </summary>
    /// <param name="value">The object to own</param>
    /// <param name="dependencies">The dependencies to own</param>
    /// <returns>A new reference that owns the object and all dependencies</returns>
    [DebuggerStepThrough]
    public static Ref<T> OwnWith(T value, params IDisposable[] dependencies)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(dependencies);
        
        ReferenceCounterBase refCounter;
        // With no dependencies this is the same as Own.
        if (dependencies.Length == 0)
        {
            refCounter = CreateReferenceCounter(value);
        }
        else if (dependencies.Length == 1)
        {
            // Optimization for single dependency case
            refCounter = CreateReferenceCounter(value, dependencies[0]);
        }
        else
        {
            // For multiple dependencies, use DisposableGroup
            var depGroup = new DisposableGroup(dependencies.Append(value).ToArray());
            // The group is built from the dependencies followed by the value.
            refCounter = CreateReferenceCounter(depGroup);
        }
        
        return new Ref<T>(value, refCounter, takeRef: false);
    }

    /// <summary>
    /// Try to create a new reference that shares ownership with 'this' object.
    /// Returns new reference iff reference counter is greater than zero.
    /// </summary>
    /// <returns></returns>
    [DebuggerStepThrough]
    public Ref<T>? TryShare()
    {
        // TryUse claims the reference itself, so the new Ref is built with takeRef false to avoid
        // counting twice.
        if (ReferenceCounter.TryUse(_generation))
        {
            // TryUse returns false once the count has reached zero or the generation has moved on,
            // so a released or reused counter yields null.
            return new Ref<T>(_value, ReferenceCounter, generation: _generation, takeRef: false);
        }

        return null;
    }

    [DebuggerStepThrough]
    public bool TryShare(out Ref<T> o)
    {
        if (ReferenceCounter.TryUse(_generation))
        {
            o = new Ref<T>(_value, ReferenceCounter, generation: _generation, takeRef: false);
            return true;
        }

        // A default Ref disposes as a no-op, so a caller disposing o after false does no harm.
        o = default;
        return false;
    }
    
    /// <summary>
    /// Compares the underlying values of two Ref&lt;T&gt; instances for equality.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not Ref<T> r) return false;
        // Equality compares the wrapped values only, so two Refs from different counters over the
        // same object are equal.
        return EqualityComparer<T>.Default.Equals(_value, r._value);
    }
    
    /// <summary>
    /// Gets the hash code for the underlying value, or 0 if value is null
    /// </summary>
    public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    
    /// <summary>
    /// Determines whether two Ref&lt;T&gt; instances are equal by comparing their values
    /// </summary>
    public static bool operator ==(Ref<T> left, Ref<T> right) => left.Equals(right);
    
    /// <summary>
    /// Determines whether two Ref&lt;T&gt; instances are not equal by comparing their values
    /// </summary>
    public static bool operator !=(Ref<T> left, Ref<T> right) => !(left == right);
}

public static class RefPoolingConfiguration
{
    /// <summary>
    /// Read by ReferenceCounter&lt;T&gt;.Create on every call; a change affects only counters
    /// created afterwards.
    /// </summary>
    private static bool _isEnabled = true;
    
    public static bool IsEnabled 
    { 
        get => _isEnabled;
        set => _isEnabled = value;
    }
}
