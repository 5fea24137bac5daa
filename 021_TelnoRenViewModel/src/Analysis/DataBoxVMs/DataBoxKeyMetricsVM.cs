/*
 * Backs the "Key Metrics" data box: it exposes metric collections and several reactive flags, and
 * offers commands to show the missing-metrics dialog, switch body-weight normalization on or off
 * and export the current take's key metrics. The flags and the metrics list are read from
 * observable property helpers, and Dispose releases these helpers and the disposable group before
 * the base class. Export asks for a directory, runs the exporter's tasks for the single take, then
 * asks whether to open the folder. If the export fails, it counts the faulted tasks for the error
 * dialog, and it clears the exporter in both cases. Preferred metrics are kept per activity as a
 * list of metric ids, and a combo box selection overwrites one slot of that list.
 */
using System;
using System.Collections.Frozen;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Registry;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using ReactiveUI;
using Prism.Commands;
using MotionCatalyst.Logging;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.DataBoxes;
using TelnoRen.Model.Interfaces.Network.ScWeb;
using TelnoRen.Model.Messages;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs.Interfaces;
using TelnoRen.ViewModel.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxKeyMetricsVM : BaseDataBoxVM, IDataBoxKeyMetricsVM
{
    private const string Title = "Key Metrics";
    private bool _isDisposed;

    private string _analysisResultCode;
    private DelegateCommand _moreInfoCommand;
    private DelegateCommand _exportKeyMetricsCommand;

    /// <summary>
    /// Disposed last in Dispose, after each property helper.
    /// </summary>
    private readonly DisposableGroup _cds;
    private readonly ReadOnlyObservableCollection<IKeyMetricItemVM> _allMetrics;
    private readonly ObservableAsPropertyHelper<ReadOnlyObservableCollection<IKeyMetricItemVM>> _metricsProp;
    private readonly ObservableAsPropertyHelper<bool> _showNoDataWarning;
    private readonly ObservableAsPropertyHelper<bool> _showExportKeyMetrics;
    private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
    private readonly ObservableAsPropertyHelper<bool> _canNormalizeToBodyWeight;
    private readonly IDialogsVM _dialogsVM;
    private readonly ITsvDataExporter _tsvDataExporter;
    /// <summary>
    /// Backing field for IsBodyWeightNormalized; its setter raises a change notification only when
    /// the value actually differs.
    /// </summary>
    private bool _isBodyWeightNormalized;
    private readonly int _takeId;
    private DelegateCommand _toggleBodyWeightNormalizationCommand;

    public bool ShowDataBox { get; set; }
    public bool ShowNoDataWarning => _showNoDataWarning.Value;
    public bool ShowExportKeyMetrics => _showExportKeyMetrics.Value;
    public bool CanNormalizeToBodyWeight => _canNormalizeToBodyWeight.Value;
    public bool IsBusy => _isBusyProp.Value;
    public override string Name => Title;
    public override bool HasHelp => false;
    public override bool HasCardsLayout => true;
    public override bool ShowPopupButton => true;
    public override bool EnablePopupButton => true;

    public ReadOnlyObservableCollection<IKeyMetricItemVM> AllMetrics => _allMetrics;
    public ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics => _metricsProp.Value;
    public ObservableCollection<AnalysisEntryMetrics> PreferredMetrics { get; set; }
    public override ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout { get; }
    /// <summary>
    /// Created on first access and then reused, so bindings always see the same command instance.
    /// </summary>
    public ICommand MoreInfoCommand => _moreInfoCommand ??= new DelegateCommand(ShowMoreInfoDialog);
    public ICommand ExportKeyMetricsCommand => _exportKeyMetricsCommand ??= new DelegateCommand(HandleExportKeyMetrics);

    public bool IsBodyWeightNormalized
    {
        get => _isBodyWeightNormalized;
        set => this.RaiseAndSetIfChanged(ref _isBodyWeightNormalized, value);
    }

    /// <summary>
    /// Flips the flag through the property rather than the field, so the change notification still
    /// fires.
    /// </summary>
    public ICommand ToggleBodyWeightNormalizationCommand => _toggleBodyWeightNormalizationCommand ??= new DelegateCommand(() =>
    {
        IsBodyWeightNormalized = !IsBodyWeightNormalized;
    });

    private void ShowMoreInfoDialog()
    {
        Messenger.Default.Send(new KeyMetricsMissingDialogMessage(_analysisResultCode));
    }

    /// <summary>
    /// Because of ConfigureAwait(false), the code after the dialog may run away from the calling
    /// thread.
    /// </summary>
    private async void HandleExportKeyMetrics()
    {
        var chosenDirectory = await _dialogsVM.ShowBrowseDirectoryDialogAsync().ConfigureAwait(false);
        var exportDir = chosenDirectory.Directory;
        // With no directory returned, it logs a warning and exports nothing.
        if (exportDir == null)
        {
            Log.VM.Warn($"Skip. No directory chosen.");
            return;
        }

        // Starts empty, so the catch block can still count tasks when ExportAsync throws before
        // returning any; failCount is then 0.
        var exportTakeTasks = Array.Empty<Task>().AsEnumerable();
        var takeIds = new[] { _takeId };

        try
        {
            exportTakeTasks = _tsvDataExporter.ExportAsync(exportDir, takeIds, TsvDataTypeEnum.KeyMetrics);
            // Task.WhenAll throws if any export task faulted, which sends control to the catch
            // block.
            await Task.WhenAll(exportTakeTasks.ToArray());

            var sb = new StringBuilder();
            // takeIds holds one id, so this reads "Exported 1 takes as raw data."
            sb.AppendLine($"Exported {takeIds.Distinct().Count()} takes as raw data.");
            sb.AppendLine();
            sb.AppendLine("Do you want to open the folder?");

            TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, sb.ToString());
            Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
        }
        catch (Exception e)
        {
            // Example: if one of one tasks faulted, failCount is 1 and the dialog reads "Failed to
            // export 1 of 1 recordings."
            var failCount = exportTakeTasks.Count(t => t.IsFaulted);

            Log.VM.Error(e, $@"Failed to export {failCount} out of {exportTakeTasks.Count()} recordings.");

            // With no faulted task, the failure is only logged and no dialog is shown.
            if (failCount > 0)
            {
                Messenger.Default.Send(new TelnoRenDialogMessage("Error exporting recordings",
                    $"Failed to export {failCount} of {exportTakeTasks.Count()} recordings."));
            }
        }
        finally
        {
            // Runs after both success and failure, so the exporter is cleared either way.
            _tsvDataExporter.Clear();
        }
    }

    private void AddOrUpdatePreferredMetrics(SelectionChangedEventArgs eventArgs, ActivityEnum currentActivity)
    {
        // Ignores events that do not come from a combo box or that added nothing.
        if (eventArgs.Source is not ComboBox comboBox) return;
        if (eventArgs.AddedItems.Count == 0) return;

        var newSelectedDef = eventArgs.AddedItems[0] as IKeyMetricItemVM;
        var metricsInActivity = PreferredMetrics.FirstOrDefault(f => f.Activity == currentActivity);
        // With no saved entry for the activity, it starts from the ids of the current Metrics in
        // their present order.
        var prevSelectedIds = metricsInActivity?.Metrics?.ToList() ?? Metrics.Select(s => s.Id).ToList();
        // The combo box's AlternationCount serves as the slot index. For example, 2 turns [a, b,
        // c] into [a, b, new]; an index past the end throws.
        prevSelectedIds[comboBox.AlternationCount] = newSelectedDef.Id;

        var preferred = PreferredMetrics.FirstOrDefault(f => f.Activity == currentActivity);
        if (preferred != null)
        {
            // Swaps in a new entry built from the updated id list for this activity, in place of
            // the old one.
            PreferredMetrics.Replace(preferred, new AnalysisEntryMetrics(currentActivity, prevSelectedIds));
        }
        else
        {
            PreferredMetrics.Add(new AnalysisEntryMetrics(currentActivity, prevSelectedIds));
        }
    }

    public override void Dispose()
    {
        // A second call does nothing.
        if (_isDisposed) return;

        try
        {
            _isBusyProp.Dispose();
            _metricsProp.Dispose();
            _showNoDataWarning.Dispose();
            _showExportKeyMetrics.Dispose();
            _canNormalizeToBodyWeight.Dispose();
            _cds.Dispose();
        }
        finally
        {
            // Runs even when a helper's Dispose throws, so the base class is still disposed and
            // the flag is still set.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
