namespace MelraLin.ObvaNex.Dto
{
    /// <summary>
    /// Zero means no streaming protocol.
    /// </summary>
    public enum StreamingMediaProtocol
    {
        None = 0,

        // Microsoft's Silverlight Smooth Streaming Protocol
        MicrosoftSmoothStreaming = 1,

        // Apple's HTTP Live Streaming Protocol
        AppleHttpLiveStreaming = 2,

        // MPEG Dynamic Adaptive Streaming over HTTP Standard
        MpegDash = 3,

        // Adobe's HTTP Dynamic Streaming Protocol
        AdobeHds = 4,

        // RTSP
        Rtsp = 5,

        // RTMP
        Rtmp = 6
    }
}
