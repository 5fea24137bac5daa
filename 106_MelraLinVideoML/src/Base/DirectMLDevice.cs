using System.Runtime.InteropServices;
using Microsoft.ML.OnnxRuntime;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;

#pragma warning disable CA1416

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Shared D3D12 device + DirectML for all DML inference sessions.
/// </summary>
public sealed partial class DirectMLDevice : IDisposable
{
    /// <summary>
    /// Estimated VRAM budget per model type in MB.
    /// </summary>
    private static readonly Dictionary<string, long> ModelVramBudgetMb = new(
        StringComparer.Ordinal)
    {
        ["RTMDet Medium Golf F32"] = 125,
        ["RTMDet Medium F32"] = 125,
        ["RTMDet Nano F32"] = 25,
        ["RTMPose X-Large F32"] = 200,
        ["RTMPose X-Large Golf Club F32"] = 200,
        ["RTMPose Medium Golf Club F32"] = 75,
    };

    /// <summary>Default budget for unknown model types in MB.</summary>
    private const long DefaultModelBudgetMb = 200;

    /// <summary>Minimum free VRAM to leave after a budget reservation, in MB.</summary>
    private const long MinFreeAfterAllocationMb = 300;

    /// <summary>
    /// Only _device12 and _adapter3 are dropped in Dispose. The factory and adapter are never
    /// released in the code here.
    /// </summary>
    private readonly Factory2 _factory;
    private readonly Adapter _adapter;
    private readonly Adapter3? _adapter3; // null if not supported
    private readonly TelnoRen.Utilities.Ref.Ref<global::SharpDX.Direct3D12.Device> _device12;
    private readonly OrtDmlApi _dmlApi;

    public global::SharpDX.Direct3D12.Device Device12 => _device12.Value;
    public OrtDmlApi DmlApi => _dmlApi;
    public bool Debug { get; }
    /// <summary>
    /// Dedicated VRAM of the chosen adapter, in bytes — a static capability figure
    /// (total card memory), <em>not</em> the amount free right now.
    /// </summary>
    public long DedicatedVideoMemoryBytes { get; }

    /// <summary>
    /// Serializes <see cref="TryReserveSessionBudget"/>.
    /// </summary>
    private readonly Lock _budgetLock = new();

    public DirectMLDevice(bool debug, int deviceId)
    {
        Debug = debug;
        _factory = new Factory2(debug);
        _adapter = _factory.GetAdapter(deviceId);

        // Adapter3 exposes a real-time VRAM query; null when the interface is not available.
        _adapter3 = _adapter.QueryInterfaceOrNull<Adapter3>();

        var desc = _adapter.Description;
        DedicatedVideoMemoryBytes = desc.DedicatedVideoMemory;

        // This runs before the D3D12 device exists, so the logged free figure does not include
        // this device's own usage.
        var (freeMb, totalMb) = QueryVramMb();
        global::MotionCatalyst.Logging.Log.Analysis.Info(
            $"Using adapter: {desc.Description}, " +
            $"VRAM: {DedicatedVideoMemoryBytes / (1024 * 1024)} MB total, {freeMb} MB free" +
            (_adapter3 != null ? " (real-time query)" : " (static estimate)"));

        if (debug)
            global::SharpDX.Direct3D12.DebugInterface.Get().EnableDebugLayer();

        _device12 = new global::SharpDX.Direct3D12.Device(
            _adapter,
            global::SharpDX.Direct3D.FeatureLevel.Level_11_0
        ).Own();

        // 19 is the ORT API version passed in the request for the DML provider table. It must
        // match the OrtDmlApi layout being marshalled below.
        OrtHacks.VerifySuccess(OrtHacks.OrtGetExecutionProviderApi(
            "DML", 19, out var ortExecutionProviderApi
        ));

        if (ortExecutionProviderApi == IntPtr.Zero)
            throw new OrtHacks.OrtException("GetExecutionProviderApi returned null");

        // The struct is copied once, and its function pointers are used for the life of the
        // device.
        _dmlApi = Marshal.PtrToStructure<OrtDmlApi>(ortExecutionProviderApi);
    }

