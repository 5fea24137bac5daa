/*
 * A settings entry that chooses a value of reference type T from a settable collection of
 * available values, with a description and an enabled flag.
 */
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingsEntryListValueVM<T> : ISettingsEntryVM
            where T : class
    {
        string Description { get; }
        ReadOnlyCollection<T> AvailableValues { get; set; }
        bool Enabled { get; set; }
        T Value { get; set; }
    }


}
