/*
 * The takes stack as a read-only observable list with a settable selected item.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ITakesStackVM
{
 ReadOnlyObservableCollection<ITakesStackItemVM> Takes { get; }
 ITakesStackItemVM SelectedItem { get; set; }
}
