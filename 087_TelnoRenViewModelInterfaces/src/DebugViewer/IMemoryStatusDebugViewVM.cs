/*
 * Memory debug panel. Process memory figures are longs named after System.Diagnostics.Process
 * properties, shown beside a GC total memory figure and instance and run counters. All of them are
 * read-only and announced through INotifyPropertyChanged. RefreshCommand and AutoRefresh control
 * re-reading, and CollectManagedMemoryCommand is a separate action.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IMemoryStatusDebugViewVM : INotifyPropertyChanged, IDisposable
{
    ICommand CollectManagedMemoryCommand { get; }
    long GCTotalMemory { get; }
    long NonpagedSystemMemorySize64 { get; }
    long PagedMemorySize64 { get; }
    long PagedSystemMemorySize64 { get; }
    long PeakPagedMemorySize64 { get; }
    long PrivateMemorySize64 { get; }
    long VirtualMemorySize64 { get; }
    long PeakVirtualMemorySize64 { get; }
    ICommand RefreshCommand { get; }
    bool AutoRefresh { get; set; }
    
    int NumDataboxInstances { get; }
    int NumTimesFilteringRanA { get; }
    int NumTimesSelectionRanA { get; }
    int NumTimesFilteringRanB { get; }
    int NumTimesSelectionRanB { get; }

    int NumAnalysisEntryInstances { get; }
}
