/*
 * Provides a sample graph entry named "Test" that is not a default selection. Its
 * AnalysisEntryGraphEntry is built from an empty string, single-value observables that carry null,
 * a null argument and false. Dispose only sets a flag, and repeated calls return early.
 */
using ReactiveUI;
using DynamicData.Kernel;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Design;

public sealed class DataBoxGraphEntryDesignVM : ReactiveObject, IDataBoxGraphEntryVM
{
    private bool _isDisposed;

    public DataBoxGraphEntryDesignVM()
    {
        Name = "Test";
        // Observable.Return emits its one value and then completes. The null! operator only
        // silences nullable warnings, so subscribers receive an actual null.
        AnalysisEntryGraphEntry = new AnalysisEntryGraphEntry(
            string.Empty,
            Observable.Return<Optional<Model.Interfaces.Analysis.GraphParams[]>>((Model.Interfaces.Analysis.GraphParams[])null!),
            Observable.Return(default(Model.Interfaces.Analysis.Bookmarks.BookmarkList)!), null!, false);
        IsDefaultSelection = false;
    }

    public string Name { get; set; }

    public bool IsDefaultSelection { get; }
        
    public void Dispose()
    {
        // The guard makes a second Dispose call a no-op.
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            // Placed in finally so the flag is set even if cleanup is added to the try block later
            // and throws.
            _isDisposed = true;
        }
    }

    public Model.Interfaces.Analysis.IAnalysisEntryGraphEntry AnalysisEntryGraphEntry { get; set; }
}
