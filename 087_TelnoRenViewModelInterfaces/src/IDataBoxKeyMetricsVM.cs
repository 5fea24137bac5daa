/*
 * Declares a key metrics data box. It holds a settable collection of preferred
 * AnalysisEntryMetrics beside two read-only collections of key metric items, AllMetrics and
 * Metrics, plus flags for visibility, missing data and busy state, and info and normalization
 * commands.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxKeyMetricsVM : IDataBoxVM, IReactiveObject, IDisposable
    {
        ObservableCollection<AnalysisEntryMetrics> PreferredMetrics { get; set; }

        ReadOnlyObservableCollection<IKeyMetricItemVM> AllMetrics { get; }

        ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics { get; }

        bool ShowDataBox { get; set; }

        bool ShowNoDataWarning { get; }

        ICommand MoreInfoCommand { get; }

        bool IsBusy { get; }

        /// <summary>
        /// This redeclares the IDataBoxVM property with a setter, so code that holds this interface
        /// can write the value while code that holds IDataBoxVM sees only the getter.
        /// </summary>
        bool IsBodyWeightNormalized { get; set; }

        bool CanNormalizeToBodyWeight { get; }

        ICommand ToggleBodyWeightNormalizationCommand { get; }
    }
}
