/*
 * Declares sequential, four-byte-packed structures holding video converter settings: input and
 * output interlace mode, FourCC, aspect, crop and size, plus resize, sharpen, field and CPU
 * options, and a source and destination rectangle pair.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using TelnoRen.Utilities.Interop;
using RECT = TelnoRen.Utilities.Interop.Win32.RECT;

namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
    /// <summary>
    /// Pack = 4 caps field alignment at four bytes and fields follow declaration order, so
    /// reordering or retyping any member changes the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CONVERTER_PROPS2
    {
        public eVCInterlace    eInterlaceIn;
        public Int32        fccInput;
        public Int32        nAspectIn;
        public RECT         rcCrop;
        public Int32        bAspectToCrop;
        public eVCInterlace    eInterlaceOut;
        public Int32        fccOutput;
        public tagSIZE      szOutput;
        public Int32        nAspectOut;
        public eVCKeepAspect   eKeepAspect2;
        public eVCResize       eResize;
        public Int32           nSharpen;
        public eVCFieldProcess  eFieldProcess;
        public eOptimization   optimization;
        public Int32        dwUseCPUMask;
    }

    /// <summary>
    /// Two RECT values laid out back to back with no other fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CONVERTER_RECTS
    {
        public RECT rcSource;
        public RECT rcDest;
    }
}
