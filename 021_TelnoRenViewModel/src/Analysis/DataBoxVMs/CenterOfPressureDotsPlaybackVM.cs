/*
 * Drives a center-of-pressure dot display during playback. Each timeline position is matched
 * against a time-sorted lookup of CoP samples built from the latest CoP view, and the result is
 * published as Data together with the bookmarked visible range and the sport. The lookup is
 * rebuilt only when the CoP view changes. The timeline state, bookmarks and sport are recombined
 * with the latest lookup through CombineLatest on every emission. Bounds follows the view's area
 * rectangle on its own, and both properties are released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Utilities.Geometry;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Logging;
using ReactiveUI;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class CenterOfPressureDotsPlaybackVM : CenterOfPressureDotsBaseVM, IDisposable
{
    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<ICopPerFootData> _dataProp;

    private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;

    private readonly DisposableGroup _cd = new();

    public CenterOfPressureDotsPlaybackVM(GuiSettings  guiSettings,
                                          IObservable<TimeLineState> stateObs,
                                          IAnalysisEntryPressureAndStancePlayback analysis, 
                                          int zIndex)
        : base(guiSettings, 0)
    {
        this.ZIndex = zIndex;

        var  copView     = analysis.CoPView;
        // The sorted lookup is built here, so grouping and sorting run once per CoP view emission
        // rather than on every timeline position change. The Optional wrapper carries "no view
        // yet" through to ToCopPerFootData.
        var  buildEfficientLookupObs = copView.SelectOpt(CreateEfficientLookup);
        // CombineLatest emits nothing until all four sources have produced a value. After that it
        // recomputes whenever any one of them changes, reusing the latest values of the others.
        IObservable<CopPerFootData?> observable = stateObs.CombineLatest(
            buildEfficientLookupObs,
            analysis.Bookmarks,
            analysis.Sport,
            ToCopPerFootData);
            
        _dataProp = observable.ToProperty(this, vm => vm.Data);

        // A missing area rectangle becomes the default rectangle. On an error the failure is
        // logged and the sequence completes, so Bounds keeps its last value instead of faulting
        // the view model.
        _boundsProp = copView.SelectOpt(x => x.AreaRect)
                           .Select(v => v.ValueOrDefault())
                           .Catch<RectWithUnits, Exception>(e =>
                            {
                                Log.VM.Error(e, $"Error when determining the bounds to use");
                                return Observable.Empty<RectWithUnits>();
                            })
                           .ToProperty(this, vm => vm.Bounds);
    }

    /// <summary>
    /// Samples without a stance are dropped. When several samples share the same tick count, only
    /// the first one met is kept, because SortedList keys must be unique. An empty result returns a
    /// null lookup with a default rectangle, which ToCopPerFootData reads as no data.
    /// </summary>
    private static (SortedList<long, CopSample>?, RectWithUnits) CreateEfficientLookup(ICenterOfPressureView centerOfPressureView)
    {
        var copSamplesDict = new SortedList<long, CopSample>(
            centerOfPressureView.CopSamples
                               .Where(v => v.Stance is not null)
                               .WhereNotNull()
                               .GroupBy(v => v.Time.Ticks)
                               .ToDictionary(g => g.Key, g => g.First()));

        return !copSamplesDict.IsEmpty()
                   ? (copSamplesDict, centerOfPressureView.AreaRect)
                   : (null, default(RectWithUnits));
    }

    public override RectWithUnits Bounds => _boundsProp.Value;

    public override ICopPerFootData? Data => _dataProp.Value;

    /// <inheritdoc/>
    public void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            this._boundsProp.Dispose();
            this._dataProp.Dispose();

            _cd.Dispose();
        }
        finally
        {
            // Set in finally, so a second call returns early even if disposing one of the helpers
            // threw.
            this._isDisposed = true;
        }
    }

    private CopPerFootData? GetForTime(TimeSpan                      time,
                                       SortedList<long, CopSample>? copSamplesDict,
                                       RectWithUnits                TotalAreaRect,
                                       BookmarkList                 bookmarkList,
                                       SportEnum                    sport)
    {
        // ToCopPerFootData calls in only when the lookup or the rectangle differs from the empty
        // marker.
        ArgumentNullException.ThrowIfNull(copSamplesDict, nameof(copSamplesDict));

        // The key found here is then checked against a 10 ms tolerance. For example, a position of
        // 1.000 s with a nearest key of 1.015 s differs by 15 ms, so no sample is shown, while a
        // key of 1.008 s would be used.
        var matchTimeTicks = copSamplesDict.Keys.BinarySearchNearest(time.Ticks);

        // Outside the bookmarked visible range the sample is still looked up and returned, but
        // flagged so the dots can be blanked.
        var outOfBoundsAndShouldBlank = time < bookmarkList.VisibleDataStart
                                        || time > bookmarkList.VisibleDataEnd;

        CopSample? copSample;
        if (TimeSpan.FromTicks(Math.Abs(time.Ticks - matchTimeTicks)) > TimeSpan.FromMilliseconds(10))
        {
            copSample = null;
        }
        else
        {
            copSample = copSamplesDict[matchTimeTicks];
        }

        return new CopPerFootData(copSample, outOfBoundsAndShouldBlank, TotalAreaRect, sport);
    }

    private CopPerFootData? ToCopPerFootData(TimeLineState state,
                                             Optional<(SortedList<long, CopSample>?, RectWithUnits)> copSamplesOpt,
                                             BookmarkList bookmarks,
                                             SportEnum sport)
    {
        // An Optional with no value yields null. Otherwise the lookup is consulted only when the
        // lookup or the rectangle differs from the empty-result marker that CreateEfficientLookup
        // returns.
        return copSamplesOpt.ConvertOr(copSamples =>
                                      {
                                          var (copSamplesDict, areaRect) = copSamples;
                                          return copSamplesDict is not null || areaRect != default(RectWithUnits)
                                                      ? GetForTime(state.Pos,
                                                                   copSamples.Item1,
                                                                   copSamples.Item2,
                                                                   bookmarks,
                                                                   sport)
                                                      : null;
                                      }, 
                                       () => null);
    }
}
