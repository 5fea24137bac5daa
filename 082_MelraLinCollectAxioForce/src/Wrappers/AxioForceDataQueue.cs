using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using MelraLin.Collect.AxioForce.PInvoke;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Queue that receives data events from native callbacks and publishes them to a channel.
/// </summary>
public sealed partial class AxioForceDataQueue : IDisposable
{
    public readonly struct RawDataEvent
    {
        public readonly ulong TimestampMicros;
        public readonly long DeviceNameHash;
        public readonly long ArrivalTicks;
        public readonly float Fx;
        public readonly float Fy;
        public readonly float Fz;
        public readonly float Mx;
        public readonly float My;
        public readonly float Mz;
        public readonly int SensorCount;
        public readonly float[] InternalData;

        public RawDataEvent(
            ulong timestampMicros,
            long deviceNameHash,
            long arrivalTicks,
            float fx,
            float fy,
            float fz,
            float mx,
            float my,
            float mz,
            int sensorCount,
            float[] internalData)
        {
            TimestampMicros = timestampMicros;
            DeviceNameHash = deviceNameHash;
            ArrivalTicks = arrivalTicks;
            Fx = fx;
            Fy = fy;
            Fz = fz;
            Mx = mx;
            My = my;
            Mz = mz;
            SensorCount = sensorCount;
            InternalData = internalData;
        }
    }

    // Static instance for callback routing (set by currently active queue)
    private static AxioForceDataQueue? s_instance;
    
    private readonly Channel<RawDataEvent> _channel;
    private int _isDisposed;
    
    // Diagnostic counters for event batching investigation
    private long _droppedEvents;
    private long _totalCallbacks;              // Total callback invocations
    private long _totalEventsFromSdk;          // Sum of event counts across all callbacks
    private long _callbacksWithMultipleEvents; // Callbacks with > 1 event
    private long _maxEventCount;               // Largest batch seen
    
    public AxioForceDataQueue(int capacity = 10000)
    {
        // DropWrite discards the incoming item when the channel is full and keeps the older queued
        // ones.
        _channel = Channel.CreateBounded<RawDataEvent>(
            new BoundedChannelOptions(capacity)
            {
                FullMode = BoundedChannelFullMode.DropWrite,
                SingleWriter = false,  // Callbacks may come from multiple threads
                SingleReader = true    // Background processor is single consumer
            });
        
        // The newest queue replaces any earlier one as the callback target, so only one queue
        // receives data at a time.
        var previousInstance = Interlocked.Exchange(ref s_instance, this);
        if (previousInstance != null && previousInstance != this)
        {
            global::MotionCatalyst.Logging.Log.Collect.Warn("Multiple AxioForceDataQueue instances created - previous instance will no longer receive callbacks.");
        }
    }
    
    public ChannelReader<RawDataEvent> Reader => _channel.Reader;
    
    /// <summary>Number of events dropped due to channel being full.</summary>
    public long DroppedEvents => Interlocked.Read(ref _droppedEvents);
    
    /// <summary>Total number of callback invocations received from SDK.</summary>
    public long TotalCallbacks => Interlocked.Read(ref _totalCallbacks);
    
    /// <summary>Total events received across all callbacks.</summary>
    public long TotalEventsFromSdk => Interlocked.Read(ref _totalEventsFromSdk);
    
    /// <summary>Average events per callback (batching ratio).</summary>
    public double AverageEventsPerCallback
    {
        get
        {
            var calls = TotalCallbacks;
            // Zero callbacks yields 0 rather than dividing by zero; for example 30 events over 20
            // callbacks gives 1.5.
            return calls > 0 ? (double)TotalEventsFromSdk / calls : 0;
        }
    }
    
    /// <summary>Callbacks that contained more than one event.</summary>
    public long CallbacksWithMultipleEvents => Interlocked.Read(ref _callbacksWithMultipleEvents);
    
    /// <summary>Maximum events seen in a single callback.</summary>
    public long MaxEventCount => Interlocked.Read(ref _maxEventCount);
    
    /// <summary>
    /// Static with the cdecl convention so native code can call it through a function pointer; it
    /// routes to whichever queue last registered in s_instance.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static unsafe void OnDataEventStatic(
        nint eventsPtr,
        nuint eventCount,
        nint userData)
    {
        // Takes one snapshot of the static so a concurrent Dispose or replacement cannot change
        // the instance partway through this callback.
        var instance = s_instance;
        // Returns without counting anything once disposed, so batches arriving after Dispose do
        // not appear in the diagnostics.
        if (instance == null || Volatile.Read(ref instance._isDisposed) == 1)
            return;
        
        // Track diagnostic counters
        Interlocked.Increment(ref instance._totalCallbacks);
        Interlocked.Add(ref instance._totalEventsFromSdk, (long)eventCount);
        
        if (eventCount > 1)
        {
            Interlocked.Increment(ref instance._callbacksWithMultipleEvents);
        }
        
        // Update max
        var currentMax = Interlocked.Read(ref instance._maxEventCount);
        // Compare-and-swap loop so concurrent callbacks never lower the maximum: a failed exchange
        // returns the newer value and the loop retries only while this batch is still larger.
        while ((long)eventCount > currentMax)
        {
            var result = Interlocked.CompareExchange(ref instance._maxEventCount, (long)eventCount, currentMax);
            if (result == currentMax) break;
            currentMax = result;
        }
        
        // An exception escaping an UnmanagedCallersOnly method cannot propagate into native code,
        // so every failure is caught here.
        try
        {
            instance.ProcessEvents((DeviceEventNative*)eventsPtr, eventCount);
        }
        catch
        {
            // Hot path: must not throw. Count all events in failed callback as dropped.
            Interlocked.Add(ref instance._droppedEvents, (long)eventCount);
        }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe long ComputeNameHash(byte* namePtr)
    {
        // FNV-1a style mixing applied per 64-bit word rather than per byte, using the 64-bit FNV
        // offset basis and prime; multiplication wraps silently.
        long h = unchecked((long)14695981039346656037);
        // Reads exactly 16 bytes as two 8-byte words, so namePtr must point to at least 16
        // readable bytes; bytes past the 16th never affect the hash.
        ulong v0 = *(ulong*)(namePtr);
        ulong v1 = *(ulong*)(namePtr + 8);
        h = (h ^ (long)v0) * 1099511628211L;
        h = (h ^ (long)v1) * 1099511628211L;
        return h;
    }
    
    public void Dispose()
    {
        // Exchange makes Dispose idempotent and thread-safe: only the first caller completes the
        // writer.
        if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
            return;
            
        // Completing the writer lets the reader drain the remaining items and then end.
        _channel.Writer.TryComplete();
        
        // Only clear if we're still the active instance
        Interlocked.CompareExchange(ref s_instance, null, this);
    }
}
