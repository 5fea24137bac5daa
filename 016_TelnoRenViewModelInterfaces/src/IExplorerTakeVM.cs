/*
 * Extends a take view model with its owning session, filtering values, group-session flag and
 * selection state, and joins multi-select through IMultiSelectItem.
 */
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;

namespace TelnoRen.ViewModel.Interfaces;

public interface IExplorerTakeVM : ITakeVM, IDisposable, IMultiSelectItem
{
    public bool IsInGroupSession { get; }
    
    public ISessionVM Session { get; }
    
    public TakeValuesForFiltering ValuesForFiltering { get; }
    
    public bool IsSelected { get; }
}
