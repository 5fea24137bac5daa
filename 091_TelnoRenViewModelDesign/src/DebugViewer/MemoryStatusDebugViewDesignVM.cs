/*
 * Presents the memory-status debug view with every reading at zero: the memory sizes, instance
 * counts and run counters all have private setters that nothing in the class calls. Because the
 * properties are plain auto-properties, none raises a change notification despite the
 * ReactiveObject base.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class MemoryStatusDebugViewDesignVM : ReactiveObject, IMemoryStatusDebugViewVM
{
    public ICommand CollectManagedMemoryCommand { get; private set; }
    public long GCTotalMemory { get; private set; }
    public long NonpagedSystemMemorySize64 { get; private set; }
    public long PagedMemorySize64 { get; private set; }
    public long PagedSystemMemorySize64 { get; private set; }
    public long PeakPagedMemorySize64 { get; private set; }
    public long PrivateMemorySize64 { get; private set; }
    public long VirtualMemorySize64 { get; private set; }
    public long PeakVirtualMemorySize64 { get; private set; }
    public ICommand RefreshCommand { get; private set; }
    /// <summary>
    /// The only settable member; it starts false and switching it triggers no refresh in this
    /// class.
    /// </summary>
    public bool AutoRefresh { get; set; }
    public int NumDataboxInstances { get; private set; }
    public int NumTimesFilteringRanA { get; private set; }
    public int NumTimesSelectionRanA { get; private set; }
    public int NumTimesFilteringRanB { get; private set; }
    public int NumTimesSelectionRanB { get; private set; }
    public int NumAnalysisEntryInstances { get; private set; }

    public void Dispose()
    {
    }
}
