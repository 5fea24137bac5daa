/*
 * Reads AMD GPU memory totals and usage through native calls into the AMD Display Library.
 * Initialize creates an ADL context and records the adapter index, GetMemoryInfo reuses that
 * context to query total memory and current VRAM usage and converts them to bytes, and Dispose
 * destroys the context. GetMemoryInfo returns null until Initialize has succeeded and again after
 * Dispose. Failures are logged and reported as false or null instead of thrown.
 */
using System.Runtime.InteropServices;

using MotionCatalyst.Logging;

namespace MelraLin.Video.Core.GPU;

/// <summary>
/// AMD GPU memory provider using the AMD Display Library (ADL).
/// Requires atiadlxx.dll.
/// </summary>
public sealed class AmdGpuMemoryProvider : IGpuMemoryProvider, IDisposable
{
    private const string AdlDll64 = "atiadlxx.dll";
    private const string AdlDll32 = "atiadlxy.dll";

    /// <summary>
    /// Stays -1 until Initialize succeeds; after that it is the deviceIndex passed in, given
    /// unchanged to each ADL query as the adapter index.
    /// </summary>
    private int _adapterIndex = -1;
    /// <summary>
    /// Handle filled in by ADL2_Main_Control_Create and passed to every later ADL2 call; zero means
    /// no live context.
    /// </summary>
    private IntPtr _context = IntPtr.Zero;
    private bool _isInitialized;
    private bool _disposed;

    // ADL constants
    private const int ADL_OK = 0;
    private const int ADL_MAX_PATH = 256;

    public bool IsAvailable { get; private set; }
    public string VendorName => "AMD";

    public bool Initialize(int deviceIndex)
    {
        // A repeat call after success returns true without creating a second context, while a
        // failed call leaves _isInitialized false so the next call tries again.
        if (_isInitialized)
            return IsAvailable;

        try
        {
            // Initialize ADL
            int result = ADL2_Main_Control_Create(MemoryAllocCallback, 1, ref _context);
            // Any nonzero ADL status counts as failure; no state is kept, so the provider stays
            // unavailable.
            if (result != ADL_OK)
            {
                Log.Model.Debug($"AMD ADL initialization failed with code {result}");
                return false;
            }

            _adapterIndex = deviceIndex;
            _isInitialized = true;
            IsAvailable = true;
            Log.Model.Info($"AMD GPU memory provider initialized for adapter {deviceIndex}");
            return true;
        }
        catch (DllNotFoundException)
        {
            // Raised when the ADL DLL cannot be loaded, as on machines without AMD drivers, so it
            // is logged only at debug level.
            Log.Model.Debug("AMD ADL library not found - AMD GPU monitoring unavailable");
            return false;
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to initialize AMD GPU memory provider");
            return false;
        }
    }

    public GpuMemoryInfo? GetMemoryInfo()
    {
        // Guards against use before Initialize and after Dispose, which clears both values.
        if (!IsAvailable || _context == IntPtr.Zero)
            return null;

        try
        {
            ADLMemoryInfo2 memoryInfo = new();
            int result = ADL2_Adapter_MemoryInfo2_Get(_context, _adapterIndex, ref memoryInfo);

            if (result != ADL_OK)
            {
                Log.Model.Debug($"Failed to get AMD GPU memory info, code {result}");
                return null;
            }

            // Get current usage
            int usage = 0;
            // Dedicated VRAM usage is tried first, then overall VRAM usage; if both fail, usage is
            // reported as 0 instead of failing the whole query.
            result = ADL2_Adapter_DedicatedVRAMUsage_Get(_context, _adapterIndex, ref usage);
            if (result != ADL_OK)
            {
                result = ADL2_Adapter_VRAMUsage_Get(_context, _adapterIndex, ref usage);
                if (result != ADL_OK)
                {
                    Log.Model.Debug($"Failed to get AMD GPU memory usage, code {result}");
                    usage = 0;
                }
            }

            ulong total = (ulong)memoryInfo.iMemorySize;
            // Example: usage 2048 becomes 2048 × 1024 × 1024 = 2,147,483,648 bytes; with a total
            // of 8,589,934,592, free memory is 6,442,450,944.
            ulong used = (ulong)usage * 1024 * 1024; // usage is in MB

            // Free memory is clamped to 0 when reported usage exceeds the total, since the
            // unsigned subtraction would otherwise wrap to a huge value.
            return new GpuMemoryInfo
            {
                TotalMemory = total,
                UsedMemory = used,
                FreeMemory = total > used ? total - used : 0
            };
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to get AMD GPU memory information");
            return null;
        }
    }

    public void Dispose()
    {
        // Repeat calls do nothing.
        if (_disposed)
            return;

        if (_isInitialized && _context != IntPtr.Zero)
        {
            try
            {
                ADL2_Main_Control_Destroy(_context);
            }
            catch (Exception ex)
            {
                Log.Model.Debug(ex, "Error shutting down AMD ADL");
            }
        }

        // Clearing this state makes later GetMemoryInfo calls return null.
        _context = IntPtr.Zero;
        _isInitialized = false;
        IsAvailable = false;
        _disposed = true;
    }

    // P/Invoke declarations for ADL
    private static readonly ADL_Main_Memory_Alloc MemoryAllocCallback = (size) =>
    {
        // ADL calls this to allocate the memory it hands back; keeping the delegate in a static
        // field keeps it reachable, so the garbage collector cannot free it while native code may
        // still call it.
        return Marshal.AllocHGlobal(size);
    };

    [DllImport(AdlDll64, CallingConvention = CallingConvention.Cdecl)]
    private static extern int ADL2_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters, ref IntPtr context);

    [DllImport(AdlDll64, CallingConvention = CallingConvention.Cdecl)]
    private static extern int ADL2_Main_Control_Destroy(IntPtr context);

    [DllImport(AdlDll64, CallingConvention = CallingConvention.Cdecl)]
    private static extern int ADL2_Adapter_MemoryInfo2_Get(IntPtr context, int adapterIndex, ref ADLMemoryInfo2 memoryInfo);

    [DllImport(AdlDll64, CallingConvention = CallingConvention.Cdecl)]
    private static extern int ADL2_Adapter_DedicatedVRAMUsage_Get(IntPtr context, int adapterIndex, ref int usage);

    [DllImport(AdlDll64, CallingConvention = CallingConvention.Cdecl)]
    private static extern int ADL2_Adapter_VRAMUsage_Get(IntPtr context, int adapterIndex, ref int usage);

    /// <summary>
    /// Sequential layout with a fixed 256-character inline string mirrors the native struct, so
    /// field order and sizes must stay as they are for ADL to fill it correctly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct ADLMemoryInfo2
    {
        public long iMemorySize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
        public string strMemoryType;
        public long iMemoryBandwidth;
        public long iHyperMemorySize;
        public long iInvisibleMemorySize;
        public long iVisibleMemorySize;
        public long iVramVendorRevId;
    }

    /// <summary>
    /// Must match the Cdecl convention used by the ADL imports above, since ADL invokes this
    /// callback natively.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr ADL_Main_Memory_Alloc(int size);
}
