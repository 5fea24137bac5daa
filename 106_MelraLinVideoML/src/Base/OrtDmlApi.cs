/*
 * Describes the DirectML execution provider's native function table as a struct of delegate
 * fields, together with the option types taken by its device-options append call. Each delegate
 * returns an ONNX Runtime status pointer, which is zero on success.
 */
using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace MelraLin.Video.ML.Base;

/// <summary>
/// P/Invoke surface for onnxruntime's DirectML EP API.
/// </summary>
public struct OrtDmlApi
{
    /// <summary>
    /// The fields keep the default sequential layout, so their declaration order is what matches
    /// them to the entries of a native table marshaled into this struct.
    /// </summary>
    public DSessionOptionsAppendExecutionProvider_DML SessionOptionsAppendExecutionProvider_DML;
    public DSessionOptionsAppendExecutionProvider_DML1 SessionOptionsAppendExecutionProvider_DML1;
    public DCreateGPUAllocationFromD3DResource CreateGPUAllocationFromD3DResource;
    public DFreeGPUAllocation FreeGPUAllocation;
    public DGetD3D12ResourceFromAllocation GetD3D12ResourceFromAllocation;
    public DSessionOptionsAppendExecutionProvider_DML2 SessionOptionsAppendExecutionProvider_DML2;

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DSessionOptionsAppendExecutionProvider_DML(IntPtr options, int device_id);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DSessionOptionsAppendExecutionProvider_DML1(
        IntPtr options, IntPtr dml_device, IntPtr cmd_queue);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DCreateGPUAllocationFromD3DResource(IntPtr d3d_resource, out IntPtr dml_resource);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DFreeGPUAllocation(IntPtr dml_resource);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DGetD3D12ResourceFromAllocation(IntPtr provider, IntPtr dml_resource, out IntPtr d3d_resource);

    /// <summary>
    /// Takes the options struct by reference, so both of its fields cross the native boundary
    /// together: a preference and a 32-bit filter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DSessionOptionsAppendExecutionProvider_DML2(
        IntPtr options, ref OrtDmlDeviceOptions device_opts);
}

public enum OrtDmlPerformancePreference
{
    Default = 0,
    HighPerformance = 1,
    MinimumPower = 2,
}

public enum OrtDmlDeviceFilter : uint
{
    /// <summary>
    /// All bits are set, so Any covers Gpu (1), Npu (2) and combinations such as Gpu | Npu = 3.
    /// </summary>
    Any = uint.MaxValue,
    Gpu = 1 << 0,
    Npu = 1 << 1,
}

public struct OrtDmlDeviceOptions
{
    public OrtDmlPerformancePreference Preference;
    public OrtDmlDeviceFilter Filter;
}
