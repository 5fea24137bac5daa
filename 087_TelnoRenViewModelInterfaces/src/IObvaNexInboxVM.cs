using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Represents inbox tab of ObvaNexDialog
    /// </summary>
    public interface IObvaNexInboxVM
    {
        /// <summary>
        /// User inbox messages
        /// </summary>
        ReadOnlyObservableCollection<IObvaNexInboxMessageVM> InboxMessages { get; }

        /// <summary>
        /// True while the inbox is being refreshed.
        /// </summary>
        bool IsUpdating { get; }

        /// <summary>
        /// Inbox message the Selected commands below act on.
        /// </summary>
        IObvaNexInboxMessageVM SelectedInboxMessage { get; set; }

        /// <summary>
        /// Refreshes the inbox.
        /// </summary>
        ICommand UpdateCommand { get; }

        /// <summary>
        /// Whether a message is selected. It is settable, so it is kept apart from
        /// SelectedInboxMessage.
        /// </summary>
        bool IsInboxMessageSelected { get; set; }

        /// <summary>
        /// Whether the inbox holds any messages. It is settable, so it is not derived from
        /// InboxMessages.
        /// </summary>
        bool IsAnyInboxMessages { get; set; }

        /// <summary>
        /// Accepts the share request of SelectedInboxMessage.
        /// </summary>
        ICommand AcceptSelectedInboxMessageShareRequestCommand { get; }

        /// <summary>
        /// Discards SelectedInboxMessage. The ShowDeclineShareConfirmationDialog event returns a
        /// bool, so the handler's answer can decide whether this goes ahead.
        /// </summary>
        ICommand DiscardSelectedInboxMessageCommand { get; }

        /// <summary>
        /// Imports SelectedInboxMessage.
        /// </summary>
        ICommand ImportSelectedInboxMessageCommand { get; }

        /// <summary>
        /// Update inbox
        /// </summary>
        Task UpdateAsync();

        /// <summary>
        /// Occurs when it is needed to show Import Video Dialog
        /// </summary>
        event Action<IImportVideoVM> ShowImportVideoDialog;

        /// <summary>
        /// Occurs when available recordings need to be updated.
        /// </summary>
        event Action AvailableRecordingsChanged;

        /// <summary>
        /// Occurs when it is needed to show Decline Share Request Confirmation Dialog.
        /// </summary>
        event Func<bool> ShowDeclineShareConfirmationDialog;
    }
}
