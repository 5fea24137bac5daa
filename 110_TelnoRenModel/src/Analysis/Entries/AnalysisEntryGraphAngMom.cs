/*
 * Turns the angular momentum analysis into one forward-momentum graph entry, plotting the X
 * component of each sample against time with a zero reference line. The constructor builds two
 * shared pipelines. The first maps the momentum view and the activity to graph parameters. The
 * second maps the first graph's statistics, the initial centre of mass and the bookmarks to the
 * key metrics. Both feed the single graph entry, and their busy flags are merged into IsBusy. The
 * static methods do the per-value work and read the static formatter that the constructor sets.
 */
#region

using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Gui;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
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
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.Units;

#endregion

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Forward angular momentum of the jumper (X component of the angular momentum view), built like
/// AnalysisEntryGraphVerticalVelocity; the playback graph builders call its static methods.
/// </summary>
public sealed class AnalysisEntryGraphAngMom : AnalysisEntryGraphBase, IAnalysisEntryGraphAngMom
{
    const DataBoxType TypeStatic = DataBoxType.ForwardAngularMomentum;
    const string TitleStatic = "Forward Angular Momentum";
    const string ShortTitleStatic = "Forward Angular Momentum";
    const DataBoxGroup GroupStatic = DataBoxGroup.Balance;
    const string MaxTitle = "Max";
    const string TimingTitle = "Max Timing";
    const string InitialComTitle = "Initial CoM Height";
    const string OrientationTitleStatic = "";

    bool _isDisposed;
    readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();
    readonly IObservable<bool> _isBusyObs;

    static IUnitValueFormatConfig? _valueFormatterPercentage;

