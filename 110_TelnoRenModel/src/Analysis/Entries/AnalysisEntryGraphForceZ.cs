/*
 * Builds the vertical (Z) force graph entry for an analysis take. The constructor hands the take's
 * force streams and two static callbacks to the base class. TryGetGraphParams turns force plate
 * samples into body-weight-ratio and Newton series. TryCreateValues turns the stats computed from
 * those series, plus the bookmarks, into the summary values shown beside the graph. Dispose
 * releases the local disposable group and then the base.
 */
using MelraLin.DomainModel.Core;
using MelraLin.TimeLine;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Extensions;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Logging;
using DynamicData.Kernel;
using UnitsNet;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using TelnoRen.Model.Analysis.Entries.Forces;

namespace TelnoRen.Model.Analysis.Entries
{
    public sealed class AnalysisEntryGraphForceZ : AnalysisEntryGraphForceBase, IAnalysisEntryGraphForceZ
    {
        public const DataBoxType TypeStatic = DataBoxType.GraphForceZ;
        const string TitleStatic = "Force - Vertical - Z axis";
        const string ShortTitleStatic = "Z axis";
        const DataBoxGroup GroupStatic = DataBoxGroup.BallAccel;
        const String MaxWeightTitle = "Max Weight";
        const String MinWeightTitle = "Min Weight";
        const String TimingTitle = "Max W. Timing";
        const String MaxJumpOffTitle = "Max J.Off Weight";
        const String OrientationTitleStatic = " - Vertical";

        bool _isDisposed = false;

        private readonly DisposableGroup _cd = new DisposableGroup();
        /// <summary>
        /// These are static because the static TryGetGraphParams reads them; they stay null until
        /// an instance is constructed, and each new instance overwrites them for every entry.
        /// </summary>
        private static IUnitValueFormatConfig _valueFormatterPercentage;
        private static IUnitValueFormatConfig _valueFormatterAbsolute;

        public AnalysisEntryGraphForceZ(ITakeDataView takeDataView, IPersonWeightAnalysis personWeightObs, IBookmarksModel bookmarksModel, ISchedulers schedulers,
            IObservable<MelraLin.TimeLine.TimeLineState> state, IObservable<TimeSpan> duration, FormatConfigFactory formatConfigFactory,
            ICenterOfPressureAnalysis centerOfPressureAnalysis)
            : base(takeDataView.ForceWithLayout, takeDataView.CombinedForce, TryCreateValues, TryGetGraphParams, true, takeDataView.Sport, takeDataView.Activity	, personWeightObs, bookmarksModel, schedulers)

        {
            ArgumentNullException.ThrowIfNull(personWeightObs);
            ArgumentNullException.ThrowIfNull(bookmarksModel);
            ArgumentNullException.ThrowIfNull(schedulers);

            State = state ?? throw new ArgumentNullException(nameof(state));
            Duration = duration ?? throw new ArgumentNullException(nameof(duration));

            ActiveLayout = takeDataView.DeviceLayout;
            SensorPlateVersion = takeDataView.SensorPlateVersion;

            // This re-emits the same constant each time Activity emits, so subscribers get one
            // title per activity change even though the text never varies.
            Title = takeDataView.Activity.Select(_ => TitleStatic);

            _valueFormatterPercentage = formatConfigFactory.Percentage.GetPercentageFormatConfig();
            _valueFormatterAbsolute = formatConfigFactory.Force.GetForceInNewtonsFormatConfig();

            // The no-person-on-plate warning is driven by the center of pressure analysis rather
            // than by the force data shown here.
            WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
        }

