/*
 * Reports process memory figures, instance counts and filtering and selection counters for a debug
 * view, with commands to force a garbage collection or refresh. The constructor starts an endless
 * loop that calls Refresh on each tick while AutoRefresh is true. Refresh updates the Process
 * snapshot and raises PropertyChanged for every displayed value. The getters then read from the
 * Process, the GC and static counters. Dispose releases the Process object.
 */
using MelraLin.Utils.Types.Extensions;
using MelraLin.Utils;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public sealed class MemoryStatusDebugViewVM : MelraLin.WPF.VM.ViewModelBase, IMemoryStatusDebugViewVM, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Process memory properties are a snapshot from the last Refresh call on it, so these
        /// getters return stale numbers until _currentProcess.Refresh runs.
        /// </summary>
        private readonly Process _currentProcess = Process.GetCurrentProcess();
        private ICommand? _collectManagedMemoryCommand;
        private ICommand? _refreshCommand;
        private bool _autoRefresh;

        /// <summary>
        /// GC.Collect with no arguments collects all generations, but the displayed values change
        /// only at the next Refresh.
        /// </summary>
        public ICommand CollectManagedMemoryCommand => _collectManagedMemoryCommand ??= new MelraLin.WPF.VM.DelegateCommand(GC.Collect);
        public ICommand RefreshCommand => _refreshCommand ??= new MelraLin.WPF.VM.DelegateCommand(Refresh);


        public MemoryStatusDebugViewVM()
        {
            // A constructor cannot await, so the loop task is handed to
            // TaskUtils.RethrowExceptions instead of being awaited here.
            TaskUtils.RethrowExceptions(InitAsync());
        }


        Task InitAsync()
        {
            return RefreshLoopAsync();
        }


        void Refresh()
        {
            _currentProcess.Refresh();
            // Each displayed value needs its own notification here. A property added later without
            // a matching line would not update when Refresh runs.
            RaisePropertyChanged(nameof(GCTotalMemory));
            RaisePropertyChanged(nameof(NonpagedSystemMemorySize64));
            RaisePropertyChanged(nameof(PagedMemorySize64));
            RaisePropertyChanged(nameof(PagedSystemMemorySize64));
            RaisePropertyChanged(nameof(PeakPagedMemorySize64));
            RaisePropertyChanged(nameof(PrivateMemorySize64));
            RaisePropertyChanged(nameof(VirtualMemorySize64));
            RaisePropertyChanged(nameof(PeakVirtualMemorySize64));
            RaisePropertyChanged(nameof(NumDataboxInstances));
            RaisePropertyChanged(nameof(NumAnalysisEntryInstances));
            RaisePropertyChanged(nameof(NumTimesFilteringRanA));
            RaisePropertyChanged(nameof(NumTimesSelectionRanA));
            RaisePropertyChanged(nameof(NumTimesFilteringRanB));
            RaisePropertyChanged(nameof(NumTimesSelectionRanB));
        }


        async Task RefreshLoopAsync()
        {
            while (true)
            {

                if (AutoRefresh)
                    Refresh();

                // The loop never exits. With AutoRefresh off it still wakes after each delay and
                // only checks the flag, so turning AutoRefresh on takes effect at the next tick
                // rather than at once.
                await Task.Delay(1.s());
            }
        }


        public bool AutoRefresh
        {
            get => _autoRefresh;
            set => SetValue(ref _autoRefresh, value);
        }


        /// <summary>
        /// Passing false returns the current estimate without first forcing a collection.
        /// </summary>
        public long GCTotalMemory => GC.GetTotalMemory(false);
        public long NonpagedSystemMemorySize64 => _currentProcess.NonpagedSystemMemorySize64;
        public long PagedMemorySize64 => _currentProcess.PagedMemorySize64;
        public long PagedSystemMemorySize64 => _currentProcess.PagedSystemMemorySize64;
        public long PeakPagedMemorySize64 => _currentProcess.PeakPagedMemorySize64;
        public long PrivateMemorySize64 => _currentProcess.PrivateMemorySize64;
        public long VirtualMemorySize64 => _currentProcess.VirtualMemorySize64;
        public long PeakVirtualMemorySize64 => _currentProcess.PeakVirtualMemorySize64;
        public int NumDataboxInstances => BaseDataBoxVM.InstanceCount;
        public int NumAnalysisEntryInstances => AnalysisEntryBase.InstanceCount;
        public int NumTimesFilteringRanA => PerformanceCounters.NumTimesFilteringRanA;
        public int NumTimesSelectionRanA => PerformanceCounters.NumTimesSelectionRanA;
        public int NumTimesFilteringRanB => PerformanceCounters.NumTimesFilteringRanB;
        public int NumTimesSelectionRanB => PerformanceCounters.NumTimesSelectionRanB;


        public void Dispose()
        {
            _currentProcess.Dispose();
        }
    }
}
