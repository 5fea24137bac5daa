/*
 * Builds the user key-metrics data box for one take. It holds a live list of the metrics model's
 * metrics, keeping only those whose definition is enabled and whose state is past initialisation,
 * along with the take's id, user weight and activity. Whether the box is enabled comes from the
 * key-metrics feature flag combined with per-activity flags for golf and baseball. The metrics
 * subscription starts in the constructor and lasts until Dispose.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.FeatureFlags;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using System.Reactive.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryKeyMetrics : AnalysisEntryBase, IAnalysisEntryKeyMetrics
{
    public const DataBoxType TypeStatic = DataBoxType.KeyMetrics;

    private const string TitleStatic = "Key Metrics";
    private const string ShortTitleStatic = "Key Metrics";
    private const DataBoxGroup GroupStatic = DataBoxGroup.User;
    private const string OrientationTitleStatic = "";

    private readonly IFeatureFlagsModel _featureFlagsModel;
    private bool _isDisposed;

    public AnalysisEntryKeyMetrics(IFeatureFlagsModel featureFlagsModel, IMetricsModel metricsModel,
        ITakeDataView takeDataView)
    {
        _featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));

        ArgumentNullException.ThrowIfNull(metricsModel);

        Activity = takeDataView.Activity;

        // Both filters run on each change the cache emits, so an updated metric is kept or dropped
        // according to its new values.
        Metrics = metricsModel.MetricsCombined.Connect()
            .Filter(v => v.Definition.IsDisabled == false)
            .Filter(v => v.State != MetricState.NotInitialized)
            .RemoveKey()
            .AsObservableList();

        IsBusy = metricsModel.IsBusy;

        TakeId = takeDataView.TakeId;
        UserWeight = takeDataView.UserWeight;
        // Empty completes at once without a value, so subscribers never receive a result code from
        // this entry.
        AnalysisResultCode = Observable.Empty<string>();
    }

    public int TakeId { get; }
    public IObservable<Mass?> UserWeight { get; }

    public IObservable<bool> IsBusy { get; }

    /// <summary>
    /// Follows only the feature flag, not the metric count, so it can be true while the list is
    /// empty.
    /// </summary>
    public override IObservable<bool> HasData => _featureFlagsModel.KeyMetrics.DataBoxKeyMetrics;

    /// <summary>
    /// CombineLatest emits only after both sources have produced a value. For example, with the
    /// flag true, activity Golf and the golf flag false, disabled is true, so the box is disabled.
    /// </summary>
    public override IObservable<bool> IsEnabled =>
        _featureFlagsModel.KeyMetrics.DataBoxKeyMetrics.CombineLatest(
            IsDisabledForActivity,
            static (databox, disabled) => databox && disabled == false
        );

    /// <summary>
    /// Because this is a property, each read builds a new pipeline. Activities other than golf and
    /// baseball are never disabled here.
    /// </summary>
    IObservable<bool> IsDisabledForActivity => Activity.CombineLatest(
            _featureFlagsModel.KeyMetrics.KeyMetricsGolf,
            _featureFlagsModel.KeyMetrics.KeyMetricsBaseball,
            static (activity, golfEnabled, baseballEnabled) => (activity, golfEnabled, baseballEnabled)
        ).Select(v =>
        {
            var (activity, golfEnabled, baseballEnabled) = v;
            return activity switch
            {
                ActivityEnum.Golf => !golfEnabled,
                ActivityEnum.Baseball => !baseballEnabled,
                _ => false
            };
        }
    );

    public IObservable<string> AnalysisResultCode { get; }

    public override IObservable<string> Title => Observable.Return(TitleStatic);

    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

    public override DataBoxType Type => TypeStatic;

    public override bool IsDisposed => _isDisposed;

    public IObservable<ActivityEnum> Activity { get; }
    public IObservableList<IBaseStatistic> Metrics { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Metrics.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Orders types so that those implementing IEnumerable sort after those that do not. A null on
    /// either side, or two types on the same side, compare as equal.
    /// </summary>
    private sealed class MetricsComparer : IComparer<Type>
    {
        public int Compare(Type? first, Type? second)
        {
            if (first is null || second is null)
            {
                return 0;
            }

            if (typeof(IEnumerable).IsAssignableFrom(first) && typeof(IEnumerable).IsAssignableFrom(second) is false)
            {
                return 1;
            }

            if (typeof(IEnumerable).IsAssignableFrom(first) is false && typeof(IEnumerable).IsAssignableFrom(second))
            {
                return -1;
            }

            return 0;
        }
    }
}
