// Stand-in for Vanara.PInvoke.SetupAPI: the device installation functions of setupapi.dll that the code calls,
// as plain P/Invoke declarations with the wrappers (device enumeration, device property) built on them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke
{
    public static class SetupAPI
    {
        private const string Lib = "setupapi.dll";

        /// <summary>Handle of a device information set.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public readonly struct HDEVINFO
        {
            private readonly IntPtr handle;

            public HDEVINFO(IntPtr preexistingHandle) => handle = preexistingHandle;

            public bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);

            public IntPtr DangerousGetHandle() => handle;
        }

        /// <summary>Owns a device information set; disposing destroys it.</summary>
        public sealed class SafeHDEVINFO : SafeHandle
        {
            public SafeHDEVINFO() : base(IntPtr.Zero, true) { }

            public SafeHDEVINFO(IntPtr preexistingHandle, bool ownsHandle = true) : base(IntPtr.Zero, ownsHandle) => SetHandle(preexistingHandle);

            public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);

            public static implicit operator HDEVINFO(SafeHDEVINFO h) => new HDEVINFO(h.handle);

            protected override bool ReleaseHandle() => SetupDiDestroyDeviceInfoList(handle);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;

            public static SP_DEVINFO_DATA Default => new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
        }

        [Flags]
        public enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        /// <summary>Device registry properties (SetupDiGetDeviceRegistryProperty).</summary>
        public enum SPDRP : uint
        {
            SPDRP_DEVICEDESC = 0x00000000,
            SPDRP_HARDWAREID = 0x00000001,
            SPDRP_COMPATIBLEIDS = 0x00000002,
            SPDRP_SERVICE = 0x00000004,
            SPDRP_CLASS = 0x00000007,
            SPDRP_CLASSGUID = 0x00000008,
            SPDRP_DRIVER = 0x00000009,
            SPDRP_MFG = 0x0000000B,
            SPDRP_FRIENDLYNAME = 0x0000000C,
            SPDRP_LOCATION_INFORMATION = 0x0000000D,
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,
            SPDRP_ENUMERATOR_NAME = 0x00000016,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;

            public DEVPROPKEY(Guid fmtid, uint pid)
            {
                this.fmtid = fmtid;
                this.pid = pid;
            }
        }

        /// <summary>The name of the service that drives the device.</summary>
        public static readonly DEVPROPKEY DEVPKEY_Device_Service = new DEVPROPKEY(new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0), 6);

        private const uint DEVPROP_TYPE_STRING = 0x00000012;
        private const uint DEVPROP_TYPE_UINT32 = 0x00000007;
        private const uint DEVPROP_TYPE_GUID = 0x0000000D;
        private const uint DEVPROP_TYPE_BOOLEAN = 0x00000011;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetClassDevsW")]
        private static extern IntPtr SetupDiGetClassDevsNative(IntPtr classGuid, string enumerator, IntPtr hwndParent, DIGCF flags);

        public static SafeHDEVINFO SetupDiGetClassDevs(IntPtr classGuid, string enumerator, HWND hwndParent, DIGCF flags) =>
            new SafeHDEVINFO(SetupDiGetClassDevsNative(classGuid, enumerator, hwndParent.DangerousGetHandle(), flags));

        [DllImport(Lib, SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport(Lib, SetLastError = true, EntryPoint = "SetupDiEnumDeviceInfo")]
        private static extern bool SetupDiEnumDeviceInfoNative(HDEVINFO deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>Enumerates every device of the set, in index order.</summary>
        public static IEnumerable<SP_DEVINFO_DATA> SetupDiEnumDeviceInfo(HDEVINFO deviceInfoSet)
        {
            for (uint i = 0; ; i++)
            {
                var data = SP_DEVINFO_DATA.Default;
                if (!SetupDiEnumDeviceInfoNative(deviceInfoSet, i, ref data))
                    yield break;
                yield return data;
            }
        }

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceInstanceIdW")]
        public static extern bool SetupDiGetDeviceInstanceId(HDEVINFO deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceRegistryPropertyW")]
        public static extern bool SetupDiGetDeviceRegistryProperty(HDEVINFO deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, SPDRP property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDevicePropertyW")]
        private static extern bool SetupDiGetDevicePropertyNative(HDEVINFO deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out uint propertyType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize, uint flags);

        /// <summary>
        /// Reads a device property; strings, 32-bit numbers, GUIDs and booleans come back typed, other types as raw bytes.
        /// </summary>
        public static bool SetupDiGetDeviceProperty(HDEVINFO deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, DEVPROPKEY propertyKey, out object value)
        {
            value = null;
            var key = propertyKey;
            SetupDiGetDevicePropertyNative(deviceInfoSet, ref deviceInfoData, ref key, out _, null, 0, out var size, 0);
            if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER || size == 0)
                return false;

            var buffer = new byte[size];
            if (!SetupDiGetDevicePropertyNative(deviceInfoSet, ref deviceInfoData, ref key, out var type, buffer, size, out _, 0))
                return false;

            value = type switch
            {
                DEVPROP_TYPE_STRING => Encoding.Unicode.GetString(buffer).TrimEnd('\0'),
                DEVPROP_TYPE_UINT32 => BitConverter.ToUInt32(buffer, 0),
                DEVPROP_TYPE_GUID => new Guid(buffer),
                DEVPROP_TYPE_BOOLEAN => buffer[0] != 0,
                _ => buffer
            };
            return true;
        }
    }
}
