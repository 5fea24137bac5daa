/*
 * Data box view model showing a live table of key metrics and a busy flag, both taken from an
 * IAnalysisEntryInternalKeyMetricsTable. The constructor links the entry's IsBusy stream to the
 * IsBusy property. It also projects each item of the entry's Metrics change set into a
 * KeyMetricItemVM, bound into a read-only collection. Both subscriptions sit in one disposable
 * group that Dispose tears down.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils;
using DynamicData;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxInternalKeyMetricsTableVM : BaseDataBoxVM, IDataBoxInternalKeyMetricsTableVM
{
    private const string Title = "Key Metrics - Internal Only";

    #region Private Fields

    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();
    private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
    private readonly ReadOnlyObservableCollection<IKeyMetricItemVM> _metrics;

    /// <summary>
    /// Plain auto property with no change notification.
    /// </summary>
    public bool ShowDataBox { get; set; }

    #endregion

    public DataBoxInternalKeyMetricsTableVM(
        IFeatureFlagsModel featureFlagsModel,
        Ref<IAnalysisEntryInternalKeyMetricsTable> analysisEntry,
        IObservable<DataBoxLayout> layoutObs,
        MelraLin.Utils.Rx.ISchedulers schedulers,
        ISettingsModel settingsModel) :
        base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        // ToProperty makes IsBusy return the stream's latest value and raise change notifications
        // when that value changes.
        _isBusyProp = analysisEntry.Value.IsBusy
                                      .ToProperty(this, vm => vm.IsBusy)
                                      .AddTo(_cds);

        // Transform creates each item view model using settingsModel.General.Units as read at that
        // moment. Bind keeps _metrics in step with adds and removals, and Subscribe starts the
        // pipeline.
        analysisEntry.Value
                     .Metrics.Connect()
                     .Transform(IKeyMetricItemVM (v) => new KeyMetricItemVM(v, settingsModel.General.Units))
                     .Bind(out _metrics)
                     .Subscribe()
                     .AddTo(_cds);

        IsReady = false;
    }

    public override bool HasHelp => true;

    public bool IsBusy => _isBusyProp.Value;

    public override string Name => Title;

    public ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics => _metrics;

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _isBusyProp.Dispose();
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
