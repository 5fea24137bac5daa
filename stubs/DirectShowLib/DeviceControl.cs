// Stand-in for DirectShowLib (COM interop for DirectShow): the property interfaces of capture devices
// (video proc amp, analog video decoder, kernel-streaming pin mediums) and their enumerations
// (strmif.h, ks.h). There is no DirectShow here, so no device implements them.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [Flags]
    public enum VideoProcAmpFlags
    {
        None = 0x0,
        Auto = 0x1,
        Manual = 0x2
    }

    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags);

        int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags);

        int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags);
    }

    /// <summary>Analog video standards; the masks combine the standards of one family.</summary>
    [Flags]
    public enum AnalogVideoStandard
    {
        None = 0x00000000,
        NTSC_M = 0x00000001,
        NTSC_M_J = 0x00000002,
        NTSC_433 = 0x00000004,
        PAL_B = 0x00000010,
        PAL_D = 0x00000020,
        PAL_G = 0x00000040,
        PAL_H = 0x00000080,
        PAL_I = 0x00000100,
        PAL_M = 0x00000200,
        PAL_N = 0x00000400,
        PAL_60 = 0x00000800,
        SECAM_B = 0x00001000,
        SECAM_D = 0x00002000,
        SECAM_G = 0x00004000,
        SECAM_H = 0x00008000,
        SECAM_K = 0x00010000,
        SECAM_K1 = 0x00020000,
        SECAM_L = 0x00040000,
        SECAM_L1 = 0x00080000,
        PAL_N_COMBO = 0x00100000,
        NTSCMask = 0x00000007,
        PALMask = 0x00100FF0,
        SECAMMask = 0x000FF000
    }

    public interface IAMAnalogVideoDecoder
    {
        int get_AvailableTVFormats(out AnalogVideoStandard lAnalogVideoStandard);

        int put_TVFormat(AnalogVideoStandard lAnalogVideoStandard);

        int get_TVFormat(out AnalogVideoStandard plAnalogVideoStandard);

        int get_HorizontalLocked(out bool plLocked);

        int put_VCRHorizontalLocking(bool lVCRHorizontalLocking);

        int get_VCRHorizontalLocking(out bool plVCRHorizontalLocking);

        int get_NumberOfLines(out int plNumberOfLines);

        int put_OutputEnable(bool lOutputEnable);

        int get_OutputEnable(out bool plOutputEnable);
    }

    /// <summary>A kernel-streaming pin, which reports the mediums (physical connections) it supports.</summary>
    public interface IKsPin
    {
        /// <summary>Hands back a CoTaskMem block: a KSMultipleItem header followed by Count RegPinMedium entries.</summary>
        int KsQueryMediums(out IntPtr ppmi);
    }

    /// <summary>REGPINMEDIUM: a medium (a class of physical connection) and two medium-specific values.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RegPinMedium
    {
        public Guid clsMedium;
        public int dw1;
        public int dw2;
    }

    /// <summary>KSMULTIPLE_ITEM: the size of a block of items and their count.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KSMultipleItem
    {
        public int Size;
        public int Count;
    }

    /// <summary>The search directions of ICaptureGraphBuilder2.FindInterface (LOOK_* of the Windows SDK).</summary>
    public static class FindDirection
    {
        public static readonly Guid UpstreamOnly = new Guid("ac798be0-98e3-11d1-b3f1-00aa003761c5");
        public static readonly Guid DownstreamOnly = new Guid("ac798be1-98e3-11d1-b3f1-00aa003761c5");
    }

    /// <summary>WAVEFORMATEX: the format block of an audio media type.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }
}
