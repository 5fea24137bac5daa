/*
 * Builds one "Multiple Forces" analysis graph entry that draws force, torque, centre-of-pressure,
 * angular-momentum and vertical-velocity data from a single take. The constructor wires two
 * reactive pipelines. The first combines the analysis views into graph parameters. The second
 * combines statistics derived from those parameters with sport, units, bookmarks and person weight
 * into graph values. Each pipeline goes through ObserveLatestOn on the default scheduler, drops
 * repeated inputs, reports its busy state and is shared through Replay(1).RefCount(). The two busy
 * flags are OR-ed into IsBusy, and both streams feed the single entry added to _graphs. Dispose
 * releases the owned resources once, then the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class AnalysisEntryGraphMultipleForces : AnalysisEntryGraphBase, IAnalysisEntryGraphMultipleForces
    {
        /// <summary>
        /// Public so callers can identify this entry kind without an instance; the Type property
        /// returns it.
        /// </summary>
        public const DataBoxType TypeStatic = DataBoxType.MultipleForce;

        private readonly IAnalysisViewModeModel _viewModeModel;

        private const string TitleStatic = "Multiple Forces";
        private const string ShortTitleStatic = "Multiple Forces";

        private const DataBoxGroup GroupStatic = DataBoxGroup.AllGraphs;
        private const string OrientationTitleStatic = "";

        /// <summary>
        /// Disposed first in Dispose, before the graph list.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();

        /// <summary>
        /// Set in Dispose so a second call returns early.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Receives exactly one entry, at the end of the constructor; it is exposed through Graphs
        /// and disposed in Dispose.
        /// </summary>
        private readonly DynamicData.SourceList<IAnalysisEntryGraphEntry> _graphs;

        /// <summary>
        /// True while either the graph-parameter pipeline or the value pipeline reports busy.
        /// </summary>
        private readonly IObservable<bool> _isBusyObs;

        public AnalysisEntryGraphMultipleForces(
            ITakeDataView takeDataView,
            IPersonWeightAnalysis personWeightObs,
            IBookmarksModel bookmarksModel,
            ISchedulers schedulers,
            ICenterOfPressureAnalysis copAnalysis,
            IAngularMomentumAnalysis angMomObs,
            IInitialCenterOffMassAnalysis initialCoMObs,
            IVerticalVelocityAnalysis verticalVelocityView,
            ITorquePersonZAnalysis torquePersonZAnalysis,
            IObservable<UnitSystemType> unitSystemTypeObs,
            IObservable<TimeLineState> state,
            IObservable<TimeSpan> duration,
            IAnalysisViewModeModel viewModeModel,
            MelraLin.MotionCatalyst.DomainModel.Protocol.AnalysisEntryTypes availableEntryTypes,
            ICenterOfPressureAnalysis centerOfPressureAnalysis)
        {
            ArgumentNullException.ThrowIfNull(personWeightObs);
            ArgumentNullException.ThrowIfNull(bookmarksModel);
            ArgumentNullException.ThrowIfNull(schedulers);
            State = state ?? throw new ArgumentNullException(nameof(state));
            Duration = duration ?? throw new ArgumentNullException(nameof(duration));
            // Re-emits whenever the sport changes, e.g. "Multiple Forces" followed by the axis-X
            // title the helper returns for that sport.
            Title = takeDataView.Sport.Select(sport =>
                TitleStatic + " " + GraphEntryTitleHelper.GetAxisXTitle(sport));
            ActiveLayout = takeDataView.DeviceLayout;
            SensorPlateVersion = takeDataView.SensorPlateVersion;
            _viewModeModel = viewModeModel ?? throw new ArgumentNullException(nameof(viewModeModel));

            _graphs = new DynamicData.SourceList<IAnalysisEntryGraphEntry>();

            // The warning is built from the separate centerOfPressureAnalysis argument, not from
            // copAnalysis.
            WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));

            // Torque-person-Z samples come from that entry type's default view, so this graph
            // plots the same samples as that view.
            var torquePersonView = AnalysisEntryGraphTorquePersonZ.GetDefaultView(torquePersonZAnalysis);

            // CombineLatest waits until all seven sources have emitted once, then emits a fresh
            // tuple on any change. Because tuples compare item by item, DistinctUntilChanged skips
            // a recomputation when no input actually changed.
            var graphParamsObs = copAnalysis.CenterOfPressure.CombineLatest(
                angMomObs.AngularMomentum,
                verticalVelocityView.VerticalVelocityView,
                torquePersonView.Samples,
                takeDataView.Sport,
                takeDataView.Activity,
                personWeightObs.PersonWeight,
                (centerOfPressure, angularMomentum, verticalVelocity, torquePersonZ, sport, activity,
                    personWeight)
                    => (centerOfPressure, angularMomentum, verticalVelocity, torquePersonZ, sport, activity,
                        personWeight))
                .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
                .DistinctUntilChanged()
                .SelectWithBusyState(x =>
                {
                    // The combined-force view is preferred. Without it, the first per-layout force
                    // view is used, which is null when that collection is empty. The interface
                    // cast gives both sides of ?? the same type.
                    var plateView = (IForcePlateViewBase)takeDataView.CombinedForce ?? takeDataView.ForceWithLayout.FirstOrDefault();
                    return TryGetGraphParams(
                        availableEntryTypes,
                        plateView,
                        x.centerOfPressure,
                        x.angularMomentum,
                        x.verticalVelocity,
                        x.torquePersonZ,
                        x.sport,
                        x.activity,
                        x.personWeight);
                }, out var graphParamsBusyObs)
                .Catch((Exception e) =>
                {
                    // Catch swaps the failed source for a sequence holding one None, which then
                    // completes. Subscribers therefore see "no data" instead of an error, but
                    // receive no later updates. A default warning is also pushed to the warnings
                    // stack.
                    Log.Analysis.Error(e, "Failed to create graph params");

                    WarningsStackSource.Add(new DefaultWarningsEntry());

                    return Observable.Return(Optional.None<GraphParams[]>());
                })
                .Replay(1)
                .RefCount();

            // graphParamsObs replays its latest value and is ref-counted, so HasData, both stat
            // streams and the graph entry share one computation, and a late subscriber immediately
            // receives the current result.
            HasData = graphParamsObs.Select(v => v.HasValue);
            // Statistics come only from the first GraphParams. An empty array gives Create(null),
            // and a None result gives default(GraphStats).
            var graphStatsAbsolute = graphParamsObs.SelectOr(
                x => GraphStats.Create(x.FirstOrDefault()?.Absolute?.RawValues),
                () => default(GraphStats));

            var graphStatsPercentage = graphParamsObs.SelectOr(
                x => GraphStats.Create(x.FirstOrDefault()?.Percentage.RawValues),
                () => default(GraphStats));

            // Takes the statistics derived from graphParamsObs among its nine inputs, so the
            // values are recomputed after every new set of graph parameters as well as on unit,
            // bookmark or weight changes.
            var valueObs = takeDataView.Sport
                .CombineLatest(
                    takeDataView.Activity,
                    graphStatsAbsolute,
                    graphStatsPercentage,
                    unitSystemTypeObs,
                    copAnalysis.CenterOfPressure,
                    initialCoMObs.InitialCenterOfMass,
                    bookmarksModel.Bookmarks,
                    personWeightObs.PersonWeight,
                    (sport, activity, graphStatsAbsolute, graphStatsPercentage, unitSystemType, centerOfPressure,
                        initialCoM,
                        bookmarks, personWeight) => (sport, activity, graphStatsAbsolute, graphStatsPercentage,
                        unitSystemType, centerOfPressure, initialCoM, bookmarks, personWeight))
                .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
                .DistinctUntilChanged()
                .SelectWithBusyState(x => TryCreateValue(
                    availableEntryTypes,
                    x.sport,
                    x.activity,
                    x.graphStatsPercentage,
                    x.graphStatsAbsolute,
                    x.unitSystemType,
                    x.centerOfPressure,
                    x.initialCoM,
                    initialCoMObs,
                    x.bookmarks,
                    x.personWeight), out var valuesBusyObs)
                .Replay(1)
                .RefCount();
            // CombineLatest emits only after both busy streams have produced a value. For example,
            // parameters idle (false) and values computing (true) yield true.
            _isBusyObs = graphParamsBusyObs.CombineLatest(valuesBusyObs, 
                (graphParamsBusy, valuesPercentageBusy) => graphParamsBusy || valuesPercentageBusy);

            // The entry receives the shared parameter stream, the bookmarks and the value stream,
            // so it reflects both pipelines.
            _graphs.Add(new AnalysisEntryGraphEntry(
                TitleStatic,
                graphParamsObs,
                bookmarksModel.Bookmarks,
                valueObs));
        }

        public override DynamicData.IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;

        public override IObservable<bool> IsBusy => _isBusyObs;
        public override IObservable<bool> HasData { get; }
        public override IObservable<string> Title { get; }
        public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);
        public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);
        public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());
        public override bool IsDisposed => _isDisposed;
        public override DataBoxType Type => TypeStatic;
        public override DeviceLayoutSetting ActiveLayout { get; }
        public override MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion SensorPlateVersion { get; }
        public override IObservable<TimeLineState> State { get; }
        public override IObservable<TimeSpan> Duration { get; }

        /// <summary>
        /// Enabled only in Analysis or Video mode. DistinctUntilChanged means switching from
        /// Analysis to Video emits no second true.
        /// </summary>
        public override IObservable<bool> IsEnabled =>
            _viewModeModel.AnalysisViewMode
                .Select(w => w is ViewMode.Analysis or ViewMode.Video)
                .DistinctUntilChanged();

        /// <summary>
        /// Mirrors TryGetGraphParams with the same twelve TryCreate steps in the same order, but
        /// builds values from statistics instead of raw views. Note that this signature puts the
        /// percentage stats before the absolute ones, the reverse of the tuple order, and the call
        /// site matches it.
        /// </summary>
        private static Optional<GraphValues[]> TryCreateValue(
            MelraLin.MotionCatalyst.DomainModel.Protocol.AnalysisEntryTypes availableEntryTypes,
            SportEnum sport,
            ActivityEnum activity,
            GraphStats graphStatsPercentage,
            GraphStats graphStatsAbsolute,
            UnitSystemType unitSystemType,
            Optional<ICenterOfPressureView> copViewOpt,
            Length3 initialCom,
            IInitialCenterOffMassAnalysis initialComAnalysis,
            BookmarkList bookmarks,
            Optional<Mass> personWeightOpt)
        {
            var valuesBuilder = GraphValuesBuilder.Init(
                    availableEntryTypes,
                    sport,
                    activity,
                    graphStatsPercentage,
                    graphStatsAbsolute,
                    unitSystemType,
                    copViewOpt,
                    initialCom,
                    initialComAnalysis,
                    bookmarks,
                    personWeightOpt)
                .TryCreateForceX()
                .TryCreateForceY()
                .TryCreateForceZ()
                .TryCreateTorquePlateX()
                .TryCreateTorquePlateY()
                .TryCreateTorquePlateZ()
                .TryCreateTorquePersonZ()
                .TryCreateCopX()
                .TryCreateCopY()
                .TryCreateCopVelocity()
                .TryCreateAngularMomentum()
                .TryCreateVerticalVelocity()
                .BuildValues();
            return valuesBuilder;
        }

        /// <summary>
        /// Every TryCreate step returns the builder, and BuildParams produces the final Optional
        /// array. The constructor never passes preferredChartType, so it is always None here.
        /// </summary>
        private static Optional<GraphParams[]> TryGetGraphParams(
            MelraLin.MotionCatalyst.DomainModel.Protocol.AnalysisEntryTypes availableEntryTypes,
            IForcePlateViewBase forcePlateView,
            Optional<ICenterOfPressureView> copViewOpt,
            Optional<AngularMomentumView> angularMomentumOpt,
            Optional<IVerticalVelocityView> vertVelocityOpt,
            Optional<IReadOnlyList<TimeSample<Torque>>> torquePersonZSamples,
            SportEnum sport,
            ActivityEnum activity,
            Optional<Mass> personWeight,
            Optional<ChartTypeEnum> preferredChartType = default)
        {
            // The entry type is passed as DataBoxType.MultipleForce directly, matching TypeStatic.
            var entriesBuilder = GraphParamsBuilder.Init(
                    DataBoxType.MultipleForce,
                    availableEntryTypes,
                    forcePlateView,
                    copViewOpt,
                    angularMomentumOpt,
                    vertVelocityOpt,
                    torquePersonZSamples,
                    sport,
                    activity,
                    personWeight,
                    preferredChartType)
                .TryCreateForceX()
                .TryCreateForceY()
                .TryCreateForceZ()
                .TryCreateTorquePlateX()
                .TryCreateTorquePlateY()
                .TryCreateTorquePlateZ()
                .TryCreateTorquePersonZ()
                .TryCreateCopX()
                .TryCreateCopY()
                .TryCreateCopVelocity()
                .TryCreateAngularMomentum()
                .TryCreateVerticalVelocity()
                .BuildParams();

            return entriesBuilder;
        }

        /// <summary>
        /// Repeated calls return early. The finally block runs base.Dispose and sets the flag even
        /// if disposing the group or the list throws.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cds.Dispose();
                _graphs.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
