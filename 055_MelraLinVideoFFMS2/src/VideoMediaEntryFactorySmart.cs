/*
 * Chooses a media entry implementation for each file from its extension. Files ending in .nut
 * become VideoMediaEntryFFmpeg; every other file is created by the FFMS2 factory held in a field.
 * The extension check is case-insensitive and uses the invariant culture. Clock and timer
 * factories always come from the FFMS2 factory, so entries of both kinds get the same kind of
 * timing sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelraLin.TimeLine;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Win32.Time;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Smart factory that selects the appropriate VideoMediaEntry implementation
/// based on file type detection.
/// </summary>
public sealed class VideoMediaEntryFactorySmart : IVideoMediaEntryFactory
{
    private readonly VideoMediaEntryFactoryFFMS2 _ffms2Factory;

    /// <summary>
    /// Initializes a new instance of <see cref="VideoMediaEntryFactorySmart"/>.
    /// </summary>
    public VideoMediaEntryFactorySmart()
    {
        _ffms2Factory = new VideoMediaEntryFactoryFFMS2();
    }

    /// <inheritdoc />
    public IMediaEntry Create(
        int index,
        FileInfo file,
        TimeLinePlayer2 player,
        IVideoPlayerSettings playerSettings,
        ITimeLineGroup rootGroup,
        IReadOnlyList<IVideoSink>? videoSinks = null)
    {
        // A file named clip.NUT matches; a file named clip.nut.mp4 has the extension .mp4 and goes
        // to FFMS2.
        if (file.Extension.Equals(".nut", StringComparison.InvariantCultureIgnoreCase))
        {
            // No buffer config is passed here, so this entry's buffered playback stays off and
            // every frame is decoded directly; the index is not used on this branch.
            return new VideoMediaEntryFFmpeg(
                file: file,
                player: player,
                playerSettings: playerSettings,
                rootGroup: rootGroup,
                videoSink: videoSinks);
        }
        else
        {
            return _ffms2Factory.Create(
                index: index,
                file: file,
                player: player,
                playerSettings: playerSettings,
                rootGroup: rootGroup,
                videoSinks: videoSinks);
        }
    }

    /// <inheritdoc />
    public IPrecisionClockFactory CreateClockFactory() => _ffms2Factory.CreateClockFactory();

    /// <inheritdoc />
    public IPrecisionTimerFactory CreateTimerFactory() => _ffms2Factory.CreateTimerFactory();
}
