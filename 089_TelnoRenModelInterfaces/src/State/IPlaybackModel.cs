/*
 * Playback control for two takes, A and B, layered on IPlaybackService: observable take entries,
 * durations, offsets and timeline states for each side, plus commands to open, close, seek and
 * sync takes and to attach video sinks. Callers choose a view port through SelectedViewPort, which
 * can only be set. Video sinks are attached by index with SetSinks and handed back with
 * ReleaseSinks.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Wrappers;
using MelraLin.TimeLine;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using IVideoSink = MelraLin.Video.Core.IVideoSink;

namespace TelnoRen.Model.Interfaces.State;

public interface IPlaybackModel : IPlaybackService, IDisposable
{
    event Action SyncChanged;
    IObservableProperty<PlaybackModelTakeEntry?> ActivePlaybackTakeA { get; }
    IObservableProperty<PlaybackModelTakeEntry?> ActivePlaybackTakeB { get; }
    INonBlockingObservable<IList<PlaybackModelTakeEntry?>> ActivePlaybackTakes { get; }
    IObservableProperty<TimeSpan> DurationTakeA { get; }
    IObservableProperty<TimeSpan> DurationTakeB { get; }
    /// <summary>
    /// This is the concrete ObservableProperty type, not the IObservableProperty interface used for
    /// the per-take values.
    /// </summary>
    ObservableProperty<bool> IsViewPortPlaybackLinked { get; }
    IObservable<TimeSpan> OffsetTakeA { get; }
    IObservable<TimeSpan> OffsetTakeB { get; }
    ViewPort SelectedViewPort { set; }
    IObservableProperty<TimeLineState> StateTakeA { get; }
    IObservableProperty<TimeLineState> StateTakeB { get; }
    void BookMarkClick(TimeSpan value);
    void BookMarkDragEnd();
    void BookMarkDragStart();
    void BookMarkDragValueChanged(TimeSpan value);
    void CloseTakeA();
    void CloseTakeB();
    bool GetVideoClipEnabled(int index);
    IReadOnlyDictionary<int, VideoSource> GetVideoSources(ViewPort viewPort);
    /// <summary>
    /// Returns a list of optional view ports for the take id, so any entry in the list can be
    /// empty.
    /// </summary>
    List<DynamicData.Kernel.Optional<ViewPort>> GetViewPortForTakeId(int takeId);
    void OpenTake(ViewPort viewPort, ITakeWithData take, CancellationToken ct = default);
    void Seek(ViewPort viewPort, TimeSpan pos);
    void SetSinks(int index, IReadOnlyList<IVideoSink> sink);
    void ReleaseSinks(int index, IReadOnlyList<IVideoSink> sinks);
    void SetVideoClipEnabled(int index, bool visible);
    void SetViewPortVisible(ViewPort viewport, bool visible);
    void Sync(SyncInfo syncInfo);
    /// <summary>
    /// The result is nullable, so a caller must handle a view port that has no take entry.
    /// </summary>
    PlaybackModelTakeEntry? TryGetTakeFromViewPort(ViewPort viewPort);
}
