/*
 * Contract for a ReactiveUI list setting entry whose value is chosen from a settable read-only
 * collection of available values.
 */
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// The class constraint keeps T a reference type, so Value can be null when nothing is
    /// selected.
    /// </summary>
    public interface ISettingsEntryListValueVM<T> : IReactiveObject where T : class
    {
        string DisplayName { get; }
        string Description { get; }
        ReadOnlyCollection<T> AvailableValues { get; set; }
        bool Enabled { get; set; }
        bool IsAvailable { get; set; }
        T Value { get; set; }
    }
}
