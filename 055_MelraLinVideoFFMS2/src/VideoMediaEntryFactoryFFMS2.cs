/*
 * Creates a new VideoMediaEntryFFMS2 for each file, passing the file, player, settings, root group
 * and sinks while ignoring the index. Each call to CreateClockFactory or CreateTimerFactory
 * returns a new multimedia-based clock or timer factory.
 */
using System.Collections.Generic;
using System.IO;
using MelraLin.TimeLine;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Win32.Time;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Factory for creating VideoMediaEntryFFMS2 instances.
/// </summary>
public sealed class VideoMediaEntryFactoryFFMS2 : IVideoMediaEntryFactory
{
    /// <inheritdoc />
    public IMediaEntry Create(
        int index,
        FileInfo file,
        TimeLinePlayer2 player,
        IVideoPlayerSettings playerSettings,
        ITimeLineGroup rootGroup,
        IReadOnlyList<IVideoSink>? videoSinks = null)
    {
        return new VideoMediaEntryFFMS2(
            file: file,
            player: player,
            playerSettings: playerSettings,
            rootGroup: rootGroup,
            videoSink: videoSinks);
    }

    /// <inheritdoc />
    public IPrecisionClockFactory CreateClockFactory() => new PrecisionClockMultiMediaFactory();

    /// <inheritdoc />
    public IPrecisionTimerFactory CreateTimerFactory() => new PrecisionTimerMultimediaFactory();
}
