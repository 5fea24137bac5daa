/*
 * Builds the pressure-pad entry that estimates vertical force from pad pressure and charts it as a
 * multiple of body weight. Each distinct activity, after a throttled latest-value step on the
 * default scheduler, reruns TryGetGraphParams. Errors from that step are logged, added as a
 * warning and replaced by None. One replayed, ref-counted result stream feeds both HasData and the
 * single graph entry. Body weight is not supplied; it is estimated from the first 900 ms of the
 * computed force, so the series is relative to that early average.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Analysis.Pressure;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using UnitsNet;
using MelraLin.TimeLine;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryGraphVerticalForceByPressure : AnalysisEntryGraphBase, IAnalysisEntryGraphVerticalForceByPressure
{
    public const DataBoxType TypeStatic = DataBoxType.VerticalForceByPressure;
    private const string TitleStatic = "Vertical Force by Pressure";

    private const string ShortTitleStatic = "Vertical Force by Pressure";
    private const DataBoxGroup GroupStatic = DataBoxGroup.Pressure;
    private const string OrientationTitleStatic = "";
    private bool _isDisposed;

    private readonly DisposableGroup _cd = [];

    private readonly IObservable<bool> _isBusyObs;
    private readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();

    /// <summary>
    /// Static and reassigned by each constructor, so the latest instance's percentage formatter
    /// applies to every instance.
    /// </summary>
    private static IUnitValueFormatConfig _valueFormatterPercentage;

    public AnalysisEntryGraphVerticalForceByPressure( ITakeDataView takeDataView, IObservable<ActivityEnum> activityObs, IBookmarksModel bookmarksModel, ISchedulers schedulers,
        IObservable<TimeLineState> state, IObservable<TimeSpan> duration, FormatConfigFactory formatConfigFactory )
    {
        ArgumentNullException.ThrowIfNull( takeDataView, nameof( takeDataView ) );
        ArgumentNullException.ThrowIfNull( activityObs, nameof( activityObs ) );
        ArgumentNullException.ThrowIfNull( bookmarksModel, nameof( bookmarksModel ) );
        ArgumentNullException.ThrowIfNull( schedulers, nameof( schedulers ) );
        this.State = state ?? throw new ArgumentNullException( nameof( state ) );
        Duration = duration ?? throw new ArgumentNullException( nameof( duration ) );

        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;
        _valueFormatterPercentage = formatConfigFactory.Percentage.GetPercentageFormatConfig();

        // DistinctUntilChanged reruns the work only when the activity really changes.
        // SelectWithBusyState also yields the busy stream stored in _isBusyObs, which IsBusy
        // exposes.
        var graphParamsObs = activityObs.ObserveLatestOn( AnalysisEntryBase.CombineDataThrottle, schedulers.Default ).DistinctUntilChanged()
                                 .SelectWithBusyState( x => TryGetGraphParams( takeDataView.PressurePad, x ), out _isBusyObs ).Catch<Optional<GraphParams[]>, Exception>( e =>
                                 {
                                     Log.Analysis.Error( e, "Failed to create graph params" );
                                     WarningsStackSource.Add( new DefaultWarningsEntry() );
                                     return Observable.Return( Optional<GraphParams[]>.None );
                                 } ).Replay( 1 ).RefCount();

        HasData = graphParamsObs.Select( v => v.HasValue );

        _graphs.Add( new AnalysisEntryGraphEntry( "Vertical Force by Pressure", graphParamsObs, bookmarksModel.Bookmarks ) );
    }

    public override IObservable<string> Title { get; } = Observable.Return( TitleStatic );

    public override IObservable<string> ShortTitle { get; } = Observable.Return( ShortTitleStatic );

    public override IObservable<string> OrientationTitle { get; } = Observable.Return( OrientationTitleStatic );

    public override IObservable<string> Group { get; } = Observable.Return( GroupStatic.GetStringValue() );

    public override bool IsDisposed => _isDisposed;

    public override DataBoxType Type { get; } = TypeStatic;

    public override IObservable<bool> HasData { get; }

    public override MotionCatalyst.Settings.Program.DeviceLayoutSetting ActiveLayout { get; }

    public override ISensorPlateVersion SensorPlateVersion { get; }

    public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;
    public override IObservable<bool> IsBusy => _isBusyObs;

    public override IObservable<TimeLineState> State { get; }
    public override IObservable<TimeSpan> Duration { get; }

    /// <summary>
    /// Averages every sample at or before 900 ms. For example, 690, 700 and 710 N in that window
    /// give 700 N. With no sample in the window, LINQ Average throws InvalidOperationException.
    /// </summary>
    private static Force GetPersonWeight( IEnumerable<TimeSample<Force>> forces )
    {
        var timeLimit = TimeSpan.FromMilliseconds( 900 );
        return Force.FromNewtons( forces.Where( x => x.Time <= timeLimit ).Average( x => x.Data.Newtons ) );
    }

    private Optional<GraphParams[]> TryGetGraphParams( IPressurePadView dataViewPressurePad, Optional<ActivityEnum> activity )
    {
        var samples = dataViewPressurePad?.FilteredSamples;
        // Missing samples, or a missing pad view, give no graph rather than an error. A missing
        // pad layout, by contrast, is thrown.
        if( samples == null ) return (GraphParams[])null;
        var pressurePadLayout = ActiveLayout?.PressurePadLayout;
        if( pressurePadLayout == null )
            throw new InvalidOperationException( "pressurePadLayout is null for this analysis." );
        if( !CanForceBeCalculated( samples ) ) return (GraphParams[])null;

        var dataPercentage = GetPercentageValues( pressurePadLayout, samples );

        var range = DataIdealRangeHelper.GetIdealRange( TypeStatic, AxisEnum.Z, activity.ValueOrDefault() );
        var chParams = new GraphParamsChart( TitleStatic, ChartStyleHelper.GetChartType( TypeStatic ),
            ChartStyleHelper.GetChartColor( TypeStatic ), TypeStatic );
        var gpbParams = new GraphParamsPercentage( dataPercentage, 1, range, _valueFormatterPercentage );

        // No absolute parameters are passed, so only the percentage series is supplied.
        var graphParams = new GraphParams( chParams, gpbParams, null, activity );
        return new[] { graphParams };
    }

    /// <summary>
    /// Decides from the first sample alone. It returns false for an empty list, a null Unit, or a
    /// Scale of zero or below.
    /// </summary>
    public static bool CanForceBeCalculated( IReadOnlyList<PressureSample> samples )
    {
        if( samples.Count <= 0 )
            return false;
        var sample = samples[0];
        if( sample.Unit == null )
            return false;
        return sample.Scale > 0;
    }

    private List<TimeSample<double>> GetPercentageValues( IPressurePadLayout pressurePadLayout, IReadOnlyList<PressureSample> samples )
    {
        var forceByPressure = VerticalForceByPressureHelper.GetVerticalForceByPressure( pressurePadLayout, samples );

        var personWeight = GetPersonWeight( forceByPressure );

        List<TimeSample<double>> dataPercentage;
        // A weight under 0.01 kgf would make the ratio meaningless, so every sample is set to 1.
        // Otherwise each force is divided by the weight; for example, 1050 N over 700 N gives 1.5.
        if( Math.Abs( personWeight.KilogramsForce ) < 0.01 )
        {
            dataPercentage = forceByPressure.Select( f => new TimeSample<double>( f.Time, 1 ) ).ToList();
        }
        else
        {
            dataPercentage = forceByPressure.Select( f => new TimeSample<double>( f.Time, f.Data / personWeight ) ).ToList();
        }

        return dataPercentage;
    }

    #region IDisposable Members

    /// <summary>
    /// Disposes the graph list, then the local group. The finally block disposes the base and sets
    /// the flag even if either throws, and a repeat call returns immediately.
    /// </summary>
    public override void Dispose()
    {
        if( _isDisposed )
            return;
        try
        {
            _graphs.Dispose();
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
