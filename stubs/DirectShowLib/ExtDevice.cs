// Stand-in for DirectShowLib (COM interop for DirectShow): external devices (a DV tape deck), their
// transport and time code (edevdefs.h). There is no DirectShow here, so no device is found and no object
// implements these interfaces. Values count from ED_BASE (0x1000) as the external-device API does.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    /// <summary>Capabilities asked through IAMExtDevice.GetCapability; also the values it answers with.</summary>
    public enum ExtDeviceCaps
    {
        DeviceType = 0x1000 + 1
    }

    public interface IAMExtDevice
    {
        int GetCapability(ExtDeviceCaps Capability, out ExtDeviceCaps pValue, out double pdblValue);
    }

    /// <summary>Transport modes of a tape deck.</summary>
    public enum ExtTransportModes
    {
        Play = 0x1000 + 200,
        Stop = 0x1000 + 201,
        Freeze = 0x1000 + 202,
        Thaw = 0x1000 + 203,
        FF = 0x1000 + 204,
        Rew = 0x1000 + 205,
        Record = 0x1000 + 206,
        PlayFastestFwd = 0x1000 + 210,
        PlayFastestRev = 0x1000 + 212,
        RewFastest = 0x1000 + 214
    }

    /// <summary>Transport parameters (basic, video and audio).</summary>
    public enum ExtTransportParameters
    {
        RawExtDevCmd = 0x1000 + 920
    }

    public enum ExtTransportCaps
    {
    }

    public enum ExtTransportMediaStates
    {
    }

    public enum ExtTransportStatus
    {
    }

    public enum ExtTransportAudio
    {
    }

    public enum ExtTransportEdit
    {
    }

    /// <summary>SMPTE time code: frame rate, fraction and the BCD-packed hh:mm:ss:ff in dwFrames.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TimeCode
    {
        public short wFrameRate;
        public short wFrameFract;
        public int dwFrames;
    }

    /// <summary>A time code with the tick it was read at and its flags.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TimeCodeSample
    {
        public long qwTick;
        public TimeCode timecode;
        public int dwUser;
        public int dwFlags;
    }

    public interface IAMTimecodeReader
    {
        int GetTimecode(out TimeCodeSample pTimecodeSample);
    }
}
