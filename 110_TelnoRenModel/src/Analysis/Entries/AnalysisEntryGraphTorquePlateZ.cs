/*
 * Builds the vertical (Z) plate torque analysis entry. The base class receives the force streams
 * and two static callbacks: TryGetGraphParams turns plate samples into chart series, and
 * TryCreateValues turns the computed stats into summary values. The percentage series is torque
 * divided by body mass, and the absolute series is raw torque in newton-metres. Both are
 * sign-flipped for left-handed players. The formatters the callbacks read are static fields set in
 * the constructor, so the most recently built instance decides the formatting.
 */
using System.Reactive.Disposables;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Utilities;
using UnitsNet;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.UnitValue;
using UnitsNet.NumberExtensions.NumberToTorque;
using MelraLin.TimeLine;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryGraphTorquePlateZ : AnalysisEntryGraphForceBase, IAnalysisEntryGraphTorquePlateZ
{
    public const DataBoxType TypeStatic = DataBoxType.TorquePlateZ;
    private const string TitleStatic = "Torque (Plate) - Vertical - Z axis";
    private const string ShortTitleStatic = "Z axis (Plate)";
    private const DataBoxGroup GroupStatic = DataBoxGroup.Calculations;
    private const string ForceFactorTitle = "Force Factor";
    private const string MaxTorqueTimingTitle = "Max Timing";
    private const string MaxTorqueTitle = "Max Torque";
    private const string OrientationTitleStatic = " - Vertical";
    private readonly DisposableGroup _cd;
    private bool _isDisposed;

    /// <summary>
    /// Static, so every instance shares it and the static TryGetGraphParams can read it. It stays
    /// null until the first instance is constructed.
    /// </summary>
    private static IUnitValueFormatConfig _valueFormatterForceFactor;
    private static IUnitValueFormatConfig _valueFormatterAbsolute;

    /// <summary>
    /// Same wiring as AnalysisEntryGraphTorquePlateX (the DI container builds it with the same
    /// arguments); the file had no constructor.
    /// </summary>
    public AnalysisEntryGraphTorquePlateZ(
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
        ArgumentNullException.ThrowIfNull(activityObs);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(schedulers);

        _cd = new DisposableGroup();
        State = state ?? throw new ArgumentNullException(nameof(state));
        Duration = duration ?? throw new ArgumentNullException(nameof(duration));

        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;

        // Static formatters, overwritten by each new instance (read by TryGetGraphParams).
        _valueFormatterForceFactor = formatConfigFactory.Torque.GetForceFactorFormatConfig(Math.Abs);
        _valueFormatterAbsolute = formatConfigFactory.Torque.GetTorqueFormatConfig();

        // Registers a warning driven by centerOfPressureAnalysis in the warnings stack the base
        // class exposes.
        WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
    }

    public override MotionCatalyst.Settings.Program.DeviceLayoutSetting ActiveLayout { get; }

    public override ISensorPlateVersion SensorPlateVersion { get; }

    public override System.IObservable<string> Title { get; } = System.Reactive.Linq.Observable.Return( TitleStatic );

    public override System.IObservable<string> ShortTitle { get; } = System.Reactive.Linq.Observable.Return( ShortTitleStatic );

    public override System.IObservable<string> OrientationTitle { get; } = System.Reactive.Linq.Observable.Return( OrientationTitleStatic );

    public override System.IObservable<string> Group { get; } = System.Reactive.Linq.Observable.Return( GroupStatic.GetStringValue() );

    public override bool IsDisposed => _isDisposed;

    public override DataBoxType Type { get; } = TypeStatic;

    public override System.IObservable<TimeLineState> State { get; }
    public override System.IObservable<TimeSpan> Duration { get; }

    /// <summary>
    /// Packs the percentage and absolute stats into one GraphValues. A null stats object leaves the
    /// matching property unset, so with both null the single returned entry carries no values.
    /// </summary>
    public static Optional<GraphValues[]> TryCreateValues( MelraLin.DomainModel.Core.SportEnum sport, ActivityEnum activity, GraphStats graphStatsPercentage, GraphStats graphStatsAbsolute,
        BookmarkList bookmarks, Optional<Mass> personWeightOpt )
    {
        var result = new GraphValues( TypeStatic );
        if( graphStatsPercentage != null )
        {
            UnitValueDuration maxTorqueTiming = null;
            // Timing is reported only when an Impact bookmark exists, as the time of the maximum
            // minus the impact time. For example, a peak at 1.20 s and impact at 1.35 s give -0.15
            // s, meaning the peak came first. The last argument is true when the bookmarks are not
            // the default set.
            if( bookmarks.TryGet( GolfSwing3PointsPreset.Impact, out var impact ) )
            {
                maxTorqueTiming = new UnitValueDuration( graphStatsPercentage.Max.Time - impact.Time, MaxTorqueTimingTitle, !bookmarks.IsDefault );
            }
            // The order is fixed: absolute peak force factor, optional timing, then the signed
            // peak. WhereNotNull drops the timing slot when no impact exists, leaving two values.
            result.Percentage = new IUnitValue[]
                            {
                                            new UnitValueForceFactor( Math.Abs(graphStatsPercentage.Max.Data), MaxTorqueTitle ),
                                            maxTorqueTiming,
                                            new UnitValue( graphStatsPercentage.Max.Data, 2, ForceFactorTitle )
                            }.WhereNotNull().ToArray();
        }
        if( graphStatsAbsolute != null )
        {
            // Holds only the peak, converted from a raw double to a UnitsNet Torque in
            // newton-metres.
            result.Absolute = new IUnitValue[]
                              {
                                            new UnitValueTorque( graphStatsAbsolute.Max.Data.NewtonMeters(), MaxTorqueTitle )
                              };
        }
        return new[] { result };
    }

    /// <summary>
    /// Without a body weight no percentage can be formed, so it logs a warning and returns None
    /// instead of a partial result.
    /// </summary>
    public static Optional<GraphParams[]> TryGetGraphParams( IForcePlateViewBase forcePlateView, MelraLin.DomainModel.Core.SportEnum sport,
        ActivityEnum activity, Optional<Mass> personWeight, Optional<ChartTypeEnum> preferredChartType = default )
    {
        if( !personWeight.HasValue )
        {
            Log.Analysis.Warn( $"Missing analysis parameters. Person weight: [{personWeight}]." );
            return Optional<GraphParams[]>.None;
        }
        // Mirrors Mz for left-handed players so both handednesses peak in the same direction.
        var factor = forcePlateView.IsLeftHanded ? -1 : 1;

        // Gives torque per kilogram of body mass. For example, Mz of 35 N·m for a 70 kg person
        // gives 0.5, or -0.5 when left-handed.
        var dataPercentage = forcePlateView.Data.Select( f => new TimeSample<double>( f.Time, (factor * f.Mz).NewtonMeters / personWeight.Value.Kilograms ) ).ToList();
        var dataAbsolute = forcePlateView.Data.Select( f => new TimeSample<double>( f.Time, (factor * f.Mz).NewtonMeters ) ).ToList();

        var range = DataIdealRangeHelper.GetIdealRange( TypeStatic, AxisEnum.Z, activity, forcePlateView );
        var chParams = new GraphParamsChart( TitleStatic, ChartStyleHelper.GetChartType( TypeStatic, preferredChartType ), ChartStyleHelper.GetChartColor( TypeStatic ), TypeStatic );
        // Reads the static formatters, so a constructor must have run before this callback is
        // used.
        var gpbParams = new GraphParamsPercentage( dataPercentage, 0, range, _valueFormatterForceFactor );
        var gpaParams = new GraphParamsAbsolute( dataAbsolute, _valueFormatterAbsolute );

        var graphParams = new GraphParams( chParams, gpbParams, gpaParams, activity );

        return new[] { graphParams };
    }

    #region IDisposable Members

    /// <summary>
    /// A repeat call returns at once. The finally block disposes the base and sets the flag even if
    /// disposing the local group throws.
    /// </summary>
    public override void Dispose()
    {
        if( _isDisposed ) return;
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
    #endregion
}
