using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering;

/// <summary>
/// Creates and pools reference-counted Direct3D 11 devices, either wrapped around
/// a D3D12 device (D3D11-on-12) or as native D3D11 devices.
/// </summary>
public static class DeviceFactory
{
  private sealed class CreationFailureScope : IDisposable
  {
    private readonly Func<Exception, bool> _previous;

    private bool _disposed;

    public CreationFailureScope(Func<Exception, bool> previous)
    {
      _previous = previous;
    }

    public void Dispose()
    {
      if (_disposed)
        return;

      _disposed = true;
      // Restores the outer predicate so nested scopes unwind in order; repeated Dispose calls do
      // nothing.
      _callerReportedCreationFailure = _previous;
    }
  }

  /// <summary>
  /// Per thread, so a caller's predicate only affects device creation on its own thread.
  /// </summary>
  [ThreadStatic]
  private static Func<Exception, bool>? _callerReportedCreationFailure;

  internal static IGpuTopologyService? TestTopologyOverride { private get; set; }

  private static IGpuTopologyService Topology => TestTopologyOverride ?? GpuTopologyService.Default;

  internal static (TimeProvider Clock, Action<TimeSpan> Wait)? TestRetryTimingOverride { private get; set; }

  private static bool IsCreationFailureReportedByCaller(Exception exception)
  {
    // Device-lost errors always count; the caller's predicate can add more exception kinds.
    return DeviceLost.IsDeviceLost(exception) || (_callerReportedCreationFailure?.Invoke(exception) ?? false);
  }

  public static IDisposable ReportingCreationFailuresAsCaller(Func<Exception, bool> isReportedByCaller)
  {
    ArgumentNullException.ThrowIfNull(isReportedByCaller);

    var previous = _callerReportedCreationFailure;
    // The previous predicate is replaced, not combined, until the returned scope is disposed.
    _callerReportedCreationFailure = isReportedByCaller;
    return new CreationFailureScope(previous);
  }
  
  /// <summary>
  /// Resolves the key's adapter identity against the live topology and creates a device
  /// under the retry policy. An adapter that is no longer present is reported as a failure.
  /// </summary>
  private static DeviceWithPools ResolveAndCreate(DeviceWithPoolsKey key)
  {
    Func<DeviceWithPools> create = () =>
    {
      Adapter? adapter = null;
      if (key.AdapterIdentity is { } identity)
      {
        adapter = Topology.ResolveAdapter(identity);
        // Pooled creation throws rather than falling back, so a pooled device never ends up on a
        // different adapter than its key names.
        if (adapter is null)
          throw new InvalidOperationException(
            $"Adapter {identity} no longer present — topology changed between selection and device creation");
      }

      // The adapter is kept alive only when this code resolved it itself.
      return new DeviceWithPools(key.DriverType, key.Flags, key.TryD3D12First, adapter,
        adoptAdapter: adapter is not null);
    };

    if (TestRetryTimingOverride is { } timing)
      return DeviceCreationRetry.Create(create, timing.Clock, timing.Wait);
    return DeviceCreationRetry.Create(create);
  }

  private static bool CanReuse(DeviceWithPools existing, DeviceWithPoolsKey requestedKey)
  {
    // Device.DeviceRemovedReason is non-invasive and valid for both native D3D11 and D3D11-on-12 devices.
    if (existing.Device.DeviceRemovedReason != SharpDX.Result.Ok)
      return false;
    // A removed device is never reused even if its key matches.
    return existing.PoolKey.Equals(requestedKey);
  }

  /// <summary>
  /// Releases pooled device bundles whose reference count has already reached zero.
  /// Bundles still owned by callers are unaffected.
  /// </summary>
  public static void FlushPool()
  {
    D3D12Pool.FlushReleased();
    D3D11Pool.FlushReleased();
  }

  /// <summary>
  /// Separate pools for D3D11-on-12 and native D3D11 devices, selected by tryD3D12First.
  /// </summary>
  private static readonly RefObjectPool<DeviceWithPools, DeviceWithPoolsKey> D3D12Pool = new(
    ResolveAndCreate,
    CanReuse,
    isAllocationFailureReportedByCaller: IsCreationFailureReportedByCaller);

  private static readonly RefObjectPool<DeviceWithPools, DeviceWithPoolsKey> D3D11Pool = new(
    ResolveAndCreate,
    CanReuse,
    isAllocationFailureReportedByCaller: IsCreationFailureReportedByCaller);