    public AnalysisEntryGraphAngMom(
        ITakeDataView takeDataView,
        IAngularMomentumAnalysis angularMomentumAnalysis,
        IInitialCenterOffMassAnalysis initialComAnalysis,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers,
        IObservable<TimeLineState> state,
        IObservable<TimeSpan> duration,
        FormatConfigFactory formatConfigFactory)
    {
        ArgumentNullException.ThrowIfNull(angularMomentumAnalysis);
        ArgumentNullException.ThrowIfNull(initialComAnalysis);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(schedulers);

        State = state ?? throw new ArgumentNullException(nameof(state));
        Duration = duration ?? throw new ArgumentNullException(nameof(duration));

        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;

        // Static like the other entries': the last instance created sets it for TryGetGraphParams.
        _valueFormatterPercentage = formatConfigFactory.AngularMomentum.GetConvertedAngularMomentumValueFormatConfig();

        // A new momentum view or a new activity recomputes the parameters. Catch replaces the rest
        // of the sequence with a single None, so after an exception the entry shows no data and no
        // longer follows later views. Replay(1).RefCount shares one run among HasData, the values
        // pipeline and the graph entry, and hands the last result to late subscribers.
        var graphParamsObs = angularMomentumAnalysis.AngularMomentum
            .CombineLatest(takeDataView.Activity, (view, activity) => new { view, activity })
            .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
            .SelectWithBusyState(x => TryGetGraphParams(x.view, x.activity), out var graphParamsBusyObs)
            .Catch((Exception e) =>
            {
                Log.Analysis.Error(e, "Failed to create graph params");
                WarningsStackSource.Add(new DefaultWarningsEntry());
                return Observable.Return(Optional.None<GraphParams[]>());
            })
            .Replay(1)
            .RefCount();

        // An empty parameter array still counts as a value, so a view without samples, or with no
        // activity yet, gives true here.
        HasData = graphParamsObs.Select(v => v.HasValue);

        // A missing stats value reaches TryCreateValues as null through ValueOrDefault, and that
        // yields None. The initial centre of mass and the bookmarks are part of the combine, so an
        // edited height or a moved take-off bookmark recomputes the metrics without a new momentum
        // view.
        var valuesPercentageObs = graphParamsObs
            .SelectOpt(x => GraphStats.Create(x.FirstOrDefault()?.Percentage.RawValues))
            .CombineLatest(initialComAnalysis.InitialCenterOfMass, bookmarksModel.Bookmarks, (graphStats, initialCom, bookmarks) => new { graphStats, initialCom, bookmarks })
            .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
            .SelectWithBusyState(x => TryCreateValues(x.graphStats.ValueOrDefault(), x.initialCom, initialComAnalysis, x.bookmarks), out var valuesPercentageBusyObs)
            .Replay(1)
            .RefCount();

        // True while either pipeline is computing; CombineLatest emits nothing until both busy
        // streams have produced a value.
        _isBusyObs = graphParamsBusyObs.CombineLatest(valuesPercentageBusyObs, (a, b) => a || b);

        _graphs.Add(new AnalysisEntryGraphEntry(
            TitleStatic,
            graphParamsObs,
            bookmarksModel.Bookmarks,
            valuesPercentageObs,
            false));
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

    public override IObservable<TimeLineState> State { get; }
    public override IObservable<TimeSpan> Duration { get; }

    /// <summary>
    /// Key metrics: 0 = the initial centre-of-mass height the series starts from (editable; an
    /// edit is handed to the initial centre-of-mass analysis, which recomputes the series),
    /// 1 = the peak forward angular momentum, 2 = its time relative to take-off.
    /// </summary>
    public static Optional<GraphValues[]> TryCreateValues(GraphStats? graphStatsPercentage, Length3 initialCom, IInitialCenterOffMassAnalysis? initialComAnalysis, BookmarkList bookmarks)
    {
        // Without stats no metric is built at all, not even the initial height, which is known.
        if (graphStatsPercentage == null)
        {
            return Optional<GraphValues[]>.None;
        }

        // The editor callback keeps X and Y of the current initial centre of mass and replaces
        // only Z. For example, an entered 95 cm with X 0.1 m and Y 0.2 m is set as (0.1 m, 0.2 m,
        // 0.95 m), and the height is returned as the shown value. Editing is enabled only when an
        // analysis is passed.
        var initialComHeight = new UnitValueUnitSystem<Length, LengthUnit>(InitialComTitle, initialCom.Z, initialComAnalysis != null, (value, unit, culture) =>
        {
            var height = Length.From(value, unit);
            initialComAnalysis?.SetInitialCenterOfMass(new Length3(initialCom.X, initialCom.Y, height));
            return height;
        });

        var max = new UnitValueAngularMomentum(new AngularMomentumValue(graphStatsPercentage.Max.Data), MaxTitle);

        UnitValueDuration? timing = null;
        // Timing needs the ski-jump take-off bookmark; without it timing stays null and
        // WhereNotNull leaves two metrics.
        if (bookmarks.TryGet(BookmarkPresets.SkiJump.SkiJump3PointsPreset.TakeOff, out var takeOff))
        {
            // The difference is negative when the peak comes before take-off: a peak at 1.20 s
            // with take-off at 1.50 s gives -0.30 s. The last argument is false while the
            // bookmarks are the default set.
            timing = new UnitValueDuration(graphStatsPercentage.Max.Time - takeOff.Time, TimingTitle, !bookmarks.IsDefault);
        }

        return new[] { new GraphValues(TypeStatic, new IUnitValue[] { initialComHeight, max, timing }.WhereNotNull().ToArray()) };
    }

    public static Optional<GraphParams[]> TryGetGraphParams(Optional<AngularMomentumView> angularMomentumOpt, Optional<ActivityEnum> activity, Optional<ChartTypeEnum> preferredChartType = default)
    {
        return angularMomentumOpt.Convert(view =>
        {
            // Either case gives an empty array rather than None, so the entry counts as having
            // data but draws no graph.
            if (view.Samples.Count == 0 || !activity.HasValue)
            {
                return Array.Empty<GraphParams>();
            }

            // Only the X component is plotted, converted to kilogram square metres per second.
            var samples = view.Samples.Select(s => new TimeSample<double>(s.Time, s.AngularMomentum.X.KilogramsMeterSquaredPerSecond)).ToList();
            var paramsChart = new GraphParamsChart(TitleStatic, ChartStyleHelper.GetChartType(TypeStatic, preferredChartType), ChartStyleHelper.GetChartColor(TypeStatic), TypeStatic);
            // The reference line is 0 and there is no ideal range; the formatter is the static
            // one, which stays null until an instance has been constructed.
            var paramsPercentage = new GraphParamsPercentage(samples, 0, null, _valueFormatterPercentage);

            return new[] { new GraphParams(paramsChart, paramsPercentage, null, activity) };
        });
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // base.Dispose and the flag run in finally, so the base is disposed even if disposing the
        // graph list throws; a second call returns at once.
        try
        {
            _graphs.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
