/*
 * Shows process memory sizes, managed heap size, instance counts and performance counters for a
 * debug view. The properties read their sources on each get. Refresh re-samples the Process
 * snapshot and then raises a notification for every displayed property so bindings re-read them.
 * The constructor starts a background loop that calls Refresh after each delay while AutoRefresh
 * is on. RefreshCommand triggers the same Refresh by hand, and Dispose releases the Process
 * object.
 */
namespace TelnoRen.ViewModel.Windows.DebugViewer;

using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;
using System.Diagnostics;
using System.Windows.Input;
using TelnoRen.Model.Analysis.Entries;

public sealed class MemoryStatusDebugViewVM : ReactiveObject, IMemoryStatusDebugViewVM, IDisposable
{
    /// <summary>
    /// Forces a garbage collection. The lower GCTotalMemory appears only after the next refresh
    /// notification.
    /// </summary>
    public ICommand CollectManagedMemoryCommand => _collectManagedMemoryCommand ??= ReactiveCommand.Create(() => { GC.Collect(); });
    private ICommand? _collectManagedMemoryCommand;

    public ICommand RefreshCommand => _refreshCommand ??= ReactiveCommand.Create(Refresh);
    private ICommand? _refreshCommand;

    /// <summary>
    /// The Process object keeps the values it sampled until Refresh is called, so the size
    /// properties do not change between refreshes.
    /// </summary>
    private readonly Process _currentProcess = Process.GetCurrentProcess();

    public MemoryStatusDebugViewVM()
    {
        // The loop task is passed to TaskUtils.RethrowExceptions instead of being awaited, so the
        // constructor returns while the loop keeps running.
        TaskUtils.RethrowExceptions(InitAsync());
    }

    private Task InitAsync()
    {
        return RefreshLoopAsync();
    }

    private void Refresh()
    {
        // This must run before the notifications. Otherwise bindings would re-read the old sampled
        // sizes.
        _currentProcess.Refresh();
        this.RaisePropertyChanged(nameof(GCTotalMemory));
        this.RaisePropertyChanged(nameof(NonpagedSystemMemorySize64));
        this.RaisePropertyChanged(nameof(PagedMemorySize64));
        this.RaisePropertyChanged(nameof(PagedSystemMemorySize64));
        this.RaisePropertyChanged(nameof(PeakPagedMemorySize64));
        this.RaisePropertyChanged(nameof(PrivateMemorySize64));
        this.RaisePropertyChanged(nameof(VirtualMemorySize64));
        this.RaisePropertyChanged(nameof(PeakVirtualMemorySize64));
        this.RaisePropertyChanged(nameof(NumDataboxInstances));
        this.RaisePropertyChanged(nameof(NumAnalysisEntryInstances));
        this.RaisePropertyChanged(nameof(NumTimesFilteringRanA));
        this.RaisePropertyChanged(nameof(NumTimesSelectionRanA));
        this.RaisePropertyChanged(nameof(NumTimesFilteringRanB));
        this.RaisePropertyChanged(nameof(NumTimesSelectionRanB));
    }

    private async Task RefreshLoopAsync()
    {
        // AutoRefresh is checked on every pass, so turning it on or off takes effect at the next
        // wake-up after the delay given by 1.s().
        while (true)
        {
            if (AutoRefresh)
            {
                Refresh();
            }

            await Task.Delay(1.s());
        }
    }

    /// <summary>
    /// Starts as false, so the loop does nothing until the view turns it on.
    /// </summary>
    public bool AutoRefresh { get => _autoRefresh; set => this.RaiseAndSetIfChanged(ref _autoRefresh, value); }
    private bool _autoRefresh;

    /// <summary>
    /// Passing false returns the current estimate without forcing a collection first. This value is
    /// read live and does not come from the Process snapshot.
    /// </summary>
    public long GCTotalMemory => GC.GetTotalMemory(false);
    public long NonpagedSystemMemorySize64 => _currentProcess.NonpagedSystemMemorySize64;
    public long PagedMemorySize64 => _currentProcess.PagedMemorySize64;
    public long PagedSystemMemorySize64 => _currentProcess.PagedSystemMemorySize64;
    public long PeakPagedMemorySize64 => _currentProcess.PeakPagedMemorySize64;
    public long PrivateMemorySize64 => _currentProcess.PrivateMemorySize64;
    public long VirtualMemorySize64 => _currentProcess.VirtualMemorySize64;
    public long PeakVirtualMemorySize64 => _currentProcess.PeakVirtualMemorySize64;
    /// <summary>
    /// These static counters are read live on every get, and Refresh only announces them.
    /// </summary>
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
