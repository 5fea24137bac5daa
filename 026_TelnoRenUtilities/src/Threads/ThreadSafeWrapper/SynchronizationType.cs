namespace TelnoRen.Utilities.Threads.ThreadSafeWrapper
{
    /// <summary>
    /// How a call to a member marked with SynchronizationAttribute is meant to reach the object
    /// behind a thread safe wrapper: run on the caller's thread, under the object's lock, or
    /// marshalled (synchronously or not) to the thread that owns the object.
    /// </summary>
    public enum SynchronizationType
    {
        /// <summary>Called directly on the caller's thread; the member needs no synchronization.</summary>
        None,
        /// <summary>The wrapper's usual marshalling to the owner's thread.</summary>
        Normal,
        /// <summary>Reads state only and may be called from any thread.</summary>
        Readonly,
        /// <summary>Returns a value; marshalled and waited for.</summary>
        Query,
        /// <summary>The member synchronizes itself.</summary>
        Synchronized,
        /// <summary>Called under a lock on the object.</summary>
        Lock,
        /// <summary>Must be synchronized with the owner's thread before it runs.</summary>
        RequiresSync,
        /// <summary>Marshalled to the owner's thread and waited for (ISynchronizeInvoke.Invoke).</summary>
        Invoke,
        /// <summary>Posted to the owner's thread without waiting (ISynchronizeInvoke.BeginInvoke).</summary>
        BeginInvoke,
        /// <summary>Posted to the owning control's thread without waiting.</summary>
        ControlBeginInvoke,
        /// <summary>Run on the owner's dispatcher thread.</summary>
        Dispatcher
    }
}
