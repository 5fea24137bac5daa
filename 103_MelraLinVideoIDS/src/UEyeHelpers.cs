/*
 * Lists attached uEye cameras in two steps: it asks the driver for a count, then passes it a
 * native buffer sized for that many records. A static lock means only one enumeration through this
 * class talks to the SDK at a time. The class also holds the driver DLL names and minimum version
 * that the native loader checks.
 */
using System.Runtime.InteropServices;
using MelraLin.Video.IDS.Error;
using MelraLin.Video.IDS.Interop;
using static MelraLin.Video.IDS.Interop.uEye;

namespace MelraLin.Video.IDS;

/// <summary>
/// Collection of helper functions for UEye API.
/// </summary>
public static class UEyeHelpers
{
    // DLL filenames for 32 and 64 bit versions of the driver
    public const string DRIVER_DLL_NAME_X86 = "ueye_api.dll";
    public const string DRIVER_DLL_NAME_X64 = "ueye_api_64.dll";

    private static readonly Lock _syncRoot = new();

    // Minimum supported version of the uEyeCamera driver
    public static Version MinimumSupportedVersion => new(4, 61, 1);

    public static unsafe UEYE_CAMERA_INFO[] GetCameraList(IuEye uEye)
    {
        // guard concurrent SDK accesses
        using var scope = _syncRoot.EnterScope();

        var camCount = 0;
        var result = uEye.is_GetNumberOfCameras(&camCount);
        UEyeError.ThrowExceptionForError(uEye, "is_GetCameraList", result);

        if (camCount == 0)
            return [];

        var structSize = Marshal.SizeOf<UEYE_CAMERA_INFO>();
        var info = sizeof(uint);    // number of uEye cameras
        // The buffer is a 4-byte camera count followed by camCount records, and the header tells
        // the driver how many records fit. With 2 cameras and record size S, it holds 4 + 2S bytes
        // and the second record starts at offset 4 + S.
        var memory = Marshal.AllocHGlobal(info + camCount * structSize);
        Marshal.WriteInt32(memory, camCount);

        try
        {
            result = uEye.is_GetCameraList(memory.ToPointer());
            UEyeError.ThrowExceptionForError(uEye, "is_GetCameraList", result);

            // If the header no longer holds the count that was written, the list is rejected
            // rather than read with a mismatched count.
            if (Marshal.ReadInt32(memory) != camCount)
                throw new InvalidOperationException();

            var camInfo = new UEYE_CAMERA_INFO[camCount];
            for (var i = 0; i < camCount; ++i)
            {
                var ptr = memory + info + (i * structSize);

                camInfo[i] = Marshal.PtrToStructure<UEYE_CAMERA_INFO>(ptr);
            }
            return camInfo;
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }
    }
}
