/*
 * Chooses and builds the video media entry for a file, optionally with a frame buffer configured
 * from the video settings. The player type is read once, at construction. Only the FFSM2 player
 * type is handled; any other type makes Create throw. The clock and timer factories are not used
 * here and are handed back unchanged to whoever asks for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelraLin.TimeLine;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model;

public sealed class VideoMediaEntryFactory : IVideoMediaEntryFactory
{
    private readonly VideoPlayerType _videoPlayer;
    private readonly BufferedPlaybackSettings _bufferedPlaybackSettings;
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IPrecisionTimerFactory _timerFactory;

    public VideoMediaEntryFactory(ISettingsModel settingsModel, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory)
    {
        _videoPlayer = settingsModel.General.VideoPlayer;
        _bufferedPlaybackSettings = settingsModel.Video.BufferedPlayback;
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _timerFactory = timerFactory ?? throw new ArgumentNullException(nameof(timerFactory));
    }

    public IMediaEntry Create(int index, FileInfo file, TimeLinePlayer2 player, IVideoPlayerSettings playerSettings, ITimeLineGroup rootGroup, IReadOnlyList<IVideoSink> videoSinks = null)
    {
		// Buffering applies only when it is enabled and the player is in TakeFile mode; otherwise
		// the config is null. The long literals keep the MB-to-bytes multiplication in 64-bit
		// arithmetic, so 4096 MB gives 4,294,967,296 bytes instead of an int overflow.
		var bufferedConfig = _bufferedPlaybackSettings.Enabled && playerSettings.PlayerMode == VideoPlayerMode.TakeFile
            ? new VideoFrameBufferConfig
			{
			    MaxMemoryBytes = _bufferedPlaybackSettings.MaxMemoryPerVideoMB * 1024L * 1024L,
			    Lookahead = TimeSpan.FromMilliseconds(_bufferedPlaybackSettings.LookaheadMs),
			    Lookbehind = TimeSpan.FromMilliseconds(_bufferedPlaybackSettings.LookbehindMs)
			}
            : null;
        // Under the FFSM2 player type, .nut files (matched case-insensitively) get the
        // FFmpeg-based entry and every other file gets the FFMS2 entry.
        if (file.Extension.Equals(".nut", StringComparison.InvariantCultureIgnoreCase) && _videoPlayer == VideoPlayerType.FFSM2)
        {
            return new MelraLin.Video.FFMS2.VideoMediaEntryFFmpeg(file, player, playerSettings, rootGroup, videoSinks, bufferedConfig);
        }

        if (_videoPlayer == VideoPlayerType.FFSM2)
            return new MelraLin.Video.FFMS2.VideoMediaEntryFFMS2(file, player, playerSettings, rootGroup, videoSinks, bufferedConfig);

        // Reached for any player type other than FFSM2, whatever the file is.
        throw new ArgumentOutOfRangeException();
    }

    public IPrecisionClockFactory CreateClockFactory()
    {
        // Returns the same injected instance on every call, not a new factory.
        return _clockFactory;
    }

    public IPrecisionTimerFactory CreateTimerFactory()
    {
        return _timerFactory;
    }
}
