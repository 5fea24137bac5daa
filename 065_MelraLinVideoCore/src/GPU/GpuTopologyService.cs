/*
 * Keeps a cached list of DXGI adapters as AdapterIdentity values and shares it through one lazily
 * created process-wide instance. The first read of Adapters or SelectForVendor runs
 * EnsureInitialized, which calls Refresh once under its own lock. Refresh enumerates adapters
 * outside the state lock, swaps in the new list under it, and raises TopologyChanged when the LUID
 * sequence differs. ResolveAdapter opens a new factory on each call to turn a stored identity back
 * into a live Adapter that the caller then owns. SelectFromList applies the vendor rules to any
 * list and reads no instance state.
 */
using MotionCatalyst.Logging;
using SharpDX.DXGI;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// Process-wide GPU topology service backed by a lazily-created DXGI <see cref="Factory1"/>.
/// Enumeration is done once on the first call; subsequent calls to
/// <see cref="Adapters"/> return the cached list.  Call <see cref="Refresh"/> when
/// external topology change is anticipated.
/// </summary>
public sealed class GpuTopologyService : IGpuTopologyService, IDisposable
{
    // ---- singleton --------------------------------------------------------

    private static readonly Lazy<GpuTopologyService> _default =
        new(() => new GpuTopologyService(), LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// ExecutionAndPublication makes concurrent first callers share one constructed instance.
    /// </summary>
    public static IGpuTopologyService Default => _default.Value;

    // ---- state ------------------------------------------------------------

    private readonly System.Threading.Lock _syncRoot  = new();
    /// <summary>
    /// Serializes first-time enumeration, so _syncRoot is held only for the short swap of the list
    /// reference.
    /// </summary>
    private readonly System.Threading.Lock _initLock  = new();
    /// <summary>
    /// Dispose completes and then disposes this subject, so subscribers receive OnCompleted once.
    /// </summary>
    private readonly Subject<System.Reactive.Unit> _changedSubject = new();

    /// <summary>
    /// The cached adapter list.  Empty until first <see cref="Refresh"/>.
    /// Written only under <see cref="_syncRoot"/>; read with an explicit lock so
    /// the reference (not just the sequence contents) is always consistent.
    /// </summary>
    private IReadOnlyList<AdapterIdentity> _adapters = Array.Empty<AdapterIdentity>();
    /// <summary>
    /// Read without a lock through Volatile.Read on the EnsureInitialized fast path.
    /// </summary>
    private bool _initialized;
    private bool _disposed;

    // ---- public API -------------------------------------------------------

    public IReadOnlyList<AdapterIdentity> Adapters
    {
        get
        {
            EnsureInitialized();
            // Returns a copy, so a caller cannot cast the result and change the List that Refresh
            // stored.
            using (_syncRoot.EnterScope())
                return _adapters.ToArray();
        }
    }

    public IObservable<System.Reactive.Unit> TopologyChanged => _changedSubject.AsObservable();

    // -----------------------------------------------------------------------

    public void Refresh()
    {
        // DXGI enumeration runs outside _syncRoot, so readers are not blocked while it runs.
        var fresh = EnumerateFromDxgi();

        bool changed;
        using (_syncRoot.EnterScope())
        {
            // After Dispose, a finished enumeration is dropped and no event is raised.
            if (_disposed) return;
            changed       = !AreSameTopology(_adapters, fresh);
            _adapters     = fresh;
            _initialized  = true;
        }

        if (changed)
        {
            Log.Video.Info($"GPU topology refreshed: {fresh.Count} adapter(s) present");
            foreach (var a in fresh)
                Log.Video.Info($"  [{a.DxgiIndex}] {a}");
            // Raised outside _syncRoot, so subscriber code never runs while the lock is held.
            _changedSubject.OnNext(default);
        }
    }

    // -----------------------------------------------------------------------

    public Adapter? ResolveAdapter(AdapterIdentity identity)
    {
        // An empty identity returns null without creating a factory.
        if (identity.IsEmpty) return null;

        Factory1? factory = null;
        Adapter[]? adapters = null;
        try
        {
            factory  = new Factory1();
            adapters = factory.Adapters;

            Adapter? match = null;
            for (int i = 0; i < adapters.Length; i++)
            {
                // Matching is by LUID rather than by index. Each adapter that does not match is
                // disposed at once, and the match passes to the caller.
                if (adapters[i].Description.Luid == identity.Luid)
                    match = adapters[i];
                else
                    adapters[i].Dispose();
            }
            if (match is null)
                Log.Video.Warn($"ResolveAdapter: LUID=0x{identity.Luid:X16} no longer present (topology changed)");
            return match;
        }
        catch (Exception ex)
        {
            // On failure, every enumerated adapter is disposed, including any match already found,
            // and null is returned.
            Log.Video.Warn(ex, $"ResolveAdapter failed for LUID=0x{identity.Luid:X16}");
            if (adapters is not null)
                foreach (var a in adapters) a.Dispose();
            return null;
        }
        finally
        {
            // The factory is disposed on every path. The returned adapter stays the caller's to
            // dispose.
            factory?.Dispose();
        }
    }

    // -----------------------------------------------------------------------

    public AdapterIdentity? SelectForVendor(AdapterVendorPreference pref)
    {
        // Default returns null before any enumeration is triggered.
        if (pref == AdapterVendorPreference.Default)
            return null;

        EnsureInitialized();

        IReadOnlyList<AdapterIdentity> snapshot;
        // Only the reference is taken under the lock. Refresh replaces the list and never changes
        // it in place, so iterating the snapshot outside the lock is consistent.
        using (_syncRoot.EnterScope())
            snapshot = _adapters;

        var best = SelectFromList(snapshot, pref);

        if (best.HasValue)
            Log.Video.Info($"Adapter selected: {best.Value} [pref={pref}]");
        else
            Log.Video.Info($"No adapter matches preference {pref}");

        return best;
    }

    // -----------------------------------------------------------------------
    // Internal helpers
    // -----------------------------------------------------------------------

    /// <summary>
    /// Applies the vendor-selection rules to a(ny) adapter list snapshot.
    /// </summary>
    public static AdapterIdentity? SelectFromList(
        IReadOnlyList<AdapterIdentity> adapters,
        AdapterVendorPreference pref)
    {
        if (adapters.Count == 0 || pref == AdapterVendorPreference.Default)
            return null;

        switch (pref)
        {
            case AdapterVendorPreference.Auto:
                // Auto skips the software adapter and keeps the lowest priority value, with the
                // first one winning a tie. For example, IntelIntegrated (3) followed by Nvidia (0)
                // gives Nvidia. A list holding only the software adapter gives null.
                AdapterIdentity? best = null;
                int bestP = int.MaxValue;
                foreach (var a in adapters)
                {
                    if (a.Vendor == GpuVendorDetection.GpuVendor.MicrosoftBasicRender)
                        continue;
                    int p = GpuVendorDetection.GetPriority(a.Vendor);
                    if (p < bestP) { bestP = p; best = a; }
                }
                return best;

            case AdapterVendorPreference.Nvidia:
                // An explicit vendor picks its first adapter in DXGI order.
                return adapters.FirstOrDefaultStruct(a => a.Vendor == GpuVendorDetection.GpuVendor.Nvidia);

            case AdapterVendorPreference.Intel:
                // Both Intel kinds qualify, so whichever is listed first wins.
                return adapters.FirstOrDefaultStruct(a =>
                    a.Vendor == GpuVendorDetection.GpuVendor.IntelArc ||
                    a.Vendor == GpuVendorDetection.GpuVendor.IntelIntegrated);

            case AdapterVendorPreference.Amd:
                return adapters.FirstOrDefaultStruct(a => a.Vendor == GpuVendorDetection.GpuVendor.Amd);

            default:
                return null;
        }
    }

    public void Dispose()
    {
        // The flag is set under the same lock Refresh checks, so a later Refresh stores nothing,
        // and a second Dispose returns early.
        using (_syncRoot.EnterScope())
        {
            if (_disposed) return;
            _disposed = true;
        }
        _changedSubject.OnCompleted();
        _changedSubject.Dispose();
    }

    // -----------------------------------------------------------------------
    // Private helpers
    // -----------------------------------------------------------------------

    private void EnsureInitialized()
    {
        // Fast path once any Refresh has completed.
        if (Volatile.Read(in _initialized)) return;

        using (_initLock.EnterScope())
        {
            // Checked again because another thread may have initialized the list while this one
            // waited for the lock.
            if (Volatile.Read(in _initialized)) return;
            // Refresh marks the service initialized even when enumeration failed and returned an
            // empty list. A failed first attempt is therefore not retried until Refresh is called
            // explicitly.
            Refresh();
        }
    }

    /// <summary>
    /// Enumerates all DXGI adapters, including software/WARP entries, so
    /// vendor-selection can consciously choose (or not choose) WARP.
    /// </summary>
    private static IReadOnlyList<AdapterIdentity> EnumerateFromDxgi()
    {
        Factory1? factory  = null;
        Adapter[]? adapters = null;
        try
        {
            factory  = new Factory1();
            adapters = factory.Adapters;

            // Each identity is built from its adapter and its enumeration position before the
            // finally block disposes every adapter.
            var result = new List<AdapterIdentity>(adapters.Length);
            for (int i = 0; i < adapters.Length; i++)
                result.Add(AdapterIdentity.FromAdapter(adapters[i], i));
            return result;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "GPU topology enumeration failed");
            return Array.Empty<AdapterIdentity>();
        }
        finally
        {
            if (adapters is not null)
                foreach (var a in adapters) a.Dispose();
            factory?.Dispose();
        }
    }

    private static bool AreSameTopology(
        IReadOnlyList<AdapterIdentity> a,
        IReadOnlyList<AdapterIdentity> b)
    {
        if (a.Count != b.Count) return false;
        // Order matters, so the same adapters in a different order count as a change.
        for (int i = 0; i < a.Count; i++)
            if (a[i].Luid != b[i].Luid) return false;
        return true;
    }
}

/// <summary>Returns the first matching adapter as a nullable struct.</summary>
internal static class AdapterIdentityLinqExtensions
{
    /// <summary>
    /// Returns a nullable value, so no match gives null instead of a default-valued identity.
    /// </summary>
    public static AdapterIdentity? FirstOrDefaultStruct(
        this IReadOnlyList<AdapterIdentity> list,
        Func<AdapterIdentity, bool> predicate)
    {
        foreach (var item in list)
            if (predicate(item)) return item;
        return null;
    }
}
