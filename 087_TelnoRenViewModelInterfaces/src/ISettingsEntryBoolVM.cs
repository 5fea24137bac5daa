/*
 * Contract for a ReactiveUI bool setting entry with a display name, a description, settable
 * enabled and availability flags, and the value.
 */
using ReactiveUI;
using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISettingsEntryBoolVM : IReactiveObject
    {
        string DisplayName { get; }
        string Description { get; }
        bool Enabled { get; set; }
        bool IsAvailable { get; set; }
        bool Value { get; set; }
    }
}
