/*
 * Checks how Connectivity turns camera device info from the MVS SDK into camera entries, how SDK
 * return codes become VideoExceptionMVS, and how the connectivity service behaves when
 * Initializer.Initialize reports failure. Connectivity.ToDeviceInfo reads the transport-specific
 * details from raw byte arrays inside SPECIAL_INFO, so the tests first marshal a typed GigE or
 * USB3 struct into a 540-byte block. The static constructor sets up logging before any test runs.
 * The last test builds the service with a device model that never reports a device.
 */
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.MVS;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using Xunit;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MotionCatalyst.Tests.Video.MVS
{
    /// <summary>
    /// Hikrobot MVS cameras: the device information the SDK reports turned into camera entries (only
    /// GEV/U3V devices, Fox/Lynx names shortened), SDK return codes turned into video exceptions, and
    /// the connectivity service when the MVS runtime is not installed (no camera).
    /// </summary>
    public class MvsTests
    {
        /// <summary>
        /// A static constructor runs once for the type, so logging is set up once however many
        /// tests in this class run.
        /// </summary>
        static MvsTests()
        {
            // The services log through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Returns the struct's unmanaged layout in an array of the requested length; bytes past
        /// Marshal.SizeOf&lt;T&gt;() stay zero. Callers here pass 540, the length of the
        /// SPECIAL_INFO byte fields.
        /// </summary>
        private static byte[] Bytes<T>(T value, int size) where T : struct
        {
            var bytes = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure to release.
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, bytes, 0, Marshal.SizeOf<T>());
            }
            finally
            {
                // The unmanaged block is freed in finally, so it is released even when marshaling
                // throws.
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        /// <summary>
        /// The USB3 field is left as a zeroed array of the same length, so only the GigE bytes
        /// carry data. The "1.0" device version is ignored by the expected DeviceVersion below.
        /// </summary>
        private static MyCamera.MV_CC_DEVICE_INFO GigE(string manufacturer, string model, string serial, uint ip) => new()
        {
            nTLayerType = MyCamera.MV_GIGE_DEVICE,
            SpecialInfo = new MyCamera.MV_CC_DEVICE_INFO.SPECIAL_INFO
            {
                stGigEInfo = Bytes(new MyCamera.MV_GIGE_DEVICE_INFO
                {
                    chManufacturerName = manufacturer, chModelName = model, chSerialNumber = serial, chDeviceVersion = "1.0", nCurrentIp = ip
                }, 540),
                stUsb3VInfo = new byte[540]
            }
        };

        [Fact]
        public void GigE_camera_is_listed_by_serial_number_with_a_short_name()
        {
            // The manufacturer "GEV" is accepted, and the model "MV-CA Fox 5" is shortened to
            // "Fox".
            var info = Assert.IsType<Connectivity.DeviceInfoGIGE>(Connectivity.ToDeviceInfo(GigE("GEV", "MV-CA Fox 5", "S123", 0x0100A8C0)));

            Assert.Equal(new VideoSourceIdentifier("S123", VideoSourceTypeEnum.MVS), info.identifier);
            Assert.Equal("Fox", info.Name);
            // DeviceVersion is the transport prefix plus the serial number, "GigE_" + "S123", not
            // the device's own "1.0".
            Assert.Equal("GigE_S123", info.DeviceVersion);
            // nCurrentIp is compared as the raw value given to IPAddress(long), with no byte
            // reordering in the test.
            Assert.Equal(new IPAddress(0x0100A8C0), info.Address);
        }

        [Fact]
        public void USB3_camera_is_versioned_by_its_device_number()
        {
            var stDevInfo = new MyCamera.MV_CC_DEVICE_INFO
            {
                nTLayerType = MyCamera.MV_USB_DEVICE,
                SpecialInfo = new MyCamera.MV_CC_DEVICE_INFO.SPECIAL_INFO
                {
                    stGigEInfo = new byte[540],
                    stUsb3VInfo = Bytes(new MyCamera.MV_USB3_DEVICE_INFO
                    {
                        chManufacturerName = "U3V", chModelName = "Lynx 2", chSerialNumber = "U9", chDeviceVersion = "2.0", nDeviceNumber = 3
                    }, 540)
                }
            };

            // Same path as GigE, but the bytes are read from stUsb3VInfo because nTLayerType is
            // MV_USB_DEVICE.
            var info = Assert.IsType<Connectivity.DeviceInfoUSB3>(Connectivity.ToDeviceInfo(stDevInfo));
            Assert.Equal("Lynx", info.Name);
            // For USB3 the version is "USB3_" plus nDeviceNumber, here 3, rather than the serial
            // "U9" or the "2.0" version string.
            Assert.Equal("USB3_3", info.DeviceVersion);
        }

        [Fact]
        public void Devices_of_other_makers_and_unknown_transports_are_skipped()
        {
            // A GigE device from the manufacturer "Other" gives null. Layer type 0x8, with
            // SpecialInfo left at its default, also gives null.
            Assert.Null(Connectivity.ToDeviceInfo(GigE("Other", "Cam", "S1", 1)));
            Assert.Null(Connectivity.ToDeviceInfo(new MyCamera.MV_CC_DEVICE_INFO { nTLayerType = 0x8 }));
        }

        [Fact]
        public void Device_bytes_shorter_than_the_structure_are_refused()
        {
            // Four bytes are fewer than the struct's marshaled size, so the conversion throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Connectivity.BytesToStruct<MyCamera.MV_GIGE_DEVICE_INFO>(new byte[4]));
        }

        [Theory]
        [InlineData(unchecked((int)0x80000204), VideoErrorEnum.LostConnection)]
        [InlineData(unchecked((int)0x80000221), VideoErrorEnum.LostConnection)]
        [InlineData(unchecked((int)0x80000106), VideoErrorEnum.Unknown)]
        public void SDK_error_code_becomes_a_video_exception(int code, VideoErrorEnum expected)
        {
            // A zero return code is success and must not throw.
            VideoExceptionMVS.ThrowIfError(0, "MV_CC_OpenDevice_NET");

            var ex = Assert.Throws<VideoExceptionMVS>(() => VideoExceptionMVS.ThrowIfError(code, "MV_CC_OpenDevice_NET"));
            Assert.Equal(code, ex.ErrorCode);
            Assert.Equal(expected, ex.ErrorType);
            // The X format prints a negative int as its two's-complement hex, so code 0x80000204
            // appears as "Error = 80000204".
            Assert.StartsWith($"Error = {code:X}", ex.Message);
        }

        [Fact]
        public void Without_the_MVS_runtime_the_service_finds_no_camera()
        {
            var initializer = new Initializer();
            // The test depends on Initialize returning false on a machine without the MVS runtime.
            Assert.False(initializer.Initialize());

            using var service = new Connectivity(initializer, new NoUsbDevices(), new ImmediateSchedulers());
            service.Update();

            Assert.Equal(0, service.Devices.Count);
            // With no device listed, asking for a source by serial gives null rather than
            // throwing.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("S123", VideoSourceTypeEnum.MVS)));
        }

        /// <summary>
        /// A device model whose callback registration does nothing and whose change set never
        /// emits, so no USB device ever arrives.
        /// </summary>
        private sealed class NoUsbDevices : IWindowsDeviceModel
        {
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback,
                Func<DeviceInfo, bool> filter = null) => Disposable.Empty;

            public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass,
                Func<DeviceInfo, bool> filter = null) => Observable.Never<IChangeSet<DeviceInfo>>();

            public void Dispose() { }
        }
    }
}
