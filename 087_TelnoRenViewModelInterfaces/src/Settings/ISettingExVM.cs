/*
 * Extends a named setting with edit-state flags, description, display name and category text, a
 * settable enabled flag, and an invalidate command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingExVM : ISettingVM
    {
        bool CanEdit { get; }

        bool NotCanEdit { get; }

        ICommand InvalidateCommand { get; }

        string Description { get; }

        string DisplayName { get; }

        string Category { get; }

        bool IsEnabled { get; set; }

    }
}
