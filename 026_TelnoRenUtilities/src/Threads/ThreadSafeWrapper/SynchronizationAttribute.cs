using System;

namespace TelnoRen.Utilities.Threads.ThreadSafeWrapper
{
    /// <summary>
    /// Marks how calls to a method or property reach the wrapped object (see SynchronizationType).
    /// Without an argument the member takes the wrapper's usual marshalling, Normal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class SynchronizationAttribute : Attribute
    {
        public SynchronizationAttribute()
            : this(SynchronizationType.Normal)
        {
        }

        public SynchronizationAttribute(SynchronizationType type)
        {
            Type = type;
        }

        public SynchronizationType Type { get; }
    }
}
