// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the
// binding's entry points as this part calls them. The native library is not present, so every call fails as
// the binding does without it (DllNotFoundException); no camera is ever found or opened.
using System;
using System.Text;

namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    /// <summary>
    /// Entry points into the PvAPI camera driver, in the form the camera code calls them: driver
    /// start-up, plug notifications, camera listing and look-up, opening and closing, the capture
    /// queue, named attribute access and colour interpolation. Every method throws the
    /// DllNotFoundException that Unavailable builds before it reads any argument. So none returns a
    /// tErr or a count, fills a buffer or struct, or assigns a ref or out argument. Callers such as
    /// ProsilicaGigEInitialize, which calls Initialize after loading the driver, get that exception
    /// instead of an error code.
    /// </summary>
    public static class Pv
    {
        /// <summary>
        /// Builds a new exception for each call rather than sharing one instance across calls and
        /// threads.
        /// </summary>
        private static DllNotFoundException Unavailable()
        {
            return new DllNotFoundException("PvAPI is not installed: the Prosilica GigE camera library (PvAPI.dll) is not available.");
        }

        /// <summary>
        /// ProsilicaGigEInitialize.Initialize catches this exception in its outer catch and logs
        /// it, so its _initialized flag stays false and it returns false.
        /// </summary>
        public static tErr Initialize() { throw Unavailable(); }

        public static tErr LinkCallbackRegister(tLinkCallback callback, tLinkEvent linkEvent, IntPtr context) { throw Unavailable(); }

        public static tErr LinkCallbackUnregister(tLinkCallback callback, tLinkEvent linkEvent) { throw Unavailable(); }

        /// <summary>
        /// Throws rather than returning a count, so connectedNum and the list keep the values the
        /// caller passed in.
        /// </summary>
        public static uint CameraListEx(tPvCameraInfoEx[] list, uint length, ref uint connectedNum, uint structSize) { throw Unavailable(); }

        public static uint CameraListUnreachableEx(tPvCameraInfoEx[] list, uint length, ref uint connectedNum, uint structSize) { throw Unavailable(); }

        public static tErr CameraInfoEx(uint uniqueId, ref tPvCameraInfoEx info, uint structSize) { throw Unavailable(); }

        public static tErr CameraIpSettingsGet(uint uniqueId, ref tPvIpSettings settings) { throw Unavailable(); }

        /// <summary>
        /// Throws before assigning camera, so no handle ever exists for CameraClose or for the
        /// capture and attribute calls to use.
        /// </summary>
        public static tErr CameraOpen(uint uniqueId, tAccessFlags accessFlag, out uint camera) { throw Unavailable(); }

        public static tErr CameraClose(uint camera) { throw Unavailable(); }

        public static tErr CaptureStart(uint camera) { throw Unavailable(); }

        public static tErr CaptureEnd(uint camera) { throw Unavailable(); }

        public static tErr CaptureQueueFrame(uint camera, IntPtr frame, tFrameCallback callback) { throw Unavailable(); }

        public static tErr CaptureQueueClear(uint camera) { throw Unavailable(); }

        public static tErr CaptureAdjustPacketSize(uint camera, uint maximumPacketSize) { throw Unavailable(); }

        public static tErr CommandRun(uint camera, string command) { throw Unavailable(); }

        public static tErr AttrExists(uint camera, string name) { throw Unavailable(); }

        /// <summary>
        /// The buffer and size are left as the caller passed them.
        /// </summary>
        public static tErr AttrEnumGet(uint camera, string name, StringBuilder buffer, uint bufferSize, ref uint size) { throw Unavailable(); }

        public static tErr AttrEnumSet(uint camera, string name, string value) { throw Unavailable(); }

        public static tErr AttrRangeEnum(uint camera, string name, StringBuilder buffer, uint bufferSize, ref uint size) { throw Unavailable(); }

        public static tErr AttrStringSet(uint camera, string name, string value) { throw Unavailable(); }

        public static tErr AttrBooleanGet(uint camera, string name, ref bool value) { throw Unavailable(); }

        public static tErr AttrUint32Get(uint camera, string name, ref uint value) { throw Unavailable(); }

        public static tErr AttrUint32Set(uint camera, string name, uint value) { throw Unavailable(); }

        public static tErr AttrRangeUint32(uint camera, string name, ref uint min, ref uint max) { throw Unavailable(); }

        public static tErr AttrFloat32Get(uint camera, string name, ref float value) { throw Unavailable(); }

        public static tErr AttrFloat32Set(uint camera, string name, float value) { throw Unavailable(); }

        public static tErr AttrRangeFloat32(uint camera, string name, ref float min, ref float max) { throw Unavailable(); }

        /// <summary>
        /// Interpolates the Bayer frame at pFrame into the red, green and blue planes.
        /// </summary>
        public static void ColorInterpolate(IntPtr pFrame, IntPtr bufferRed, IntPtr bufferGreen, IntPtr bufferBlue, uint pixelPadding, uint linePadding) { throw Unavailable(); }
    }
}
