/*
 * Turns the centre-of-pressure view into one left/right distribution graph entry. Each sample's
 * left/right share, as a decimal fraction, is plotted against time around a 0.5 reference line
 * with the ideal range for the activity. The constructor builds a shared pipeline from the view
 * and the activity to graph parameters and derives the maximum and minimum of the first graph from
 * it. It merges both busy flags into IsBusy and registers a no-person-on-plate warning. The static
 * methods do the per-value work and read the static formatter that the constructor sets.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using MelraLin.DomainModel.Core;
using MelraLin.TimeLine;
using UnitsNet.Units;
using TelnoRen.Model.Analysis.Entries.Forces;

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Centre of pressure distribution left/right over time (fraction of the load, 0.5 = balanced), built like
/// AnalysisEntryGraphCoPVelocityX; the playback graph builders call its static methods.
/// </summary>
public sealed class AnalysisEntryGraphCoPX : AnalysisEntryGraphBase, IAnalysisEntryGraphCoPX
{
	public const DataBoxType TypeStatic = DataBoxType.COPX;

	const string TitleStatic = "Center of Pressure - Left/Right";
	const string ShortTitleStatic = "Left/Right";
	const DataBoxGroup GroupStatic = DataBoxGroup.Pressure;
	const string MaxTitle = "Max";
	const string MinTitle = "Min";
	const string OrientationTitleStatic = "";

	bool _isDisposed;
	readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();
	readonly DisposableGroup _cd = new ();
	readonly IObservable<bool> _isBusyObs;
	/// <summary>
	/// Static, so every constructor call overwrites it for all instances and for the static
	/// methods; it is null until the first instance is built.
	/// </summary>
	static IUnitValueFormatConfig _valueFormatterPercentage;

	public AnalysisEntryGraphCoPX(ITakeDataView takeDataView, IBookmarksModel bookmarksModel,
		ICenterOfPressureAnalysis centerOfPressure, ISchedulers schedulers, IObservable<TimeLineState> state,
		IObservable<TimeSpan> duration, FormatConfigFactory formatConfigFactory)
	{
		ArgumentNullException.ThrowIfNull(bookmarksModel);
		ArgumentNullException.ThrowIfNull(centerOfPressure);
		ArgumentNullException.ThrowIfNull(schedulers);
		_valueFormatterPercentage = formatConfigFactory.Percentage.GetPercentageFormatConfig();
		State = state ?? throw new ArgumentNullException(nameof(state));
		Duration = duration ?? throw new ArgumentNullException(nameof(duration));
		ActiveLayout = takeDataView.DeviceLayout;
		SensorPlateVersion = takeDataView.SensorPlateVersion;

		// Same pipeline as the velocity entry: graph parameters off the UI thread, then the stats
		// of the first graph's percentage samples.
		var graphsOpt = centerOfPressure.CenterOfPressure
			.CombineLatest(takeDataView.Activity, (copView, activity) => new {copView, activity})
			.ObserveLatestOn(CombineDataThrottle, schedulers.Default)
			.DistinctUntilChanged()
			.SelectWithBusyState(x => TryGetGraphParams(x.copView, x.activity), out var graphParamsBusy)
			.Catch((Exception e) =>
			{
				// Catch replaces the rest of the sequence with this single None, so after an
				// exception the entry keeps showing no data for later views.
				Log.Analysis.Error(e, "Failed to create graph params");
				WarningsStackSource.Add(new DefaultWarningsEntry());
				return Observable.Return(Optional<GraphParams[]>.None);
			}).Replay(1).RefCount();
		// False only for None: a missing view, a null distribution, no left/right sample, or a
		// caught exception.
		HasData = graphsOpt.Select(v => v.HasValue);
		// This pipeline is not replayed, so each subscriber runs its own stats computation. None
		// parameters give null stats, which TryCreateValues still turns into a Max and a Min
		// without data.
		var valuesOpt = graphsOpt
			.Select(x => x.HasValue ? GraphStats.Create(x.Value.FirstOrDefault()?.Percentage.RawValues) : null)
			.ObserveLatestOn(CombineDataThrottle, schedulers.Default)
			.SelectWithBusyState(TryCreateValues, out var valuesPercentageBusy);
		// True while either step is computing; nothing is emitted until both busy streams have a
		// value.
		_isBusyObs = graphParamsBusy.CombineLatest(valuesPercentageBusy, (a, b) => a || b);

		_graphs.Add(new AnalysisEntryGraphEntry(TitleStatic, graphsOpt, bookmarksModel.Bookmarks, valuesOpt, false));
		// Added once per entry, next to any default warning that a failed computation adds in the
		// Catch above.
		WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressure));
	}

	public override IObservable<string> Title => Observable.Return(TitleStatic);
	public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);
	public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);
	public override IObservable<string> Group => Observable.Return(StringEnum.GetStringValue(GroupStatic));
	public override bool IsDisposed => _isDisposed;
	public override DataBoxType Type => TypeStatic;
	public override IObservable<bool> HasData { get; }
	public override DeviceLayoutSetting ActiveLayout { get; }
	public override ISensorPlateVersion SensorPlateVersion { get; }
	public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;
	public override IObservable<bool> IsBusy => _isBusyObs;
	public override IObservable<TimeLineState> State { get; }
	public override IObservable<TimeSpan> Duration { get; }

	/// <summary>
	/// Highest and lowest share of the distribution; titled empty values without stats.
	/// </summary>
	public static Optional<GraphValues[]> TryCreateValues(GraphStats graphStatsPercentage)
	{
		// Always returns a value, so the metrics never become None. With null stats both
		// percentages are built from null data, Max first, then Min.
		return new[]
		{
			new GraphValues(TypeStatic,
				new IUnitValue[]
				{
					new UnitValuePercentage(graphStatsPercentage?.Max.Data, MaxTitle),
					new UnitValuePercentage(graphStatsPercentage?.Min.Data, MinTitle)
				})
		};
	}

	/// <summary>
	/// None without a centre of pressure view or without any left/right sample.
	/// </summary>
	public static Optional<GraphParams[]> TryGetGraphParams(Optional<ICenterOfPressureView> copViewOpt,
		Optional<ActivityEnum> activity,
		Optional<ChartTypeEnum> preferredChartType = default)
	{
		// A missing view and a view without a distribution are treated alike.
		if (!copViewOpt.HasValue || copViewOpt.Value?.Distribution == null)
			return Optional<GraphParams[]>.None;

		// Samples without a left/right share are skipped rather than plotted as zero. A sample at
		// 0.62 is plotted 0.12 above the 0.5 reference line.
		var timeSamples = copViewOpt.Value.Distribution.Values
			.Where(s => s.LeftRightDistribution.HasValue)
			.Select(s => new TimeSample<double>(s.Time, s.LeftRightDistribution.Value.DecimalFractions))
			.ToList();
		// When no sample has a share, None is returned, so HasData turns false instead of an empty
		// graph being drawn.
		if (timeSamples.Count == 0)
			return Optional<GraphParams[]>.None;

		// A missing activity falls back to the enum's default value for the ideal range, while the
		// graph parameters keep the activity as it came.
		var idealRange = DataIdealRangeHelper.GetIdealRange(TypeStatic, AxisEnum.X, activity.ValueOrDefault());
		var chartParams = new GraphParamsChart(TitleStatic,
			ChartStyleHelper.GetChartType(TypeStatic, preferredChartType), ChartStyleHelper.GetChartColor(TypeStatic), TypeStatic);
		// 0.5 (an even split) is the reference line.
		var percentageParams = new GraphParamsPercentage(timeSamples, 0.5, idealRange, _valueFormatterPercentage);

		return new[] { new GraphParams(chartParams, percentageParams, null, activity) };
	}

	public override void Dispose()
	{
		if (_isDisposed)
			return;
		// _graphs and then _cd are disposed; base.Dispose and the flag run in finally, so the base
		// is disposed even if one of them throws. A second call returns at once.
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
}
