// Stand-in for MvCamCtrl.NET (Hikrobot MVS SDK .NET binding, device SDK, not served): the camera
// class, its constants and structures as the callers use them. No camera is found here: device
// enumeration reports none, and every call on a camera fails with an error code, as the SDK does
// for a device handle that was never created.
using System;
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;

        /// <summary>
        /// The error this stand-in reports for any call on a camera: no device was created.
        /// </summary>
        private const int NoDevice = unchecked((int)0x80000000);

        // Transport layers (bits, so several can be enumerated at once).
        public const uint MV_GIGE_DEVICE = 0x00000001;
        public const uint MV_USB_DEVICE = 0x00000004;

        // Access modes.
        public const uint MV_ACCESS_Exclusive = 1;
        public const uint MV_ACCESS_Monitor = 7;

        public const uint MV_EXCEPTION_DEV_DISCONNECT = 0x00008001;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void cbExceptiondelegate(uint nMsgType, IntPtr pUser);

        /// <summary>
        /// Members here take plain sequential values counted up from the Undefined member, unlike
        /// the SDK, whose pixel types carry their own format codes, so compare these members only
        /// by name and never store or exchange their numbers.
        /// </summary>
        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Undefined = -1,
            PixelType_Gvsp_Mono8,
            PixelType_Gvsp_Mono10,
            PixelType_Gvsp_Mono10_Packed,
            PixelType_Gvsp_Mono12,
            PixelType_Gvsp_Mono12_Packed,
            PixelType_Gvsp_Mono16,
            PixelType_Gvsp_BayerGR8,
            PixelType_Gvsp_BayerRG8,
            PixelType_Gvsp_BayerGB8,
            PixelType_Gvsp_BayerBG8,
            PixelType_Gvsp_BayerGR10,
            PixelType_Gvsp_BayerRG10,
            PixelType_Gvsp_BayerGB10,
            PixelType_Gvsp_BayerBG10,
            PixelType_Gvsp_BayerGR12,
            PixelType_Gvsp_BayerRG12,
            PixelType_Gvsp_BayerGB12,
            PixelType_Gvsp_BayerBG12,
            PixelType_Gvsp_BayerGR10_Packed,
            PixelType_Gvsp_BayerRG10_Packed,
            PixelType_Gvsp_BayerGB10_Packed,
            PixelType_Gvsp_BayerBG10_Packed,
            PixelType_Gvsp_BayerGR12_Packed,
            PixelType_Gvsp_BayerRG12_Packed,
            PixelType_Gvsp_BayerGB12_Packed,
            PixelType_Gvsp_BayerBG12_Packed,
            PixelType_Gvsp_BayerGR16,
            PixelType_Gvsp_BayerRG16,
            PixelType_Gvsp_BayerGB16,
            PixelType_Gvsp_BayerBG16,
            PixelType_Gvsp_YUV422_Packed,
            PixelType_Gvsp_YUV422_YUYV_Packed
        }

        public enum MV_XML_InterfaceType
        {
            IFT_IValue,
            IFT_IBase,
            IFT_IInteger,
            IFT_IBoolean,
            IFT_ICommand,
            IFT_IFloat,
            IFT_IString,
            IFT_IRegister,
            IFT_ICategory,
            IFT_IEnumeration,
            IFT_IEnumEntry,
            IFT_IPort
        }

        public enum MV_XML_AccessMode
        {
            AM_NI,
            AM_NA,
            AM_WO,
            AM_RO,
            AM_RW,
            AM_Undefined
        }

        public enum MV_GRAB_STRATEGY
        {
            MV_GrabStrategy_OneByOne,
            MV_GrabStrategy_LatestImagesOnly,
            MV_GrabStrategy_LatestImages,
            MV_GrabStrategy_UpcomingImage
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_INTVALUE_EX
        {
            public long nCurValue;
            public long nMax;
            public long nMin;
            public long nInc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_FLOATVALUE
        {
            public float fCurValue;
            public float fMax;
            public float fMin;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_ENUMVALUE
        {
            public uint nCurValue;
            public uint nSupportedNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public uint[] nSupportValue;
        }

        /// <summary>
        /// The SDK's structure holds version and MAC address fields ahead of nTLayerType; this
        /// layout leaves them out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;

            /// <summary>
            /// The transport-specific part (GigE or USB3 Vision device information) as raw bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SPECIAL_INFO
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
                public byte[] stGigEInfo;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
                public byte[] stUsb3VInfo;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>
        /// Only some of the SDK's fields are kept, and not at the SDK's offsets, so bytes filled in
        /// by the real SDK would not read correctly through this layout; here no device is ever
        /// reported, so nothing is marshaled into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            public uint nCurrentIp;
            public uint nNetExport;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chManufacturerName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chModelName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chDeviceVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string chSerialNumber;
        }

        /// <summary>
        /// Like the GigE structure, this keeps a subset of the SDK's fields at other offsets than
        /// the SDK's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chManufacturerName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chModelName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chDeviceVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chSerialNumber;

            public uint nDeviceNumber;
        }

        /// <summary>
        /// Enumerates the devices of the given transport layers: none is present here.
        /// </summary>
        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            stDevList.nDeviceNum = 0;
            stDevList.pDeviceInfo = new IntPtr[256];
            return MV_OK;
        }

        /// <summary>
        /// Always false here, whatever the device or access mode, while the SDK checks whether the
        /// device can be opened.
        /// </summary>
        public static bool MV_CC_IsDeviceAccessible_NET(ref MV_CC_DEVICE_INFO stDevInfo, uint nAccessMode) => false;

        /// <summary>
        /// The SDK version, one byte per part: no SDK is installed, so 0.0.0.0.
        /// </summary>
        public static uint MV_CC_GetSDKVersion_NET() => 0;

        public IntPtr GetCameraHandle() => IntPtr.Zero;

        /// <summary>
        /// Creation always fails here, so no handle ever exists and every later instance call below
        /// also returns the same error code.
        /// </summary>
        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo) => NoDevice;
        public int MV_CC_DestroyDevice_NET() => NoDevice;
        public int MV_CC_OpenDevice_NET(uint nAccessMode, ushort nSwitchoverKey) => NoDevice;
        public int MV_CC_CloseDevice_NET() => NoDevice;
        public int MV_CC_RegisterExceptionCallBack_NET(cbExceptiondelegate cbException, IntPtr pUser) => NoDevice;
        public int MV_CC_StartGrabbing_NET() => NoDevice;
        public int MV_CC_GetImageBuffer_NET(IntPtr pFrame, int nMsec) => NoDevice;
        public int MV_GIGE_ForceIpEx_NET(uint nIP, uint nSubNetMask, uint nDefaultGateWay) => NoDevice;
        public int MV_CC_StopGrabbing_NET() => NoDevice;
        public int MV_CC_SetGrabStrategy_NET(MV_GRAB_STRATEGY enGrabStrategy) => NoDevice;
        public int MV_CC_SetOutputQueueSize_NET(uint nOutputQueueSize) => NoDevice;
        public int MV_CC_SetImageNodeNum_NET(uint nNum) => NoDevice;
        public int MV_CC_GetOptimalPacketSize_NET() => NoDevice;
        public int MV_CC_GetIntValueEx_NET(string strKey, ref MVCC_INTVALUE_EX pstValue) => NoDevice;
        public int MV_CC_SetIntValueEx_NET(string strKey, long nValue) => NoDevice;
        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE pstValue) => NoDevice;
        public int MV_CC_SetFloatValue_NET(string strKey, float fValue) => NoDevice;
        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE pstValue) => NoDevice;
        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) => NoDevice;
        public int MV_CC_SetEnumValueByString_NET(string strKey, string sValue) => NoDevice;
        public int MV_CC_GetBoolValue_NET(string strKey, ref bool pbValue) => NoDevice;
        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue) => NoDevice;
        public int MV_CC_SetCommandValue_NET(string strKey) => NoDevice;
        public int MV_XML_GetGenICamXML_NET(IntPtr pData, uint nDataSize, ref uint pnDataLen) => NoDevice;
        public int MV_XML_GetNodeInterfaceType_NET(string pstrName, ref MV_XML_InterfaceType pInterfaceType) => NoDevice;
        public int MV_XML_GetNodeAccessMode_NET(string pstrName, ref MV_XML_AccessMode pAccessMode) => NoDevice;
    }
}
