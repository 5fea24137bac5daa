/*
 * Builds the vertical (Z axis) person torque entry, which turns free-moment torque samples into
 * chart data and summary value boxes. For each view of the torque analysis, the constructor
 * combines that view's samples with the person's weight and activity. It converts them into
 * body-weight-normalized and absolute series through TryGetGraphParams. It then derives percentage
 * statistics that TryCreateValues combines with the bookmarks. Each result is replayed and shared,
 * wrapped in an AnalysisEntryGraphEntry and stored in a source list that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using Humanizer;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToTorque;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Entries
{
    /// <summary>
    /// Each graph entry's percentage series is torque divided by body mass, and its absolute series
    /// is torque in newton metres.
    /// </summary>
    public sealed class AnalysisEntryGraphTorquePersonZ : AnalysisEntryGraphBase, IAnalysisEntryGraphTorquePersonZ
    {
        #region Static

        private const DataBoxType TypeStatic = DataBoxType.TorquePerson;
        private const string ForceFactorTitle = "Force Factor";
        private const string MaxTimingTitle = "Timing of Max";
        private const string MaxTitle = "Max Torque";
        private const string TitleStatic = "Torque (Person) - Vertical - Z axis";
        private const string ShortTitleStatic = "Z axis (Person)";
        private const string OrientationTitleStatic = " - Vertical";
        private const DataBoxGroup GroupStatic = DataBoxGroup.Torque;

        /// <summary>
        /// These formatters are static but reassigned by every constructor call, so the static
        /// TryGetGraphParams uses whichever factory was passed most recently.
        /// </summary>
        private static IUnitValueFormatConfig _valueFormatterForceFactor;
        private static IUnitValueFormatConfig _valueFormatterAbsolute;
        #endregion

        #region Fields

        private readonly DisposableGroup _cd = new();
        /// <summary>
        /// Holds one graph entry per analysis view; HasData and Graphs both read from it.
        /// </summary>
        private readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();
        private readonly IObservable<bool> _isBusyObs;

        private bool _isDisposed;


        #endregion

        #region Constructors

        public AnalysisEntryGraphTorquePersonZ(
            ITakeDataView takeDataView,
            IPersonWeightAnalysis personWeightObs, 
            ITorquePersonZAnalysis torquePersonZAnalysis,
            IBookmarksModel bookmarksModel,
            ISchedulers schedulers,
            IObservable<TimeLineState> state,
            IObservable<TimeSpan> duration,
            FormatConfigFactory formatConfigFactory,
            ICenterOfPressureAnalysis centerOfPressureAnalysis)
        {
            // takeDataView, torquePersonZAnalysis and formatConfigFactory are not checked here;
            // they are dereferenced further down.
            ArgumentNullException.ThrowIfNull(personWeightObs);
            ArgumentNullException.ThrowIfNull(bookmarksModel);
            ArgumentNullException.ThrowIfNull(schedulers);

            State = state ?? throw new ArgumentNullException(nameof(state));
            Duration = duration ?? throw new ArgumentNullException(nameof(duration));
            ActiveLayout = takeDataView.DeviceLayout;
            SensorPlateVersion = takeDataView.SensorPlateVersion;

            _valueFormatterForceFactor = formatConfigFactory.Torque.GetForceFactorFormatConfig(Math.Abs);
            _valueFormatterAbsolute = formatConfigFactory.Torque.GetTorqueFormatConfig();
            

            // Only the default view's entry is flagged as selected, through the last constructor
            // argument below.
            var defaultView = GetDefaultView(torquePersonZAnalysis);

            // The busy observables start empty and are replaced by the out parameters of
            // SelectWithBusyState inside the loop.
            var isBusyGraphParams = Observable.Empty<bool>();
            var isBusyValuesPercentage = Observable.Empty<bool>();

            foreach (var torquePersonZView in torquePersonZAnalysis.Views)
            {
                // Any change in the samples, the weight or the activity recomputes the graph;
                // DistinctUntilChanged compares the anonymous tuple field by field and drops
                // repeats of the same three values.
                var graphParams = torquePersonZView.Samples.CombineLatest(
                        personWeightObs.PersonWeight,
                        takeDataView.Activity,
                        (freeMomentZSamples, personWeight, activity) => new { freeMomentZSamples, personWeight, activity })
                    .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
                    .DistinctUntilChanged()
                    .SelectWithBusyState(
                        x => TryGetGraphParams(
                            x.freeMomentZSamples,
                            x.personWeight,
                            takeDataView.IsLeftHanded,
                            x.activity),
                        out isBusyGraphParams)
                    .Replay(1)
                    .RefCount();

                // Statistics come from the raw percentage values of the first GraphParams only;
                // when no params exist, ValueOrDefault yields null and TryCreateValues leaves
                // Percentage unset.
                var valuesPercntage = graphParams
                    .SelectOpt(x => GraphStats.Create(x.FirstOrDefault()?.Percentage.RawValues))
                    .CombineLatest(bookmarksModel.Bookmarks, (graphStats, bookmarks) => new { graphStats, bookmarks })
                    .ObserveLatestOn(CombineDataThrottle, schedulers.Default)
                    .SelectWithBusyState(x => TryCreateValues(x.graphStats.ValueOrDefault(), null, x.bookmarks), out isBusyValuesPercentage)
                    .Replay(1)
                    .RefCount();

                // Each entry receives the shared replayed streams, so the chart and the value
                // boxes observe the same computed results.
                var graphEntry = new AnalysisEntryGraphEntry(
                    torquePersonZView.LayoutName,
                    graphParams,
                    bookmarksModel.Bookmarks,
                    valuesPercntage,
                    torquePersonZView == defaultView);

                // Replay(1).RefCount() above lets later subscribers get the latest result without
                // recomputing it, while the work runs only while something is subscribed.
                _graphs.Add(graphEntry);
            }

            // Emits true once the list holds at least one graph entry.
            HasData = _graphs.CountChanged.Select(v => v > 0);

            // The busy flag is true while either the graph computation or the value computation is
            // running.
            _isBusyObs = isBusyGraphParams
                .CombineLatest(isBusyValuesPercentage, (graphParamsBusy, valuesPercentageBusy) => graphParamsBusy | valuesPercentageBusy)
                ;

            // Adds a warning source driven by the center-of-pressure analysis alongside the torque
            // graphs.
            WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
        }

        #endregion

        /// <inheritdoc cref="IAnalysisEntry.ActiveLayout"/>
        public override DeviceLayoutSetting ActiveLayout { get; }

        /// <inheritdoc cref="IAnalysisEntry.Duration"/>
        public override IObservable<TimeSpan> Duration { get; }

        /// <inheritdoc cref="IAnalysisEntry.Graphs"/>
        public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;

        /// <inheritdoc cref="IAnalysisEntry.IsBusy"/>
        public override IObservable<bool> IsBusy => _isBusyObs;

        /// <inheritdoc cref="IAnalysisEntry.HasData"/>
        public override IObservable<bool> HasData { get; }

        /// <inheritdoc cref="IAnalysisEntry.SensorPlateVersion"/>
        public override ISensorPlateVersion SensorPlateVersion { get; }

        /// <inheritdoc cref="IAnalysisEntryPlayback.State"/>
        public override IObservable<TimeLineState> State { get; }

        /// <inheritdoc cref="IAnalysisEntry.Title"/>
        public override IObservable<string> Title => Observable.Return(TitleStatic);

        /// <inheritdoc cref="IAnalysisEntry.ShortTitle"/>
        public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

        /// <inheritdoc cref="IAnalysisEntry.OrientationTitle"/>
        public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

        /// <inheritdoc cref="IAnalysisEntry.Group"/>
        public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public override bool IsDisposed => _isDisposed;

        /// <inheritdoc cref="IAnalysisEntry.Type"/>
        public override DataBoxType Type => TypeStatic;

        public static ITorquePersonView GetDefaultView(ITorquePersonZAnalysis torquePersonZAnalysis)
        {
            // Prefers the first view whose layout name contains "Combined Plate"; otherwise it
            // falls back to the first view in the list.
            return torquePersonZAnalysis.Views.FirstOrDefault(v => v.LayoutName.Contains("Combined Plate")) ?? torquePersonZAnalysis.Views[0];
        }

        /// <summary>
        /// The constructor passes null for the absolute statistics, so from there only the
        /// percentage values are built.
        /// </summary>
        public static Optional<GraphValues[]> TryCreateValues(
            GraphStats graphStatsPercentage,
            GraphStats graphStatsAbsolute,
            BookmarkList bookmarks)
        {
            var graphValues = new GraphValues(DataBoxType.TorquePerson);

            // A null percentage argument leaves Percentage unset but still returns one
            // GraphValues.
            if (graphStatsPercentage is not null)
            {
                UnitValueDuration? timing = null;
                // Timing is measured relative to the impact bookmark. For example, a maximum at
                // 1.20 s with impact at 1.35 s gives -0.15 s, so a negative timing means the peak
                // came before impact.
                if (bookmarks.TryGet(GolfSwing3PointsPreset.Impact, out var impactBookmark))
                {
                    timing = new(graphStatsPercentage.Max.Time - impactBookmark.Time, MaxTimingTitle, !bookmarks.IsDefault);
                }

                // WhereNotNull drops the timing entry when there is no impact bookmark, leaving
                // two values instead of three.
                graphValues.Percentage = new IUnitValue[]
                    {
                        new UnitValueForceFactor(graphStatsPercentage.Max.Data, MaxTitle),
                        timing,
                        new UnitValue(graphStatsPercentage.Max.Data, 2, ForceFactorTitle),
                    }
                    .WhereNotNull()
                    .ToArray();
            }

            // The absolute maximum is treated as newton metres to match the series built by
            // TryGetGraphParams.
            if (graphStatsAbsolute is not null)
            {
                graphValues.Absolute = new IUnitValue[]
                {
                    new UnitValueTorque(graphStatsAbsolute.Max.Data.NewtonMeters(), MaxTitle)
                };
            }

            return new[] { graphValues };
        }

        /// <summary>
        /// Returns None, after logging a warning, when either the samples or the weight are
        /// missing; activity and chart type may be absent.
        /// </summary>
        public static Optional<GraphParams[]> TryGetGraphParams(
            Optional<IReadOnlyList<TimeSample<Torque>>> freeMomentSamplesOpt,
            Optional<Mass> personWeight,
            bool isLeftHanded,
            Optional<ActivityEnum> activity,
            Optional<ChartTypeEnum> preferredChartType = default)
        {
            if (!freeMomentSamplesOpt.HasValue || !personWeight.HasValue)
            {
                Log.Analysis.Warn($"Missing analysis parameters. Person weight: [{personWeight}], Samples: [{freeMomentSamplesOpt}].");
                return Optional<GraphParams[]>.None;
            }

            var freeMomentSamples = freeMomentSamplesOpt.Value;

            // For left-handed takes the sign is flipped on both series, so rotation reads in the
            // same direction for either hand.
            var factor = isLeftHanded ? -1 : 1;
            // Normalizes by body mass. For example, 30 N·m for a 75 kg person gives 0.4 N·m/kg, or
            // -0.4 for a left-handed take.
            var samplesNormalized = freeMomentSamples
                .Select(f => new TimeSample<double>(f.Time, factor * f.Data.NewtonMeters / personWeight.Value.Kilograms))
                .ToList();

            // Uses the same time stamps and sign as the normalized series but keeps the values in
            // newton metres.
            var samplesAbsolute = freeMomentSamples
                .Select(f => new TimeSample<double>(f.Time, factor * f.Data.NewtonMeters))
                .ToList();

            var graphParamsChart = new GraphParamsChart(
                title: TitleStatic,
                type: ChartStyleHelper.GetChartType(TypeStatic, preferredChartType),
                color: ChartStyleHelper.GetChartColor(TypeStatic),
                dataBoxType: TypeStatic);

            // The normalized samples feed the percentage view, formatted with the force-factor
            // formatter, which applies Math.Abs.
            var graphParamsPercentage = new GraphParamsPercentage(
                samplesNormalized,
                0,
                null,
                _valueFormatterForceFactor);

            var graphParamsAbsolute =
                new GraphParamsAbsolute(samplesAbsolute, _valueFormatterAbsolute);

            // Always yields a single-element array; the constructor reads only its first element
            // when building statistics.
            return new[]
            {
                new GraphParams(graphParamsChart, graphParamsPercentage, graphParamsAbsolute, activity)
            };
        }
        #region Cleanup

        /// <inheritdoc/>
        public override void Dispose()
        {
            // Makes repeated Dispose calls harmless.
            if (_isDisposed) return;

            // The graph list is disposed before the disposable group.
            try
            {
                _graphs.Dispose();
                _cd.Dispose();
            }
            finally
            {
                // Running in finally makes the base cleanup and the disposed flag happen even if
                // disposing the list or the group throws.
                base.Dispose();
                _isDisposed = true;
            }
        }

        #endregion

    }
}
