/*
 * Exposes the metrics model's combined metrics as a live list for the internal key-metrics data
 * box, enabled by a feature flag and reporting data once that list is non-empty. The constructor
 * subscribes to the metrics cache at once, so the list follows additions and removals until
 * Dispose releases it. The titles, group and type are fixed values.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.FeatureFlags;

namespace TelnoRen.Model.Analysis.Entries;

public class
    AnalysisEntryInternalKeyMetricsTable : AnalysisEntryBase, IAnalysisEntryInternalKeyMetricsTable,
        IAnalysisEntry
{
    public const DataBoxType TypeStatic = DataBoxType.InternalKeyMetrics;

    private readonly IFeatureFlagsModel _featureFlagsModel;
    private const string TitleStatic = "Internal Key Metrics";
    private const string ShortTitleStatic = "Key Metrics";
    private const DataBoxGroup GroupStatic = DataBoxGroup.User;
    private const string OrientationTitleStatic = " - Internal";
    private bool _isDisposed;

    public AnalysisEntryInternalKeyMetricsTable(IFeatureFlagsModel featureFlagsModel, IMetricsModel metricsModel)
    {
        _featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));

        IsBusy = metricsModel.IsBusy;
        // Every metric in the keyed cache is taken without filtering. RemoveKey turns keyed
        // changes into list changes, and AsObservableList keeps a materialised list that holds
        // this subscription open.
        Metrics = metricsModel.MetricsCombined.Connect()
            .RemoveKey()
            .AsObservableList();
    }


    public IObservable<bool> IsBusy { get; }

    /// <summary>
    /// Maps each count change to whether any metric exists: a count of 3 yields true, and a drop to
    /// 0 yields false.
    /// </summary>
    public override IObservable<bool> HasData => Metrics.CountChanged.Select(m => m > 0);

    public override IObservable<bool> IsEnabled => _featureFlagsModel.KeyMetrics.DataBoxInternalKeyMetrics;

    public override IObservable<string> Title => Observable.Return(TitleStatic);

    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

    public override DataBoxType Type => TypeStatic;

    public override bool IsDisposed => _isDisposed;


    public IObservableList<IBaseStatistic> Metrics { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block runs the base disposal and sets the flag even if disposing the list
        // throws, and the flag makes a second call return early.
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
}
