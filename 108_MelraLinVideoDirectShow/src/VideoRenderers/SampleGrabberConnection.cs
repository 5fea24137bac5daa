using System.Runtime.InteropServices;
using DirectShowLib;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.DirectShow.VideoRenderers;

/// <summary>
/// Framework-free connect logic so it can be unit-tested with a recording <see
/// cref="ISampleGrabberGraphConnector"/> instead of a real DirectShow graph.
/// </summary>
public static class SampleGrabberConnection
{
    /// <summary>
    /// Optionally resets the source output pin's format-selection preference, then runs RenderStream.
    /// A source without a configurable capture pin is tolerated and connect proceeds; any RenderStream
    /// failure throws — the graph is not left half-connected.
    /// </summary>
    public static void ConnectWithRenderStream(
        ISampleGrabberGraphConnector connector,
        bool resetFormatPreference,
        string sourceName)
    {
        // A missing configurable pin is only logged. The connection still proceeds.
        if (resetFormatPreference && !connector.TryResetFormatPreference())
        {
            Log.Video.Info($"\"{sourceName}\" has no IAMStreamConfig capture pin, letting intelligent connect pick the format");
        }

        var hr = connector.RenderStream();
        // Only negative HRESULTs fail. Positive success codes are accepted.
        if (hr < 0)
        {
            // When no error text is found, the hex code becomes the exception message.
            var dsError = DsError.GetErrorText(hr);
            throw new VideoException(
                VideoErrorEnum.UnsupportedVideoFormat,
                $"Could not connect \"{sourceName}\" to the sample grabber (HRESULT 0x{hr:X8})",
                new COMException(dsError ?? $"0x{hr:X8}", hr));
        }
    }

    /// <summary>
    /// A successful RenderStream connection leaves the sample grabber's output pin with a
    /// valid connection media type; anything else means no frame format was negotiated.
    /// </summary>
    public static MediaTypeDS RequireConnectedMediaType(MediaTypeDS connectionMediaType, string sourceName) =>
        connectionMediaType
        ?? throw new VideoException(
            VideoErrorEnum.UnsupportedVideoFormat,
            $"\"{sourceName}\" is not connected to the sample grabber: no video format could be negotiated with the source filter");
}
