/*
 * Extends ITakeVM for takes listed in the explorer, adding open-left and open-right commands, the
 * owning ISessionVM, filter values and multi-select support.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils;
using MelraLin.WPF.MultiSelect;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IExplorerTakeVM : ITakeVM, IDisposable, IMultiSelectItem
    {
        ICommand OpenLeftCommand { get; }
        ICommand OpenRightCommand { get; }

		bool IsInGroupSession { get; }

		ISessionVM Session { get; }

		TakeValuesForFiltering ValuesForFiltering { get; }

        // Multi-select properties
        bool IsSelected { get; }
        ICommand ToggleSelectionCommand { get; }
        ICommand SelectOnlyThisCommand { get; }
    }
}
