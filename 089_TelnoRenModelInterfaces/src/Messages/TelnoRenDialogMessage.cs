using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Interfaces.Messages
{
    /// <summary>
    /// All fields are public and mutable, and record equality compares every one of them, including
    /// Result and Tag.
    /// </summary>
    public sealed record TelnoRenDialogMessage
    {
        public string Title;
        public string FriendlyDescription;
        public string TechnicalDescription;
        public Exception Exception;
        /// <summary>
        /// Starts at None until something assigns a result.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.None;
        public MessageBoxButton Buttons;
        public TelnoRenDialogsEnum DialogType;
        public object Tag;
        public NotificationMessageAction NotificationMessage;

        public TelnoRenDialogMessage(string title, string friendlyDescription, MessageBoxButton buttons, 
            TelnoRenDialogsEnum dialogType, string technicalDescription = null, Exception exception = null, object tag = null)
        {
            Title = title;
            FriendlyDescription = friendlyDescription;
            TechnicalDescription = technicalDescription;
            Exception = exception;
            Tag = tag;
            DialogType = dialogType;
            Buttons = buttons;
        }

        /// <summary>
        /// Leaves the texts, Exception, Tag and NotificationMessage null, and Buttons at the enum's
        /// zero value.
        /// </summary>
        /// <summary>
        /// A dialog with a header and a message and an OK button (110 calibration notifications).
        /// </summary>
        public TelnoRenDialogMessage(string header, string message, TelnoRenDialogsEnum dialog)
            : this(header, message, MessageBoxButton.OK, dialog)
        {
        }

        public TelnoRenDialogMessage(TelnoRenDialogsEnum dialogType)
        {
            DialogType = dialogType;
        }
    }
}
