using GalaSoft.MvvmLight.Messaging;

namespace TelnoRen.Model.Interfaces.Messages
{
    /// <summary>
    /// Create this message and send it globally and pick up the notification message, to show a question dialog and get the answer.
    /// </summary>
    public sealed record TelnoRenQuestionDialogMessage
    {
        /// <summary>
        /// The texts that should be shown on the buttons
        /// </summary>
        public readonly string[] ButtonTexts;
        
        /// <summary>
        /// The title of the dialog
        /// </summary>
        public readonly string Title;
        
        /// <summary>
        /// The description of the dialog
        /// </summary>
        public readonly string FriendlyDescription;
        
        /// <summary>
        /// The set of buttons to use
        /// </summary>
        public readonly MessageBoxButton Buttons;
        
        /// <summary>
        /// The callback that should be set when send to provide the callback behavior to the answer (the selected button) of the dialog.
        /// </summary>
        public readonly NotificationMessageAction<MessageBoxResult> NotificationMessage;
        
        public readonly bool ShowAsWarning;
        
        /// <summary>
        /// This is the only field that stays writable after construction. Everything else is
        /// readonly.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.None;

        /// <param name="title"></param>
        /// <param name="friendlyDescription"></param>
        /// <param name="buttons"></param>
        /// <param name="notificationMessage"></param>
        /// <param name="showAsWarning"></param>
        /// <param name="buttonTexts">A custom set of button-texts</param>
        public TelnoRenQuestionDialogMessage(string title, string friendlyDescription, MessageBoxButton buttons, 
            NotificationMessageAction<MessageBoxResult> notificationMessage, bool showAsWarning = false, params string[] buttonTexts)
        {
            // Because of params, this is an empty array when no texts are passed, not null.
            ButtonTexts = buttonTexts;
            Title = title;
            FriendlyDescription = friendlyDescription;
            Buttons = buttons;
            NotificationMessage = notificationMessage;
            ShowAsWarning = showAsWarning;
        }

        /// <summary>
        /// This overload leaves NotificationMessage and ButtonTexts null, so any caller relying on
        /// the callback must use the other constructor.
        /// </summary>
        public TelnoRenQuestionDialogMessage(string title, string friendlyDescription, MessageBoxButton buttons, bool showAsWarning = false)
        {
            Title = title;
            FriendlyDescription = friendlyDescription;
            Buttons = buttons;
            ShowAsWarning = showAsWarning;
        }
    }
}