        public override DeviceLayoutSetting ActiveLayout { get; }
        public override ISensorPlateVersion SensorPlateVersion { get; }
        public override IObservable<string> Title { get; }
        public override IObservable<string> ShortTitle { get { return Observable.Return(ShortTitleStatic); } }
        public override IObservable<string> OrientationTitle { get { return Observable.Return(OrientationTitleStatic); } }
        public override IObservable<string> Group { get { return Observable.Return(GroupStatic.GetStringValue()); } }
        public override bool IsDisposed => _isDisposed;
        public override DataBoxType Type { get { return DataBoxType.GraphForceZ; } }
        public override IObservable<MelraLin.TimeLine.TimeLineState> State { get; }
        public override IObservable<TimeSpan> Duration { get; }

        public static Optional<GraphValues[]> TryCreateValues(SportEnum sport, ActivityEnum activity, GraphStats graphStatsPercentage, GraphStats graphStatsAbsolute, 
           BookmarkList bookmarks, Optional<Mass> personWeightOpt)
        {
            // Both arrays start null, and a side stays null when its stats argument is null.
            var forceValues = new GraphValues(
                DataBoxType.GraphForceZ,
                (IUnitValue[])null,
                (IUnitValue[])null);

            // A takeoff bookmark is only looked up for counter-movement and squat jumps; for every
            // other activity it is null, so no jump-off value is produced.
            var takeOff = TryGetTakeOff(activity, bookmarks);

            if (graphStatsPercentage != null)
            {
                UnitValueDuration timingUnitValue = null;

                // Timing is the peak time measured from impact, e.g. peak at 1.20 s and impact at
                // 1.00 s gives 0.20 s; a negative value means the peak came before impact.
                if (bookmarks.TryGet(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact, out var impact))
                {
                    timingUnitValue = new UnitValueDuration(graphStatsPercentage.Max.Time - impact.Time, TimingTitle, !bookmarks.IsDefault);
                }

                var maxJumpOff = GetMaxJumpOffWeight(graphStatsPercentage, takeOff);
                // Because -1 marks "no value", any computed maximum below zero is dropped as well.
                UnitValuePercentage maxJumpOffValue = maxJumpOff >= 0
                    ? new UnitValuePercentage(maxJumpOff, MaxJumpOffTitle)
                    : null;

                // Percentage max and min are taken as absolute values, unlike the Newton values
                // below. WhereNotNull drops a missing timing or jump-off value, so this holds two
                // to four entries.
                forceValues.Percentage = new IUnitValue[]
                {
                    new UnitValuePercentage(Math.Abs(graphStatsPercentage.Max.Data), MaxWeightTitle),
                    new UnitValuePercentage(Math.Abs(graphStatsPercentage.Min.Data), MinWeightTitle),
                    timingUnitValue,
                    maxJumpOffValue

                }.WhereNotNull().ToArray();
            }

            if (graphStatsAbsolute != null)
            {
                var maxJumpOff = GetMaxJumpOffWeight(graphStatsAbsolute, takeOff);
                UnitValueForce maxJumpOffValue = maxJumpOff >= 0
                    ? new UnitValueForce(maxJumpOff, MaxJumpOffTitle)
                    : null;

                forceValues.Absolute = new IUnitValue[]
                {
                    new UnitValueForce(graphStatsAbsolute.Max.Data, MaxWeightTitle),
                    new UnitValueForce(graphStatsAbsolute.Min.Data, MinWeightTitle),
                    maxJumpOffValue

                }.WhereNotNull().ToArray();
            }

            // This always returns a one-element array and never None, even when both stats are
            // null.
            return new[] { forceValues };
        }

        /// <summary>
        /// The activity must match the preset's activity, so a CMJ takeoff bookmark is ignored in a
        /// squat jump take.
        /// </summary>
        private static Bookmark TryGetTakeOff(ActivityEnum activity,BookmarkList bookmarks)
        {
            if (activity == ActivityEnum.FitnessCmj && bookmarks.TryGet(BookmarkPresets.Fitness.CounterMovementJump.Takeoff, out var cmjTakeOff))
                return cmjTakeOff;

            if (activity == ActivityEnum.FitnessSquatJump && bookmarks.TryGet(BookmarkPresets.Fitness.SquatJump.Takeoff, out var sjTakeOff))
                return sjTakeOff;

            return null;
        }

