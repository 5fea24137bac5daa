/*
 * Builds a live center-of-pressure trail from streaming samples. Each time the CoP view or the
 * sport changes, the new batch is merged into a rolling deque of recent valid samples. The deque
 * is trimmed by trail duration and by sample count, then turned into trail points and per-foot
 * paths for Data. Bounds is derived from the same shared stream, so both properties see one
 * computation per emission. Leaving the platform clears the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Utilities.Geometry;
using MelraLin.TimeLine;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Logging;
using Nito.Collections;
using ReactiveUI;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Live view model that accumulates CoP data from real-time streaming samples.
/// </summary>
internal sealed class CenterOfPressureTraceLiveVM : CenterOfPressureTraceBaseVM
{
    /// <summary>
    /// Ordered oldest at the front to newest at the back. New samples are appended to the back and
    /// eviction removes from the front.
    /// </summary>
    private readonly Deque<CopSample> _historicalCopSamples = new();

    // Reusable buffer for trail building — avoids allocation on every UI tick.
    private readonly List<TimeSample<Length2d>> _trailSamplesBuffer = new();

    private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;

    private readonly DisposableGroup _cd;

    private readonly ObservableAsPropertyHelper<CenterOfPressureTraceVisualData?> _dataProp;

    /// <summary>
    /// A hard cap applied after time-based eviction, so a high sample rate cannot grow the history
    /// beyond 2000 entries.
    /// </summary>
    private const int MaxHistorySamples = 2000;

    private bool _isDisposed;

    public CenterOfPressureTraceLiveVM(GuiSettings guiSettings,
                                          IAnalysisEntryPressureAndStanceLive analysis,
                                          CopTraceTypeEnum traceType,
                                          int zIndex)
        : base(guiSettings,
               Observable.Return<TimeLineState>(default(TimeLineState)!),
               traceType,
               0)
    {
        ZIndex = zIndex;

        ArgumentNullException.ThrowIfNull(analysis, nameof(analysis));

        _cd = new DisposableGroup();

        // Replay(1).RefCount shares one subscription between Data and Bounds. Without it, each
        // ToProperty would run UpdateLiveCopAndWeightDistribution separately, and that method
        // mutates the shared history buffer.
        var combined = analysis.CoPView.CombineLatest(analysis.Sport,
                                                      (copViewOpt, sport) =>
                                                      {
                                                          if (!copViewOpt.HasValue)
                                                          {
                                                              return null;
                                                          }

                                                          var copView = copViewOpt.Value;
                                                          return UpdateLiveCopAndWeightDistribution(
                                                              copView,
                                                              sport);
                                                      })
                               .Replay(1)
                               .RefCount();

        _dataProp = combined.ToProperty(this, vm => vm.Data);

        // Null data maps to the default rectangle, and DistinctUntilChanged stops Bounds from
        // notifying when the rectangle repeats. An error is logged and ends the stream, leaving
        // the last bounds in place.
        _boundsProp =
            combined.Select(v =>
                           {
                               var basicData = v?.AreaRect;
                               return basicData ?? default;
                           })
                    .DistinctUntilChanged()
                    .Catch<RectWithUnits, Exception>(e =>
                     {
                         Log.VM.Error(e, $"Error when determining the bounds to use");
                         return Observable.Empty<RectWithUnits>();
                     })
                    .ToProperty(this, vm => vm.Bounds);
    }

    public override RectWithUnits Bounds => _boundsProp.Value;

    public override CenterOfPressureTraceVisualData? Data => _dataProp.Value;

    /// <summary>
    /// Accumulates new CoP samples into the rolling history buffer.
    /// Only adds samples whose timestamps are newer than the buffer's last entry.
    /// </summary>
    private void UpdateHistoricalSamples(IEnumerable<CopSample> newSamples)
    {
        // An empty buffer uses MaxValue and MinValue, so the skip test below cannot match and
        // every valid sample counts as newer.
        var oldestTime = _historicalCopSamples.Count > 0 ? _historicalCopSamples[0].Time : TimeSpan.MaxValue;
        var newestTime = _historicalCopSamples.Count > 0 ? _historicalCopSamples[^1].Time : TimeSpan.MinValue;

        // Only valid samples count toward the batch's newest time. If a batch has none, this stays
        // at MinValue and nothing is appended.
        var maxBatchTime = TimeSpan.MinValue;
        foreach (var s in newSamples)
        {
            if (IsValidCopSample(s) && s.Time > maxBatchTime)
                maxBatchTime = s.Time;
        }

        // For example, with a buffer spanning 10.0 to 12.0 s, a batch ending at 11.5 s is skipped
        // as already held.
        if (maxBatchTime >= oldestTime && maxBatchTime <= newestTime)
            return; // The entire batch is already in the buffer, skip adding them!

        // With a buffer ending at 12.0 s and a batch covering 11.5 to 12.5 s, only the samples
        // after 12.0 s are appended. A batch ending before the buffer's oldest entry has all of
        // its valid samples appended.
        var isChronological = maxBatchTime > newestTime;

        foreach (var sample in newSamples)
        {
            if (!IsValidCopSample(sample))
                continue;

            if (isChronological && sample.Time <= newestTime)
                continue;

            _historicalCopSamples.AddToBack(sample);
        }
        
        if (_historicalCopSamples.Count == 0)
            return;
            
        // Trimming is relative to the newest appended sample. If an older batch was just appended
        // behind newer entries, those newer front entries fail the t <= currentTime test and are
        // evicted, so the history restarts from the older times.
        var currentTime = _historicalCopSamples[^1].Time;
        var cutoffTime = currentTime - MaxTrailDuration;
        
        // Evict samples outside the trail duration from the front
        while (_historicalCopSamples.Count > 0)
        {
            var t= _historicalCopSamples[0].Time;
            if (t >= cutoffTime && t <= currentTime)
                break;

            _historicalCopSamples.RemoveFromFront();
        }

        while (_historicalCopSamples.Count > MaxHistorySamples)
        {
            _historicalCopSamples.RemoveFromFront();
        }
    }

    /// <summary>
    /// Determines if a CoP sample has valid coordinates for building the trail.
    /// </summary>
    private static bool IsValidCopSample(CopSample sample)
    {
        // A missing stance or coordinate passes; a sample is rejected only for NaN or infinite
        // components.
        return IsFiniteCoord(sample.Cop) &&
               IsFiniteCoord(sample.Stance?.LeftFootCenter) &&
               IsFiniteCoord(sample.Stance?.RightFootCenter);
    }

    /// <summary>
    /// Checks if a coordinate is null or has finite values (not NaN or Infinity).
    /// </summary>
    private static bool IsFiniteCoord(Length2d? pos)
    {
        return pos is null || (double.IsFinite(pos.Value.X.Meters) && double.IsFinite(pos.Value.Y.Meters));
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _boundsProp.Dispose();
            _dataProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // base.Dispose runs in finally, so the base is released even when one of the disposals
            // above throws.
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Computes the output data in live mode.
    /// </summary>
    private CenterOfPressureTraceVisualData? UpdateLiveCopAndWeightDistribution(ICenterOfPressureView copView,
                                                                                    SportEnum            sport)
    {
        // With no samples, or with nobody standing on top, the history is cleared, so the trail
        // starts fresh when someone steps back on.
        var personOnPlatform = copView.CopSamples.Count > 0 && copView.IsPersonStandingOnTop;
        if (personOnPlatform) 
            UpdateHistoricalSamples(copView.CopSamples);
        else 
            _historicalCopSamples.Clear();

        // The extractor picks the position for the trace type, and samples for which it returns
        // null are left out of the trail.
        var ccse = GetCopSampleExtractor(TraceType);

        _trailSamplesBuffer.Clear();
        foreach (var sample in _historicalCopSamples)
        {
            var pos = ccse(sample);
            if(pos != null)
                _trailSamplesBuffer.Add(new TimeSample<Length2d>(sample.Time, pos.Value));
        }

        // Per-foot paths are built only while someone is on the platform and ShowCopPerFoot is
        // enabled. Otherwise an empty array is passed.
        var staticPathSamples = (personOnPlatform && GUISettings.WeightShiftDataBox.ShowCopPerFoot) 
                                ? CreatePresentationCopPathSamples(_historicalCopSamples, TimeSpan.Zero, null, null, TraceType)
                                                                .ToArray()
                                : Array.Empty<CopPath>();

        var traceLabel = GetTraceLabelForSport(sport, TraceType);

        // Copied because _trailSamplesBuffer is cleared and refilled on the next emission, which
        // would otherwise alter data already published.
        var samples = new List<TimeSample<Length2d>>(_trailSamplesBuffer);
        var visualData = new CenterOfPressureTraceVisualData(
            staticPathSamples,
            copView.AreaRect,
            PreCacheMode.None,
            traceLabel,
            samples);

        return visualData;
    }
}
