/*
 * Declares the COM interface an encoder filter exposes for picking a codec and reading or writing
 * its parameters, along with the codec and profile numbers passed through it. Test shows the call
 * order: create the filter, query it for the interface, check that H264 is supported, then select
 * it.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities;

namespace TelnoRen.Video.DirectShow.Definitions.NVIDIA
{
    public static partial class NVIDIAFilters
    {
        /// <summary>
        /// The interface is IUnknown-based, so the order of the methods below fixes their vtable
        /// slots and must not be rearranged.
        /// </summary>
        [
        ComImport, 
        Guid("4597F768-0F60-4E5B-B697-67EB2614DCB5"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
        ]
        public interface INVVESetting
        {

            /// <summary>
            /// PreserveSig hands back the raw HRESULT as an int instead of throwing, so each caller
            /// has to check it.
            /// </summary>
            [PreserveSig]
            int IsSupportedCodec(NVCodecType codecType);

            [PreserveSig]
            int IsSupportedCodecProfile(NVCodecType codecType,NVProfileType profileType );
            
            [PreserveSig]
            int SetCodecType( NVCodecType codecType );

            [PreserveSig]
            int GetCodecType(ref UInt32 pdwCodecType);

             [PreserveSig]
            int IsSupportedParam(ref UInt32 dwParamType);

           [PreserveSig]
             int SetParamValue(ref UInt32 dwParamType, IntPtr pData);

           [PreserveSig]
             int GetParamValue(ref UInt32 dwParamType, IntPtr pData);

          //NV_SET_DEFAULT
           [PreserveSig]
             int SetDefaultParam();

          //NV_GET_SEQ_DATA

          [PreserveSig]
          int GetSPSPPS(IntPtr pSPSPPSbfr, int nSizeSPSPPSbfr, ref int pDatasize);
        }

        public enum NVCodecType
        {
            MPEG1           = 1,
            MPEG2           = 2,
            MPEG4           = 3,
            H264            = 4
        }

        public enum NVProfileType
        {
            MPEG2ProfileMain = 0,
            H264BaseLine = 1,
            H264Main = 2,
            H264High = 3,
        };

        public static void Test()
        {
            var filter = (IBaseFilter)new NVIDIA_VideoEncoderFilter();
            // This cast queries the filter for INVVESetting and throws InvalidCastException if the
            // filter does not implement it.
            var nvencsetting = (INVVESetting)filter;
            int hr = nvencsetting.IsSupportedCodec(NVCodecType.H264);
            DsError.ThrowExceptionForHR(hr);
            hr = nvencsetting.SetCodecType(NVCodecType.H264);
            DsError.ThrowExceptionForHR(hr);
        }
        
    }
}
