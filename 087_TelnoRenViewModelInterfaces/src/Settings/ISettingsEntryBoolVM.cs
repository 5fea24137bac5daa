/*
 * A boolean settings entry with a description, a settable Enabled flag and a settable value.
 */
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingsEntryBoolVM : ISettingsEntryVM
    {
        string Description { get; }

        bool Enabled { get; set; }

        bool Value { get; set; }
    }
}
