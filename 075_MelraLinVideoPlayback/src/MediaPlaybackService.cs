using MelraLin.Collect.Core.Video;
using MelraLin.TimeLine;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using IVideoSink = MelraLin.Video.Core.IVideoSink;
using Lock = System.Threading.Lock;

namespace MelraLin.Video.Playback;

/// <summary>
/// Keeps the media entries of one <see cref="Playback.PlaybackService"/>: one video entry per
/// position index, each with its own sinks and enabled flag, plus placeholder entries that give
/// recorded data (force, pressure) its length on the same time line.
/// </summary>
public sealed class MediaPlaybackService : IDisposable
{
    /// <summary>
    /// A standalone service from a name ticks at 60 Hz.
    /// </summary>
    private static readonly TimeSpan StandaloneUpdateInterval = TimeSpan.FromSeconds(1 / 60d);

    private readonly IVideoMediaEntryFactory _factory;
    private readonly VideoPlayerMode _playerMode;
    private readonly IPrecisionClockFactory? _ownedClockFactory;
    private readonly Lock _syncRoot = new();
    private readonly Dictionary<int, IMediaEntry> _videoEntries = new();
    private readonly List<IMediaEntry> _dataEntries = new();
    private readonly Dictionary<int, IReadOnlyList<IVideoSink>?> _sinks = new();
    private readonly Dictionary<int, bool> _sourceEnabled = new();
    private bool _enabled = true;
    private bool _isDisposed;

    /// <summary>
    /// Uses the given service, e.g. a child of a player shared by several services; the service is
    /// disposed with this object.
    /// </summary>
    public MediaPlaybackService(IVideoMediaEntryFactory videoMediaEntryFactory, PlaybackService playbackService, VideoPlayerMode playerMode = VideoPlayerMode.Player)
    {
        _factory = videoMediaEntryFactory ?? throw new ArgumentNullException(nameof(videoMediaEntryFactory));
        PlaybackService = playbackService ?? throw new ArgumentNullException(nameof(playbackService));
        _playerMode = playerMode;
        Name = playbackService.Name;
    }

    /// <summary>
    /// Creates its own standalone service on the clock and timer of the factory.
    /// </summary>
    public MediaPlaybackService(IVideoMediaEntryFactory videoMediaEntryFactory, string name, VideoPlayerMode playerMode = VideoPlayerMode.Player)
    {
        _factory = videoMediaEntryFactory ?? throw new ArgumentNullException(nameof(videoMediaEntryFactory));
        _playerMode = playerMode;
        Name = name;
        _ownedClockFactory = _factory.CreateClockFactory();
        PlaybackService = PlaybackService.CreateStandalone(_ownedClockFactory, _factory.CreateTimerFactory(), name, StandaloneUpdateInterval);
    }

    public PlaybackService PlaybackService { get; }

    /// <summary>
    /// Used in log messages.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// A disabled service freezes its own state and that of every entry; each video entry is
    /// enabled only while both the service and its own source are enabled.
    /// </summary>
    public bool Enabled
    {
        get
        {
            using var _ = _syncRoot.EnterScope();
            return _enabled;
        }
        set
        {
            using var _ = _syncRoot.EnterScope();
            _enabled = value;
            PlaybackService.Enabled = value;
            foreach (var (index, entry) in _videoEntries)
                entry.Enabled = value && GetSourceEnabledLocked(index);
            foreach (var entry in _dataEntries)
                entry.Enabled = value;
        }
    }

    /// <summary>
    /// A source never switched off counts as enabled.
    /// </summary>
    public bool GetSourceEnabled(int index)
    {
        using var _ = _syncRoot.EnterScope();
        return GetSourceEnabledLocked(index);
    }

    public void SetSourceEnabled(int index, bool enabled)
    {
        using var _ = _syncRoot.EnterScope();
        _sourceEnabled[index] = enabled;
        if (_videoEntries.TryGetValue(index, out var entry))
            entry.Enabled = _enabled && enabled;
    }

    /// <summary>
    /// The sinks are kept for the index, so an entry opened there later draws into them too. Null
    /// items are dropped; null or an empty list detaches every sink.
    /// </summary>
    public void SetSinks(int index, IReadOnlyList<IVideoSink>? sinks)
    {
        var list = sinks?.Where(s => s is not null).ToList();
        using var _ = _syncRoot.EnterScope();
        _sinks[index] = list;
        if (_videoEntries.TryGetValue(index, out var entry))
            entry.Sinks = list;
    }

    /// <summary>
    /// Detaches the given sinks (the ones handed to SetSinks) from the index; sinks another caller
    /// set there stay. The index keeps no list once none remain.
    /// </summary>
    public void ReleaseSinks(int index, IReadOnlyList<IVideoSink>? sinks)
    {
        using var _ = _syncRoot.EnterScope();
        if (sinks is null || _sinks.GetValueOrDefault(index) is not { } current)
            return;
        var remaining = current.Except(sinks).ToList();
        _sinks[index] = remaining.Count == 0 ? null : remaining;
        if (_videoEntries.TryGetValue(index, out var entry))
            entry.Sinks = _sinks[index];
    }

    /// <summary>
    /// The time line of the video at the index, or null when none is open there.
    /// </summary>
    public ITimeLine? TryGetTimeLine(int index)
    {
        using var _ = _syncRoot.EnterScope();
        return _videoEntries.TryGetValue(index, out var entry) ? entry.TimeLine : null;
    }

    /// <summary>
    /// Closes the video at the index; its sinks and enabled flag stay set for the index.
    /// </summary>
    public void RemoveSource(int index)
    {
        IMediaEntry? entry;
        using (_syncRoot.EnterScope())
        {
            if (!_videoEntries.Remove(index, out entry))
                return;
        }

        CloseEntry(entry);
    }

