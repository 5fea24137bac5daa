using System.Runtime.InteropServices;
using SharpDX.Direct3D12;
using Vanara.PInvoke;

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Intended as a low-surface area interface to directml.dll,
/// and only as much interop as DirectMLExecutionProvider needs.
/// Will never be all DML API, so I won't even bother setting up
/// the full interop.
/// </summary>
public static class DML
{
    // https://github.com/microsoft/DirectML/blob/master/Libraries/DirectML.h#L15
    // https://github.com/microsoft/DirectML/blob/053a918b9f33ca5f1ace5a89790b333135009ccb/Libraries/DirectMLX.h#L17

    public static Guid IDMLDeviceGuid = Guid.Parse("6dbd6437-96fd-423f-a98c-ae5e7c2a573f");

    [DllImport("directml.dll", EntryPoint = "DMLCreateDevice", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern HRESULT DMLCreateDevice_(
        void* _d3d12Device,            // 0
        int _flags,                    // 1 = debug
        void* _riid,                   // 2 = dmlDeviceGuid
        void* _ppv                     // 3 = out
    );

    // fixed pointers are for forward-compatibility:
    // if we someday change DMLCreateDevice_ to accept mixed types,
    // we'll want to force the target address to stay the same.
    internal static unsafe HRESULT DMLCreateDevice(
        Device d3d12Device,
        DML.CreateDeviceFlags flags,
        Guid riid,
        out IntPtr ppv
    )
    {
        // A null device passes a null pointer through. DirectML then reports the failure as an
        // HRESULT rather than as a .NET exception.
        var unmanagedDeviceAddress = d3d12Device?.NativePointer ?? IntPtr.Zero;

        HRESULT __result0;
        // Pinning ppv gives native code a stable address to write the created interface pointer
        // into.
        fixed (void* __ppv = &ppv)
        {
            __result0 = DMLCreateDevice_(
                (void*)unmanagedDeviceAddress,
                (int)flags,
                (void*)&riid,
                __ppv
            );
        }

        // If we don't force .NET to consider d3d12Device a live object here,
        // then it will be released before it's used in native code.
        // The fact that it would be released to begin with means craziness upstream
        // of here (really should be using using(...)), but better to crash then
        // than crash later.
        GC.KeepAlive(d3d12Device);

        return __result0;
    }

    [DllImport("directml.dll", EntryPoint = "DMLCreateDevice1", CallingConvention = CallingConvention.StdCall)]
    public static unsafe extern HRESULT DMLCreateDevice1_(
        void* _d3d12Device,            // 0
        int _flags,                    // 1 = debug
        FeatureLevel featureLevel,     // 2 = DML_FEATURE_LEVEL_6_4
        void* _riid,                   // 3 = dmlDeviceGuid
        void* _ppv                     // 4 = out
    );

    // fixed pointers are for forward-compatibility:
    // if we someday change DMLCreateDevice_ to accept mixed types,
    // we'll want to force the target address to stay the same.
    internal static unsafe HRESULT DMLCreateDevice1(
        SharpDX.Direct3D12.Device d3d12Device,
        DML.CreateDeviceFlags flags,
        FeatureLevel featureLevel,
        Guid riid,
        out IntPtr ppv
    )
    {
        // A null device passes a null pointer through, and the failure comes back as an HRESULT.
        var unmanagedDeviceAddress = d3d12Device?.NativePointer ?? IntPtr.Zero;

        int __result0;
        fixed (void* __ppv = &ppv)
        {
            // The HRESULT is converted to int and back, so the value returned matches what the
            // native call gave.
            __result0 = (int)DMLCreateDevice1_(
                (void*)unmanagedDeviceAddress,
                (int)flags,
                featureLevel,
                (void*)&riid,
                __ppv
            );
        }

        // If we don't force .NET to consider d3d12Device a live object here,
        // then it will be released before it's used in native code.
        // The fact that it would be released to begin with means craziness upstream
        // of here (really should be using using(...)), but better to crash then
        // than crash later.
        GC.KeepAlive(d3d12Device);

        return (HRESULT)__result0;
    }

    /// <summary>
    /// The values are bit flags passed as an int to DMLCreateDevice, so they can be combined.
    /// </summary>
    [Flags]
    public enum CreateDeviceFlags : int
    {
        None = 0,
        Debug = 1 << 0
    }

    // https://github.com/microsoft/DirectML/blob/master/Libraries/DirectML.h#L132
    public enum FeatureLevel : int
    {
        /// <summary>
        /// The values are taken as they stand, encoded as major in the high nibble and minor in the
        /// next nibble. Example: 6.4 is 0x6400.
        /// </summary>
        DML_FEATURE_LEVEL_1_0 = 0x1000,
        DML_FEATURE_LEVEL_2_0 = 0x2000,
        DML_FEATURE_LEVEL_2_1 = 0x2100,
        DML_FEATURE_LEVEL_3_0 = 0x3000,
        DML_FEATURE_LEVEL_3_1 = 0x3100,
        DML_FEATURE_LEVEL_4_0 = 0x4000,
        DML_FEATURE_LEVEL_4_1 = 0x4100,
        DML_FEATURE_LEVEL_5_0 = 0x5000,
        DML_FEATURE_LEVEL_5_1 = 0x5100,
        DML_FEATURE_LEVEL_5_2 = 0x5200,
        DML_FEATURE_LEVEL_6_0 = 0x6000,
        DML_FEATURE_LEVEL_6_1 = 0x6100,
        DML_FEATURE_LEVEL_6_2 = 0x6200,
        DML_FEATURE_LEVEL_6_3 = 0x6300,
        DML_FEATURE_LEVEL_6_4 = 0x6400
    }
}
