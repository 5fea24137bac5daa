/*
 * Declares the common dialog contract. It has close, loaded and unloaded events, a close command,
 * a method for reporting load state, visibility toggling, and a close-hiding flag.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDialogVM
    {
        event Action CloseDialog;

        event Action DialogLoaded;

        event Action DialogUnloaded;

        ICommand CloseDialogCommand { get; }

        void NotifyDialogLoaded(bool loaded);

        bool IsDialogLoaded { get; }

        ICommand ToggleVisibleCommand { get; }

        bool IsVisible { get; set; }

        bool HideOnClose { get; }

        void RaiseCloseDialog();

        /// <summary>
        /// Through CancelEventArgs an implementation can set Cancel to stop the close from going
        /// ahead.
        /// </summary>
        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e);
    }
}
