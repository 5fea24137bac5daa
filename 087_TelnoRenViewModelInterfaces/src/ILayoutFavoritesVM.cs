/*
 * Declares a saved layouts contract. It has a read-only collection of saved layouts with a
 * settable selection, an IsAddingNewLayout flag, a NewLayoutName string, a CanAddNewLayout flag,
 * and start, save and cancel commands for adding a layout. Notification settings are exposed
 * alongside.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILayoutFavoritesVM
        : IReactiveObject
        , IDisposable
    {
        IReadOnlyCollection<ISavedLayoutVM> SavedLayouts { get; }

        bool IsAddingNewLayout { get; set; }

        string NewLayoutName { get; set; }

        ICommand StartAddLayoutCommand { get; }

        ICommand SaveLayoutCommand { get; }

        ICommand CancelAddLayoutCommand { get; }

        bool CanAddNewLayout { get; }

        INotificationSettingsVM NotificationSettings { get; }

        ISavedLayoutVM SelectedLayout { get; set; }
    }
}
