/*
 * Watches Windows device classes and reports each matching device as Added or Removed, through a
 * callback or a DynamicData change set. AddDeviceCallback creates a ClassWatch, records it under
 * _lock and starts it. Start registers Configuration Manager notifications and runs a first
 * Rescan, and each later notification queues another Rescan on the thread pool. Rescan enumerates
 * the class through SetupAPI, applies the filter and compares the result with the devices it last
 * reported, keyed by instance id without regard to case. Disposing a watch unregisters its
 * notifications and drops it from the model; disposing the model disposes every watch it still
 * holds and refuses new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;

namespace MotionCatalyst.Installation.Windows
{
    /// <summary>
    /// Reports the devices of a device class that are present, and their plugging and unplugging.
    /// A subscription first reports every present device as Added, then rescans the class on each
    /// Plug and Play notification and reports the devices that appeared (Added) or went (Removed).
    /// Outside Windows no device is present and nothing is reported.
    /// </summary>
    public sealed class WindowsDeviceModel : IWindowsDeviceModel
    {
        /// <summary>
        /// Guards _watches and _disposed only; watches are started and disposed outside it, so
        /// device callbacks never run while it is held.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<ClassWatch> _watches = new List<ClassWatch>();
        /// <summary>
        /// Once set it is never cleared, and AddDeviceCallback throws ObjectDisposedException from
        /// then on.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Returns the watch itself. Devices already present are reported as Added on the calling
        /// thread before this returns, and later changes are reported on thread-pool threads. A
        /// null filter keeps every device.
        /// </summary>
        public IDisposable AddDeviceCallback(
            DeviceClassInfo deviceClass,
            Action<DeviceInfo, DeviceEventTypeEnum> callback,
            Func<DeviceInfo, bool>? filter = null)
        {
            ArgumentNullException.ThrowIfNull(deviceClass);
            ArgumentNullException.ThrowIfNull(callback);

            // Built before the disposed check, so a rejected watch has never started and holds no
            // registrations that would need undoing.
            var watch = new ClassWatch(this, deviceClass, callback, filter);
            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                _watches.Add(watch);
            }
            // Outside the lock; on a non-Windows system Start returns at once and the watch never
            // reports anything.
            watch.Start();
            return watch;
        }

        public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(
            DeviceClassInfo deviceClass,
            Func<DeviceInfo, bool>? filter = null)
        {
            // DynamicData calls this lambda for each subscriber and disposes the returned watch
            // when that subscriber unsubscribes, so each subscriber gets its own watch and its own
            // initial batch of Added devices.
            return ObservableChangeSet.Create<DeviceInfo>(list => AddDeviceCallback(deviceClass, (device, eventType) =>
            {
                if (eventType == DeviceEventTypeEnum.Added)
                {
                    list.Add(device);
                }
                else
                {
                    // The device passed for Removed is the instance that was stored in _present
                    // when it was reported Added, so the same object is removed from the list.
                    list.Remove(device);
                }
            }, filter));
        }

        /// <summary>
        /// A second call returns at the flag check. The list is copied and cleared under the lock
        /// and the watches are disposed outside it; each watch's Forget then finds nothing left to
        /// remove.
        /// </summary>
        public void Dispose()
        {
            ClassWatch[] watches;
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                watches = _watches.ToArray();
                _watches.Clear();
            }
            foreach (var watch in watches)
            {
                watch.Dispose();
            }
        }

        /// <summary>
        /// Called from ClassWatch.Dispose, so a watch disposed by its subscriber is no longer held
        /// by the model.
        /// </summary>
        private void Forget(ClassWatch watch)
        {
            lock (_lock)
            {
                _watches.Remove(watch);
            }
        }

        /// <summary>
        /// One subscription: the devices last seen (by instance id) and the Plug and Play
        /// notification registrations that trigger a rescan.
        /// </summary>
        private sealed class ClassWatch : IDisposable
        {
            private readonly WindowsDeviceModel _owner;
            private readonly DeviceClassInfo _deviceClass;
            private readonly Action<DeviceInfo, DeviceEventTypeEnum> _callback;
            private readonly Func<DeviceInfo, bool>? _filter;
            /// <summary>
            /// Devices already reported as Added, keyed by instance id without regard to case; it
            /// is read and changed only inside Rescan under _scanLock.
            /// </summary>
            private readonly Dictionary<string, DeviceInfo> _present = new Dictionary<string, DeviceInfo>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Handles returned by CM_Register_Notification; locked on itself because Register and
            /// Dispose can run on different threads.
            /// </summary>
            private readonly List<IntPtr> _registrations = new List<IntPtr>();
            private readonly NativeMethods.CmNotifyCallback _notifyCallback;
            /// <summary>
            /// Serialises rescans, since several notifications can queue rescans at once and two
            /// unsynchronised diffs against _present could report the same device twice.
            /// </summary>
            private readonly object _scanLock = new object();
            /// <summary>
            /// Volatile because the notification thread and pool threads read it without a lock.
            /// </summary>
            private volatile bool _disposed;

            public ClassWatch(WindowsDeviceModel owner, DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback, Func<DeviceInfo, bool>? filter)
            {
                _owner = owner;
                _deviceClass = deviceClass;
                _callback = callback;
                _filter = filter;
                // Kept in a field so the delegate outlives every native call into it.
                _notifyCallback = OnNotification;
            }

            /// <summary>
            /// Every class type other than Setup is treated as a device interface class, which
            /// selects both the notification filter and the enumeration flags.
            /// </summary>
            private bool IsInterfaceClass => _deviceClass.Type != DeviceClassType.Setup;

            /// <summary>
            /// Registration comes before the first Rescan, so a device that arrives between the two
            /// causes a later rescan instead of being missed. A failed registration is not kept,
            /// and the watch then still reports the initial scan.
            /// </summary>
            public void Start()
            {
                if (!OperatingSystem.IsWindows())
                {
                    return;
                }

                if (IsInterfaceClass)
                {
                    // One registration per GUID; a class with no GUIDs registers nothing, and
                    // Rescan then finds no devices.
                    foreach (var guid in _deviceClass.Guids)
                    {
                        Register(NativeMethods.CmNotifyFilter.ForInterfaceClass(guid));
                    }
                }
                else
                {
                    // A setup class has no class-wide notification: every device instance event
                    // triggers the rescan, which keeps only the devices of the class.
                    Register(NativeMethods.CmNotifyFilter.ForAllDeviceInstances());
                }

                Rescan();
            }

            private void Register(NativeMethods.CmNotifyFilter filter)
            {
                // No context pointer is passed, because the callback reaches its state through the
                // delegate's own instance.
                var result = NativeMethods.CM_Register_Notification(ref filter, IntPtr.Zero, _notifyCallback, out var handle);
                if (result == NativeMethods.CR_SUCCESS)
                {
                    lock (_registrations)
                    {
                        _registrations.Add(handle);
                    }
                }
            }

            /// <summary>
            /// The action and event data are ignored because every notification causes a full
            /// rescan; ERROR_SUCCESS is returned in every case.
            /// </summary>
            private int OnNotification(IntPtr notify, IntPtr context, int action, IntPtr eventData, int eventDataSize)
            {
                // The rescan runs off the notification thread, which must return quickly.
                if (!_disposed)
                {
                    Task.Run(Rescan);
                }
                return NativeMethods.ERROR_SUCCESS;
            }

            /// <summary>
            /// For example, with _present holding A and B and a scan finding B and C, it reports A
            /// as Removed and then C as Added, and B stays silent. Removals always come before
            /// additions, and callbacks run under _scanLock, so a slow callback delays later
            /// rescans.
            /// </summary>
            private void Rescan()
            {
                lock (_scanLock)
                {
                    // A rescan that has already passed this check finishes its reports even if
                    // Dispose runs in the meantime.
                    if (_disposed)
                    {
                        return;
                    }

                    var found = new Dictionary<string, DeviceInfo>(StringComparer.OrdinalIgnoreCase);
                    foreach (var guid in _deviceClass.Guids)
                    {
                        foreach (var device in Enumerate(guid, IsInterfaceClass))
                        {
                            if (_filter == null || _filter(device))
                            {
                                // A device found under more than one GUID of the class is kept
                                // once, and the last one found wins.
                                found[device.DeviceInstanceId] = device;
                            }
                        }
                    }

                    // ToList takes a copy of the vanished ids so that _present can be changed
                    // inside the loop.
                    foreach (var gone in _present.Keys.Where(id => !found.ContainsKey(id)).ToList())
                    {
                        var device = _present[gone];
                        _present.Remove(gone);
                        _callback(device, DeviceEventTypeEnum.Removed);
                    }

                    foreach (var (id, device) in found)
                    {
                        if (_present.ContainsKey(id))
                        {
                            continue;
                        }
                        _present[id] = device;
                        _callback(device, DeviceEventTypeEnum.Added);
                    }
                }
            }

            private static List<DeviceInfo> Enumerate(Guid guid, bool interfaceClass)
            {
                var devices = new List<DeviceInfo>();
                // A setup class enumerates present device instances only; an interface class adds
                // the interface flag, giving 0x2 | 0x10 = 0x12.
                var flags = NativeMethods.DIGCF_PRESENT | (interfaceClass ? NativeMethods.DIGCF_DEVICEINTERFACE : 0);
                var set = NativeMethods.SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, flags);
                // A failed query gives an empty list, which Rescan treats as every device gone, so
                // each one is reported as Removed.
                if (set == NativeMethods.INVALID_HANDLE_VALUE)
                {
                    return devices;
                }

                try
                {
                    // SetupDiEnumDeviceInfo requires cbSize set to the structure size; the same
                    // structure is reused for every index.
                    var data = new NativeMethods.SpDevinfoData { cbSize = (uint)Marshal.SizeOf<NativeMethods.SpDevinfoData>() };
                    // Stops at the first index for which the call returns false, whether at the
                    // end of the list or on an error.
                    for (uint index = 0; NativeMethods.SetupDiEnumDeviceInfo(set, index, ref data); index++)
                    {
                        var instanceId = GetInstanceId(set, ref data);
                        // The instance id is the key of _present, so a device without one cannot
                        // be tracked and is skipped.
                        if (string.IsNullOrEmpty(instanceId))
                        {
                            continue;
                        }
                        // A property that cannot be read becomes an empty string. Only
                        // interface-class devices carry the GUID they were found under;
                        // setup-class devices get an empty list.
                        devices.Add(new DeviceInfo(
                            GetProperty(set, ref data, NativeMethods.SPDRP_FRIENDLYNAME),
                            GetProperty(set, ref data, NativeMethods.SPDRP_DEVICEDESC),
                            GetProperty(set, ref data, NativeMethods.SPDRP_CLASS),
                            data.ClassGuid,
                            instanceId,
                            interfaceClass ? new List<Guid> { guid } : new List<Guid>()));
                    }
                }
                finally
                {
                    // Frees the set even if building a DeviceInfo throws.
                    NativeMethods.SetupDiDestroyDeviceInfoList(set);
                }
                return devices;
            }

            private static string GetInstanceId(IntPtr set, ref NativeMethods.SpDevinfoData data)
            {
                // Holds 200 characters; if the id does not fit, the call fails, the result is an
                // empty string and the device is skipped.
                var buffer = new StringBuilder(NativeMethods.MAX_DEVICE_ID_LEN);
                return NativeMethods.SetupDiGetDeviceInstanceId(set, ref data, buffer, buffer.Capacity, out _) ? buffer.ToString() : string.Empty;
            }

            private static string GetProperty(IntPtr set, ref NativeMethods.SpDevinfoData data, uint property)
            {
                // 1024 bytes hold 512 UTF-16 characters; a longer property makes the call fail and
                // is read as empty.
                var buffer = new byte[1024];
                if (!NativeMethods.SetupDiGetDeviceRegistryProperty(set, ref data, property, out _, buffer, (uint)buffer.Length, out var required))
                {
                    return string.Empty;
                }
                // The required byte count is capped at the buffer length. For example, "USB Hub"
                // with its terminator needs 16 bytes, which decode to 8 characters, and trimming
                // the NUL leaves "USB Hub".
                return Encoding.Unicode.GetString(buffer, 0, (int)Math.Min(required, (uint)buffer.Length)).TrimEnd('\0');
            }

            /// <summary>
            /// _disposed is set first, so a notification that arrives during unregistering queues
            /// no new rescan; the handles are unregistered outside the lock.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                IntPtr[] registrations;
                lock (_registrations)
                {
                    registrations = _registrations.ToArray();
                    _registrations.Clear();
                }
                foreach (var registration in registrations)
                {
                    NativeMethods.CM_Unregister_Notification(registration);
                }
                _owner.Forget(this);
            }
        }

        private static class NativeMethods
        {
            public const int ERROR_SUCCESS = 0;
            public const uint CR_SUCCESS = 0;
            public const uint DIGCF_PRESENT = 0x2;
            public const uint DIGCF_DEVICEINTERFACE = 0x10;
            public const uint SPDRP_DEVICEDESC = 0x0;
            public const uint SPDRP_CLASS = 0x7;
            public const uint SPDRP_FRIENDLYNAME = 0xC;
            public const int MAX_DEVICE_ID_LEN = 200;
            public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            private const int CM_NOTIFY_FILTER_FLAG_ALL_DEVICE_INSTANCES = 0x2;
            private const int CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE = 0;
            private const int CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE = 2;

            /// <summary>
            /// Matches the Winapi calling convention that cfgmgr32 uses to call back.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Winapi)]
            public delegate int CmNotifyCallback(IntPtr notify, IntPtr context, int action, IntPtr eventData, int eventDataSize);

            /// <summary>CM_NOTIFY_FILTER: four DWORDs and a union as large as a device instance id.</summary>
            [StructLayout(LayoutKind.Explicit, Size = 16 + MAX_DEVICE_ID_LEN * 2)]
            public struct CmNotifyFilter
            {
                [FieldOffset(0)] public int cbSize;
                [FieldOffset(4)] public int Flags;
                [FieldOffset(8)] public int FilterType;
                [FieldOffset(12)] public int Reserved;
                /// <summary>
                /// ClassGuid overlaps the start of the union and is set only by the interface
                /// filter; the structure is 16 + 200 * 2 = 416 bytes, and cbSize is taken from
                /// that.
                /// </summary>
                [FieldOffset(16)] public Guid ClassGuid;

                public static CmNotifyFilter ForInterfaceClass(Guid classGuid) => new CmNotifyFilter
                {
                    cbSize = Marshal.SizeOf<CmNotifyFilter>(),
                    FilterType = CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE,
                    ClassGuid = classGuid
                };

                public static CmNotifyFilter ForAllDeviceInstances() => new CmNotifyFilter
                {
                    cbSize = Marshal.SizeOf<CmNotifyFilter>(),
                    Flags = CM_NOTIFY_FILTER_FLAG_ALL_DEVICE_INSTANCES,
                    FilterType = CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE
                };
            }

            /// <summary>
            /// The IntPtr field makes the size differ between 32-bit and 64-bit processes, which is
            /// why cbSize is taken from Marshal.SizeOf.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SpDevinfoData
            {
                public uint cbSize;
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;
            }

            /// <summary>
            /// Returns a CONFIGRET code, which Register compares with CR_SUCCESS.
            /// </summary>
            [DllImport("cfgmgr32.dll")]
            public static extern uint CM_Register_Notification(ref CmNotifyFilter filter, IntPtr context, CmNotifyCallback callback, out IntPtr notifyContext);

            [DllImport("cfgmgr32.dll")]
            public static extern uint CM_Unregister_Notification(IntPtr notifyContext);

            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string? enumerator, IntPtr hwndParent, uint flags);

            [DllImport("setupapi.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SpDevinfoData deviceInfoData);

            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SpDevinfoData deviceInfoData, uint property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

            [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SpDevinfoData deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

            [DllImport("setupapi.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
        }
    }
}
