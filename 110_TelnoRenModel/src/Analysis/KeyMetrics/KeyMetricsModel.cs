/*
 * Merges the key-metric caches of the given analysis sources into one read-only cache keyed by
 * result type, and derives one busy signal from their busy flags. The sources' change streams are
 * joined with DynamicData's Or, so a key stays in the merged cache while at least one source holds
 * it. Disposing releases the merged cache.
 */
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Analysis.KeyMetrics;

public sealed class KeyMetricsModel : IKeyMetricsModel
{
	private readonly IObservableCache<IBaseStatistic, AnalysisResultTypeEnum>? _keyMetricsCombined;
	private readonly DisposableGroup _cds = new();

	public KeyMetricsModel(
		params IKeyMetricAnalysisSource[] keyMetricAnalysisSources)
	{
		var providers = keyMetricAnalysisSources
			.Select(v => v.KeyMetrics.Connect())
			.ToArray();

		_keyMetricsCombined =
			providers
				.Or()
				.AsObservableCache();

		// Reports busy while any source is busy, and emits nothing until each source has
		// produced a value.
		IsBusy = keyMetricAnalysisSources
			.Select(v => v.IsBusy)
			.CombineLatest(values => values.Any(value => value));
	}

	public IObservableCache<IBaseStatistic, AnalysisResultTypeEnum>? KeyMetricsCombined
		=> _keyMetricsCombined;

	public IObservable<bool> IsBusy { get; }

	public void Dispose()
	{
		_keyMetricsCombined.Dispose();
		_cds.Dispose();
	}
}