    /// <summary>
    /// Checks whether the estimated VRAM cost for this model type still leaves enough
    /// free VRAM for a per-session queue. Logs budget status.
    /// </summary>
    public bool TryReserveSessionBudget(string modelDetailName)
    {
        long costMb = GetModelBudgetMb(modelDetailName);

        // The cost lookup is done outside the lock. Only the VRAM query and the decision are
        // serialized. Nothing is deducted, so two reservations in a row can both see the same free
        // figure.
        using var _ = _budgetLock.EnterScope();

        var (freeMb, _) = QueryVramMb();
        // Example: 800 MB free minus a 200 MB model leaves 600, which is at least 300, so it
        // returns true. At 450 MB free, 250 would be left, so it returns false.
        long remaining = freeMb - costMb;

        if (remaining >= MinFreeAfterAllocationMb)
        {
            global::MotionCatalyst.Logging.Log.Analysis.Debug(
                $"Reserved per-session queue for '{modelDetailName}': " +
                $"cost {costMb} MB, free {freeMb} -> {remaining} MB " +
                $"(min headroom: {MinFreeAfterAllocationMb} MB)");
            return true;
        }

        global::MotionCatalyst.Logging.Log.Analysis.Info(
            $"Insufficient VRAM for per-session queue: '{modelDetailName}' needs {costMb} MB, " +
            $"free {freeMb} MB, would leave {remaining} MB " +
            $"(min headroom: {MinFreeAfterAllocationMb} MB). Using shared queue.");
        return false;
    }

    /// <summary>
    /// No-op.
    /// </summary>
    public void ReleaseSessionBudget(string modelDetailName) { }

    public void ResetBudget() { }

    /// <summary>
    /// Returns (freeMb, totalMb) of dedicated VRAM.
    /// Uses <see cref="Adapter3.QueryVideoMemoryInfo"/> when available
    /// (real-time); falls back to the static adapter description estimate otherwise.
    /// </summary>
    private (long freeMb, long totalMb) QueryVramMb()
    {
        long totalMb = DedicatedVideoMemoryBytes / (1024L * 1024L);

        if (_adapter3 != null)
        {
            try
            {
                // DXGI_MEMORY_SEGMENT_GROUP_LOCAL = 0 (dedicated video memory).
                var info = _adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.Local);
                // Budget is the OS-granted share for this process, not physical capacity. Free is
                // the budget minus current usage, floored at 0.
                long budgetMb = info.Budget / (1024L * 1024L);
                long currentMb = info.CurrentUsage / (1024L * 1024L);
                long freeMb = Math.Max(0, budgetMb - currentMb);

                // If budget is 0, try the non-local segment as a fallback.
                if (budgetMb == 0)
                {
                    var nonLocal = _adapter3.QueryVideoMemoryInfo(0, MemorySegmentGroup.NonLocal);
                    budgetMb = nonLocal.Budget / (1024L * 1024L);
                    currentMb = nonLocal.CurrentUsage / (1024L * 1024L);
                    freeMb = Math.Max(0, budgetMb - currentMb);
                }

                // The second value falls back to the adapter's dedicated total when no segment
                // reports a budget.
                return (freeMb, budgetMb > 0 ? budgetMb : totalMb);
            }
            catch (Exception ex)
            {
                global::MotionCatalyst.Logging.Log.Analysis.Debug(ex, "QueryVideoMemoryInfo failed, using static estimate");
            }
        }

        // Fallback: assume 70% free of total dedicated VRAM.
        return ((long)(totalMb * 0.7), totalMb);
    }

    /// <summary>
    /// Names are matched ordinally and are case-sensitive. Any unlisted name costs 200 MB.
    /// </summary>
    private static long GetModelBudgetMb(string modelDetailName) =>
        ModelVramBudgetMb.GetValueOrDefault(modelDetailName, DefaultModelBudgetMb);
}
#pragma warning restore CA1416
