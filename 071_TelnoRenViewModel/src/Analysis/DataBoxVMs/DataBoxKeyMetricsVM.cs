/*
 * Shows the key metrics of one analysis entry in a data box and lets the user export them for the
 * entry's take. The entry's metrics, the user weight and the normalization flag are turned into
 * item view models and kept in a source list, which feeds AllMetrics. The same list feeds the card
 * subset in Metrics, the no-data warning and the export switch. Each stream is moved to the UI
 * dispatcher, and subscriptions are gathered in one disposable group that Dispose releases
 * together with the culture-change handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.DataBoxes;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// A data box view model whose card contents depend on four inputs: the metrics, the entry's
/// activity, the preferred metrics and the selected cards layout.
/// </summary>
internal sealed class DataBoxKeyMetricsVM : BaseDataBoxVM, IDataBoxKeyMetricsVM{
    private bool _isDisposed;
    private string _title;
    private string _analysisResultCode;
    private ReactiveCommand<Unit, Unit> _moreInfoCommand;
    private ReactiveCommand<Unit, Unit> _exportKeyMetricsCommand;
    private readonly DisposableGroup _cds;
    private readonly ReadOnlyObservableCollection<IKeyMetricItemVM> _allMetrics;
    private readonly ObservableAsPropertyHelper<ReadOnlyObservableCollection<IKeyMetricItemVM>> _metricsProp;
    private readonly ObservableAsPropertyHelper<bool> _showNoDataWarning;
    private readonly ObservableAsPropertyHelper<bool> _showExportKeyMetrics;
    private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
    private readonly ObservableAsPropertyHelper<bool> _canNormalizeToBodyWeight;
    private readonly IDialogsVM _dialogsVM;
    private readonly ITsvDataExporter _tsvDataExporter;
    private bool _isBodyWeightNormalized;
    private readonly int _takeId;
    private ReactiveCommand<Unit, Unit> _toggleBodyWeightNormalizationCommand;

    private readonly SourceList<IKeyMetricItemVM> _allMetricsSource = new();
    private ObservableCollection<AnalysisEntryMetrics> _preferredMetrics;

    /// <summary>
    /// AllMetrics holds one item per metric of the entry (normalized to the user's body weight
    /// while IsBodyWeightNormalized is set and a weight is known); Metrics is the cards' subset:
    /// the preferred metrics of the current activity first (in their order), then the rest, as
    /// many as the selected cards layout has cards. The stored preferences (metrics, cards layout)
    /// come from the slot's AnalysisEntryAndPreferences.
    /// </summary>
    public DataBoxKeyMetricsVM(
        Ref<IAnalysisEntryKeyMetrics> analysisEntry,
        Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences,
        IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers,
        ISettingsModel settingsModel,
        IDialogsVM dialogsVM,
        ITsvDataExporter tsvDataExporter)
        : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers){
        _cds = new DisposableGroup();
        _dialogsVM = dialogsVM;
        _tsvDataExporter = tsvDataExporter;
        var entry = analysisEntry.Value;
        _takeId = entry.TakeId;
        var preferences = analysisEntryAndPreferences.Value;
        // A missing preference record or metric list yields an empty collection, so the
        // preferred-metrics stream always has a collection to watch.
        _preferredMetrics = new ObservableCollection<AnalysisEntryMetrics>(preferences?.Metrics ?? []);

        var cardsLayouts = new ObservableCollection<ICardsLayoutEntryVM>
        {
            new DataboxCardsLayoutVM(CardsLayoutEnum.FourCards, "DataBox.CardsLayout.FourCards"),
            new DataboxCardsLayoutVM(CardsLayoutEnum.SixCards, "DataBox.CardsLayout.SixCards"),
            new DataboxCardsLayoutVM(CardsLayoutEnum.EightCards, "DataBox.CardsLayout.EightCards"),
        };
        CardsLayout = new ReadOnlyObservableCollection<ICardsLayoutEntryVM>(cardsLayouts);
        // With no stored layout, SixCards is used; a stored value that matches no entry falls back
        // to index 1, the SixCards entry.
        var storedLayout = preferences?.MetricsCardsLayout ?? CardsLayoutEnum.SixCards;
        SelectedCardsLayout = cardsLayouts.FirstOrDefault(l => l.CardsLayout == storedLayout) ?? cardsLayouts[1];
        // Each press selects the next layout, after the last the first again.
        SwitchCardsLayoutCommand = ReactiveCommand.Create(() =>
            SelectedCardsLayout = cardsLayouts[(cardsLayouts.IndexOf(SelectedCardsLayout) + 1) % cardsLayouts.Count]);

        // AllMetrics stays empty until the first change set from the source list reaches the UI
        // dispatcher.
        _allMetricsSource.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _allMetrics)
            .Subscribe()
            .AddTo(_cds);

        // Any change to the metric list, the weight or the flag rebuilds every item.
        // StartWith(null) lets the first list show before a weight arrives. Normalizing needs both
        // the flag and a weight: with the flag on and no weight, items are built unnormalized.
        entry.Metrics.Connect()
            .QueryWhenChanged()
            .CombineLatest(entry.UserWeight.StartWith((UnitsNet.Mass?)null),
                this.WhenAnyValue(vm => vm.IsBodyWeightNormalized),
                (metrics, weight, normalize) => metrics
                    .Select(m => (IKeyMetricItemVM) new KeyMetricItemVM(m, settingsModel.General.Units, weight, normalize && weight.HasValue))
                    .ToList())
            .SubCatchLog(items => _allMetricsSource.Edit(list =>
            {
                // Clear and AddRange run inside one Edit, so subscribers get a single change set
                // instead of an empty list followed by the new one.
                list.Clear();
                list.AddRange(items);
            }))
            .AddTo(_cds);

        // Each subscriber gets its own connection and receives the full current snapshot on every
        // change.
        var allMetricsObs = _allMetricsSource.Connect().QueryWhenChanged();
        // This emits the collection when PreferredMetrics is replaced and again on every change
        // inside it. Switch drops the handler on a replaced collection, so edits to an old
        // collection no longer reach Metrics.
        var preferredObs = this.WhenAnyValue(vm => vm.PreferredMetrics)
            .Select(c => c is null
                ? Observable.Return<IEnumerable<AnalysisEntryMetrics>>([])
                : Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => c.CollectionChanged += h, h => c.CollectionChanged -= h)
                    .Select(_ => (IEnumerable<AnalysisEntryMetrics>)c)
                    .StartWith(c))
            .Switch();

        // CombineLatest waits until all four inputs have emitted, and entry.Activity is one of
        // them. Until then Metrics is the empty initial collection.
        _metricsProp = allMetricsObs
            .CombineLatest(entry.Activity, preferredObs,
                this.WhenAnyValue(vm => vm.SelectedCardsLayout),
                SelectShownMetrics)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.Metrics,
                new ReadOnlyObservableCollection<IKeyMetricItemVM>(new ObservableCollection<IKeyMetricItemVM>()))
            .AddTo(_cds);

        // IsBusy is false until the entry's busy stream first emits.
        _isBusyProp = entry.IsBusy
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsBusy)
            .AddTo(_cds);

        // The warning shows once the analysis is done and left no metric.
        _showNoDataWarning = allMetricsObs
            .CombineLatest(entry.IsBusy.StartWith(false), (metrics, busy) => !busy && metrics.Count == 0)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.ShowNoDataWarning)
            .AddTo(_cds);

        // The export button is offered only while at least one metric exists.
        _showExportKeyMetrics = allMetricsObs
            .Select(metrics => metrics.Count > 0)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.ShowExportKeyMetrics)
            .AddTo(_cds);

        // With no StartWith, this is false until the weight stream first emits.
        _canNormalizeToBodyWeight = entry.UserWeight
            .Select(weight => weight.HasValue)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.CanNormalizeToBodyWeight)
            .AddTo(_cds);

        // The code is kept only to pass to the more-info dialog; it is null until the first
        // emission.
        entry.AnalysisResultCode
            .SubCatchLog(code => _analysisResultCode = code)
            .AddTo(_cds);

        IsReady = true;

        // The title is set before the handler is attached, so Name has a value from construction
        // on.
        UpdateLocalizedStrings();
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Builds the card list: the activity's preferred ids first, in their order, then every other
    /// metric in source order, cut to the card count. For example, with all = A, B, C, D, preferred
    /// = C, A and a count of 4, the result is C, A, B, D.
    /// </summary>
    private static ReadOnlyObservableCollection<IKeyMetricItemVM> SelectShownMetrics(
        IReadOnlyCollection<IKeyMetricItemVM> all, ActivityEnum activity,
        IEnumerable<AnalysisEntryMetrics> preferred, ICardsLayoutEntryVM layout){
        // The numeric value of the layout enum is used as the maximum number of cards; a null
        // layout counts as SixCards.
        var count = (int)(layout?.CardsLayout ?? CardsLayoutEnum.SixCards);
        // Only the first preference entry for the activity is used. With none, the metrics keep
        // their source order.
        var preferredIds = preferred.FirstOrDefault(p => p.Activity == activity)?.Metrics;
        var shown = preferredIds is null
            ? all
            : preferredIds.Select(id => all.FirstOrDefault(m => m.Id == id))
                .Where(m => m is not null)
                .Concat(all.Where(m => !preferredIds.Contains(m.Id)));

        return new ReadOnlyObservableCollection<IKeyMetricItemVM>(new ObservableCollection<IKeyMetricItemVM>(shown.Take(count)));
    }

    private void OnCultureChanged(object sender, CultureInfo cultureInfo){
        UpdateLocalizedStrings();
    }

    /// <summary>
    /// Name reads _title, so a change notification is raised for it by hand after each reload.
    /// </summary>
    private void UpdateLocalizedStrings(){
        _title = Loc.Service.GetString("DataBox.Title.KeyMetrics");
        this.RaisePropertyChanged(nameof(Name));
    }

    public bool ShowDataBox{get;set;}

    public bool ShowNoDataWarning => _showNoDataWarning.Value;

    public bool ShowExportKeyMetrics => _showExportKeyMetrics.Value;

    public bool CanNormalizeToBodyWeight => _canNormalizeToBodyWeight.Value;

    public bool IsBusy => _isBusyProp.Value;

    public override string Name => _title;

    public override bool HasHelp => false;

    public override bool HasCardsLayout => true;

    public override bool ShowPopupButton => true;

    public override bool EnablePopupButton => true;

    public ReadOnlyObservableCollection<IKeyMetricItemVM> AllMetrics => _allMetrics;

    public ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics => _metricsProp.Value;

    public ObservableCollection<AnalysisEntryMetrics> PreferredMetrics{get => _preferredMetrics;set => this.RaiseAndSetIfChanged(ref _preferredMetrics, value);}

    public override ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout{get;}

    /// <summary>
    /// The commands are created lazily on first access and reused afterwards.
    /// </summary>
    public ICommand MoreInfoCommand => _moreInfoCommand ??= ReactiveCommand.Create(() => ShowMoreInfoDialog());
    public ICommand ExportKeyMetricsCommand => _exportKeyMetricsCommand ??= ReactiveCommand.Create(HandleExportKeyMetrics);

    public bool IsBodyWeightNormalized{get => _isBodyWeightNormalized;set => this.RaiseAndSetIfChanged(ref _isBodyWeightNormalized, value);}

    /// <summary>
    /// Flipping the flag feeds the CombineLatest that rebuilds every metric item.
    /// </summary>
    public ICommand ToggleBodyWeightNormalizationCommand => _toggleBodyWeightNormalizationCommand ??= ReactiveCommand.Create(() => {
        IsBodyWeightNormalized = !IsBodyWeightNormalized;
    });

    private void ShowMoreInfoDialog(){
        Messenger.Default.Send(new KeyMetricsMissingDialogMessage(_analysisResultCode));
    }

    /// <summary>
    /// Asks for a folder and exports this entry's take as key-metrics TSV. The user is then offered
    /// to open the folder; on failure the error is logged and an error dialog message is sent.
    /// </summary>
    private async void HandleExportKeyMetrics(){
        var exportDir = (await _dialogsVM.ShowBrowseDirectoryDialogAsync()
            .ConfigureAwait(false)).Directory;

        // A cancelled dialog yields no directory; the export is skipped with only a log entry.
        if(exportDir == null){
            Log.VM.Warn("Skip. No directory chosen.");
            return;
        }

        // Only this entry's take is exported, so the reported count is always 1.
        var takeIds = new[]{_takeId};

        try{
            await _tsvDataExporter.ExportAsync(exportDir, takeIds, TsvDataTypeEnum.KeyMetrics,
                false, true, true, false).ConfigureAwait(false);

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Exported {takeIds.Distinct().Count()} takes as raw data.");
            sb.AppendLine();
            sb.AppendLine("Do you want to open the folder?");

            TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, sb.ToString());

            Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
        } catch(Exception ex){
            Log.VM.Error(ex, "Failed to export key metrics");
            Messenger.Default.Send(new TelnoRenDialogMessage("Error exporting recordings", ex.Message, TelnoRenDialogsEnum.Error));
        } finally{
            // The exporter is cleared after success and after failure alike.
            _tsvDataExporter.Clear();
        }
    }

    /// <summary>
    /// Writes the metric picked in a combo box into the current activity's preferred list, at the
    /// slot given by the combo box's AlternationCount.
    /// </summary>
    private void AddOrUpdatePreferredMetrics(SelectionChangedEventArgs eventArgs, ActivityEnum currentActivity){
        if(eventArgs.Source is not ComboBox comboBox) return;
        if(eventArgs.AddedItems.Count == 0) return;

        var metric = eventArgs.AddedItems[0] as IKeyMetricItemVM;

        // With no stored entry for the activity, the list starts from the ids of the cards shown
        // now, so the other slots keep their current metrics.
        var preferredMetrics = PreferredMetrics.FirstOrDefault(f =>
                f.Activity == currentActivity)?.Metrics.ToList()
            ?? Metrics.Select(s => s.Id).ToList();

        preferredMetrics[comboBox.AlternationCount] = metric.Id;

        var entry = PreferredMetrics.FirstOrDefault(f => f.Activity == currentActivity);

        if(entry is not null){
            // Both Replace and Add raise CollectionChanged on PreferredMetrics, which makes
            // Metrics recompute through preferredObs.
            PreferredMetrics.Replace(entry, new AnalysisEntryMetrics(currentActivity, preferredMetrics));
        } else{
            PreferredMetrics.Add(new AnalysisEntryMetrics(currentActivity, preferredMetrics));
        }
    }

    public override void Dispose(){
        // The guard makes a second call do nothing.
        if(_isDisposed) return;

        try{
            _isBusyProp.Dispose();
            _metricsProp.Dispose();
            _showNoDataWarning.Dispose();
            _showExportKeyMetrics.Dispose();
            _canNormalizeToBodyWeight.Dispose();
            _cds.Dispose();
            _allMetricsSource.Dispose();
            Loc.Service.CultureChanged -= OnCultureChanged;
            foreach(var layout in CardsLayout.OfType<IDisposable>()) layout.Dispose();
        } finally{
            base.Dispose();
            _isDisposed = true;
        }
    }
}
