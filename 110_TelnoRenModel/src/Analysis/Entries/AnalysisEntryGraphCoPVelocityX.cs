/*
 * Builds an analysis entry that graphs the sideways (X) velocity of the center of pressure and
 * reports its peak within a golf swing. The center-of-pressure distribution stream is combined
 * with the take's activity, throttled onto the default scheduler and turned into graph parameters.
 * A second pipeline joins those results with the bookmarks and recomputes the peak speed and its
 * timing. The busy flags of both stages are merged into `IsBusy`. `Dispose` releases the graph
 * list and the disposable group before the base class.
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

public sealed class AnalysisEntryGraphCoPVelocityX : AnalysisEntryGraphBase, IAnalysisEntryGraphCoPVelocityX
{
	public const DataBoxType TypeStatic = DataBoxType.COP_VelocityX;

	const string TitleStatic = "Center of Pressure - Velocity";
	const string ShortTitleStatic = "Velocity";
	const DataBoxGroup GroupStatic = DataBoxGroup.Pressure;

	const string MaxVelocityTimingTitle = "Max V. Timing";
	const string MaxVelocityTitle = "Max Velocity";
	const string OrientationTitleStatic = "";

	bool _isDisposed;
	readonly SourceList<IAnalysisEntryGraphEntry> _graphs = new();
	readonly DisposableGroup _cd = new ();
	readonly IObservable<bool> _isBusyObs;
	/// <summary>
	/// This field is static but assigned in every constructor, so the static `TryGetGraphParams`
	/// uses the speed format of whichever instance was constructed last.
	/// </summary>
	static IUnitValueFormatConfig _valueFormatterPercentage;

	public AnalysisEntryGraphCoPVelocityX(ITakeDataView takeDataView, IBookmarksModel bookmarksModel,
		ICenterOfPressureAnalysis centerOfPressure, ISchedulers schedulers, IObservable<TimeLineState> state,
		IObservable<TimeSpan> duration, FormatConfigFactory formatConfigFactory)
	{
		ArgumentNullException.ThrowIfNull(bookmarksModel);
		ArgumentNullException.ThrowIfNull(centerOfPressure);
		ArgumentNullException.ThrowIfNull(schedulers);
		_valueFormatterPercentage = formatConfigFactory.Speed.GetSpeedUnitFormat();
		State = state ?? throw new ArgumentNullException(nameof(state));
		Duration = duration ?? throw new ArgumentNullException(nameof(duration));
		ActiveLayout = takeDataView.DeviceLayout;
		SensorPlateVersion = takeDataView.SensorPlateVersion;

		// `Replay(1).RefCount()` lets both pipelines share one upstream subscription. It also
		// hands the latest value to a subscriber that joins late.
		var copVelocityXOpt = centerOfPressure.CenterOfPressure
			.SelectOpt(v => v.DistributionAnalysis)
			.Replay(1).RefCount();
		// `DistinctUntilChanged` compares the anonymous pair by value, so an unchanged analysis
		// and activity pair does not rebuild the graph. Once `Catch` fires, the sequence ends with
		// that single `None`.
		var graphsOpt = copVelocityXOpt
			.CombineLatest(takeDataView.Activity, (copAnalysisInfo, activity) => new
				{copAnalysisInfo, activity})
			.ObserveLatestOn(CombineDataThrottle, schedulers.Default)
			.DistinctUntilChanged()
			.SelectWithBusyState(x => TryGetGraphParams(x.copAnalysisInfo, x.activity), out var graphParamsBusy)
			.Catch((Exception e) =>
			{
				Log.Analysis.Error(e, "Failed to create graph params");
				WarningsStackSource.Add(new DefaultWarningsEntry());
				// null if no data since the algorithms are supposed to be robust
				return Observable.Return(Optional<GraphParams[]>.None);
			}).Replay(1).RefCount();
		// This is false both when the analysis is `None` and after the error path above.
		HasData = graphsOpt
			.Select(v => v.HasValue);
		// `ValueOrDefault` turns a missing analysis into null, which makes `TryCreateValues`
		// return its placeholder values.
		var valuesOpt = graphsOpt
			.SelectOpt(x => GraphStats.Create(x.FirstOrDefault()?.Percentage.RawValues))
			.CombineLatest(bookmarksModel.Bookmarks, copVelocityXOpt,
				(stats, bookmarks, copVelocityX) => new {graphStats = stats, bookmarks, copVelocityXOpt = copVelocityX})
			.ObserveLatestOn(CombineDataThrottle, schedulers.Default)
			.SelectWithBusyState(
				x => TryCreateValues(x.bookmarks, x.copVelocityXOpt.ValueOrDefault()),
				out var valuesPercentageBusy);
		// Busy while either the graph-parameter stage or the values stage is still computing.
		_isBusyObs = graphParamsBusy.CombineLatest(valuesPercentageBusy, (a, b) => a || b);

		_graphs.Add(new AnalysisEntryGraphEntry(TitleStatic, graphsOpt, bookmarksModel.Bookmarks, valuesOpt, false));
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
	/// This always returns `Some`: real values when a sample exists in the swing interval,
	/// otherwise placeholders. For example, with start at 1.0 s, impact at 2.0 s and samples of X =
	/// -0.8 m/s at 1.2 s and X = 0.5 m/s at 1.5 s, the method picks -0.8 m/s (the sign is kept) and
	/// a timing of 0.2 s. Both values are marked not ready while the bookmarks are still the
	/// defaults.
	/// </summary>
	public static Optional<GraphValues[]> TryCreateValues(BookmarkList bookmarks, IReadOnlyList<AnalyzeInfo2D> copVelocityX)
	{
		var trimmingInterval = GetTrimmingInterval(bookmarks);
		if (copVelocityX != null && trimmingInterval != null)
		{
			// Both bounds are inclusive. Ranking uses the absolute X speed. Because
			// `OrderByDescending` is stable, the earliest sample wins a tie.
			var max = copVelocityX
				.Where(v => v != null)
				.Where(v => v.Time >= trimmingInterval.Min && v.Time <= trimmingInterval.Max)
				.Where(v => v.SpeedVector.HasValue)
				.OrderByDescending(v => Math.Abs(v.SpeedVector.Value.X.Value)).FirstOrDefault();
			if (max != null)
			{
				if (max.SpeedVector.HasValue)
				{
					return new[]
					{
						new GraphValues(DataBoxType.COP_VelocityX,
							new IUnitValue[]
							{
								new UnitValueSpeed(max.SpeedVector.Value.X, MaxVelocityTitle, isReady: !bookmarks.IsDefault),
								new UnitValueDuration(max.Time - trimmingInterval.Min, MaxVelocityTimingTitle, isReady: !bookmarks.IsDefault)
							})
					};
				}
			}
		}

		// Reached when there is no analysis list, a bookmark is missing, or no sample with a speed
		// vector falls inside the interval.
		return Optional.Some(new[]
		{
			new GraphValues(DataBoxType.COP_VelocityX,
				new IUnitValue[]
				{
					new UnitValueSpeed(null, MaxVelocityTitle),
					new UnitValueDuration(null, MaxVelocityTimingTitle, false)
				})
		});
	}

	/// <summary>
	/// Returns null if either the impact or the start-of-take-away bookmark is missing. If start
	/// lies after impact, no sample can pass the filter, so callers fall back to placeholders.
	/// </summary>
	static MinMaxValue<TimeSpan> GetTrimmingInterval(BookmarkList bookmarks)
	{
		if (!bookmarks.TryGet(GolfSwing3PointsPreset.Impact, out var impact))
		{
			return null;
		}

		if (!bookmarks.TryGet(GolfSwing3PointsPreset.StartOfTakeAway, out var start))
		{
			return null;
		}

		return new MinMaxValue<TimeSpan>(start.Time, impact.Time);
	}

	/// <summary>
	/// `Convert` keeps `None` as `None`. Only samples with a speed vector are plotted, as X speed
	/// in meters per second against time, with the y-axis zero at 0. No absolute graph is produced.
	/// </summary>
	public static Optional<GraphParams[]> TryGetGraphParams(Optional<IReadOnlyList<AnalyzeInfo2D>> copAnalysisInfoOpt,
		Optional<ActivityEnum> activity,
		Optional<ChartTypeEnum> preferredChartType = default)
	{
		return copAnalysisInfoOpt.Convert(copAnalysisInfo =>
		{
			var timeSamples = copAnalysisInfo
				.Where(x => x?.SpeedVector != null)
				.Select(x => new TimeSample<double>(x.Time, x.SpeedVector.Value.X.MetersPerSecond)).ToList();

			var idealRange =
				DataIdealRangeHelper.GetIdealRange(TypeStatic, AxisEnum.X, activity.ValueOrDefault());

			var chartParams = new GraphParamsChart(title: TitleStatic,
				ChartStyleHelper.GetChartType(TypeStatic, preferredChartType), ChartStyleHelper.GetChartColor(TypeStatic),
				dataBoxType: TypeStatic);
			var percentageParams =
				new GraphParamsPercentage(timeSamples, yAxisZero: 0, idealRange, valueFormatter: _valueFormatterPercentage);

			return new[]
			{
				new GraphParams(chart: chartParams, percentage: percentageParams,
					absolute: null, activity: activity)
			};
		});
	}

	/// <summary>
	/// The flag check makes repeated calls harmless. The `finally` block ensures the base is
	/// disposed and the flag is set even if disposing the list or group throws.
	/// </summary>
	public override void Dispose()
	{
		if (_isDisposed)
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
}
