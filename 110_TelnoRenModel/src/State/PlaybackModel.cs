/*
 * Drives side-by-side playback of up to two takes, one per viewport, on a single shared root
 * timeline. A TimeLinePlayer2 clocks a root TimeLineGroup that holds two child players, each
 * wrapped in a MediaPlaybackService; video clips are addressed by position tag, with tags 0–3
 * going to the first service and 4–7 to the second, and force and pressure tracks are passed
 * alongside. Opening a take builds video sources from its clips, hands them to that viewport's
 * service and publishes the take as the viewport's active entry. Repository updates to an open
 * take rebuild its sources and entry, syncing shifts the two child timelines so chosen points
 * coincide, and the link and visibility settings decide which child service is enabled. Most
 * public methods that touch the player or the source maps run under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.Playback;
using MelraLin.Win32.Time;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using MelraLin.TimeLine;
using DynamicData.Kernel;

namespace TelnoRen.Model.State
{
    public sealed class PlaybackModel : IPlaybackModel
    {
        #region Fields

        private readonly IDbRepository _repository;
        private readonly ITakeDataFilesService _takeDataFilesService;
        /// <summary>
        /// Number of video position tags each viewport owns; GetPlaybackService and
        /// OpenTakeInternal both derive tag ranges from it.
        /// </summary>
        private const int MaxClipsPerViewPort = 4;
        private readonly IPrecisionClockFactory _clockFactory;
        /// <summary>
        /// Root of the timeline tree; both child players are created under it, so its offsets and
        /// sync decide how the two takes line up in root time.
        /// </summary>
        private readonly TimeLineGroup _groupRootGroup;
        /// <summary>
        /// Observes the root group on Player; its State feeds the played-back statistics and its
        /// Enabled flag is exposed as Enabled.
        /// </summary>
        private readonly TimeLineStateObserver2 _groupRootObserver;
        /// <summary>
        /// Child playback for the primary viewport, serving position tags 0–3.
        /// </summary>
        private readonly MediaPlaybackService _playbackServiceA;
        /// <summary>
        /// Child playback for the secondary viewport, serving position tags 4–7.
        /// </summary>
        private readonly MediaPlaybackService _playbackServiceB;
        private bool _disposed;
        /// <summary>
        /// Cookie from Player.TemporaryPause held while a bookmark is being dragged, and released
        /// when the drag ends or on Dispose.
        /// </summary>
        private IDisposable? _pauseCookie;
        private ViewPort _selectedViewPort;

        #endregion

        #region Properties


        /// <summary>
        /// When true, each viewport's enabled state follows its visibility alone; when false, only
        /// the selected viewport's service is enabled. Starts linked.
        /// </summary>
        public ObservableProperty<bool> IsViewPortPlaybackLinked { get; } = new ObservableProperty<bool>(true);

        /// <summary>
        /// Take currently open in the primary viewport; a default entry means none is open.
        /// </summary>
        private readonly ObservableProperty<PlaybackModelTakeEntry> _activePlaybackTakeA1 = new(default);
        private readonly ObservableProperty<PlaybackModelTakeEntry> _activePlaybackTakeB1 = new(default);
        private readonly ObservableProperty<TimeSpan> _resolution = new(default);
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Guards the player, the source dictionaries and the visibility map against concurrent
        /// callers.
        /// </summary>
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Video sources of the primary viewport keyed by position tag; GetVideoSources hands out
        /// copies of this map.
        /// </summary>
        private readonly Dictionary<int, VideoSource> _videoSourcesA = new();
        private readonly Dictionary<int, VideoSource> _videoSourcesB = new();
        /// <summary>
        /// Per-viewport visibility set through SetViewPortVisible; both start visible.
        /// </summary>
        private readonly Dictionary<ViewPort, bool> _viewPortVisible = new()
        {
            { ViewPort.Primary, true },
            { ViewPort.Secondary, true }
        };
        /// <summary>
        /// Take ids already counted as played back, so a take is counted once per Playing run until
        /// ResetTakesAlreadyPlayedBack clears it.
        /// </summary>
        private readonly List<int> _takesPlayedBack = new();
        public event Action SyncChanged = delegate { };

        public IObservableProperty<PlaybackModelTakeEntry> ActivePlaybackTakeA => _activePlaybackTakeA1;
        public IObservableProperty<PlaybackModelTakeEntry> ActivePlaybackTakeB => _activePlaybackTakeB1;
        /// <summary>
        /// Emits the open entries of both viewports with defaults dropped, so the list holds zero,
        /// one or two entries.
        /// </summary>
        public INonBlockingObservable<IList<PlaybackModelTakeEntry>> ActivePlaybackTakes { get; }
        public IObservable<bool> CanPlay { get; }
        public IObservableProperty<TimeSpan> Duration => Player.Duration;
        public IObservableProperty<TimeSpan> DurationTakeA => _playbackServiceA.PlaybackService.Duration;
        public IObservableProperty<TimeSpan> DurationTakeB => _playbackServiceB.PlaybackService.Duration;
        public bool Enabled { get => _groupRootObserver.Enabled; set => _groupRootObserver.Enabled = value; }
        public IObservable<TimeSpan> OffsetTakeA { get; }
        public IObservable<TimeSpan> OffsetTakeB { get; }
        public TimeLinePlayer2 Player { get; }
        public IObservableProperty<TimeSpan> Resolution => _resolution;
        public ITimeLineGroup RootGroup => _groupRootGroup;

        /// <summary>
        /// Getter is private because only the enabling logic reads it; outside callers only choose
        /// the viewport.
        /// </summary>
        public ViewPort SelectedViewPort
        {
            private get => _selectedViewPort;
            set
            {
                _selectedViewPort = value;
                // Both child positions are read before UpdateViewPortEnabled changes which service
                // is enabled, so the newly selected viewport is sought to the position its own
                // child player already had.
                var timeA = _playbackServiceA.PlaybackService.State.Value.Pos;
                var timeB = _playbackServiceB.PlaybackService.State.Value.Pos;
                UpdateViewPortEnabled(IsViewPortPlaybackLinked.Value);
                switch (value)
                {
                    case ViewPort.Primary:
                        this.Seek(timeA); ;
                        break;
                    case ViewPort.Secondary:
                        this.Seek(timeB); ;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
        }

        public IObservableProperty<TimeLineState> State => _groupRootObserver.State;
        public IObservableProperty<TimeLineState> StateTakeA => _playbackServiceA.PlaybackService.State;
        public IObservableProperty<TimeLineState> StateTakeB => _playbackServiceB.PlaybackService.State;
        public ITimeLineStateObserver2 Observer => _groupRootObserver;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the player tree, then wires the repository, active-take, resolution and link
        /// subscriptions; all of them are collected in _subscriptions and torn down in Dispose.
        /// </summary>
        public PlaybackModel(
            IVideoMediaEntryFactory videoMediaEntryFactory,
            IDbRepository repository,
            ISchedulers schedulerProvider,
            ITakeStatsModel takeStatsModel,
            ITakeDataFilesService takeDataFilesService)
        {
            _repository = repository;
            _takeDataFilesService = takeDataFilesService;
            ArgumentNullException.ThrowIfNull(videoMediaEntryFactory);
            ArgumentNullException.ThrowIfNull(schedulerProvider);

            var rootGroup = _groupRootGroup = new TimeLineGroup("Root");
            // The multimedia timer ticks at 1/60 s, about 16.7 ms per tick.
            var timer = new PrecisionTimerMultimedia { Period = (1 / 60d).s() };
            _clockFactory = videoMediaEntryFactory.CreateClockFactory();
            // The player loops and starts at half speed.
            Player = new TimeLinePlayer2(rootGroup, _clockFactory, Owned.Give<IPrecisionTimerObs>(timer))
            {
                Loop = true,
                Rate = { Value = 0.5 }
            };

            _groupRootObserver = new TimeLineStateObserver2(Player, _groupRootGroup);
            // Each child player is created under the same root group, so one Seek on Player moves
            // both takes together according to their offsets.
            _playbackServiceA = new MediaPlaybackService(videoMediaEntryFactory, PlaybackService.CreateChildPlayer(Player, rootGroup, "Take A"));
            _playbackServiceB = new MediaPlaybackService(videoMediaEntryFactory, PlaybackService.CreateChildPlayer(Player, rootGroup, "Take B"));

            // Turns the repository's UpdatedTake event into an observable; the null seed from
            // StartWith is filtered out again by WhereNotNull below, so only real updates reach
            // the handlers.
            var takeUpdated = Observable.FromEvent<ITakeInfo>(
                    h => repository.UpdatedTake += h,
                    h => repository.UpdatedTake -= h)
                .SkipReentrantCalls()
                .StartWith((ITakeInfo?)null);

            // Sources are rebuilt before the active entry is reloaded, since this subscription is
            // registered first.
            takeUpdated.WhereNotNull().Subscribe(UpdateVideoSources).AddTo(_subscriptions);
            takeUpdated.WhereNotNull().Subscribe(UpdateActiveTakes).AddTo(_subscriptions);

            ActivePlaybackTakes = Observable.CombineLatest(
                    _activePlaybackTakeA1,
                    _activePlaybackTakeB1,
                    (takeA, takeB) => new[] { takeA, takeB }.WhereNotDefault().ToList())
                .CastToNonBlocking();

            // Each offset stream looks up its viewport's child timeline in the root group's offset
            // dictionary whenever the offsets change.
            OffsetTakeA = _groupRootGroup.Offsets.Select(dict => dict[GetTimeLine(ViewPort.Primary)]);
            OffsetTakeB = _groupRootGroup.Offsets.Select(dict => dict[GetTimeLine(ViewPort.Secondary)]);

            // Playback is offered only once the root duration is positive; false is emitted up
            // front so subscribers have a value before any take is loaded.
            CanPlay = Duration
                .ObserveOn(schedulerProvider.Default)
                .Select(v => v > TimeSpan.Zero)
                .StartWith(false);

            // Resolution changes on the root are relayed into _resolution for Resolution
            // subscribers.
            Player.Root.ResolutionChanged += RootOnResolutionChanged;
            _subscriptions.Add(IsViewPortPlaybackLinked.Subscribe(UpdateViewPortEnabled));

            // Whenever the set of open takes changes, the ids of those takes are dropped from the
            // played-back list so they can be counted again.
            ActivePlaybackTakes
                .SubCatchLog(ResetTakesAlreadyPlayedBack)
                .AddTo(_subscriptions);

            // Counts a play only when the pairing of open takes and root state changes into
            // Playing; DistinctUntilChanged keeps repeated Playing notifications for the same
            // takes from counting twice.
            ActivePlaybackTakes
                .CombineLatest(_groupRootObserver.State, (takeEntries, timeLine) => (takeEntries, timeLine.State))
                .DistinctUntilChanged()
                .Where(w => w.Item2 == TimeLinePlayerStateCallbackType.Playing)
                .SubCatchLog(items => HandlePlayedBackStats(takeStatsModel, items))
                .AddTo(_subscriptions);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A bookmark click stops playback and jumps the root to the bookmark time.
        /// </summary>
        public void BookMarkClick(TimeSpan value)
        {
            using var _ = _syncRoot.EnterScope();
            this.Player.Pause();
            this.Player.Seek(value);
        }

        public void BookMarkDragEnd()
        {
            using var _ = _syncRoot.EnterScope();
            _pauseCookie?.Dispose();
            _pauseCookie = null;
        }

        /// <summary>
        /// The cookie is kept so that BookMarkDragEnd can release the temporary pause; the drag
        /// moves the playhead through BookMarkDragValueChanged in between.
        /// </summary>
        public void BookMarkDragStart()
        {
            using var _ = _syncRoot.EnterScope();
            _pauseCookie = this.Player.TemporaryPause();
        }

        public void BookMarkDragValueChanged(TimeSpan value)
        {
            using var _ = _syncRoot.EnterScope();
            this.Player.Seek(value);
        }

        /// <summary>
        /// Clearing the entry first makes ActivePlaybackTakes emit without take A before its
        /// sources are closed.
        /// </summary>
        public void CloseTakeA()
        {
            using var _ = _syncRoot.EnterScope();
            _activePlaybackTakeA1.Value = default;
            ((IPlaybackService)this).Stop();
            _playbackServiceA.CloseAll();
        }

        public void CloseTakeB()
        {
            using var _ = _syncRoot.EnterScope();
            _activePlaybackTakeB1.Value = default;
            ((IPlaybackService)this).Stop();
            _playbackServiceB.CloseAll();
        }

        /// <summary>
        /// Runs once; the flag is set in finally, so even if one disposal throws, a later call
        /// returns at once rather than retrying. Subscriptions go first so no further repository or
        /// state callbacks reach the services being torn down.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                _subscriptions.Dispose();
                _playbackServiceA.Dispose();
                _playbackServiceB.Dispose();
                this.Player.Dispose();
                ((IDisposable)_clockFactory).Dispose();
                _activePlaybackTakeA1.Dispose();
                _activePlaybackTakeB1.Dispose();
                _resolution.Dispose();
                IsViewPortPlaybackLinked.Dispose();
                _groupRootObserver.Dispose();
                _groupRootGroup.Dispose();
                _pauseCookie?.Dispose();
            }
            finally
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// The index is a position tag, so 0–3 ask the primary service and 4–7 the secondary; other
        /// values throw from GetPlaybackService.
        /// </summary>
        public bool GetVideoClipEnabled(int index)
        {
            using var _ = _syncRoot.EnterScope();
            var service = GetPlaybackService(index);
            var enabled = service.GetSourceEnabled(index);
            return enabled;
        }

        /// <summary>
        /// Returns a fresh dictionary, so callers can hold or change it without touching the
        /// internal map or needing the lock.
        /// </summary>
        public IReadOnlyDictionary<int, VideoSource> GetVideoSources(ViewPort viewPort)
        {
            using var _ = _syncRoot.EnterScope();
            return viewPort switch
            {
                ViewPort.Primary => _videoSourcesA.ToDictionary(v => v.Key, v => v.Value),
                ViewPort.Secondary => _videoSourcesB.ToDictionary(v => v.Key, v => v.Value),
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            };
        }

        /// <summary>
        /// Returns every viewport showing the take, so a take open in both viewports yields Primary
        /// and Secondary; a take in neither yields one None entry, and the list is never empty.
        /// </summary>
        public List<Optional<ViewPort>> GetViewPortForTakeId(int takeId)
        {
            var viewPorts = new List<Optional<ViewPort>>();

            if (_activePlaybackTakeA1.Value.Take?.id == takeId)
                viewPorts.Add(ViewPort.Primary);
            if (_activePlaybackTakeB1.Value.Take?.id == takeId)
                viewPorts.Add(ViewPort.Secondary);
            if (_activePlaybackTakeA1.Value.Take?.id != takeId && _activePlaybackTakeB1.Value.Take?.id != takeId)
                viewPorts.Add(Optional<ViewPort>.None);

            return viewPorts;
        }

        /// <summary>
        /// Dispatches to OpenTakeInternal with the viewport's own source map, playback service and
        /// active-entry property.
        /// </summary>
        public void OpenTake(ViewPort viewPort, ITakeWithData take, CancellationToken ct = default)
        {
            switch (viewPort)
            {
                case ViewPort.Primary:
                    OpenTakeInternal(viewPort, take, _videoSourcesA, _playbackServiceA, _activePlaybackTakeA1, ct);
                    break;
                case ViewPort.Secondary:
                    OpenTakeInternal(viewPort, take, _videoSourcesB, _playbackServiceB, _activePlaybackTakeB1, ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null);
            }
        }

        /// <summary>
        /// Pos is local to the viewport's take; adding its child timeline's global start turns it
        /// into root time, so a child starting at 3 s with pos 2 s seeks the root to 5 s.
        /// </summary>
        public void Seek(ViewPort viewPort, TimeSpan pos)
        {
            using var _ = _syncRoot.EnterScope();
            var offset = GetObserver(viewPort).GetGlobalStartForTimeLine(Clamp.None, Clamp.None);
            this.Player.Seek(offset + pos);
        }

        public void SetSinks(int index, IReadOnlyList<IVideoSink>? sink)
        {
            using var _ = _syncRoot.EnterScope();
            var service = GetPlaybackService(index);
            service.SetSinks(index, sink);
        }

        /// <summary>
        /// The index is a position tag as in GetVideoClipEnabled.
        /// </summary>
        public void SetVideoClipEnabled(int index, bool visible)
        {
            using var _ = _syncRoot.EnterScope();
            var svc = GetPlaybackService(index);
            if (svc == null)
            {
                return;
            }

            svc.SetSourceEnabled(index, visible);
        }

        /// <summary>
        /// Visibility only changes enabled state directly in linked mode; in unlinked mode
        /// UpdateViewPortEnabled looks at the selected viewport alone.
        /// </summary>
        public void SetViewPortVisible(ViewPort viewport, bool visible)
        {
            using var _ = _syncRoot.EnterScope();
            _viewPortVisible[viewport] = visible;
            UpdateViewPortEnabled(this.IsViewPortPlaybackLinked.Value);
        }
        /// <summary>
        /// Lines the two takes up so that sync point A of take A and sync point B of take B fall on
        /// the same root time, then parks the playhead there.
        /// </summary>
        public void Sync(SyncInfo syncInfo)
        {
            using (var _ = _syncRoot.EnterScope())
            {
                this.Player.Pause();
                this.Player.Stop(false);
                // Offsets from any earlier sync are cleared before the new alignment is applied.
                _groupRootGroup.ResetSync();
                _groupRootGroup.SyncTimeLines(new Dictionary<ITimeLine, RootTime>
                {
                    [_playbackServiceA.PlaybackService.RootGroup] = (RootTime)syncInfo.SyncPointA,
                    [_playbackServiceB.PlaybackService.RootGroup] = (RootTime)syncInfo.SyncPointB
                });
                // Removes the time before the first take starts after alignment, so the root
                // timeline begins where content begins.
                _groupRootGroup.RemoveLeadingDeadTime(true);
                this.Player.Pause();
                // The sync point of take A is converted from its own time into root time, clamped
                // at the start, to find where the shared sync frame now sits.
                var syncTimeLocal = syncInfo.SyncPointA.AsSelfTime();
                var rootTime = _groupRootGroup.GetRootTime(
                    syncTimeLocal,
                    _playbackServiceA.PlaybackService.RootGroup,
                    Clamp.Start,
                    Clamp.Start);

                this.Player.Seek(rootTime.Time);
            }
            // Raised after the lock is released, so handlers run without holding _syncRoot.
            SyncChanged.Invoke();
        }

        /// <summary>
        /// Returns the default entry rather than throwing when the viewport has no open take.
        /// </summary>
        public PlaybackModelTakeEntry TryGetTakeFromViewPort(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.Primary => _activePlaybackTakeA1.Value,
                ViewPort.Secondary => _activePlaybackTakeB1.Value,
                _ => throw new NotSupportedException($"ViewPort: {viewPort}")
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Removes the clip at that position tag from its service and detaches its sinks.
        /// </summary>
        private void CloseVideo(int positionTag)
        {
            using var _ = _syncRoot.EnterScope();
            var svc = GetPlaybackService(positionTag);
            svc.RemoveSource(positionTag);
            svc.SetSinks(positionTag, null);
        }

        /// <summary>
        /// Entries in the list are the non-default ones from ActivePlaybackTakes, so Take is set on
        /// each; each id is counted once until removed by ResetTakesAlreadyPlayedBack.
        /// </summary>
        private void HandlePlayedBackStats(ITakeStatsModel takeStatsModel,
            (IList<PlaybackModelTakeEntry> entries, TimeLinePlayerStateCallbackType type) items)
        {
            foreach (var entry in items.entries)
            {
                var takeId = entry.Take!.id;
                if (_takesPlayedBack.Contains(takeId))
                {
                    continue;
                }

                takeStatsModel.IncrementPlayedBack(takeId);
                _takesPlayedBack.Add(takeId);
            }
        }

        /// <summary>
        /// Copies the stored clip settings into a playback video source, first filling in size,
        /// duration and frame data the clip lacks.
        /// </summary>
        private VideoSourceVideoClip CreateVideoSource(VideoClip videoClip)
        {
            UpdateMissingMetadata(videoClip);

            var videoSource = new VideoSourceVideoClip(videoClip)
            {
                Type = VideoSourceTypeEnum.Video,
                OriginalSourceType = videoClip.SourceType,
                Name = videoClip.Name,
                Originalname = videoClip.Name,
                Angle = videoClip.Angle,
                Format = { Size = new Size(videoClip.SizeWidth, videoClip.SizeHeight) },
                FrameStatistics =
                {
                    FrameRate = videoClip.FrameRate,
                    Resolution = videoClip.Resolution,
                    TotalFrames = videoClip.TotalFrames,
                    Duration = videoClip.Duration
                },
                SettingsCommon =
                {
                    Flip = videoClip.Flip,
                    Rotate = videoClip.Rotation,
                    Mirror = videoClip.Mirror
                }
            };

            // Lens correction is switched on exactly when the clip carries lens intrinsics.
            videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings =
                new VideoLensIntrinsicsCorrectFilterSettings { Enabled = videoClip.LensIntrinsicsCorrection is not null };

            videoSource.ViewCalibration = TransformCalibration(videoClip);
            videoSource.IsMotionCaptureEnabled = videoClip.IsMotionCaptureEnabled;
            // Called after all settings are in place so the processing transforms reflect flip,
            // rotation, mirror and lens correction.
            videoSource.UpdateProcessingTransforms();

            return videoSource;
        }

        /// <summary>
        /// Probes the file with FFmpeg only when duration, width or height is zero, and blocks
        /// until the probe finishes; the clip entity is updated in place.
        /// </summary>
        private void UpdateMissingMetadata(VideoClip videoClip)
        {
            if (videoClip.Duration == TimeSpan.Zero || videoClip.SizeWidth == 0 || videoClip.SizeHeight == 0)
            {
                var service = new FFmpegProbeService();
                var fileInfo = new FileInfo(videoClip.VideoFilePath);
                var videoStream = service.CreateProbeJob(fileInfo)
                    .Start()
                    .GetAwaiter()
                    .GetResult()
                    .Streams.FirstOrDefault(a => a.Type == CodecType.Video);
                if (videoStream is not null)
                {
                    videoClip.SizeWidth = videoStream.Width;
                    videoClip.SizeHeight = videoStream.Height;
                    videoClip.Duration = videoStream.Duration;
                    // Frame interval is the inverse of the frame rate: 30 fps gives about 33.3 ms,
                    // and TotalFrames for 2.5 s at 30 fps truncates to 75.
                    videoClip.Resolution = TimeSpan.FromSeconds(1.0 / (double)videoStream.FrameRate);
                    videoClip.FrameRate = (double)videoStream.FrameRate;
                    videoClip.TotalFrames = (int)(videoStream.Duration.TotalSeconds * (double)videoStream.FrameRate);
                }
            }
        }

        /// <summary>
        /// Converts the clip's stored force vector calibration into a ViewCalibration; clips
        /// without one get null.
        /// </summary>
        private ViewCalibration? TransformCalibration(VideoClip videoClip)
        {
            if (videoClip.ForceVectorCalibration is not { } calib)
            {
                return null;
            }

            var viewCalibration = new ViewCalibration
            {
                IsCalibrated = true,
                Origin = new PointF(calib.OriginX, calib.OriginY),
                Points = calib.Points.Select(point => new PointF(point.PointX, point.PointY)).ToList(),
                LastUpdate = calib.LastUpdate
            };
            return viewCalibration;
        }
        /// <summary>
        /// Maps a position tag to its service: 0–3 give the primary, 4–7 the secondary, so tag 5
        /// gives B; anything else, including negatives, throws with the index attached.
        /// </summary>
        private MediaPlaybackService GetPlaybackService(int index)
        {
            if (index >= 0 && index < MaxClipsPerViewPort)
            {
                return _playbackServiceA;
            }

            if (index >= MaxClipsPerViewPort && index < MaxClipsPerViewPort * 2)
            {
                return _playbackServiceB;
            }

            throw new ArgumentException("index not in legal bounds", nameof(index))
                .AddData(index, nameof(index));
        }

        /// <summary>
        /// Returns the child observer whose timeline placement Seek uses to convert local to root
        /// time.
        /// </summary>
        private ITimeLineStateObserver2 GetObserver(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.Primary => _playbackServiceA.PlaybackService.Observer,
                ViewPort.Secondary => _playbackServiceB.PlaybackService.Observer,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
            };
        }

        /// <summary>
        /// Returns the child timeline used as the key into the root group's offsets.
        /// </summary>
        private ITimeLine GetTimeLine(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.Primary => _playbackServiceA.PlaybackService.RootGroup,
                ViewPort.Secondary => _playbackServiceB.PlaybackService.RootGroup,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
            };
        }

        /// <summary>
        /// In linked mode visibility alone decides; otherwise the viewport must also be the
        /// selected one.
        /// </summary>
        private bool GetViewPortShouldBeEnabled(ViewPort viewPort)
        {
            using var _ = _syncRoot.EnterScope();
            var result = this.IsViewPortPlaybackLinked.Value
                ? _viewPortVisible[viewPort]
                : this.SelectedViewPort == viewPort && _viewPortVisible[viewPort];

            return result;
        }

        /// <summary>
        /// Rebuilds a viewport's sources from the take's video clips under the lock, then publishes
        /// the take as that viewport's active entry only if the load went ahead.
        /// </summary>
        private void OpenTakeInternal(
            ViewPort viewPort,
            ITakeWithData takeWithData,
            Dictionary<int, VideoSource> videoSources,
            MediaPlaybackService playbackService,
            ObservableProperty<PlaybackModelTakeEntry> activePlaybackTakeObs,
            CancellationToken ct)
        {
            // Clips are taken in stored order; only the first four can be shown, since each
            // viewport has four position tags.
            var takeVideoClips = takeWithData.Entity.Data.Video.ToList();

            var numClips = takeVideoClips.Count;
            if (viewPort == ViewPort.Secondary)
            {
                // The sources array is indexed by position tag, not clip index, so the secondary
                // viewport gets four extra slots for its tags that follow the primary's four;
                // slots no clip fills stay at the default tuple.
                numClips += MaxClipsPerViewPort;
            }
            var sources = new (int positionTag, FileInfo path, IVideoSource source)[numClips];
            // Position tags start at the viewport's integer value times four and run for four
            // tags.
            var positionTags = Enumerable.Range((int)viewPort * MaxClipsPerViewPort, MaxClipsPerViewPort).ToList();

            using (var _ = _syncRoot.EnterScope())
            {
                // Playback is stopped and the old map cleared before any new source is created.
                this.Player.Stop(true);
                videoSources.Clear();
                // The loop runs for the smaller of four and the clip count, so a take with six
                // clips loads four and one with two loads two.
                for (var i = 0; i < positionTags.Count.Clamp(0, takeVideoClips.Count); i++)
                {
                    var positionTag = positionTags[i];
                    // The remainder maps a tag back to the clip index, so tag 6 reads clip 2.
                    var indexOfVideoClip = positionTag % MaxClipsPerViewPort;
                    var videoClip = takeVideoClips.GetOrDefault(indexOfVideoClip);
                    // A clip whose file is missing leaves its tag empty and closes whatever that
                    // tag was playing.
                    if (videoClip is not null && File.Exists(videoClip.VideoFilePath))
                    {
                        var videoSource = CreateVideoSource(videoClip);
                        var fileInfo = new FileInfo(videoSource.Identifier);
                        sources[positionTag] = (positionTag, fileInfo, videoSource);
                        videoSources.Add(positionTag, videoSource);
                    }
                    else
                    {
                        videoSources.Remove(positionTag);
                        CloseVideo(positionTag);
                    }
                }
                // A cancelled or disposed model stops before sources are handed over and before
                // the active entry changes.
                if (ct.IsCancellationRequested || _disposed)
                {
                    return;
                }
                var dataFiles = GetDataFiles(takeWithData);
                playbackService.SetSources(sources, dataFiles, true, null, ct);
            }
            // Set outside the lock, so subscribers of ActivePlaybackTakes run after _syncRoot is
            // released.
            activePlaybackTakeObs.Value = new PlaybackModelTakeEntry(viewPort, takeWithData);
        }

        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter", Justification = "X")]
        private static List<(int positionTag, TimeSpan duration, TimeSpan resolution)> GetDataFiles(ITakeWithData takeWithData)
        {
            // Sample interval is taken from the first two samples, and duration from the first to
            // the last: samples every 10 ms from 0 to 2 s give 10 ms and 2 s. Callers ensure at
            // least two samples.
            static TimeSpan GetResolution(IReadOnlyList<ITimeSample> data) => data[1].Time - data[0].Time;

            static TimeSpan GetDuration(IReadOnlyList<ITimeSample> data) => data[^1].Time - data[0].Time;

            var x = new List<(int positionTag, TimeSpan duration, TimeSpan resolution)>();
            for (var i = 0; i < takeWithData.DataFromFiles.ForceDataList.Count; i++)
            {
                var forcePlateDataId = takeWithData.DataFromFiles.ForceDataList[i];
                var samples = forcePlateDataId.Data.GetFrames();
                if (samples.Count < 2)
                {
                    continue;
                }

                var duration = GetDuration(samples);
                var resolution = GetResolution(samples);
                x.Add((100 + i, duration, resolution));
            }

            for (var i = 0; i < takeWithData.DataFromFiles.PressureDataList.Count; i++)
            {
                var pdi = takeWithData.DataFromFiles.PressureDataList[i];
                var samples = pdi.Data.Samples;
                if (samples.Count < 2)
                {
                    continue;
                }

                var duration = GetDuration(samples);
                var resolution = GetResolution(samples);
                x.Add((100 + i, duration, resolution));
            }

            return x;
        }

        private void RootOnResolutionChanged(ITimeLine timeLine, TimeSpan timeSpan) => _resolution.OnNext(timeSpan);

        /// <summary>
        /// Reloads the entry of the viewport showing the updated take; if the same take is open in
        /// both, only the primary entry is reloaded because of the else branch.
        /// </summary>
        private void UpdateActiveTakes(ITakeInfo takeInfo)
        {
            if(_activePlaybackTakeA1.Value.Take?.id == takeInfo.id)
                UpdateActiveTake(takeInfo.id, _activePlaybackTakeA1, ViewPort.Primary);
            else if(_activePlaybackTakeB1.Value.Take?.id == takeInfo.id)
                UpdateActiveTake(takeInfo.id, _activePlaybackTakeB1, ViewPort.Secondary);
        }

        /// <summary>
        /// Reads the take with its video and data from the database, attaches its data files, and
        /// replaces the viewport's entry, which in turn makes ActivePlaybackTakes emit.
        /// </summary>
        private void UpdateActiveTake(int takeId, ObservableProperty<PlaybackModelTakeEntry> activePlaybackTakeProp, ViewPort viewPort)
        {
            var takeFromDb = _repository.DoReadOnly(
                (ctx) => ctx.GetTakeWithVideoAndData(takeId));
            var takeWithVideoAndData = _takeDataFilesService.GetTakeWithData(takeFromDb);
            activePlaybackTakeProp.Value = new PlaybackModelTakeEntry(viewPort, takeWithVideoAndData);
        }

        /// <summary>
        /// Sources are matched to the updated clips by comparing each source's Identifier with the
        /// clip's file path; sources with no match are left as they are.
        /// </summary>
        private void UpdateVideoSources(ITakeInfo takeInfo)
        {
            // Update all videos that references the take info that just updated.
            // Tricky to match file name
            Dictionary<int, VideoSource> listThatContainsTakeInfo;
            if (_activePlaybackTakeA1.Value.Take?.id == takeInfo.id)
            {
                listThatContainsTakeInfo = _videoSourcesA;
            }
            else if (_activePlaybackTakeB1.Value.Take?.id == takeInfo.id)
            {
                listThatContainsTakeInfo = _videoSourcesB;
            }
            else
            {
                return;
            }
            
            foreach (var (id, value) in listThatContainsTakeInfo)
            {
                var videoClip = takeInfo.Data.Video.FirstOrDefault(clip => clip.VideoFilePath.Equals(value.Identifier));
                if (videoClip is not null)
                {
                    listThatContainsTakeInfo[id] = CreateVideoSource(videoClip);
                }
            }
        }

        /// <summary>
        /// Removes from the played-back list every id that is currently open, so reopening or
        /// re-pairing a take lets its next Playing run be counted again.
        /// </summary>
        private void ResetTakesAlreadyPlayedBack(IList<PlaybackModelTakeEntry> activeTakes)
        {
            _takesPlayedBack.RemoveAll(t => activeTakes
                .Where(w => w.Take != null)
                .Select(s => s.Take!.id)
                .Distinct()
                .Contains(t));
        }

        /// <summary>
        /// Sets each child service's Enabled flag: unlinked enables only the selected viewport
        /// regardless of visibility, linked enables each viewport that is visible.
        /// </summary>
        private void UpdateViewPortEnabled(bool linked)
        {
            using var _ = _syncRoot.EnterScope();
            bool visible1;
            bool visible2;
            if (!linked)
            {
                visible1 = this.SelectedViewPort == ViewPort.Primary;
                visible2 = this.SelectedViewPort == ViewPort.Secondary;
            }
            else
            {
                visible1 = GetViewPortShouldBeEnabled(ViewPort.Primary);
                visible2 = GetViewPortShouldBeEnabled(ViewPort.Secondary);
            }
            _playbackServiceA.Enabled = visible1;
            _playbackServiceB.Enabled = visible2;
        }

        #endregion
    }
}
