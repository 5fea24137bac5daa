/*
 * Wraps one graph entry for a data box. Its name and default-selection flag are copied at
 * construction, and it holds a shared reference to the graph that Dispose releases.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxGraphEntryVM(Ref<IAnalysisEntryGraphBase> entryGraphEntry,IAnalysisEntryGraphEntry analysisEntryGraphEntry) : ReactiveObject, IDataBoxGraphEntryVM
{
    private bool _isDisposed;
    /// <summary>
    /// Owned by this view model and released once in Dispose.
    /// </summary>
    private readonly Ref<IAnalysisEntryGraphBase> _entryGraphEntry = entryGraphEntry;
    private readonly IAnalysisEntryGraphEntry _analysisEntryGraphEntry = analysisEntryGraphEntry;

    public bool IsDefaultSelection { get; } = analysisEntryGraphEntry.IsDefaultSelection;

    public string Name { get; } = analysisEntryGraphEntry.Name;

    public IAnalysisEntryGraphEntry AnalysisEntryGraphEntry => _analysisEntryGraphEntry;

    /// <summary>
    /// Releases the shared reference to the graph entry taken for this VM; a second call does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;
        _entryGraphEntry.Dispose();
    }
}
