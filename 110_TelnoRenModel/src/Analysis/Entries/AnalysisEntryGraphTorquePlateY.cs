/*
 * Builds the plate torque graph entry for the Y axis from the plate's My moment. The constructor
 * passes the take's force streams, sport, activity, person weight and bookmarks to
 * AnalysisEntryGraphForceBase, together with two static callbacks. TryGetGraphParams turns every
 * plate sample into a series divided by the person's weight and a raw newton-meter series. Unlike
 * X, the sign is never flipped for handedness. TryCreateValues turns the max stats into displayed
 * values, and adds the time from the golf Impact bookmark to the max when that bookmark exists.
 * Its formatters are static fields set by each constructor.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Kernel;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;

using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;

using UnitsNet.NumberExtensions.NumberToTorque;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Entries;

using BookmarkPresetsGolf = BookmarkPresets.Golf;

/// <summary>
/// Analysis entry graph torque plate Y.
/// </summary>
public sealed class AnalysisEntryGraphTorquePlateY : AnalysisEntryGraphForceBase, IAnalysisEntryGraphTorquePlateY
{
    // Static fields.
    private const DataBoxType TypeStatic = DataBoxType.TorquePlate_Y;

    private const string TitleStatic = "Torque (Plate) - Horizontal - Y axis";

    private const string ShortTitleStatic = "Y axis";

    private const DataBoxGroup GroupStatic =  DataBoxGroup.Torque;

    private const string ForceFactorTitle = "Force Factor";

    private const string MaxTimingTitle = "Max T. Timing";

    private const string MaxTitle = "Max ";

    private const string OrientationTitleStatic = " - Horizontal";

    // Fields.
    private bool _isDisposed;
    /// <summary>
    /// Released in Dispose ahead of the base; nothing in this class adds to it.
    /// </summary>
    private readonly DisposableGroup _cd = new();

    // Static fields.
    private static IUnitValueFormatConfig _valueFormatterForceFactor = null;
    /// <summary>
    /// Static and shared by all instances, each constructor replaces both; they stay null until an
    /// instance has been constructed, and TryGetGraphParams reads whatever was set last.
    /// </summary>
    private static IUnitValueFormatConfig _valueFormatterAbsolute = null;

    // Constructor.
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisEntryGraphTorquePlateY"/> class.
    /// </summary>
    public AnalysisEntryGraphTorquePlateY(
        ITakeDataView takeDataView,
        IPersonWeightAnalysis personWeightAnalysisObs,
        IObservable<SportEnum> sportObs,
        IObservable<ActivityEnum> activityObs,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers,
        IObservable<TimeLineState> state,
        IObservable<TimeSpan> duration,
        FormatConfigFactory formatConfigFactory,
        ICenterOfPressureAnalysis centerOfPressureAnalysis)
        : base(
            takeDataView.ForceWithLayout,
            takeDataView.CombinedForce,
            TryCreateValues,
            TryGetGraphParams,
            supportsTwoPlots: true,
            sportObs,
            activityObs,
            personWeightAnalysisObs,
            bookmarksModel,
            schedulers)
    {
        // Because base(...) runs first, these checks happen after the base has been given the
        // arguments.
        ArgumentNullException.ThrowIfNull(activityObs);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(schedulers);

        State = state ?? throw new ArgumentNullException(nameof(state));
        Duration = duration ?? throw new ArgumentNullException(nameof(duration));

        // Captured once at construction from the take data view.
        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;

        // Math.Abs is handed to the force-factor formatter, so -1.5 and 1.5 are treated alike by
        // it.
        _valueFormatterForceFactor = formatConfigFactory.Torque.GetForceFactorFormatConfig(Math.Abs);
        _valueFormatterAbsolute = formatConfigFactory.Torque.GetTorqueFormatConfig();

        // Registers a warning entry driven by the center-of-pressure analysis.
        WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
    }

    #region Properties impl (IAnalysisEntryBase)
    /// <summary>
    /// Gets the active layout.
    /// </summary>
    public override DeviceLayoutSetting ActiveLayout
    { get; }

    public override MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion SensorPlateVersion { get; }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public override IObservable<string> Title
    {
        get
        {
            // Each access yields a new single-value observable that completes right after emitting
            // the title.
            return Observable.Return(TitleStatic);
        }
    }

    /// <summary>
    /// Gets the short title.
    /// </summary>
    public override IObservable<string> ShortTitle
    {
        get
        {
            return Observable.Return(ShortTitleStatic);
        }
    }

    /// <summary>
    /// Gets the orientation title.
    /// </summary>
    public override IObservable<string> OrientationTitle
    {
        get
        {
            return Observable.Return(OrientationTitleStatic);
        }
    }

    /// <summary>
    /// Gets the group.
    /// </summary>
    public override IObservable<string> Group
    {
        get
        {
            return Observable.Return(GroupStatic.GetStringValue());
        }
    }

    public override bool IsDisposed
    {
        get
        {
            return _isDisposed;
        }
    }

    /// <summary>
    /// Gets the type.
    /// </summary>
    public override DataBoxType Type
    {
        get
        {
            return TypeStatic;
        }
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    public override IObservable<TimeLineState> State { get; }

    /// <summary>
    /// Gets the duration.
    /// </summary>
    public override IObservable<TimeSpan> Duration { get; }
    #endregion

    /// <summary>
    /// Tries the create values.
    /// </summary>
    /// <param name="sport">The sport.</param>
    /// <param name="activity">The activity.</param>
    /// <param name="graphStatsPercentage">The graph stats percentage.</param>
    /// <param name="graphStatsAbsolute">The graph stats absolute.</param>
    /// <param name="bookmarks">The bookmarks.</param>
    /// <returns>
    /// Graph values.
    /// </returns>
    public static Optional<GraphValues[]> TryCreateValues(
        SportEnum sport,
        ActivityEnum activity,
        GraphStats graphStatsPercentage,
        GraphStats graphStatsAbsolute,
        BookmarkList bookmarks,
        Optional<UnitsNet.Mass> personWeightOpt)
    {
        // Always one GraphValues in the result, never None; null stats simply leave Percentage or
        // Absolute unset.
        var values = new GraphValues(TypeStatic);

        if (graphStatsPercentage != null)
        {
            UnitValueDuration duration = null;
            // The Impact bookmark of the golf three-point preset is the only reference point used.
            if (bookmarks.TryGet(BookmarkPresetsGolf.GolfSwing3PointsPreset.Impact, out Bookmark impactBookmark))
            {
                // Max time minus impact time: max at 0.90 s and impact at 1.00 s gives -0.10 s,
                // meaning the max came before impact.
                duration = new UnitValueDuration(graphStatsPercentage.Max.Time - impactBookmark.Time, MaxTimingTitle, !bookmarks.IsDefault);
            }

            // WhereNotNull removes the timing value when no Impact bookmark was found, leaving the
            // absolute max and the signed max with its force-factor title.
            values.Percentage = new IUnitValue[] {
                new UnitValueForceFactor(Math.Abs(graphStatsPercentage.Max.Data), MaxTitle),
                duration,
                new UnitValue(graphStatsPercentage.Max.Data, 2, ForceFactorTitle)
            }.WhereNotNull().ToArray();
        }

        // The absolute half reports the max in newton-meters, the unit used by dataAbsoluteList.
        if (graphStatsAbsolute is not null)
        {
            values.Absolute = new IUnitValue[]
            {
                new UnitValueTorque((graphStatsAbsolute.Max.Data * 1.0).NewtonMeters(), MaxTitle)
            };
        }

        return new[] { values };
    }

    /// <summary>
    /// Tries to get graph params.
    /// </summary>
    /// <param name="forcePlateView">The force plate view.</param>
    /// <param name="sport">The sport.</param>
    /// <param name="activity">The activity.</param>
    /// <param name="preferredChartType">The preferred chart type.</param>
    /// <returns>
    /// Graph params if the person weight is known;
    /// otherwise, none.
    /// </returns>
    public static Optional<GraphParams[]> TryGetGraphParams(
        IForcePlateViewBase forcePlateView,
        SportEnum sport,
        ActivityEnum activity,
        Optional<UnitsNet.Mass> personWeight,
        Optional<ChartTypeEnum> preferredChartType = default)
    {
        // Missing weight yields no params for either series; the warning logs only the weight.
        if (!personWeight.HasValue)
        {
            Log.Analysis.Warn($"Missing analysis parameters. Person weight: [{personWeight}].");
            return Optional<GraphParams[]>.None;
        }

        // My is never mirrored for left-handed takes, unlike the X entry.
        const int factor = 1;

        // My over body mass: 60 N·m at 80 kg gives 0.75.
        var dataPercentageList = forcePlateView.Data.Select(
            f => new TimeSample<double>(f.Time, factor * (f.My.NewtonMeters / personWeight.Value.Kilograms))).ToList();

        // Raw My in newton-meters from the same samples, enumerating Data again.
        var dataAbsoluteList = forcePlateView.Data.Select(
            f => new TimeSample<double>(f.Time, factor * f.My.NewtonMeters)).ToList();

        // Create 'chart' graph params.
        GraphParamsChart paramsChart = new(
            title: TitleStatic,
            ChartStyleHelper.GetChartType(TypeStatic, preferredChartType),
            ChartStyleHelper.GetChartColor(TypeStatic),
            dataBoxType: TypeStatic);

        // Uses the static force-factor formatter set by the last constructor run.
        GraphParamsPercentage paramsPercentage = new(
            dataPercentageList,
            0d,
            null,
            valueFormatter: _valueFormatterForceFactor);

        GraphParamsAbsolute paramsAbsolute = new(
            dataAbsoluteList,
            valueFormatter: _valueFormatterAbsolute);

        // Returns a one-element array with chart style, normalised series and absolute series.
        return new[]
        {
            new GraphParams(
                paramsChart,
                paramsPercentage,
                paramsAbsolute,
                activity)
        };
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public override void Dispose()
    {
        // A second Dispose call returns at once.
        if (_isDisposed)
        {
            return;
        }

        // The finally block ensures the base is disposed and the flag set even if the local group
        // throws.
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
