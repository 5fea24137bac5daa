/*
 * Contract for a ReactiveUI numeric setting entry with optional bounds and increment, and with a
 * settable value.
 */
using ReactiveUI;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// T must be a comparable struct so values can be checked against Min and Max, and the nullable
    /// bounds below can be used.
    /// </summary>
    public interface ISettingsEntryMinMaxValueVM<T> : IReactiveObject where T : struct, System.IComparable<T>
    {
        string DisplayName { get; }
        string Description { get; }
        bool ShowButtonSpinner { get; }
        bool Enabled { get; }
        /// <summary>
        /// A null Increment, Min or Max means that no step or bound is given.
        /// </summary>
        T? Increment { get; }
        bool IsAvailable { get; }
        T? Max { get; }
        T? Min { get; }
        T Value { get; set; }
    }
}
