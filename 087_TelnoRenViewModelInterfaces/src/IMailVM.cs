using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Mail VM
    /// </summary>
    public interface IMailVM : IDisposable
    {
        /// <summary>
        /// Raised when sending mail fails, so the view can show a failure dialog for EmailFailed.
        /// The view model itself owns no dialog.
        /// </summary>
        event Action ShowMailFailedDialog;
        /// <summary>
        /// The failure dialog's view model for the last mail that failed; set before
        /// ShowMailFailedDialog is raised.
        /// </summary>
        IEmailFailedDialogVM EmailFailed { get; }
        /// <summary>
        /// Name of the visual state the view should switch to. It is a plain string, so it must
        /// match a state name defined in the view.
        /// </summary>
        string VisualState { get; }
        /// <summary>
        /// Number of mails still in progress.
        /// </summary>
        int ActiveMailsCount { get; }

        /// <summary>
        /// Cancels every active mail at once rather than a single one.
        /// </summary>
        void CancelAll();
    }
}
