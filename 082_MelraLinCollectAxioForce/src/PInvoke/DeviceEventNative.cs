using System;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.AxioForce.PInvoke
{
    /// <summary>
    /// Native DeviceEvent structure returned by AxioForce SDK callback.
    /// Layout must match ApiServiceC.h DeviceEventC exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public unsafe struct DeviceEventNative
    {
        /// <summary>
        /// Expected size in bytes - must match C++ static_assert.
        /// </summary>
        public const int ExpectedSize = 312;

        /// <summary>
        /// Device timestamp in microseconds.
        /// </summary>
        public ulong Timestamp;

        /// <summary>
        /// Device name as fixed-size ANSI string.
        /// </summary>
        public fixed byte Name[256];

        /// <summary>
        /// Number of sensors.
        /// </summary>
        public int SensorCount;

        /// <summary>
        /// Device temperature (only valid if has_temperature is non-zero).
        /// </summary>
        public float Temperature;

        /// <summary>
        /// Non-zero if temperature measurement is valid.
        /// </summary>
        public byte HasTemperature;

        /// <summary>
        /// Pointer to sensor data array (managed during callback only).
        /// </summary>
        public double* Data;

        /// <summary>
        /// Number of elements in data array.
        /// </summary>
        public nuint DataCount;

        /// <summary>
        /// Pointer to internal sensor data array (managed during callback only).
        /// </summary>
        public double* InternalData;

        /// <summary>
        /// Number of elements in internal data array.
        /// </summary>
        public nuint InternalDataCount;

        /// <summary>
        /// Runs once, on first use of the type; a mismatch throws TypeLoadException there, before
        /// any event is read with a wrong layout.
        /// </summary>
        static DeviceEventNative()
        {
            // Verify struct size matches C++ layout
            if (sizeof(DeviceEventNative) != ExpectedSize)
            {
                throw new TypeLoadException(
                    $"DeviceEventNative size mismatch: expected {ExpectedSize}, got {sizeof(DeviceEventNative)}. " +
                    "Check struct layout matches ApiServiceC.h DeviceEventC.");
            }
        }

        /// <summary>
        /// Gets the device name as a .NET string.
        /// </summary>
        public readonly string GetName()
        {
            // Pinning is needed because Name is a fixed buffer inside the struct and its address
            // is handed to the marshaler.
            fixed (byte* namePtr = Name)
            {
                // Reads up to the first zero byte; if the native side fills all 256 bytes with no
                // terminator, the read runs past the buffer.
                return Marshal.PtrToStringAnsi((nint)namePtr) ?? string.Empty;
            }
        }
    }
}
