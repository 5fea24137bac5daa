/*
 * Turns center-of-pressure data into one current distribution sample for each of three outputs:
 * playback view A, playback view B and the live feed. The constructor wires A and B through
 * InitializeForPlayback, which picks a sample by timeline position whenever that position or the
 * analysis changes. It wires live through InitializeForLive, which resubscribes each time the live
 * model's running flag changes. Every output goes through Publish, which shares a lock and a
 * disposed flag with Dispose, so no value is pushed into a property once disposal has begun.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils;
using Lock = System.Threading.Lock;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using System.Threading;
using BinarySearchUtils = MelraLin.MotionCatalyst.DomainModel.Utils.BinarySearchUtils;

using TimeLineStateEnum = MelraLin.TimeLine.TimeLinePlayerStateCallbackType;
namespace TelnoRen.Model.Analysis.DataVisuals.PressureDistribution;

public sealed class PressureDistributionModel : IPressureDistributionModel
{
  private readonly IAnalysisPlaybackModel _analysisPlaybackModel;
  private readonly IAnalysisLiveModel _liveModel;
  private readonly IPlaybackModel _playbackModel;
  private readonly ISchedulers _schedulers;

  private readonly ImpreciseComparerTimeSpan _impreciseComparerTimeSpan =
    new(10.ms());

  /// <summary>
  /// Each output starts at the default sample, which is also what is published when there is no CoP
  /// view or no person standing on top.
  /// </summary>
  private readonly ObservableProperty<CopDistributionSample> _copSampleA = new(default);
  private readonly ObservableProperty<CopDistributionSample> _copSampleB = new(default);
  private readonly ObservableProperty<CopDistributionSample> _copSampleLive = new(default);

  /// <summary>
  /// Holds the subscriptions made here so Dispose can end them together; the live subscription is
  /// also kept in _liveSub so it can be removed on its own.
  /// </summary>
  private readonly DisposableGroup _cds = new();

  /// <summary>
  /// Guards _isDisposed and serializes OnNext calls on the three properties, since subscriptions
  /// deliver on the default scheduler.
  /// </summary>
  private readonly Lock _gate = new();
  private IDisposable? _liveSub;
  private bool _isDisposed;

  public PressureDistributionModel(IAnalysisPlaybackModel analysisPlaybackModel,
                                   IAnalysisLiveModel liveModel,
                                   IPlaybackModel playbackModel,
                                   ISchedulers schedulers)
  {
    _analysisPlaybackModel = analysisPlaybackModel;
    _liveModel = liveModel;
    _playbackModel = playbackModel;
    _schedulers = schedulers;
    // Only PlaybackA and PlaybackB are wired here; passing Live would just log a warning and
    // return.
    InitializeForPlayback(ViewPortStateEnum.PlaybackA);
    InitializeForPlayback(ViewPortStateEnum.PlaybackB);
    // Each IsRunning value is handled on the default scheduler, so InitializeForLive can run off
    // the caller's thread.
    _liveModel.IsRunning.ObserveOn(_schedulers.Default)
              .Subscribe(InitializeForLive)
              .AddTo(_cds);
  }

  private void InitializeForPlayback(ViewPortStateEnum state)
  {
    IObservable<ITakeDataView> dataViewObs;
    IObservable<Optional<ICenterOfPressureView>> copViewObs;
    IObservableProperty<TimeLineState> timeLineState;
    // Each playback view needs its own data view, CoP view and timeline state; any other value
    // logs and leaves that view without subscriptions.
    switch (state)
    {
      case ViewPortStateEnum.PlaybackA:
        dataViewObs = _analysisPlaybackModel.ActiveAnalysisA
                                           .SelectOpt(v => v.DataView)
                                           .WhereHasValue();
        copViewObs = CenterOfPressureViews(_analysisPlaybackModel.ActiveAnalysisA);
        timeLineState = _playbackModel.StateTakeA;

        break;
      case ViewPortStateEnum.PlaybackB:
        dataViewObs = _analysisPlaybackModel.ActiveAnalysisB
                                           .SelectOpt(v => v.DataView)
                                           .WhereHasValue();
        copViewObs = CenterOfPressureViews(_analysisPlaybackModel.ActiveAnalysisB);
        timeLineState = _playbackModel.StateTakeB;

        break;
      case ViewPortStateEnum.Live:
      default:
        Log.Analysis.Warn($"Cannot initialize pressure distribution in playback mode with the given state {state}");

        return;
    }

    // CombineLatest emits once both a data view and a CoP value have arrived, then on each change
    // of either. Through WithLatestFrom, timeline changes before that first emission are dropped,
    // and the second subscription re-samples only after the timeline state has produced a value.
    var withNewPosition = dataViewObs.CombineLatest(copViewObs, (dataView, cop) => new { cop, dataView });

    ////Updates to new position
    timeLineState
     .WithLatestFrom(withNewPosition,
                     (timeLineState, graphParam) => (timeLineState, graphParam))
     .ObserveOn(_schedulers.Default)
     .Where(v => v.timeLineState.State != TimeLineStateEnum.NotInitialized)
     .SubCatchLog(v => UpdateForPlayback(v.timeLineState.Pos, state, v.graphParam.cop))
     .AddTo(_cds);

    ////Updates when person is being initialized
    withNewPosition
     .WithLatestFrom(timeLineState, (timeLineState, graphParam) => (timeLineState, graphParam))
     .ObserveOn(_schedulers.Default)
     .SubCatchLog(v =>
      {
        // Clearing first means subscribers see a default sample before the new one whenever the
        // analysis or CoP view changes.
        Reset(state);
        // In this lambda the first parameter receives the combined value and the second the
        // TimeLineState, so the position comes from graphParam and the CoP view from
        // timeLineState.
        UpdateForPlayback(v.graphParam.Pos, state, v.timeLineState.cop);
      })
     .AddTo(_cds);
  }

  private static IObservable<Optional<ICenterOfPressureView>>
    CenterOfPressureViews(IObservable<Optional<ITakeAnalysis>> activeAnalysis) =>
    activeAnalysis.SelectOpt(v => (IObservable<Optional<ICenterOfPressureView>>)v.CenterOfPressure.CenterOfPressure);

  private void UpdateForPlayback(TimeSpan timeLinePos,
                                 ViewPortStateEnum state,
                                 Optional<ICenterOfPressureView> copView)
  {
    // Any state other than PlaybackA writes to B; the callers pass only A or B.
    var copSample = state == ViewPortStateEnum.PlaybackA ? _copSampleA : _copSampleB;

    if (!copView.HasValue)
    {
      Publish(copSample, default);

      return;
    }

    // A default view, or one whose person is not standing on top, publishes the default sample so
    // no stale distribution stays shown.
    if (copView.Value.IsDefault() || !copView.Value.IsPersonStandingOnTop)
    {
      Publish(copSample, default);

      return;
    }

    var res = GetSample(timeLinePos, copView.Value.Distribution);
    Publish(copSample, res);
  }

  private void Reset(ViewPortStateEnum state)
  {
    Log.Analysis.Trace($"Resetting pressure distribution for state: {state}");

    switch (state)
    {
      case ViewPortStateEnum.PlaybackA:
        Publish(_copSampleA, default);

        break;
      case ViewPortStateEnum.PlaybackB:
        Publish(_copSampleB, default);

        break;
      case ViewPortStateEnum.Live:
        Publish(_copSampleLive, default);

        break;
      case ViewPortStateEnum.None:
        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(state), state, "Failed to reset samples for pressure distribution");
    }
  }

  private static CopDistributionSample
    GetSample(TimeSpan timeLinePos, SortedList<long, CopDistributionSample> copDistributionSamples)
  {
    // An empty list yields the default sample before any search is attempted.
    if (copDistributionSamples.IsEmpty())
      return default;

    // Keys are tick counts, so the position is compared in ticks; a position of 13 ms is searched
    // as 130000. The returned key is then used with the by-key indexer, which throws
    // KeyNotFoundException for a key not in the list.
    var nearbySample = BinarySearchUtils.BinarySearchNearest(copDistributionSamples.Keys, timeLinePos.Ticks);

    return copDistributionSamples[nearbySample];
  }

  private void InitializeForLive(bool isRunning)
  {
    // Every running-flag change first removes and disposes the previous live subscription, so
    // repeated true values never stack handlers and a false value leaves none.
    if (_liveSub is not null)
    {
      _cds.Remove(_liveSub);
      _liveSub.Dispose();
      _liveSub = null;
    }

    if (!isRunning)
      return;

    //// Updated work for live only
    _liveSub = _liveModel.CenterOfPressureAnalysis
                        .Where(o => o?.CenterOfPressure is not null)
                        .SelectMany(analysis => analysis.CenterOfPressure)
                        .Subscribe(copView =>
                         {
                           // SelectMany merges the CoP stream of every non-null analysis received,
                           // so values from an earlier analysis can still arrive while this
                           // subscription lives.
                           if (!copView.HasValue || !copView.Value.IsPersonStandingOnTop)
                           {
                             Publish(_copSampleLive, default);

                             return;
                           }

                           // SortedList keeps keys ascending, so the last value has the largest
                           // key; an empty distribution gives the default through LastOrDefault.
                           Publish(_copSampleLive, copView.Value.Distribution.Values.LastOrDefault());
                         })
                        .AddTo(_cds);
  }

  private void Publish(ObservableProperty<CopDistributionSample> target, CopDistributionSample sample)
  {
    using Lock.Scope _ = _gate.EnterScope();
    // The flag is read under the same lock Dispose sets it in, so once Dispose has left its lock
    // no later call reaches OnNext.
    if (_isDisposed)
      return;
    target.OnNext(sample);
  }

  public void Dispose()
  {
    // Setting the flag under the gate makes a second Dispose return at once; the remaining
    // disposal runs outside the lock.
    using (_gate.EnterScope())
    {
      if (_isDisposed)
        return;

      _isDisposed = true;
    }

    //// Dispose access to value sources first
    _liveSub?.Dispose();
    // Subscriptions end before the properties are disposed, so no source delivers into a disposed
    // property; _liveSub is disposed directly and again through _cds.
    _cds.Dispose();

    //// Dispose published properties last
    _copSampleA.Dispose();
    _copSampleB.Dispose();
    _copSampleLive.Dispose();
  }

  /// <summary>
  /// Each getter returns the same property instance for the object's lifetime; after Dispose,
  /// Publish returns early and their values stop changing.
  /// </summary>
  public IObservableProperty<CopDistributionSample> CopSampleA => _copSampleA;
  public IObservableProperty<CopDistributionSample> CopSampleB => _copSampleB;
  public IObservableProperty<CopDistributionSample> CopSampleLive => _copSampleLive;
}
