/*
 * Builds the vertical velocity analysis entry. The constructor wires two reactive stages: the
 * first turns the vertical velocity view and the current activity into chart parameters, and the
 * second turns those into max and min speed values in the user's unit system, together with
 * bookmarks. Both stages are throttled on the default scheduler. Both report a busy state that is
 * merged into IsBusy, and both replay their latest result to late subscribers. The static helpers
 * do the per-sample work and can be called on their own, but TryGetGraphParams reads a formatter
 * that a constructor stores in a static field.
 */
#region

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Gui;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.Units;

#endregion

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Each instance holds exactly one graph entry, exposed through Graphs, and the constants fix its
/// type, titles and Balance group.
/// </summary>
public sealed class AnalysisEntryGraphVerticalVelocity : AnalysisEntryGraphBase, IAnalysisEntryGraphVerticalVelocity
{
    const DataBoxType TypeStatic = DataBoxType.VerticalVelocity;
    const string      TitleStatic = "Vertical Velocity";
    const string      ShortTitleStatic = "Vertical Velocity";
    const DataBoxGroup GroupStatic = DataBoxGroup.Balance;
    const string      MaxTitle = "Max";
    const string      MinTitle = "Min";
    const string      OrientationTitleStatic = "";

    bool _isDisposed;
    readonly DisposableGroup               _cd = new();
    readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();
    readonly IObservable<bool> _isBusyObs;

    /// <summary>
    /// The field is static, so every instance shares it: each constructor call overwrites it, and
    /// TryGetGraphParams reads null until some instance has been constructed.
    /// </summary>
    static  IUnitValueFormatConfig? _valueFormatterPercentage;

    public AnalysisEntryGraphVerticalVelocity(
        ITakeDataView takeDataView,
        IObservable<UnitSystemType> unitSystemTypeObs,
        IVerticalVelocityAnalysis verticalVelocityView,
        IObservable<ActivityEnum> activityObs,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers,
        IObservable<TimeLineState> state,
        IObservable<TimeSpan> duration,
        FormatConfigFactory formatConfigFactory,
        ICenterOfPressureAnalysis centerOfPressureAnalysis)
    {
        ArgumentNullException.ThrowIfNull(unitSystemTypeObs);
        ArgumentNullException.ThrowIfNull(verticalVelocityView);
        ArgumentNullException.ThrowIfNull(activityObs);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        
        State = state ?? throw new ArgumentNullException(nameof(state));
        Duration = duration ?? throw new ArgumentNullException(nameof(duration));

        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;
        
        // It is stored before the pipelines are built, so the formatter is in place when
        // TryGetGraphParams first runs for this instance's data.
        _valueFormatterPercentage = formatConfigFactory.Speed.GetSpeedUnitFormat(SpeedUnit.MeterPerSecond);
        
        // After the throttle window only the newest pair of view and activity is processed, and a
        // pair equal to the previous one is skipped. SelectWithBusyState also yields whether the
        // computation is running, which feeds IsBusy.
        var graphParamsObs = verticalVelocityView.VerticalVelocityView
            .CombineLatest(activityObs, (analysis, activity) => new { analysis, activity })
            .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
            .DistinctUntilChanged()
            .SelectWithBusyState(x => TryGetGraphParams(x.analysis, x.activity), out var graphParamsBusyObs)
            .Catch((Exception e) =>
            {
                // On any failure the stream is replaced by a single None value and then completes,
                // so the graph shows no data and a default warning is added. Later view or
                // activity changes no longer flow through this subscription.
                Log.Analysis.Error(e, "Failed to create graph params");
                WarningsStackSource.Add(new DefaultWarningsEntry());
                return Observable.Return(Optional.None<GraphParams[]>());
            })
            .Replay(1)
            .RefCount();

        // An empty array still counts as a value, so HasData is true when samples are missing or
        // no activity is set. Only a None view or the error path gives false.
        HasData = graphParamsObs.Select(v => v.HasValue);

        // Stats come only from the first GraphParams' raw values. They are recomputed with the
        // same throttle when the stats, unit system or bookmarks change, and missing stats reach
        // TryCreateValues as null.
        var valuesPercentageObs = graphParamsObs
            .SelectOpt(x => GraphStats.Create(x.FirstOrDefault()?.Percentage.RawValues))
            .CombineLatest(unitSystemTypeObs, bookmarksModel.Bookmarks, (graphStats, unitSystem, bookmarks) => new { unitSystem, graphStats, bookmarks })
            .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
            .SelectWithBusyState(x => TryCreateValues(x.unitSystem, x.graphStats.ValueOrDefault(), x.bookmarks), out var valuesPercentageBusyObs)
            .Replay(1)
            .RefCount();

        // CombineLatest waits until both busy streams have emitted, then reports true while either
        // stage is computing.
        _isBusyObs = graphParamsBusyObs
            .CombineLatest(
                valuesPercentageBusyObs,
                (graphParamsBusy, valuesPercentageBusy) => graphParamsBusy || valuesPercentageBusy);
        
        // create the velocity graph entry list
        _graphs.Add(new AnalysisEntryGraphEntry(
            TitleStatic,
            graphParamsObs,
            bookmarksModel.Bookmarks,
            valuesPercentageObs,
            false));
        

        WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
    }

