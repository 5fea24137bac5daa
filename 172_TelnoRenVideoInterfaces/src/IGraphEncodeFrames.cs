/*
 * Encodes a list of IVideoFrame objects into an output file. It also acts as a view endpoint that
 * windows can attach to. Progress is reported as a double, and the run ends in either a finished
 * or an aborted event.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Video.Interfaces
{
    public interface IGraphEncodeFrames
        : IVideoViewEndpoint
    {
        VideoSourceSettingsCommon SourceSettingsCommon { get; set; }
        IList<IVideoFrame> VideoFrames { get; }
        string OutputFilename { get; set; }

        bool UsePixelConverter { get; }

        event Action EncodingFinished;
        event Action EncodingAborted;
        event Action<double> EncodingProgress;

        bool Stop();
        bool Run();
    }
}