        /// <summary>
        /// This is also called with the absolute stats, so the result is in whatever unit the given
        /// samples use.
        /// </summary>
        private static double GetMaxJumpOffWeight(GraphStats graphStatsPercentage,Bookmark takeOff)
        {
            if (takeOff == null)
            {
                return -1;
            }

            // TakeWhile stops at the first sample at or after takeoff, which relies on samples
            // being in time order. For example, samples (0.0 s, 1.0), (0.1 s, 2.4), (0.2 s, 1.8)
            // with takeoff at 0.15 s keep the first two, giving 2.4.
            var samples = graphStatsPercentage.Samples
                .TakeWhile(s => s.Time < takeOff.Time)
                .ToArray();

            if (samples.Length == 0)
            {
                return -1;
            }

            return Enumerable.MaxBy(samples, s => s.Data).Data;
        }

        public static Optional<GraphParams[]> TryGetGraphParams(IForcePlateViewBase forcePlateView, SportEnum sport, ActivityEnum activity, Optional<Mass> personWeight,
            Optional<ChartTypeEnum> preferredChartType = default)
        {
            // Person weight is required even though only the percentage series uses it, so without
            // it neither series is built.
            if (forcePlateView.Data.IsEmpty() || !personWeight.HasValue)
            {
                Log.Analysis.Warn($"Missing analysis parameters. Person weight: [{personWeight}], Samples: [{forcePlateView.Data}].");
                return Optional<GraphParams[]>.None;
            }

            // Only the vertical Fz component of each plate sample is used.
            var force = forcePlateView.Data.Select(f => new TimeSample<Force>(f.Time, f.Fz));
            var axisOffset = 0;
            if (activity == ActivityEnum.FitnessSquatJump)
            {
                // The offset is passed to GraphParamsPercentage as is, and it is non-zero only for
                // squat jumps.
                axisOffset = 1; //because of axis swap
            }

            // Sign is fixed at 1, so both series keep the plate's sign unchanged.
            var sign = 1;

            // This is a ratio where 1.0 means a force equal to body weight. For example, about
            // 1471 N is about 150 kgf, which for a 75 kg person gives 2.0. The values are
            // materialized here so the lazy force projection is not re-run.
            var weightPercentageSamples = force.Select(f => f.TransformData(v => sign * v.KilogramsForce / personWeight.Value.Kilograms)).ToList();
            var weightAbsoluteSamples = force.Select(f => f.TransformData(v => sign * v.Newtons)).ToList();
            // The ideal range can depend on both the activity and the plate view, so it is looked
            // up per call.
            var targetRange = DataIdealRangeHelper.GetIdealRange(DataBoxType.GraphForceZ, AxisEnum.Z, activity, forcePlateView);


            // Chart type honours preferredChartType when it is given; otherwise the helper picks
            // the type for this graph.
            var paramsChart = new GraphParamsChart(TitleStatic, ChartStyleHelper.GetChartType(DataBoxType.GraphForceZ, preferredChartType), ChartStyleHelper.GetChartColor(DataBoxType.GraphForceZ), DataBoxType.GraphForceZ);

            var paramsPercentage = new GraphParamsPercentage(weightPercentageSamples, axisOffset, targetRange, _valueFormatterPercentage);
            var paramsAbsolute = new GraphParamsAbsolute(weightAbsoluteSamples, _valueFormatterAbsolute);

            return new[]
            {
                new GraphParams(paramsChart, paramsPercentage, paramsAbsolute, activity)
            };
        }

        public override void Dispose()
        {
            // The guard makes repeated Dispose calls harmless. The finally block still disposes
            // the base and sets the flag if disposing the group throws.
            if (IsDisposed) return;

            try
            {
                _cd.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
