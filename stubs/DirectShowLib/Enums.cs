// Stand-in for DirectShowLib (COM interop for DirectShow): the enumerations of the DirectShow API the
// code names, with the values of the Windows SDK headers (strmif.h, evcode.h, vfwmsgs.h).
namespace DirectShowLib
{
    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    /// <summary>Filter graph event codes (EC_*).</summary>
    public enum EventCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03,
        Time = 0x04,
        Repaint = 0x05,
        StErrStopped = 0x06,
        StErrStPlaying = 0x07,
        ErrorStPlaying = 0x08,
        PaletteChanged = 0x09,
        VideoSizeChanged = 0x0a,
        QualityChange = 0x0b,
        ShuttingDown = 0x0c,
        ClockChanged = 0x0d,
        Paused = 0x0e,
        OpeningFile = 0x10,
        BufferingData = 0x11,
        FullScreenLost = 0x12,
        Activate = 0x13,
        NeedRestart = 0x14,
        WindowDestroyed = 0x15,
        DisplayChanged = 0x16,
        Starvation = 0x17,
        OleEvent = 0x18,
        NotifyWindow = 0x19,
        StreamControlStopped = 0x1a,
        StreamControlStarted = 0x1b,
        EndOfSegment = 0x1c,
        SegmentStarted = 0x1d,
        LengthChanged = 0x1e,
        DeviceLost = 0x1f,
        StepComplete = 0x24,
        TimeCodeAvailable = 0x30,
        ExtDeviceModeChange = 0x31,
        StateChange = 0x32,
        GraphChanged = 0x50,
        ClockUnset = 0x51,
        VMRRenderDeviceSet = 0x53,
        VMRSurfaceFlipped = 0x54,
        VMRReconnectionFailed = 0x55,
        PreprocessComplete = 0x56,
        CodecApiEvent = 0x57
    }

    /// <summary>Video proc-amp properties (VideoProcAmp_*).</summary>
    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast = 1,
        Hue = 2,
        Saturation = 3,
        Sharpness = 4,
        Gamma = 5,
        ColorEnable = 6,
        WhiteBalance = 7,
        BacklightCompensation = 8,
        Gain = 9
    }

    /// <summary>Camera control properties (CameraControl_*).</summary>
    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt = 1,
        Roll = 2,
        Zoom = 3,
        Exposure = 4,
        Iris = 5,
        Focus = 6
    }

    /// <summary>Physical connector types of a crossbar pin (PhysConn_*).</summary>
    public enum PhysicalConnectorType
    {
        Video_Tuner = 1,
        Video_Composite = 2,
        Video_SVideo = 3,
        Video_RGB = 4,
        Video_YRYBY = 5,
        Video_SerialDigital = 6,
        Video_ParallelDigital = 7,
        Video_SCSI = 8,
        Video_AUX = 9,
        Video_1394 = 10,
        Video_USB = 11,
        Video_VideoDecoder = 12,
        Video_VideoEncoder = 13,
        Video_SCART = 14,
        Video_Black = 15,
        Audio_Tuner = 0x1000,
        Audio_Line = 0x1001,
        Audio_Mic = 0x1002,
        Audio_AESDigital = 0x1003,
        Audio_SPDIFDigital = 0x1004,
        Audio_SCSI = 0x1005,
        Audio_AUX = 0x1006,
        Audio_1394 = 0x1007,
        Audio_USB = 0x1008,
        Audio_AudioDecoder = 0x1009,

        // The same connectors under the names without underscore (aliases).
        VideoTuner = Video_Tuner,
        VideoComposite = Video_Composite,
        VideoSVideo = Video_SVideo,
        VideoRGB = Video_RGB,
        VideoYRYBY = Video_YRYBY,
        VideoSerialDigital = Video_SerialDigital,
        VideoParallelDigital = Video_ParallelDigital,
        VideoSCSI = Video_SCSI,
        VideoAUX = Video_AUX,
        VideoIEEE1394 = Video_1394,
        VideoUSB = Video_USB,
        VideoDecoder = Video_VideoDecoder,
        VideoEncoder = Video_VideoEncoder,
        VideoSCART = Video_SCART,
        AudioTuner = Audio_Tuner,
        AudioLine = Audio_Line,
        AudioMic = Audio_Mic,
        AudioAESDigital = Audio_AESDigital,
        AudioSPDIFDigital = Audio_SPDIFDigital,
        AudioSCSI = Audio_SCSI,
        AudioAUX = Audio_AUX,
        AudioIEEE1394 = Audio_1394,
        AudioUSB = Audio_USB,
        AudioDecoder = Audio_AudioDecoder
    }

    /// <summary>Dialogs of a video-for-windows compressor (VfwCompressDialog_*).</summary>
    public enum VfwCompressDialogs
    {
        Config = 0x01,
        About = 0x02,
        QueryConfig = 0x04,
        QueryAbout = 0x08
    }
}
