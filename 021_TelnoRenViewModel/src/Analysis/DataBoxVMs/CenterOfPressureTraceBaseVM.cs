/*
 * Provides the shared state and path-building logic for center-of-pressure trace view models.
 * Derived classes supply Data and Bounds. This base exposes the playback position and a
 * sport-aware label, each fed from an optional observable. CreatePresentationCopPathSamples builds
 * the paths: it trims CoP samples to a time window and picks the left-foot, right-foot or combined
 * point through GetCopSampleExtractor. It then splits the stream into paths, shifts them by the
 * video sync offset and resamples each one with SplineReinterpolate. Dispose releases both
 * observable property helpers, which ends their subscriptions.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MathNet.Numerics.Interpolation;
using MoreLinq.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using System.Reactive.Linq;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.Frozen;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Base view model for center-of-pressure trace overlays rendered in graph views.
/// Provides per-foot (left / right) and bilateral trace samples sourced from the center-of-pressure channel.
/// </summary>
internal abstract class CenterOfPressureTraceBaseVM : ReactiveObject, ICenterOfPressureTraceVM, IPlateLayoutEntryVM
{
    /// <inheritdoc />
    public CopTraceTypeEnum TraceType { get; }

    /// <inheritdoc />
    public string TraceLabel => _traceLabelProp?.Value ?? GetDefaultTraceLabel();

    /// <inheritdoc />
    public string Label { get; } = "CoP Trace";

    /// <inheritdoc />
    public string IdentifierText { get; } = string.Empty;

    /// <inheritdoc />
    public Guid[] LayoutDeviceIds { get; } = [];

    /// <inheritdoc />
    public ReadOnlyObservableCollection<Interfaces.ContextMenu.IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<Interfaces.ContextMenu.IDelegatedMenuItem>());

    /// <inheritdoc />
    public IReadOnlyList<Interfaces.Settings.Hardware.DeviceMenuItemVM> DeviceMenuItems { get; } = [];

    /// <summary>
    /// Read on each MaxTrailDuration access rather than cached.
    /// </summary>
    protected readonly GuiSettings GUISettings;
    /// <summary>
    /// Null when no state observable is given; PlaybackPosition then reports zero.
    /// </summary>
    private readonly ObservableAsPropertyHelper<TimeSpan> _positionProp;
    private bool _isDisposed;

    /// <summary>
    /// Null when no sport observable is given; TraceLabel then falls back to the fixed per-foot
    /// label.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _traceLabelProp;

    protected CenterOfPressureTraceBaseVM(GuiSettings guiSettings, IObservable<TimeLineState> stateObs, CopTraceTypeEnum traceType, int zIndex = 0, IObservable<SportEnum> sportObs = null)
    {
        GUISettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
        TraceType = traceType;
        ZIndex = zIndex;

        // Only the position is taken from each timeline state. On an error the stream is logged
        // and replaced with an empty one, so the property keeps its last value instead of
        // faulting.
        _positionProp = stateObs?.Select(v => v.Pos)
            .Catch<TimeSpan, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining the playback position");
                return Observable.Empty<TimeSpan>();
            })
            .ToProperty(this, vm => vm.PlaybackPosition);

        if (sportObs is not null)
        {
            // Until the first sport arrives the helper holds null, and TraceLabel replaces that
            // with the default label. After that, the sport's front and back plate names label the
            // left and right traces.
            _traceLabelProp = sportObs.Select(sport => GetTraceLabelForSport(sport))
                .ToProperty(this, vm => vm.TraceLabel);
        }
    }

    /// <summary>
    /// Gets the default trace label for this trace type.
    /// </summary>
    private string GetDefaultTraceLabel()
    {
        // An unlisted trace type falls back to its enum name followed by " COP Path".
        return TraceType switch
        {
            CopTraceTypeEnum.LeftFoot => "Left Foot COP Path",
            CopTraceTypeEnum.RightFoot => "Right Foot COP Path",
            CopTraceTypeEnum.Center => "Center COP Path",
            _ => $"{TraceType} COP Path"
        };
    }

    /// <summary>
    /// Gets the trace label appropriate for the active sport.
    /// </summary>
    private string GetTraceLabelForSport(SportEnum sport)
    {
        var frontFootName = GraphEntryTitleHelper.GetForcePlateFrontName(sport);
        var backFootName = GraphEntryTitleHelper.GetForcePlateBackName(sport);
        return TraceType switch
        {
            CopTraceTypeEnum.LeftFoot => $"{frontFootName} Foot COP Path",
            CopTraceTypeEnum.RightFoot => $"{backFootName} Foot COP Path",
            CopTraceTypeEnum.Center => "Center COP Path",
            _ => $"{TraceType} COP Path"
        };
    }

    /// <inheritdoc />
    public bool IsHighlighted { get; set; }

    /// <inheritdoc />
    public virtual int ZIndex { get; init; }

    /// <inheritdoc />
    public Model.Interfaces.Station.PlateSlotAssignment SlotAssignment { get; set; }

    /// <inheritdoc />
    public TimeSpan MaxTrailDuration => TimeSpan.FromMilliseconds(GUISettings.WeightShiftDataBox.MaxTrailDurationMS);

    /// <inheritdoc />
    public TimeSpan PlaybackPosition => _positionProp?.Value ?? TimeSpan.Zero;

    /// <inheritdoc />
    public virtual IReadOnlyList<TimeSample<Length2d>> GetTrailSamples()
    {
        // The base has no trail; derived traces override this to supply samples.
        return [];
    }

    /// <inheritdoc />
    public bool IsAssignedDeviceConnected => true;

    /// <inheritdoc />
    public abstract CenterOfPressureTraceVisualData Data { get; }

    /// <inheritdoc />
    public abstract RectWithUnits Bounds { get; }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set in finally, so if disposing a helper throws, later calls still return
        // early rather than retrying.
        try
        {
            _positionProp?.Dispose();
            _traceLabelProp?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    protected static string GetTraceLabelForSport(SportEnum sport, CopTraceTypeEnum traceType)
    {
        var frontFootName = GraphEntryTitleHelper.GetForcePlateFrontName(sport);
        var backFootName = GraphEntryTitleHelper.GetForcePlateBackName(sport);
        return traceType switch
        {
            CopTraceTypeEnum.LeftFoot => $"{frontFootName} Foot COP Path",
            CopTraceTypeEnum.RightFoot => $"{backFootName} Foot COP Path",
            CopTraceTypeEnum.Center => "Center COP Path",
            _ => $"{traceType} COP Path"
        };
    }

    protected delegate Length2d? CopSampleExtractor(CopSample sample);

    /// <summary>
    /// Center and any unlisted type both read the combined Cop point. Every extractor returns null
    /// for a null sample or a missing stance, and that null marks a break between paths.
    /// </summary>
    protected static CopSampleExtractor GetCopSampleExtractor(CopTraceTypeEnum traceType)
    {
        return traceType switch
        {
            CopTraceTypeEnum.LeftFoot => (CopSample sample) => sample?.Stance?.LeftFootCenter,
            CopTraceTypeEnum.RightFoot => (CopSample sample) => sample?.Stance?.RightFootCenter,
            CopTraceTypeEnum.Center => (CopSample sample) => sample?.Cop,
            _ => (CopSample sample) => sample?.Cop
        };
    }

    /// <summary>
    /// Runs lazily as an iterator, so filtering, the NaN check and the spline work happen only when
    /// the result is enumerated. The ArgumentException therefore surfaces during enumeration, not
    /// at the call.
    /// </summary>
    protected static IEnumerable<CopPath> CreatePresentationCopPathSamples(IEnumerable<CopSample> allCopSamples, TimeSpan videoSyncOffset, TimeSpan? startTime, TimeSpan? endTime, CopTraceTypeEnum traceType)
    {
        // Both bounds are inclusive and either may be null for an open end; with neither set, the
        // input is used unfiltered.
        var samples = (startTime != null || endTime != null) ? allCopSamples.Where(v => (startTime == null || v.Time >= startTime) && (endTime == null || v.Time <= endTime)) : allCopSamples;

        var copExtractor = GetCopSampleExtractor(traceType);

        // Samples whose chosen point is null separate the groups, so each group is a run of valid
        // points. Runs of five samples or fewer are dropped.
        var splitedData = samples.SplitDiscard(v => copExtractor(v) == null)
            .Where(v => v.Count > 5)
            .ToArray();

        // Each path's index is the running total of resampled points in the paths before it. For
        // example, a first path of 120 points gets index 0 and the next path gets 120.
        var globalIndex = 0;
        foreach (var data in splitedData)
        {
            var samplesWithIndex = new TimeSample<Length2d>[data.Count];
            for (var i = 0; i < data.Count; i++)
            {
                var v = copExtractor(data[i]).Value;
                if (double.IsNaN(v.X.Meters) || double.IsNaN(v.Y.Meters))
                {
                    throw new ArgumentException("Cop Path data has NaNs");
                }

                // Sample times are moved onto the video timeline by adding the sync offset before
                // resampling.
                samplesWithIndex[i] = new TimeSample<Length2d>(data[i].Time + videoSyncOffset, v);
            }

            var copPath = new CopPath(globalIndex, samplesWithIndex);

            if (copPath.CopSamples.Length == 1)
            {
                yield return copPath;
            }

            // Resamples the run onto an even time grid. With fewer than five distinct timestamps
            // the result is empty, and the path is returned with no samples.
            var reinterpolated = SplineReinterpolate(samplesWithIndex, 2.ms()).ToArray();

            if (reinterpolated.Any(v => double.IsNaN(v.Data.X.Meters) || double.IsNaN(v.Data.Y.Meters)))
            {
                Log.VM.Warn("COP Path reinterpolation failed, no path used");
                // yield break ends the whole sequence, so this path and all later runs are left
                // out, not only the failing one.
                yield break;
            }

            globalIndex += reinterpolated.Length;

            // Returns a copy of the record with the resampled points replacing the raw ones; the
            // index assigned above is kept.
            yield return copPath with
            {
                CopSamples = reinterpolated
            };
        }
    }
    /// <summary>
    /// Fits separate Akima splines for X and Y against time in seconds, then samples both at a
    /// fixed step from the first to the last distinct time.
    /// </summary>
    static IEnumerable<TimeSample<Length2d>> SplineReinterpolate(TimeSample<Length2d>[] copSamples, TimeSpan pointInterval)
    {
        ArgumentNullException.ThrowIfNull(copSamples);

        // Duplicate timestamps are removed, keeping the first, because repeated x values cannot
        // define a spline.
        var deduped = MoreLinq.MoreEnumerable.DistinctBy(copSamples, v => v.Time).ToList();
        // Akima interpolation needs at least five points, so shorter inputs yield nothing.
        if (deduped.Count < 5)
        {
            yield break;
        }

        var n = deduped.Count;
        var xs = new double[n];
        var ysX = new double[n];
        var ysY = new double[n];

        for (var i = 0; i < n; i++)
        {
            var s = deduped[i];
            xs[i] = s.Time.TotalSeconds;
            ysX[i] = s.Data.X.Meters;
            ysY[i] = s.Data.Y.Meters;
        }

        var cubicSplineX = CubicSpline.InterpolateAkima(xs, ysX);
        var cubicSplineY = CubicSpline.InterpolateAkima(xs, ysY);

        var firstTime = xs[0].s();
        var lastTime = xs[n - 1].s();

        // The last time is included only when a step lands on it exactly. If the distinct times
        // span 10 ms and pointInterval is 2 ms, this yields six samples at 0, 2, 4, 6, 8 and 10 ms
        // past the first time.
        for (var time = firstTime; time <= lastTime; time += pointInterval)
        {
            var vx = cubicSplineX.Interpolate(time.TotalSeconds);
            var vy = cubicSplineY.Interpolate(time.TotalSeconds);

            yield return new TimeSample<Length2d>(time, new Length2d(vx, vy));
        }
    }
}
