/*
 * Explorer entry for a take in design mode. It adds explorer-only state to TakeDesignVM: the take
 * is not in a group session, it is never selected, and it has an empty filter-values object.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class ExplorerTakeDesignVM : TakeDesignVM, IExplorerTakeVM
{
    public ExplorerTakeDesignVM ()
    {
        IsInGroupSession    = false;
        // A non-null instance is supplied, so bindings that read the filter values get an object
        // rather than null.
        ValuesForFiltering  = new TakeValuesForFiltering ();
    }

    public bool                    IsInGroupSession { get; }
    public ISessionVM?             Session { get; set; }
    public TakeValuesForFiltering? ValuesForFiltering { get; }
    public bool                    IsSelected => false;
}
