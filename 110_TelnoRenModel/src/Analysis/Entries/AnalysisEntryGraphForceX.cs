/*
 * Builds the analysis graph entry for the horizontal force along the plate's X axis. The
 * constructor passes the take's force data, person weight, bookmarks and schedulers to the base
 * class, along with the static TryCreateValue and TryGetGraphParams, and fixes the titles, layout
 * and plate version. TryGetGraphParams turns each sample's Fx into two series, one as a fraction
 * of body weight and one in newtons, formatted by configs that the constructor writes into static
 * fields. TryCreateValue turns max/min statistics into labelled values and adds the peak's timing
 * relative to an impact bookmark when there is one.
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
    /// <summary>
    /// Horizontal force along the plate's X axis, in percent of body weight and in newtons; built
    /// like AnalysisEntryGraphForceZ (the playback graph builders call its static methods).
    /// </summary>
    public sealed class AnalysisEntryGraphForceX : AnalysisEntryGraphForceBase, IAnalysisEntryGraphForceX
    {
        /// <summary>
        /// Public so callers can identify this entry type without an instance; the static methods
        /// also tag their results with it.
        /// </summary>
        public const DataBoxType TypeStatic = DataBoxType.ForceX;
        const string TitleStatic = "Force - Horizontal - X axis";
        const string ShortTitleStatic = "X axis";
        const DataBoxGroup GroupStatic = DataBoxGroup.BallAccel;
        const String MaxForceTitle = "Max Force";
        const String MinForceTitle = "Min Force";
        const String TimingTitle = "Max F. Timing";
        const String OrientationTitleStatic = " - Horizontal";

        /// <summary>
        /// Set only at the end of Dispose, so a second call returns at once.
        /// </summary>
        bool _isDisposed = false;

        /// <summary>
        /// Disposed first in Dispose, before the base class is disposed.
        /// </summary>
        private readonly DisposableGroup _cd = new DisposableGroup();
        /// <summary>
        /// Shared by every instance of this class; TryGetGraphParams reads them when it runs, so
        /// they stay null until some instance has been constructed.
        /// </summary>
        private static IUnitValueFormatConfig _valueFormatterPercentage;
        private static IUnitValueFormatConfig _valueFormatterAbsolute;

        public AnalysisEntryGraphForceX(ITakeDataView takeDataView, IPersonWeightAnalysis personWeightObs, IBookmarksModel bookmarksModel, ISchedulers schedulers,
            IObservable<MelraLin.TimeLine.TimeLineState> state, IObservable<TimeSpan> duration, FormatConfigFactory formatConfigFactory,
            ICenterOfPressureAnalysis centerOfPressureAnalysis)
            : base(takeDataView.ForceWithLayout, takeDataView.CombinedForce, TryCreateValue, TryGetGraphParams, true, takeDataView.Sport, takeDataView.Activity, personWeightObs, bookmarksModel, schedulers)
        {
            ArgumentNullException.ThrowIfNull(personWeightObs);
            ArgumentNullException.ThrowIfNull(bookmarksModel);
            ArgumentNullException.ThrowIfNull(schedulers);

            State = state ?? throw new ArgumentNullException(nameof(state));
            Duration = duration ?? throw new ArgumentNullException(nameof(duration));

            ActiveLayout = takeDataView.DeviceLayout;
            SensorPlateVersion = takeDataView.SensorPlateVersion;

            // Emits the fixed title once for each activity the take reports, whatever that
            // activity is.
            Title = takeDataView.Activity.Select(_ => TitleStatic);

            // Static like ForceZ's: the last instance created sets them for the static TryGetGraphParams.
            _valueFormatterPercentage = formatConfigFactory.Percentage.GetPercentageFormatConfig();
            _valueFormatterAbsolute = formatConfigFactory.Force.GetForceInNewtonsFormatConfig();

            // Adds a no-person-on-plate warning, fed by the centre-of-pressure analysis, to the
            // base class's warning stack.
            WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
        }

        public override DeviceLayoutSetting ActiveLayout { get; }
        public override ISensorPlateVersion SensorPlateVersion { get; }
        public override IObservable<string> Title { get; }
        /// <summary>
        /// Each read returns a new single-value observable.
        /// </summary>
        public override IObservable<string> ShortTitle { get { return Observable.Return(ShortTitleStatic); } }
        public override IObservable<string> OrientationTitle { get { return Observable.Return(OrientationTitleStatic); } }
        public override IObservable<string> Group { get { return Observable.Return(GroupStatic.GetStringValue()); } }
        public override bool IsDisposed => _isDisposed;
        public override DataBoxType Type { get { return TypeStatic; } }
        public override IObservable<MelraLin.TimeLine.TimeLineState> State { get; }
        public override IObservable<TimeSpan> Duration { get; }

        public static Optional<GraphValues[]> TryCreateValue(SportEnum sport, ActivityEnum activity, GraphStats graphStatsPercentage, GraphStats graphStatsAbsolute,
           BookmarkList bookmarks, Optional<Mass> personWeightOpt)
        {
            // Both arrays start null and each is filled only when its statistics are present, so
            // with both null the caller still gets one entry holding no values.
            var forceValues = new GraphValues(TypeStatic, (IUnitValue[])null, (IUnitValue[])null);

            if (graphStatsPercentage != null)
            {
                UnitValueDuration timingUnitValue = null;
                // Timing needs the golf impact bookmark; without it the timing stays null and
                // WhereNotNull leaves only max and min. Example: a peak at 1.20 s with impact at
                // 1.25 s gives -0.05 s, a peak 50 ms before impact. The flag passed is true unless
                // the bookmarks are the default set.
                if (bookmarks.TryGet(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact, out var impact))
                {
                    // Peak time relative to impact, as for the vertical force.
                    timingUnitValue = new UnitValueDuration(graphStatsPercentage.Max.Time - impact.Time, TimingTitle, !bookmarks.IsDefault);
                }

                forceValues.Percentage = new IUnitValue[]
                {
                    new UnitValuePercentage(graphStatsPercentage.Max.Data, MaxForceTitle),
                    new UnitValuePercentage(graphStatsPercentage.Min.Data, MinForceTitle),
                    timingUnitValue
                }.WhereNotNull().ToArray();
            }

            // The absolute values carry only max and min, with no timing.
            if (graphStatsAbsolute != null)
            {
                forceValues.Absolute = new IUnitValue[]
                {
                    new UnitValueForce(graphStatsAbsolute.Max.Data, MaxForceTitle),
                    new UnitValueForce(graphStatsAbsolute.Min.Data, MinForceTitle)
                };
            }

            // Always one entry and never None, even when both statistics are missing.
            return new[] { forceValues };
        }

        public static Optional<GraphParams[]> TryGetGraphParams(IForcePlateViewBase forcePlateView, SportEnum sport, ActivityEnum activity, Optional<Mass> personWeight,
            Optional<ChartTypeEnum> preferredChartType = default)
        {
            // No samples or no known weight gives None after a warning, because the percentage
            // series divides by the weight.
            if (forcePlateView.Data.IsEmpty() || !personWeight.HasValue)
            {
                Log.Analysis.Warn($"Missing analysis parameters. Person weight: [{personWeight}], Samples: [{forcePlateView.Data}].");
                return Optional<GraphParams[]>.None;
            }

            // Deferred query that reads Fx from every sample; each ToList below enumerates it
            // again.
            var force = forcePlateView.Data.Select(f => new TimeSample<Force>(f.Time, f.Fx));

            // Percentage of body weight: kilogram-force over kilograms, as for the vertical force.
            var weightPercentageSamples = force.Select(f => f.TransformData(v => v.KilogramsForce / personWeight.Value.Kilograms)).ToList();
            // The same samples in newtons for the absolute series. Example: for an 80 kg person,
            // Fx = 98.0665 N is 10 kgf, which gives 0.125 in the line above and 98.0665 here.
            var weightAbsoluteSamples = force.Select(f => f.TransformData(v => v.Newtons)).ToList();
            // The ideal band for the X axis, chosen from the activity and this plate view.
            var targetRange = DataIdealRangeHelper.GetIdealRange(TypeStatic, AxisEnum.X, activity, forcePlateView);

            // The chart type comes from the entry type and the optional preferred type, which is
            // empty by default; the colour comes from the entry type alone.
            var paramsChart = new GraphParamsChart(TitleStatic, ChartStyleHelper.GetChartType(TypeStatic, preferredChartType), ChartStyleHelper.GetChartColor(TypeStatic), TypeStatic);
            var paramsPercentage = new GraphParamsPercentage(weightPercentageSamples, 0, targetRange, _valueFormatterPercentage);
            // Both parameter sets take the static format configs as they are at this call.
            var paramsAbsolute = new GraphParamsAbsolute(weightAbsoluteSamples, _valueFormatterAbsolute);

            // A single graph for the one axis.
            return new[]
            {
                new GraphParams(paramsChart, paramsPercentage, paramsAbsolute, activity)
            };
        }

        public override void Dispose()
        {
            // Repeated calls do nothing.
            if (IsDisposed) return;

            try
            {
                _cd.Dispose();
            }
            finally
            {
                // Placed in finally so the base is disposed even if _cd.Dispose throws; the flag
                // is set only after that.
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
