/*
 * Defines two plain message objects carrying the text, buttons and callback a dialog needs: a
 * general one with error details and a result field, and a question one whose callback takes a
 * MessageBoxResult.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;

namespace TelnoRen.Common
{
    /// <summary>
    /// All fields are public and writable; the constructor leaves Result and NotificationMessage
    /// unset, so they keep their default values until assigned.
    /// </summary>
    public class TelnoRenDialogMessage
    {
        public string Title;
        public string FriendlyDescription;
        public string TechnicalDescription;
        public System.Exception Exception;
        public MessageBoxResult Result;
        public MessageBoxButton Buttons;
        public TelnoRenDialogsEnum DialogType;
        public Object Tag;

        public NotificationMessageAction NotificationMessage;

        public TelnoRenDialogMessage(string title, string friendlyDescription,  MessageBoxButton buttons,
                                          TelnoRenDialogsEnum dialogType,
                                          string technicalDescription = null, System.Exception exception = null, Object tag = null)
        {
            Title = title;
            FriendlyDescription = friendlyDescription;
            TechnicalDescription = technicalDescription;
            Exception = exception;
            Tag = tag;
            DialogType = dialogType;
            Buttons = buttons;
        }
    }

    /// <summary>
    /// Title, description and callback are readonly after construction; only Buttons can still be
    /// changed.
    /// </summary>
    public class TelnoRenQuestionDialogMessage
    {
        public readonly string Title;
        public readonly string FriendlyDescription;
        public MessageBoxButton Buttons;
        public readonly NotificationMessageAction<MessageBoxResult> NotificationMessage;

        public TelnoRenQuestionDialogMessage(string title, string friendlyDescription,  MessageBoxButton buttons, NotificationMessageAction<MessageBoxResult> notificationMessage)
        {
            Title = title;
            FriendlyDescription = friendlyDescription;
            Buttons = buttons;
            NotificationMessage = notificationMessage;
        }
    }
}
