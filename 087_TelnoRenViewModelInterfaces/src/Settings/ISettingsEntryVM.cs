using ReactiveUI;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    /// <summary>
    /// Kind of settings entry, which the view uses to choose an editor.
    /// </summary>
    public enum SettingsEntryType
    {
        Bool,
        Long,
        Double,
        List
    }

    public interface ISettingsEntryVM : IReactiveObject
    {
        /// <summary>
        /// getter: whether the setting is enabled/available.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// getter: whether the setting is implemented.
        /// </summary>
        bool IsImplemented { get; }

        /// <summary>
        /// The display name
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Tells the view which editor to use for this entry.
        /// </summary>
        SettingsEntryType EntryType { get; }
    }

   
}