  /// <summary>
  /// Returns a ref-counted bundle holding the wrapped <see cref="Device"/> together with
  /// its DXGI objects, created on the default hardware driver type.
  /// <paramref name="flags"/> participates in the device-pool key.
  /// <para>
  /// The returned <see cref="Ref{T}"/> is an ownership boundary: the wrapped device and any
  /// COM handle derived from it are only valid while that <see cref="Ref{T}"/> stays alive.
  /// </para>
  /// </summary>
  /// <param name="tryD3D12First">
  /// <c>true</c> (default) tries a D3D12 device wrapped as D3D11 first; <c>false</c>
  /// produces a native D3D11 device directly.
  /// </param>
  public static Ref<DeviceWithPools> CreateWithPools(
    DeviceCreationFlags flags,
    bool pool = true,
    bool tryD3D12First = true,
    Adapter? adapter = null)
  {
    return CreateWithPools(DriverType.Hardware, flags, pool, tryD3D12First, adapter);
  }

  /// <summary>
  /// Overload that tries a specific starting <paramref name="driverType"/>
  /// instead of <see cref="DriverType.Hardware"/>.
  /// </summary>
  public static Ref<DeviceWithPools> CreateWithPools(
    DriverType driverType,
    DeviceCreationFlags flags,
    bool pool = true,
    bool tryD3D12First = true,
    Adapter? adapter = null)
  {
    if (!pool)
      return RefExtensions.Own(DeviceCreationRetry.Create(() => new DeviceWithPools(driverType, flags, tryD3D12First, adapter)));

    // Pooled requests are keyed by adapter identity rather than the adapter object, so equal
    // adapters share a pool entry.
    var identity = adapter is null ? (AdapterIdentity?)null : AdapterIdentity.FromAdapter(adapter, -1);
    return CreateWithPools(driverType, flags, true, tryD3D12First, identity);
  }

  /// <summary>
  /// Identity-based overload. Resolves the identity against the live topology
  /// immediately before creation. A <c>null</c> identity means no adapter was selected.
  /// </summary>
  public static Ref<DeviceWithPools> CreateWithPools(
    DriverType driverType,
    DeviceCreationFlags flags,
    bool pool,
    bool tryD3D12First,
    AdapterIdentity? identity)
  {
    var key = new DeviceWithPoolsKey(driverType, flags, tryD3D12First, identity);
    if (!pool)
    {
      return RefExtensions.Own(DeviceCreationRetry.Create(() =>
      {
        Adapter? resolved = null;
        if (identity is { } id)
        {
          resolved = Topology.ResolveAdapter(id);

          // Unlike the pooled path, a missing adapter falls back to the default adapter.
          if (resolved is null)
            Log.Video.Warn($"Adapter {id} no longer present — falling back to default");
        }

        return new DeviceWithPools(driverType, flags, tryD3D12First, resolved, adoptAdapter: resolved is not null);
      }));
    }

    // The key also holds tryD3D12First, so entries in the two pools cannot collide.
    var poolToUse = tryD3D12First ? D3D12Pool : D3D11Pool;
    return poolToUse.GetObject(key);
  }

  /// <summary>
  /// Creates a device using the default hardware driver type.
  /// </summary>
  public static Ref<Device> Create(DeviceCreationFlags flags, bool pool = true, Adapter? adapter = null)
  {
    return Create(DriverType.Hardware, flags, pool, adapter);
  }

  /// <summary>
  /// Creates a device for the given driver type and optional adapter, trying D3D12 first.
  /// </summary>
  public static Ref<Device> Create(DriverType driverType, DeviceCreationFlags flags, bool pool = true, Adapter? adapter = null)
  {
    return AsDeviceRef(CreateWithPools(driverType, flags, pool, true, adapter));
  }

  /// <summary>
  /// Creates a non-pooled native ID3D11Device directly, bypassing the D3D11-on-12 wrapper.
  /// <para>
  /// The returned <see cref="Ref{T}"/> must be kept alive while using the wrapped
  /// <see cref="Device"/> or any COM pointer derived from it.
  /// </para>
  /// </summary>
  public static Ref<Device> CreateNativeD3D11(DeviceCreationFlags flags, Adapter? adapter = null)
  {
    return AsDeviceRef(CreateWithPools(DriverType.Hardware, flags, false, false, adapter));
  }

  private static Ref<Device> AsDeviceRef(Ref<DeviceWithPools> bundle)
  {
    // The returned Ref holds the bundle through the dependency counter, so the device stays valid
    // until this Ref is released.
    return new Ref<Device>(bundle.Value.Device,
      new DependencyOnlyReferenceCounter<DeviceWithPools>(bundle), false);
  }
}
