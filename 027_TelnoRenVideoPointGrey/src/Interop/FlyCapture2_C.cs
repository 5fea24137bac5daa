using System;
using System.Runtime.InteropServices;
namespace TelnoRen.Video.PointGrey.Interop
{
    /// <summary>
    /// Imports of the FlyCapture2 C library that the camera code calls. The library is loaded by
    /// PointGreyInitialize from the PointGrey folder beside the program; while it is not loaded, every
    /// call here throws DllNotFoundException. Each function returns an fc2Error to check with
    /// PointGreyError.ThrowExceptionForError.
    /// </summary>
    public static class FlyCapture2_C
    {
        public const string DLL_NAME = "FlyCapture2_C.dll";

        // Library
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetLibraryVersion(ref fc2Version pVersion);

        /// <summary>
        /// Returns a pointer to a static ANSI description of the error; the caller must not free it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr fc2ErrorToDescription(fc2Error error);

        // Context
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2CreateContext(ref IntPtr pContext);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2DestroyContext(IntPtr context);

        /// <summary>
        /// The driver keeps calling the delegate until fc2UnregisterCallback, so the caller must keep it referenced.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2RegisterCallback(IntPtr context, fc2BusEventCallback enumCallback, fc2BusCallbackType callbackType, IntPtr pParameter, ref IntPtr pCallbackHandle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2UnregisterCallback(IntPtr context, IntPtr callbackHandle);

        // Enumeration and connection
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetNumOfCameras(IntPtr context, ref uint pNumCameras);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetCameraSerialNumberFromIndex(IntPtr context, uint index, ref uint pSerialNumber);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetCameraFromSerialNumber(IntPtr context, uint serialNumber, ref fc2PGRGuid pGuid);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2Connect(IntPtr context, ref fc2PGRGuid guid);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2Disconnect(IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetCameraInfo(IntPtr context, ref fc2CameraInfo pCameraInfo);

        // Images
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2CreateImage(ref fc2Image pImage);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2DestroyImage(ref fc2Image image);

        /// <summary>
        /// Points the image at caller memory of dataSize bytes; the memory must outlive the image.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SetImageData(ref fc2Image pImage, IntPtr pData, uint dataSize);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SetImageDimensions(ref fc2Image pImage, uint rows, uint cols, uint stride, fc2PixelFormat pixelFormat, fc2BayerTileFormat bayerFormat);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2ConvertImage(ref fc2Image pImageIn, ref fc2Image pImageOut);

        // GigE context
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2CreateGigEContext(ref IntPtr pContext);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetNumStreamChannels(IntPtr context, ref uint numChannels);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetGigEStreamChannelInfo(IntPtr context, uint channel, ref fc2GigEStreamChannel pChannel);

        // Capture
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2StartCapture(IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2StopCapture(IntPtr context);

        /// <summary>
        /// Waits (per the configured grab timeout) for the next image and points pImage at it; the
        /// data stays valid until the image is destroyed or the next retrieve.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2RetrieveBuffer(IntPtr context, ref fc2Image pImage);

        // Configuration and properties
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetConfiguration(IntPtr context, ref fc2Config config);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SetConfiguration(IntPtr context, ref fc2Config config);

        /// <summary>
        /// Reads the property named by prop.type into prop.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetProperty(IntPtr context, ref fc2Property prop);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SaveToMemoryChannel(IntPtr context, uint channel);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2RestoreFromMemoryChannel(IntPtr context, uint channel);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetEmbeddedImageInfo(IntPtr context, ref fc2EmbeddedImageInfo pInfo);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SetEmbeddedImageInfo(IntPtr context, ref fc2EmbeddedImageInfo pInfo);

        // Format 7
        /// <summary>
        /// info.mode names the mode asked about; pSupported is a C boolean.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetFormat7Info(IntPtr context, ref fc2Format7Info info, ref int pSupported);

        /// <summary>
        /// settingsAreValid tells whether the camera accepts the settings; packetInfo gets the packet
        /// sizes for them.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2ValidateFormat7Settings(IntPtr context, ref fc2Format7ImageSettings imageSettings, [MarshalAs(UnmanagedType.Bool)] ref bool settingsAreValid, ref fc2Format7PacketInfo packetInfo);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2GetFormat7Configuration(IntPtr context, ref fc2Format7ImageSettings imageSettings, ref uint packetSize, ref float percentage);

        /// <summary>
        /// Sets the Format7 mode with a packet size in bytes.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern fc2Error fc2SetFormat7ConfigurationPacket(IntPtr context, ref fc2Format7ImageSettings imageSettings, uint packetSize);
    }
}
