/*
 * Declares a data box that presents a read-only observable collection of key metric items,
 * together with a settable ShowDataBox flag and a read-only IsBusy flag that consumers can watch.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxInternalKeyMetricsTableVM : IDataBoxVM, IReactiveObject, IDisposable
    {
        ReadOnlyObservableCollection<IKeyMetricItemVM> Metrics { get; }

        bool ShowDataBox { get; set; }

        bool IsBusy { get; }
    }
}
