/*
 * Coordinates playback of two takes side by side, in view ports A and B, each driven by its own
 * MediaPlaybackService whose child player sits under one shared root TimeLineGroup and
 * TimeLinePlayer2. Opening a take builds video sources from its clips into global slots 0–3 for A
 * and 4–7 for B, hands them to the service with force and pressure data descriptors, then aligns
 * the clip timelines from capture-clock anchors. Take changes raised by the unit of work flow back
 * in, either patching rating, favorite and comment in place or rebuilding the sources and the
 * active take entry. _syncRoot guards shared state, and opening and closing take the per-view-port
 * gate before _syncRoot, an order every caller must keep. Sync, seeking, bookmark dragging and
 * view port enabling all act on the shared root player, and the first Start after the active takes
 * change counts each take once as played back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DynamicData.Kernel;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.TimeLine;
using MelraLin.Utils;
using Lock = System.Threading.Lock;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.Playback;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using ITimeSample = MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample;

namespace TelnoRen.Model.State
{
    /// <summary>
    /// Implements both the model and the service interface over the same state, so every public
    /// member works on the one shared root player and the two view port services.
    /// </summary>
    public sealed class PlaybackModel : IPlaybackModel, IPlaybackService, IDisposable
    {
        /// <summary>
        /// Current take entry of view port A; null when nothing is open. Replaced wholesale on open
        /// and refresh, but metadata edits mutate the entity inside it without emitting a new
        /// value.
        /// </summary>
        private readonly ObservableProperty<PlaybackModelTakeEntry?> _activePlaybackTakeA1 = new(null);
        private readonly ObservableProperty<PlaybackModelTakeEntry?> _activePlaybackTakeB1 = new(null);
        /// <summary>
        /// Database access used for metadata reads, take reloads and the hardware data check before
        /// retroactive colour correction.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ITakeDataFilesService _takeDataFilesService;
        private readonly ISettingsModel _settingsModel;
        /// <summary>
        /// Mirrors the root timeline resolution, fed only by RootOnResolutionChanged.
        /// </summary>
        private readonly ObservableProperty<TimeSpan> _resolution = new ObservableProperty<TimeSpan>(TimeSpan.Zero);
        /// <summary>
        /// Holds every Rx subscription made in the constructor; disposing it first in Dispose stops
        /// handlers from running during teardown.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        /// <summary>
        /// Guards player commands, the video source dictionaries and the pause cookie.
        /// System.Threading.Lock is re-entrant for the owning thread, which nested calls such as
        /// UpdateViewPortEnabled into GetViewPortShouldBeEnabled rely on.
        /// </summary>
        private readonly Lock _syncRoot = new Lock();
        /// <summary>
        /// Per-view-port gates serialize opening and closing of one view port. They are always
        /// taken before _syncRoot, never inside it, so the two locks cannot deadlock.
        /// </summary>
        private readonly Lock _viewPortGateA = new Lock();
        private readonly Lock _viewPortGateB = new Lock();
        /// <summary>
        /// Global clip index layout: slot = view port number times this value plus the clip
        /// position, so A owns 0–3 and B owns 4–7.
        /// </summary>
        private const int MaxClipsPerViewPort = 4;
        /// <summary>
        /// Base data type id for data-file descriptors; plate or pad index n is reported as 100 +
        /// n.
        /// </summary>
        private const int FirstDataType = 100;
        private readonly IPrecisionClockFactory _clockFactory;
        private readonly TimeLineGroup _groupRootGroup;
        private readonly TimeLineStateObserver2 _groupRootObserver;
        private bool _disposed;
        /// <summary>
        /// Pause cookie from Player.TemporaryPause held for the length of a bookmark drag.
        /// </summary>
        private IDisposable _pauseCookie;
        private readonly MediaPlaybackService _playbackServiceA;
        private readonly MediaPlaybackService _playbackServiceB;
        private ViewPort _selectedViewPort;
        /// <summary>
        /// Video sources keyed by global slot index, rebuilt on open and patched on take updates;
        /// reads go through GetVideoSources, which copies under the lock.
        /// </summary>
        private readonly Dictionary<int, VideoSource> _videoSourcesA = new();
        private readonly Dictionary<int, VideoSource> _videoSourcesB = new();
        /// <summary>
        /// Used as a concurrent set: a take id is present once its playback has been counted, and
        /// is removed again when the active take set changes.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> _takesPlayedBack = new ConcurrentDictionary<int, byte>();

        /// <summary>
        /// Property names whose change alone is handled as a cheap metadata patch rather than a
        /// full reload.
        /// </summary>
        private static readonly IReadOnlySet<string> MetadataProperties =
            new HashSet<string> { nameof(Take.Rating), nameof(Take.Favorite), nameof(Take.Comment) };
        /// <summary>
        /// User visibility of each view port, combined with linking and selection in
        /// UpdateViewPortEnabled; both start visible.
        /// </summary>
        private readonly Dictionary<ViewPort, bool> _viewPortVisible = new()
        {
            { ViewPort.A, true },
            { ViewPort.B, true }
        };

        public IObservableProperty<PlaybackModelTakeEntry?> ActivePlaybackTakeA => this._activePlaybackTakeA1;

        public IObservableProperty<PlaybackModelTakeEntry?> ActivePlaybackTakeB => this._activePlaybackTakeB1;

        /// <summary>
        /// Non-null active entries, A before B, recomputed whenever either view port's entry
        /// changes; empty when no take is open.
        /// </summary>
        public INonBlockingObservable<IList<PlaybackModelTakeEntry?>> ActivePlaybackTakes { get; }

        public IObservable<bool> CanPlay { get; }

        /// <summary>
        /// Duration of the shared root player, covering both takes after syncing.
        /// </summary>
        public IObservableProperty<TimeSpan> Duration => this.Player.Duration;

        public IObservableProperty<TimeSpan> DurationTakeA => this._playbackServiceA.PlaybackService.Duration;

        public IObservableProperty<TimeSpan> DurationTakeB => this._playbackServiceB.PlaybackService.Duration;

        public bool Enabled
        {
            get => _groupRootObserver.Enabled;
            set => _groupRootObserver.Enabled = value;
        }

        /// <summary>
        /// When true both visible view ports play together; when false only the selected view
        /// port's service is enabled.
        /// </summary>
        public ObservableProperty<bool> IsViewPortPlaybackLinked { get; } = new (true);

        /// <summary>
        /// Offset of each take's timeline within the root group, looked up from every emitted
        /// offsets dictionary by the take's own timeline.
        /// </summary>
        public IObservable<TimeSpan> OffsetTakeA { get; }

        public IObservable<TimeSpan> OffsetTakeB { get; }

        public TimeLinePlayer2 Player { get; }

        public IObservableProperty<TimeSpan> Resolution => _resolution;

        public ITimeLineGroup RootGroup => _groupRootGroup;

        /// <summary>
        /// Selecting a view port re-applies enabling and seeks the shared player to the position
        /// that view port's own service had.
        /// </summary>
        public ViewPort SelectedViewPort
        {
            // Readable only inside the class, where enabling decisions compare against it.
            private get => _selectedViewPort;
            set
            {
                _selectedViewPort = value;
                
                // Both positions are read before UpdateViewPortEnabled changes which services are
                // enabled, so the seek below uses the position from before the switch.
                var posA = _playbackServiceA.PlaybackService.State.Value.Pos;
                var posB = _playbackServiceB.PlaybackService.State.Value.Pos;
                UpdateViewPortEnabled(IsViewPortPlaybackLinked.Value);
                
                switch (value)
                {
                    case ViewPort.A:
                        this.Seek(posA);
                        break;
                    case ViewPort.B:
                        this.Seek(posB);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
        }

        public IObservableProperty<TimeLineState> State => _groupRootObserver.State;

        public IObservableProperty<TimeLineState> StateTakeA => _playbackServiceA.PlaybackService.State;

        public IObservableProperty<TimeLineState> StateTakeB => _playbackServiceB.PlaybackService.State;

        public event Action SyncChanged = () => { };

        public ITimeLineStateObserver2 Observer => _groupRootObserver;

        /// <summary>
        /// Builds the shared root group and player, creates one child player per view port under
        /// that root, and wires take updates, offsets, play-ability and playback statistics.
        /// </summary>
        public PlaybackModel(IVideoMediaEntryFactory videoMediaEntryFactory, IUnitOfWork unitOfWork, ISchedulers schedulerProvider, ITakeStatsModel takeStatsModel, ITakeDataFilesService takeDataFilesService, ISettingsModel settingsModel)
        {
            _unitOfWork = unitOfWork;
            _takeDataFilesService = takeDataFilesService;
            _settingsModel = settingsModel;
            ArgumentNullException.ThrowIfNull(videoMediaEntryFactory);
            ArgumentNullException.ThrowIfNull(schedulerProvider);

            var root = _groupRootGroup = new TimeLineGroup("Root");
            // Frame timer ticking every 1/60 s, handed to the player through Owned.Give, so the
            // player owns it.
            var timer = videoMediaEntryFactory.CreateTimerFactory().Create((1.0 / 60.0).s());
            _clockFactory = videoMediaEntryFactory.CreateClockFactory();
            // The player loops at the end of the timeline and starts at half rate.
            var player = new TimeLinePlayer2(root, _clockFactory, Owned.Give(timer))
            {
                Loop = true,
                Rate = { Value = 0.5 }
            };
            // Player is assigned inside this call, so it is set before the child players below are
            // created from it.
            _groupRootObserver = new TimeLineStateObserver2(Player = player, _groupRootGroup);
            _playbackServiceA = new MediaPlaybackService(videoMediaEntryFactory, PlaybackService.CreateChildPlayer(Player, root, "Take A"));
            _playbackServiceB = new MediaPlaybackService(videoMediaEntryFactory, PlaybackService.CreateChildPlayer(Player, root, "Take B"));

            // Take changes from the unit of work arrive here and go to HandleTakeUpdate, which
            // picks a metadata patch or a full refresh.
            Observable.FromEvent<TakeUpdate>(
                handler => unitOfWork.TakeUpdated += handler,
                handler => unitOfWork.TakeUpdated -= handler)
                .SkipReentrantCalls()
                .StartWith(new TakeUpdate[] { null })
                .WhereNotNull()
                .Subscribe(HandleTakeUpdate)
                .AddTo(_subscriptions);
            
            // WhereNotDefault drops an empty view port, so a single open take in B yields a
            // one-element list.
            ActivePlaybackTakes = _activePlaybackTakeA1.CombineLatest(
                _activePlaybackTakeB1,
                (takeA, takeB) => new[] { takeA, takeB }.WhereNotDefault().ToList())
                .CastToNonBlocking<IList<PlaybackModelTakeEntry?>>();
            OffsetTakeA = _groupRootGroup.Offsets.Select(dict => dict[GetTimeLine(ViewPort.A)]);
            OffsetTakeB = _groupRootGroup.Offsets.Select(dict => dict[GetTimeLine(ViewPort.B)]);
            // Play becomes possible once the root duration is above zero; it reports false until
            // the first duration arrives.
            CanPlay = Duration.ObserveOn(schedulerProvider.Default).Select(v => v > TimeSpan.Zero).StartWith(false);
            // Keeps _resolution in step with the root timeline; the handler is not detached in
            // Dispose, where the root group itself is disposed.
            Player.Root.ResolutionChanged += RootOnResolutionChanged;

            // Re-applies view port enabling whenever linking is toggled.
            _subscriptions.Add(IsViewPortPlaybackLinked.Subscribe(UpdateViewPortEnabled));
            
            // Reset the played-back tracking of the takes that are active
            ActivePlaybackTakes.SubCatchLog(ResetTakesAlreadyPlayedBack).AddTo(_subscriptions);

            // Track stats for takes played back
            ActivePlaybackTakes
                .CombineLatest(_groupRootObserver.State, (takeEntries, timeLine) => (takeEntries, timeLine.State))
                .DistinctUntilChanged()
                .Where(w => w.State == TimeLinePlayerStateCallbackType.Start)
                .SubCatchLog(items => HandlePlayedBackStats(takeStatsModel, items))
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Chooses between a metadata-only patch and a rebuild of the sources and the active entry
        /// for the updated take.
        /// </summary>
        private void HandleTakeUpdate(TakeUpdate update)
        {
            // Only rating, favorite or comment changed, so video sources stay as they are and only
            // the entity fields are refreshed.
            if (update.ChangedOnly(MetadataProperties))
            {
                UpdateTakeMetadata(update.Take.Id);
                return;
            }
            
            UpdateVideoSources(update.Take);
            UpdateActiveTakes(update.Take);
        }

        /// <summary>
        /// Copies rating, favorite and comment from the database into the entities of open entries
        /// for this take, in place, without emitting a new entry.
        /// </summary>
        private void UpdateTakeMetadata(int takeId)
        {
            // Fast path: skip the DB round-trip if neither session PlaybackModelEntry references this take.
            if (_activePlaybackTakeA1.Value?.Take is not { } aTake || aTake.Id != takeId)
            {
                // Reached when A does not hold the take; returns only if B does not either.
                if (_activePlaybackTakeB1.Value?.Take is not { } bTake || bTake.Id != takeId)
                {
                    return;
                }
            }

            // Projects just the three fields; the nullable tuple makes FirstOrDefault return null
            // when the take no longer exists, which ends the method below.
            var rating = _unitOfWork.DoReadOnly(ctx => ctx.Takes
                .Where(take => take.Id == takeId)
                .Select(take => new { take.Rating, take.Favorite, take.Comment })
                .AsEnumerable()
                .Select(take => ((RatingEnum Rating, bool Favorite, string Comment)?)new(take.Rating, take.Favorite, take.Comment))
                .FirstOrDefault());

            if (rating is not { } values)
            {
                return;
            }

            using (_syncRoot.EnterScope())
            {
                // The same take may be open in both view ports, so both entries are checked and
                // each matching entity is patched.
                foreach (var observableProperty in new[] { _activePlaybackTakeA1, _activePlaybackTakeB1 })
                {
                    if (observableProperty.Value?.Take?.Entity is { Id: var id } takeEntity && id == takeId)
                    {
                        takeEntity.Rating = values.Rating;
                        takeEntity.Favorite = values.Favorite;
                        takeEntity.Comment = values.Comment;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the video sources of the view port showing this take from its updated clips,
        /// matching each existing source by absolute file path.
        /// </summary>
        private void UpdateVideoSources(Take take)
        {
            // Find which view port this take is assigned to
            Dictionary<int, VideoSource> videoSources;
            using (_syncRoot.EnterScope())
            {
                // A is checked first, so a take open in both view ports updates only A's sources.
                if (take.Id == _activePlaybackTakeA1.Value?.Take?.Id)
                    videoSources = _videoSourcesA;
                else if (take.Id == _activePlaybackTakeB1.Value?.Take?.Id)
                    videoSources = _videoSourcesB;
                else
                    return;

                // Update video sources by recreating from the updated take entities
                foreach ((var key, var value) in videoSources)
                {
                    var updatedVideoClip = take.Data.Videos
                        .FirstOrDefault(clip => clip.VideoFilePathAbsolute.Equals(value.Identifier));

                    // A source whose file is no longer among the take's clips keeps its old entry.
                    if (updatedVideoClip is not null)
                    {
                        videoSources[key] = CreateVideoSource(updatedVideoClip);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the active entry for the view port that holds this take; A is checked first and
        /// returns, so a take open in both ports only refreshes A.
        /// </summary>
        private void UpdateActiveTakes(Take take)
        {
            if (_activePlaybackTakeA1.Value?.Take != null && _activePlaybackTakeA1.Value.Take.Id.Equals(take.Id))
            {
                UpdateActiveTake(take.Id, _activePlaybackTakeA1, ViewPort.A);
                return;
            }

            if (_activePlaybackTakeB1.Value?.Take != null && _activePlaybackTakeB1.Value.Take.Id.Equals(take.Id))
            {
                UpdateActiveTake(take.Id, _activePlaybackTakeB1, ViewPort.B);
            }
        }

        /// <summary>
        /// Reloads the take with video and data, loads its data files, and replaces the property
        /// value, which pushes the new entry to ActivePlaybackTakes subscribers.
        /// </summary>
        private void UpdateActiveTake(int takeId, ObservableProperty<PlaybackModelTakeEntry?> activePlaybackTakeProp, ViewPort viewPort)
        {
            var updatedTake = _unitOfWork.DoReadOnly(ctx => ctx.GetTakeWithVideoAndData(takeId));

            // The take was deleted since the update was raised, so the existing entry is left in
            // place.
            if (updatedTake == null)
            {
                Log.Model.Debug($"Take {takeId} no longer exists in the database, skipping playback refresh");
                return;
            }

            var activeTake = _takeDataFilesService.GetTakeWithData(updatedTake);

            // The model's ViewPort is cast to the domain ViewPort by its underlying value, so the
            // two enums must keep matching numbers.
            activePlaybackTakeProp.Value = new PlaybackModelTakeEntry((MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort)viewPort, activeTake);
        }

        /// <summary>
        /// Counts each active take once per played-back period: TryAdd succeeds only for ids not
        /// yet counted, so repeated Start events do not count twice.
        /// </summary>
        private void HandlePlayedBackStats(ITakeStatsModel takeStatsModel, (IList<PlaybackModelTakeEntry?> entries, TimeLinePlayerStateCallbackType _) items)
        {
            foreach (var w in items.entries)
            {
                var takeId = w.Take.Id;
                if (_takesPlayedBack.TryAdd(takeId, 0))
                {
                    takeStatsModel.IncrementPlayedBack(takeId);
                }
            }
        }

        /// <summary>
        /// Removes the ids of the now-active takes from the played-back set, so the next Start
        /// counts them again; ids of takes no longer active stay in the set.
        /// </summary>
        private void ResetTakesAlreadyPlayedBack(IList<PlaybackModelTakeEntry?> activeTakes)
        {
            var activeTakeIds = activeTakes
                .Where(w => w?.Take is not null)
                .Select(s => s.Take.Id)
                .Distinct()
                .ToHashSet();

            foreach (var takeId in _takesPlayedBack.Keys)
            {
                if (activeTakeIds.Contains(takeId))
                {
                    _takesPlayedBack.TryRemove(takeId, out _);
                }
            }
        }

        /// <summary>
        /// Jumps to a bookmark: the player is paused first so it stays on the clicked time.
        /// </summary>
        public void BookMarkClick(TimeSpan value)
        {
            using (_syncRoot.EnterScope())
            {
                Player.Pause();
                Player.Seek(value);
            }
        }

        /// <summary>
        /// Releases the temporary pause taken at drag start; clearing the field makes a second call
        /// a no-op.
        /// </summary>
        public void BookMarkDragEnd()
        {
            using (_syncRoot.EnterScope())
            {
                _pauseCookie?.Dispose();
                _pauseCookie = null;
            }
        }

        /// <summary>
        /// Holds a temporary pause for the drag; the cookie is released in BookMarkDragEnd.
        /// </summary>
        public void BookMarkDragStart()
        {
            using (_syncRoot.EnterScope())
            {
                _pauseCookie = Player.TemporaryPause();
            }
        }

        /// <summary>
        /// Forgets the drag pause cookie without disposing it; used when a take is opened or closed
        /// during a drag.
        /// </summary>
        private void DropBookMarkDragPause() => _pauseCookie = null;

        public void BookMarkDragValueChanged(TimeSpan value)
        {
            using (_syncRoot.EnterScope())
            {
                Player.Seek(value);
            }
        }

        /// <summary>
        /// Clears view port A's entry and stops playback under the locks, then closes A's media
        /// outside _syncRoot but still inside A's gate, so an open of A cannot interleave.
        /// </summary>
        public void CloseTakeA()
        {
            using (_viewPortGateA.EnterScope())
            {
                using (_syncRoot.EnterScope())
                {
                    _activePlaybackTakeA1.Value = default;
                    DropBookMarkDragPause();
                    this.Stop();
                }

                _playbackServiceA.CloseAll();
            }
        }

        /// <summary>
        /// Same sequence as CloseTakeA, for view port B and its gate.
        /// </summary>
        public void CloseTakeB()
        {
            using (_viewPortGateB.EnterScope())
            {
                using (_syncRoot.EnterScope())
                {
                    _activePlaybackTakeB1.Value = default;
                    DropBookMarkDragPause();
                    this.Stop();
                }

                _playbackServiceB.CloseAll();
            }
        }

        /// <summary>
        /// Idempotent teardown; the finally marks the model disposed even if one of the disposals
        /// throws, so later calls return at once.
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
                Player.Dispose();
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
        /// The global index picks the service by range (0–3 A, 4–7 B) and is passed to it
        /// unchanged.
        /// </summary>
        public bool GetVideoClipEnabled(int index)
        {
            using (_syncRoot.EnterScope())
            {
                var service = GetPlaybackService(index);
                return service.GetSourceEnabled(index);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate while opens and updates
        /// change the live dictionaries.
        /// </summary>
        public IReadOnlyDictionary<int, VideoSource> GetVideoSources(ViewPort viewPort)
        {
            using (_syncRoot.EnterScope())
            {
                return viewPort switch
                {
                    ViewPort.A => _videoSourcesA.ToDictionary(v => v.Key, v => v.Value),
                    ViewPort.B => _videoSourcesB.ToDictionary(v => v.Key, v => v.Value),
                    _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
                };
            }
        }

        /// <summary>
        /// Returns A and/or B for each view port showing the take, or a single None when neither
        /// does; a take open in both yields two entries.
        /// </summary>
        public List<Optional<ViewPort>> GetViewPortForTakeId(int takeId)
        {
            List<Optional<ViewPort>> list = new List<Optional<ViewPort>>();
            if (_activePlaybackTakeA1.Value?.Take?.Id == takeId)
            {
                list.Add(ViewPort.A);
            }

            if (_activePlaybackTakeB1.Value?.Take?.Id == takeId)
            {
                list.Add(ViewPort.B);
            }

            if (_activePlaybackTakeA1.Value?.Take?.Id != takeId && _activePlaybackTakeB1.Value?.Take?.Id != takeId)
            {
                list.Add(Optional<ViewPort>.None);
            }

            return list;
        }

        /// <summary>
        /// Routes to OpenTakeInternal with the view port's own source dictionary, service and entry
        /// property.
        /// </summary>
        public void OpenTake(ViewPort viewPort, ITakeWithData take, CancellationToken ct = default)
        {
            switch (viewPort)
            {
                case ViewPort.A:
                    OpenTakeInternal(ViewPort.A, take, _videoSourcesA, _playbackServiceA, _activePlaybackTakeA1, ct);
                    break;
                case ViewPort.B:
                    OpenTakeInternal(ViewPort.B, take, _videoSourcesB, _playbackServiceB, _activePlaybackTakeB1, ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null);
            }
        }

        /// <summary>
        /// Converts a take-relative position to root time by adding that take's global start; for
        /// example a take starting at 1.5 s in the root, seeked to 2 s, moves the player to 3.5 s.
        /// </summary>
        public void Seek(ViewPort viewPort, TimeSpan pos)
        {
            using (_syncRoot.EnterScope())
            {
                var item = GetObserver(viewPort).GetGlobalStartForTimeLine(Clamp.None, Clamp.None);
                Player.Seek(item + pos);
            }
        }

        /// <summary>
        /// Attaches sinks to one global clip slot; the index picks A or B as in
        /// GetVideoClipEnabled.
        /// </summary>
        public void SetSinks(int index, IReadOnlyList<IVideoSink> sink)
        {
            using (_syncRoot.EnterScope())
            {
                var service = GetPlaybackService(index);
                service.SetSinks(index, sink);
            }
        }

        public void ReleaseSinks(int index, IReadOnlyList<IVideoSink> sinks)
        {
            using (_syncRoot.EnterScope())
            {
                var service = GetPlaybackService(index);
                service.ReleaseSinks(index, sinks);
            }
        }

        /// <summary>
        /// Shows or hides one global clip slot; an index outside 0–7 throws in GetPlaybackService.
        /// </summary>
        public void SetVideoClipEnabled(int index, bool visible)
        {
            using (_syncRoot.EnterScope())
            {
                var service = GetPlaybackService(index);
                
                if (service == null)
                {
                    return;
                }
                
                service.SetSourceEnabled(index, visible);
            }
        }

        /// <summary>
        /// Records the visibility and re-applies enabling at once under the same lock.
        /// </summary>
        public void SetViewPortVisible(ViewPort viewport, bool visible)
        {
            using (_syncRoot.EnterScope())
            {
                _viewPortVisible[viewport] = visible;
                UpdateViewPortEnabled(IsViewPortPlaybackLinked.Value);
            }
        }

        /// <summary>
        /// Aligns the two takes: clears old sync, lines up their sync points on the root timeline,
        /// trims leading dead time, then parks the player paused at the common sync point.
        /// </summary>
        public void Sync(SyncInfo syncInfo)
        {
            using (_syncRoot.EnterScope())
            {
                Player.Pause();
                Player.Stop(false);
                _groupRootGroup.ResetSync();
                _groupRootGroup.SyncTimeLines(new Dictionary<ITimeLine, RootTime>
                {
                    { _playbackServiceA.PlaybackService.RootGroup, (RootTime)syncInfo.SyncPointA },
                    { _playbackServiceB.PlaybackService.RootGroup, (RootTime)syncInfo.SyncPointB }
                });
                // Dead time at the head is removed after syncing, so the sync point's root time is
                // only known after this call and is computed below.
                _groupRootGroup.RemoveLeadingDeadTime(true);
                Player.Pause();
                // Maps A's sync point from A's own time into root time; after syncing this is also
                // where B's sync point lies.
                var syncPointRootTime = _groupRootGroup.GetRootTime(syncInfo.SyncPointA.AsSelfTime(), _playbackServiceA.PlaybackService.RootGroup, Clamp.None, Clamp.None);
                Player.Seek(syncPointRootTime.Time);
            }

            // Raised after leaving the lock, so handlers may call back into the model without
            // holding _syncRoot.
            SyncChanged();
        }

        /// <summary>
        /// Returns the entry of the view port, or null when it is empty; any other enum value
        /// throws.
        /// </summary>
        public PlaybackModelTakeEntry? TryGetTakeFromViewPort(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.A => _activePlaybackTakeA1.Value,
                ViewPort.B => _activePlaybackTakeB1.Value,
                _ => throw new NotSupportedException("ViewPort: " + viewPort)
            };
        }

        /// <summary>
        /// Builds a file video source from a clip: fills in missing metadata first, since size,
        /// frame statistics and duration are copied from the clip, then applies retroactive colour
        /// correction when possible.
        /// </summary>
        private VideoSourceVideoClip CreateVideoSource(VideoClip videoClip)
        {
            UpdateMissingMetadata(videoClip);
            
            VideoSourceVideoClip ret = new VideoSourceVideoClip(videoClip)
            {
                Type = VideoSourceTypeEnum.File,
                OriginalSourceType = videoClip.SourceType,
                Name = videoClip.Name,
                Originalname = videoClip.Name,
                Angle = videoClip.Angle,
                Format = { Size = new (videoClip.SizeWidth, videoClip.SizeHeight) },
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
                    Mirror = videoClip.Mirror,
                    LensIntrinsicsCorrectFilterSettings = new VideoLensIntrinsicsCorrectFilterSettings
                    {
                        Enabled = videoClip.LensIntrinsicsCorrection != null
                    }
                },
                ViewCalibration = TransformCalibration(videoClip),
                IsMotionCaptureEnabled = videoClip.IsMotionCaptureEnabled
            };

            try
            {
                // Colour correction needs the clip's hardware take id and that take still present
                // in the database; otherwise the source keeps default correction settings.
                if (videoClip.HardwareData?.Take?.Id is { } sourceTakeId)
                {
                    var hasHardwareData = _unitOfWork.DoReadOnly(db => db.GetTake(sourceTakeId) is not null);

                        if (hasHardwareData)
                        {
                            var ccmFilterSettings = ret.SettingsCommon.ColorCorrectionMatrixFilterSettings;
                            // The settings flag defaults to true when no general settings exist.
                            var sensorType = videoClip.ConfigurePlaybackCcm(
                                ccmFilterSettings,
                                _settingsModel.General?.UseRetroactiveCcmCorrection ?? true);

                            if (ccmFilterSettings.Enabled)
                            {
                                Log.Model.Info($"Applied retroactive CCM (sensor: {sensorType}) to video: {videoClip.Name}");
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // A correction failure is logged and the source is still returned without it.
                Log.Model.Error(ex, "Failed to apply retroactive CCM");
            }
            
            // Runs after all settings, including colour correction, are in place so the processing
            // transforms reflect them.
            ret.UpdateProcessingTransforms();
            return ret;
        }

        /// <summary>
        /// Probes the file with FFmpeg when duration, width or height is zero, writing the results
        /// back into the clip entity; a file with no video stream leaves the clip unchanged.
        /// </summary>
        private void UpdateMissingMetadata(VideoClip videoClip)
        {
            if (videoClip.Duration == TimeSpan.Zero || videoClip.SizeWidth == 0 || videoClip.SizeHeight == 0)
            {
                var probeService = new FFmpegProbeService();
                var probeJob = probeService.CreateProbeJob(new FileInfo(videoClip.VideoFilePathAbsolute));
                // The probe runs on the thread pool and the caller blocks until it ends, which can
                // include OpenTakeInternal while it holds both locks.
                var videoInfo = Task.Run(() => probeJob.Start()).GetAwaiter().GetResult();

                // Find the video stream and update metadata
                var videoStream = videoInfo.Streams.FirstOrDefault(x => x.Type == CodecType.Video);
                if (videoStream != null)
                {
                    videoClip.SizeWidth = (int)videoStream.Width;
                    videoClip.SizeHeight = (int)videoStream.Height;
                    videoClip.Duration = videoStream.Duration;
                    // The resolution stored is one frame interval, and TotalFrames is the
                    // duration times the rate, truncated. For example, 2 s at 240 fps gives 480
                    // frames.
                    videoClip.Resolution = TimeSpan.FromSeconds(1.0 / (double)videoStream.FrameRate);
                    videoClip.FrameRate = (double)videoStream.FrameRate;
                    videoClip.TotalFrames = (int)(videoStream.Duration.TotalSeconds * (double)videoStream.FrameRate);
                }
            }
        }

        /// <summary>
        /// Converts a clip's force vector calibration into a view calibration marked calibrated; a
        /// clip without one yields null.
        /// </summary>
        private ViewCalibration TransformCalibration(VideoClip videoClip)
        {
            ForceVectorCalibration? calibration = videoClip.ForceVectorCalibration;
            
            if (calibration == null)
            {
                return null;
            }
            
            return new ViewCalibration
            {
                IsCalibrated = true,
                Origin = new PointF(calibration.OriginX, calibration.OriginY),
                Points =
                    calibration.Points.Select(point => new PointF(point.PointX, point.PointY)).ToList(),
                LastUpdate = calibration.LastUpdate
            };
        }

        /// <summary>
        /// Maps a global clip index to its service; for example index 5 falls in 4–7 and picks B,
        /// while 8 or -1 throws.
        /// </summary>
        private MediaPlaybackService GetPlaybackService(int index) => index switch
        {
            >= 0 and < MaxClipsPerViewPort => _playbackServiceA,
            >= MaxClipsPerViewPort and < (MaxClipsPerViewPort*2) => _playbackServiceB,
            _ => throw new ArgumentException("index not in legal bounds", nameof(index)).AddData(index, nameof(index))
        };

        private ITimeLineStateObserver2 GetObserver(ViewPort viewPort) => viewPort switch
        {
            ViewPort.A => _playbackServiceA.PlaybackService.Observer,
            ViewPort.B => _playbackServiceB.PlaybackService.Observer,
            _ => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
        };

        private ITimeLine GetTimeLine(ViewPort viewPort) => viewPort switch
        {
            ViewPort.A => _playbackServiceA.PlaybackService.RootGroup,
            ViewPort.B => _playbackServiceB.PlaybackService.RootGroup,
            _ => throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null)
        };

        /// <summary>
        /// When linked a view port is enabled if visible; when unlinked it must also be the
        /// selected one.
        /// </summary>
        private bool GetViewPortShouldBeEnabled(ViewPort viewPort)
        {
            using (_syncRoot.EnterScope())
            {
                return IsViewPortPlaybackLinked.Value
                    ? _viewPortVisible[viewPort]
                    : SelectedViewPort == viewPort && _viewPortVisible[viewPort];
            }
        }
        
        /// <summary>
        /// Opens a take in one view port: stops the player, builds up to four sources into the view
        /// port's slots, swaps the service's media, sets data descriptors and clock offsets, and
        /// publishes the new entry.
        /// </summary>
        private void OpenTakeInternal(
            ViewPort viewPort,
            ITakeWithData takeWithData,
            Dictionary<int, VideoSource> videoSources,
            MediaPlaybackService playbackService,
            ObservableProperty<PlaybackModelTakeEntry?> activePlaybackTakeObs,
            CancellationToken ct)
        {
            var videoClips = takeWithData.Entity.Data.Videos.ToList();
            
            //  create an array of file infos of the videos, it must be an array of file infos with null used as padding for the videos that should not be shown so the set sources should save our view positions
            var sources = new (int, FileInfo, IVideoSource)[videoClips.Count + (int)viewPort * MaxClipsPerViewPort];
            var videoPositionStart = (int)viewPort * MaxClipsPerViewPort;

            // The view port's gate is held across the whole swap, so a close or another open of
            // the same port waits until it finishes.
            using (viewPort == ViewPort.A ? _viewPortGateA.EnterScope() : _viewPortGateB.EnterScope())
            {
                List<int> skipVideos = new ();
                using (_syncRoot.EnterScope())
                {
                    DropBookMarkDragPause();
                    // Stops the player before the source dictionary is cleared, so nothing plays
                    // from sources being replaced.
                    Player.Stop(true);
                    videoSources.Clear();
                    
                    // At most four clips are placed; Clamp limits the count to between 0 and the
                    // clip count, so an empty take places none.
                    for (var i = 0; i < MaxClipsPerViewPort.Clamp(0, videoClips.Count); ++i)
                    {
                        var positionIndex = videoPositionStart + i;
                        // Because the base is a multiple of four, this is just i, so clip i goes
                        // to slot base + i.
                        var index = positionIndex % MaxClipsPerViewPort;
                        var videoClip = videoClips.GetOrDefault(index);
                        
                        // A clip whose file is missing gets no source and is remembered so its
                        // sinks are cleared below.
                        if (videoClip is not null && File.Exists(videoClip.VideoFilePathAbsolute))
                        {
                            var videoSource = CreateVideoSource(videoClip);
                            
                            var file = new FileInfo(videoSource.Identifier);
                            sources[positionIndex] = (positionIndex, file, videoSource);
                            videoSources.Add(positionIndex, videoSource);
                        }
                        else
                        {
                            videoSources.Remove(positionIndex);
                            skipVideos.Add(positionIndex);
                        }
                    }

                    // Checked before any media is touched, so a cancelled or disposed open leaves
                    // the service and active entry as they were.
                    if (ct.IsCancellationRequested || _disposed)
                    {
                        return;
                    }
                }

                // Media is closed outside _syncRoot but inside the gate, so other calls that need
                // only _syncRoot are not held up by closing.
                playbackService.CloseAll();
                
                foreach (var removeVideoIndex in skipVideos)
                {
                    playbackService.SetSinks(removeVideoIndex, null);
                }
                
                //  let the model set the sources and sync the data types.
                using (_syncRoot.EnterScope())
                {

                    // The old media is already closed here, so on cancellation the entry is
                    // cleared to match, unless the model is disposed.
                    if (ct.IsCancellationRequested || _disposed)
                    {
                        if (!_disposed)
                        {
                            activePlaybackTakeObs.Value = default;
                        }

                        return;
                    }

                    var dataFiles = GetDataFiles(takeWithData);

                    playbackService.SetSources(sources, dataFiles, readOnly: true, ct: ct);
                    // Anchor offsets need the timelines that SetSources creates, so this must
                    // follow it.
                    ApplyClockAnchorOffsets(videoClips, playbackService, videoPositionStart, takeWithData.Entity?.TriggerDuration?.Before);
                }
            }

            // Published after both locks are released, only when the open ran to completion.
            activePlaybackTakeObs.Value = new PlaybackModelTakeEntry((MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort)viewPort, takeWithData);
        }

        /// <summary>
        /// Capture-clock alignment: offsets each timeline so every anchored take
        /// clip aligns where its recorded frames map onto the shared session
        /// timeline.
        /// </summary>
        internal static void ApplyClockAnchorOffsets(
            List<VideoClip> videoClips,
            MediaPlaybackService playbackService,
            int videoPositionStart,
            TimeSpan? triggerBefore)
        {
            // Pairs each anchored clip with its timeline; clips without an anchor or without a
            // timeline are left out, and offsets are computed over the rest in the same order.
            var anchored = new List<(ITimeLine TimeLine, VideoClip Clip)>();
            for (var i = 0; i < videoClips.Count; i++)
            {
                var clip = videoClips[i];
                if (clip?.ClockAnchorUs is null)
                {
                    continue;
                }

                // Uses the clip's position in the full list, matching the slots OpenTakeInternal
                // assigned.
                var positionIndex = videoPositionStart + i;
                var timeLine = playbackService.TryGetTimeLine(positionIndex);
                if (timeLine is not null)
                {
                    anchored.Add((timeLine, clip));
                }
            }

            var offsets = ComputeClockAnchorOffsets(anchored.ConvertAll(a => a.Clip), triggerBefore);
            if (offsets is null)
            {
                // The skip is logged only when alignment could have mattered, that is with two or
                // more clips.
                if (videoClips.Count >= 2)
                {
                    Log.Model.Debug($"Clock anchor alignment skipped: {anchored.Count}/{videoClips.Count} clips have anchors");
                }
                return;
            }

            for (var i = 0; i < anchored.Count; i++)
            {
                // Offsets are set in the view port's own root group, so they shift clips relative
                // to each other within the take.
                playbackService.PlaybackService.RootGroup.SetTimeLineOffset(anchored[i].TimeLine, offsets[i]);
            }
        }

        /// <summary>
        /// Capture-clock alignment math: takes with clock anchors are aligned
        /// relative to the anchor interval instead of the structural timebound,
        /// so the trigger pull moment lands at the same session time in every
        /// take.
        /// </summary>
        internal static IReadOnlyList<TimeSpan>? ComputeClockAnchorOffsets(IReadOnlyList<VideoClip> anchoredClips, TimeSpan? triggerBefore)
        {
            // With no anchored clips there is nothing to align.
            if (anchoredClips.Count == 0)
            {
                return null;
            }

            // Trigger-pull anchoring (only used when the take carries the shared pull window):
            // each take's first frame is shifted to (pull - triggerBefore) on
            // the anchor-derived session clock, so every take starts
            // triggerBefore before the trigger pull. Falls back to last-start
            // alignment when no pull data or no trigger window is available.
            if (triggerBefore is { } lead)
            {
                // Works in microseconds throughout; a 2 s lead becomes 2,000,000.
                var leadUs = lead.Ticks / TimeSpan.TicksPerMicrosecond;
                long? baseline = null;
                foreach (var c in anchoredClips)
                {
                    var pull = c.TriggerDesktopTimeUs;
                    // Only clips with a positive pull time contribute; the baseline is the
                    // earliest pull minus the lead over those clips.
                    if (pull is > 0)
                    {
                        var start = pull.Value - leadUs;
                        baseline = baseline is { } b ? Math.Min(b, start) : start;
                    }
                }

                // Worked example with a 2 s lead: pulls at 10,000,000 and 10,500,000 µs give
                // starts 8,000,000 and 8,500,000, so the baseline is 8,000,000; anchors 8,100,000
                // and 8,700,000 then give offsets of 100 ms and 700 ms.
                if (baseline is { } b0)
                {
                    var offsets = new TimeSpan[anchoredClips.Count];
                    for (var i = 0; i < offsets.Length; i++)
                    {
                        // Each offset is the anchor's distance from the baseline; it is negative
                        // when the anchor lies before the baseline.
                        offsets[i] = TimeSpan.FromTicks((anchoredClips[i].ClockAnchorUs!.Value - b0) * TimeSpan.TicksPerMicrosecond);
                    }

                    var minOffset = offsets.Min();
                    if (minOffset < TimeSpan.Zero)
                    {
                        Log.Model.Debug($"Clock anchor {(-minOffset).TotalMilliseconds:F1} ms before the interval start; " +
                                        "clip head before the take window is not scrubbable");
                    }

                    // In this path a single anchored clip also gets an offset.
                    return offsets;
                }
            }

            // Last-start fallback is used when there is no lead or no clip has a pull time, and
            // needs at least two clips to compare.
            if (anchoredClips.Count < 2)
            {
                return null;
            }

            // The earliest anchor becomes zero; for example anchors 5,000,000 and 5,250,000 µs
            // give offsets 0 and 250 ms.
            var minAnchor = anchoredClips.Min(c => c.ClockAnchorUs!.Value);
            return anchoredClips
                .Select(c => TimeSpan.FromTicks((c.ClockAnchorUs!.Value - minAnchor) * TimeSpan.TicksPerMicrosecond))
                .ToList();
        }

        /// <summary>
        /// Gets data files with their actual durations and time per sample from a take.
        /// </summary>
        private static List<(int DataType, TimeSpan Duration, TimeSpan TimePerSample)> GetDataFiles(ITakeWithData takeWithData)
        {
            // Resolution is the gap between the first two samples and duration the span from first
            // to last; samples at 0, 1, …, 999 ms give 1 ms and 999 ms.
            TimeSpan GetResolution(IReadOnlyList<ITimeSample> data) => data[1].Time - data[0].Time;
            TimeSpan GetDuration(IReadOnlyList<ITimeSample> data) => data[^1].Time - data[0].Time;
            
            // Force data - one entry per force plate
            List<(int, TimeSpan, TimeSpan)> ret = new ();
            
            // Each plate with at least two frames yields one descriptor of data type 100 plus its
            // index; shorter or missing data is skipped.
            for (int forcePlateIndex = 0; forcePlateIndex < takeWithData.DataFromFiles.ForceDataList.Count; forcePlateIndex++)
            {
                var data = takeWithData.DataFromFiles.ForceDataList[forcePlateIndex]?.Data.GetFrames();
                
                if (data is not { Count: >= 2 })
                {
                    continue;
                }
                
                var duration = GetDuration(data);
                var resolution = GetResolution(data);
                ret.Add((FirstDataType + forcePlateIndex, duration, resolution));
            }

            // Pressure data
            for (int pressurePadIndex = 0; pressurePadIndex < takeWithData.DataFromFiles.PressureDataList.Count; pressurePadIndex++)
            {
                // Pads follow the same rule, with the data type built from the pad index.
                var data = takeWithData.DataFromFiles.PressureDataList[pressurePadIndex]?.Data?.Samples;
                
                if (data is not { Count: >= 2 })
                {
                    continue;
                }
                
                var duration = GetDuration(data);
                var resolution = GetResolution(data);
                ret.Add((FirstDataType + pressurePadIndex, duration, resolution));
            }
            
            return ret;
        }

        /// <summary>
        /// Forwards root resolution changes to the Resolution property.
        /// </summary>
        private void RootOnResolutionChanged(ITimeLine timeLine, TimeSpan timeSpan) => _resolution.OnNext(timeSpan);

        /// <summary>
        /// Enables each view port's service from the linking state: linked uses visibility per
        /// port, unlinked enables only the selected port.
        /// </summary>
        private void UpdateViewPortEnabled(bool linked)
        {
            using (_syncRoot.EnterScope())
            {
                (bool viewPortAVisible, bool viewPortBVisible) = linked
                    ? (GetViewPortShouldBeEnabled(ViewPort.A), GetViewPortShouldBeEnabled(ViewPort.B))
                    : (SelectedViewPort == ViewPort.A, SelectedViewPort == ViewPort.B);
                
                _playbackServiceA.Enabled = viewPortAVisible;
                _playbackServiceB.Enabled = viewPortBVisible;
            }
        }
    }
}
