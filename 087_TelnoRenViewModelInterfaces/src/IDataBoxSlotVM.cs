/*
 * Declares one data box slot: a read-only collection of available entries, a settable selected
 * entry, and the data box the slot currently holds.
 */
using ReactiveUI;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxSlotVM : IReactiveObject
    {
        IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries { get; }

        IDataBoxEntryVM SelectedEntry { get; set; }

        IDataBoxVM DataBox { get; }
    }
}
