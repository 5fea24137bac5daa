/*
 * Presents an entry's key metrics as a bound read-only collection of item view models, with a busy
 * flag and a localized title. The entry's metric change set is turned into view models built with
 * the general unit settings and bound into _metrics. The entry's busy stream becomes the IsBusy
 * property. Both subscriptions go into one disposable group. The title is set at construction and
 * on each culture change, and Dispose unhooks the culture handler before releasing the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using DynamicData;
using ReactiveUI;
using TelnoRen.Model.Interfaces.FeatureFlags;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;
internal sealed class DataBoxInternalKeyMetricsTableVM
    : BaseDataBoxVM,
        IDataBoxInternalKeyMetricsTableVM
{
    public bool ShowDataBox { get; set; }

    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
    private readonly DisposableGroup _cds = new();

    public DataBoxInternalKeyMetricsTableVM(
        IFeatureFlagsModel featureFlagsModel,
        Ref<IAnalysisEntryInternalKeyMetricsTable> analysisEntry,
        IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers,
        ISettingsModel settingsModel)
        : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        // ToProperty raises IsBusy change notifications for each value the entry's busy stream
        // emits.
        _isBusyProp = analysisEntry.Value.IsBusy
            .ToProperty(this, vm => vm.IsBusy)
            .AddTo(_cds);

        // Connect streams the current metrics and every later change. Each added item becomes a
        // KeyMetricItemVM, and Bind keeps _metrics in step with the source. Subscribe starts the
        // pipeline; without it the bound collection never fills.
        analysisEntry.Value
            .Metrics
            .Connect()
            .Transform(v => (IKeyMetricItemVM) new KeyMetricItemVM(v, settingsModel.General.Units))
            .Bind(out _metrics)
            .Subscribe()
            .AddTo(_cds);

        IsReady = false;

        // The title is set before the handler is attached, so Name has a value before any culture
        // event arrives.
        UpdateLocalizedStrings();
        // Subscribed after the first title update. This handler is removed in Dispose.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object sender, CultureInfo cultureInfo)
    {
        UpdateLocalizedStrings();
    }


    public override bool HasHelp => true;

    private void UpdateLocalizedStrings()
    {
        _title = Loc.Service.GetString("DataBox.Title.KeyMetricsInternalOnly");
        // Name only returns _title, so its change notification must be raised here by hand.
        this.RaisePropertyChanged(nameof(Name));
    }

    /// <summary>
    /// Holds the latest busy value; it is false until the stream first emits.
    /// </summary>
    public bool IsBusy => _isBusyProp.Value;
    private string _title = string.Empty;

    public override string Name => _title;

    /// <summary>
    /// Filled through the out parameter of Bind in the constructor, which a readonly field allows.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IKeyMetricItemVM> _metrics;
    public ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics => _metrics;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Unhooked first, so no culture event raises Name while the subscriptions are being
            // released.
            Loc.Service.CultureChanged -= OnCultureChanged;
            _isBusyProp.Dispose();
            _cds.Dispose();
        }
        finally
        {
            // The base is disposed and the flag is set even if an earlier step throws; the flag
            // makes any later Dispose call return at once.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