    public override IObservable<string> Title => Observable.Return(TitleStatic);

    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

    public override bool IsDisposed => _isDisposed;

    public override DataBoxType Type => TypeStatic;

    public override IObservable<bool> HasData { get; }

    public override MotionCatalyst.Settings.Program.DeviceLayoutSetting ActiveLayout { get; }

    public override MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion SensorPlateVersion { get; }

    public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;

    public override IObservable<bool> IsBusy => _isBusyObs;
    
    public override IObservable<TimeLineState>     State    { get; }
    public override IObservable<TimeSpan>           Duration { get; }

    public static Optional<GraphValues[]> TryCreateValues(UnitSystemType unitSystemType, GraphStats? graphStatsPercentage, BookmarkList bookmarks)
    {
        // Stats are in meters per second, so a Max of 1.5 becomes a Speed of 1.5 m/s, later shown
        // in miles per hour for Standard. Missing stats or missing Data give a null speed.
        var maxValueUv = graphStatsPercentage?.Max.Data is not null ? (Speed?)Speed.FromMetersPerSecond(graphStatsPercentage.Max.Data) : null;
        var minValueUv = graphStatsPercentage?.Min.Data is not null ? (Speed?)Speed.FromMetersPerSecond(graphStatsPercentage.Min.Data) : null;

        var resultMax = new UnitValueSpeed(maxValueUv, MaxTitle, true, GetCorrectUnits(unitSystemType));
        var resultMin = new UnitValueSpeed(minValueUv, MinTitle, true, GetCorrectUnits(unitSystemType));

        // Both values are created with new, so both pass WhereNotNull. A missing value travels as
        // a null Speed inside its UnitValueSpeed, and the result always holds one GraphValues with
        // Max before Min.
        return new[] { new GraphValues(DataBoxType.VerticalVelocity, new IUnitValue[] { resultMax, resultMin }.WhereNotNull().ToArray()) };
    }

    /// <summary>
    /// Any unit system other than Standard or Metric throws ArgumentOutOfRangeException, and the
    /// values pipeline has no Catch of its own.
    /// </summary>
    static SpeedUnit GetCorrectUnits(UnitSystemType unitSystemType) => unitSystemType switch
    {
        UnitSystemType.Standard => SpeedUnit.MilePerHour,
        UnitSystemType.Metric => SpeedUnit.MeterPerSecond,
        _ => throw new ArgumentOutOfRangeException(),
    };

    /// <summary>
    /// A None view yields None. preferredChartType is only passed on to ChartStyleHelper to pick
    /// the chart type.
    /// </summary>
    public static Optional<GraphParams[]> TryGetGraphParams(Optional<IVerticalVelocityView> vertVelViewOpt, Optional<ActivityEnum> activity, Optional<ChartTypeEnum> preferredChartType = default)
    {
        return vertVelViewOpt.Convert(vertVelView =>
        {
            var verticalVelocities = vertVelView.Samples;
            // Missing samples or no activity give Some of an empty array, not None.
            if (verticalVelocities is null || !activity.HasValue)
            {
                return Array.Empty<GraphParams>();
            }
            // because this is graded as a negative in the drive view, I need to switch it around here.
            var velocitiesPercentage = verticalVelocities.Select(speedSample => new TimeSample<double>(speedSample.Time, -speedSample.Data.MetersPerSecond)).ToList();
            // The samples were negated just above, so a sample of -2.0 m/s becomes 2.0. Chart type
            // and color come from the fixed DataBoxType, with the preferred chart type applied
            // when one is given.
            var graphParams          = new GraphParamsChart(TitleStatic, ChartStyleHelper.GetChartType(TypeStatic, preferredChartType), ChartStyleHelper.GetChartColor(TypeStatic), TypeStatic);

            // Only squat jumps get an ideal range, taken for the Z axis; every other activity
            // passes null for it.
            if (activity.Value == ActivityEnum.SquatJump)
            {
                var idealRange = DataIdealRangeHelper.GetIdealRange(TypeStatic, AxisEnum.Z, activity.ValueOrDefault());
                var graphParamsPercentage = new GraphParamsPercentage(velocitiesPercentage, 0, idealRange, _valueFormatterPercentage);

                return new[] { new GraphParams(graphParams, graphParamsPercentage, null, activity) };
            }
            else
            {
                var graphParamsPercentage = new GraphParamsPercentage(velocitiesPercentage, 0, null, _valueFormatterPercentage);
                return new[] { new GraphParams(graphParams, graphParamsPercentage, null, activity) };
            }
        });
    }

    public override void Dispose()
    {
        // Repeated calls return early once a disposal has finished and set the flag.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _graphs.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // Inside finally, base disposal still runs and the flag is then set even if disposing
            // the graph list or the group throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