    /// <summary>
    /// Closes every video and data entry.
    /// </summary>
    public void CloseAll()
    {
        List<IMediaEntry> entries;
        using (_syncRoot.EnterScope())
        {
            entries = _videoEntries.Values.Concat(_dataEntries).ToList();
            _videoEntries.Clear();
            _dataEntries.Clear();
        }

        foreach (var entry in entries)
            CloseEntry(entry);
    }

    /// <summary>
    /// Replaces everything open with the given videos and data. Slots of <paramref name="sources"/>
    /// without a file are skipped. Each data item adds a placeholder of its duration and
    /// resolution, so data longer than the videos still plays to its end. With
    /// <paramref name="readOnly"/> each video keeps the settings its source had when it was opened;
    /// otherwise later changes of the source's settings reach the player. Loading stops at the
    /// first entry that finds <paramref name="ct"/> cancelled; progress runs from 0 to 1 over all
    /// videos.
    /// </summary>
    public void SetSources(
        IReadOnlyList<(int positionTag, FileInfo file, IVideoSource source)> sources,
        IReadOnlyList<(int positionTag, TimeSpan duration, TimeSpan resolution)> dataFiles,
        bool readOnly,
        IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(sources);
        CloseAll();

        var videos = sources.Where(s => s.file is not null).ToList();
        for (var i = 0; i < videos.Count && !ct.IsCancellationRequested; i++)
        {
            var (positionTag, file, source) = videos[i];
            var entry = OpenVideo(positionTag, file, source, readOnly);
            var done = i;
            entry.Load(progress is null ? null : new PartProgress(progress, done, videos.Count), ct);
        }

        if (dataFiles is null || ct.IsCancellationRequested)
            return;

        using (PlaybackService.Player.TemporaryStop())
        {
            foreach (var (_, duration, resolution) in dataFiles)
            {
                var placeholder = new MediaEntryPlaceholder(PlaybackService.RootGroup, duration, resolution);
                using var _ = _syncRoot.EnterScope();
                placeholder.Enabled = _enabled;
                _dataEntries.Add(placeholder);
            }
        }
    }

    /// <summary>
    /// Opens one video at the index in place of the one there and loads it off the calling thread.
    /// A null file only closes the index. The settings follow the source while it plays.
    /// </summary>
    public async Task SetSourceAsync(int index, FileInfo? file, IVideoSource? source, IProgress<double>? progress = null, CancellationToken cancel = default)
    {
        RemoveSource(index);
        if (file is null)
            return;

        cancel.ThrowIfCancellationRequested();
        var entry = OpenVideo(index, file, source, false);
        await Task.Run(() => entry.Load(progress, cancel), cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Closes every entry, then disposes the service (and the clock factory of a standalone one).
    /// Calling this again does nothing.
    /// </summary>
    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
        }

        CloseAll();
        PlaybackService.Dispose();
        _ownedClockFactory?.Dispose();
    }

    private bool GetSourceEnabledLocked(int index) => !_sourceEnabled.TryGetValue(index, out var enabled) || enabled;

    private IMediaEntry OpenVideo(int index, FileInfo file, IVideoSource? source, bool readOnly)
    {
        IVideoPlayerSettings settings = source is null
            ? new PlayerSettings(0, false, false, null, 1, _playerMode)
            : readOnly
                ? PlayerSettings.From(new VideoPlayerSettingsFromVideoSource(source, _playerMode))
                : new VideoPlayerSettingsFromVideoSource(source, _playerMode);

        IReadOnlyList<IVideoSink>? sinks;
        using (_syncRoot.EnterScope())
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            sinks = _sinks.GetValueOrDefault(index);
        }

        IMediaEntry entry;
        // The entry adds its time line to the group; the player is stopped meanwhile so no tick
        // sees the tree half-changed.
        using (PlaybackService.Player.TemporaryStop())
            entry = _factory.Create(index, file, PlaybackService.Player, settings, PlaybackService.RootGroup, sinks);

        IMediaEntry? replaced;
        using (_syncRoot.EnterScope())
        {
            entry.Enabled = _enabled && GetSourceEnabledLocked(index);
            _videoEntries.Remove(index, out replaced);
            _videoEntries[index] = entry;
        }

        if (replaced is not null)
            CloseEntry(replaced);

        Log.Video.Debug($"{Name}: opened {file.Name} at {index}");
        return entry;
    }

    /// <summary>
    /// Video entries take their time line out of the group when disposed; a placeholder does not,
    /// so its time line is removed here.
    /// </summary>
    private void CloseEntry(IMediaEntry entry)
    {
        using (PlaybackService.Player.TemporaryStop())
        {
            entry.Sinks = null;
            entry.Dispose();
            var rootGroup = PlaybackService.RootGroup;
            if (rootGroup.Children.Contains(entry.TimeLine))
                rootGroup.Remove(entry.TimeLine);
        }
    }

    /// <summary>
    /// Settings fixed when a video is opened.
    /// </summary>
    private sealed record PlayerSettings(
        int Rotate,
        bool Flip,
        bool Mirror,
        ImageProcessingTransforms ImageSettingsTransforms,
        int FrameMultiplier,
        VideoPlayerMode PlayerMode) : IVideoPlayerSettings
    {
        public static PlayerSettings From(IVideoPlayerSettings s) =>
            new(s.Rotate, s.Flip, s.Mirror, s.ImageSettingsTransforms, s.FrameMultiplier, s.PlayerMode);
    }

    /// <summary>
    /// Maps the 0..1 progress of video <c>part</c> of <c>count</c> onto the whole load.
    /// </summary>
    private sealed class PartProgress(IProgress<double> total, int part, int count) : IProgress<double>
    {
        public void Report(double value) => total.Report((part + value) / count);
    }
}
