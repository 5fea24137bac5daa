using TelnoRen.Model.Interfaces.Messages;

namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Represents a UI-free service for dialog related actions.
/// </summary>
public interface IMessageDialogService
{
    /// <summary>
    /// Closes all open dialogs.
    /// </summary>
    void CloseAll();

    /// <summary>
    /// Shows a warning dialog with the given header and content.
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    MessageBoxResult ShowWarningDialog(string header, string content);

    /// <summary>
    /// Shows a warning dialog with the given header, content and button arrangement.
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    /// <param name="messageBoxButton">The button arrangement when the dialog pops up.</param>
    MessageBoxResult ShowWarningDialog(string header, string content, MessageBoxButton messageBoxButton);

    /// <summary>
    /// Shows an informational dialog with the given header and content.
    /// Dialogs with this method only have an "OK" button.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    MessageBoxResult ShowInfoDialog(string header, string content);

    /// <summary>
    /// Shows an information dialog with the given header and content.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    /// <param name="messageBoxButton">The button arrangement when the dialog pops up.</param>
    MessageBoxResult ShowInfoDialog(string header, string content, MessageBoxButton messageBoxButton);

    /// <summary>
    /// Shows an error dialog with the given header and content.<br/>
    /// Dialogs with this method only have an "OK" button.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    MessageBoxResult ShowErrorDialog(string header, string content);

    /// <summary>
    /// Shows an error dialog with the given header and content.<br/>
    /// Dialogs with this method have "Yes" and "No" buttons.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    /// <returns>true if "Yes", false if "No".</returns>
    bool ShowErrorDialogYesNo(string header, string content);

    /// <summary>
    /// Shows an error dialog with the given header and content that also includes a clickable link.<br/>
    /// Dialogs with this method have "Yes" and "No" buttons.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    /// <param name="linkUrl">The Url the user is taken to by clicking the link that is displayed on the dialog.</param>
    MessageBoxResult ShowErrorDialogWithLink(string header, string content, string linkUrl);

    /// <summary>
    /// Shows a question dialog with the given header of content.<br/>
    /// <b>Blocks the calling thread like a modal window</b>.<br/>
    /// </summary>
    /// <param name="header">The dialog header text.</param>
    /// <param name="content">The dialog content text.</param>
    /// <param name="messageBoxButton">The button arrangement.</param>
    /// <param name="buttonTexts">If given, the buttons with the given text will be provided and the buttons represented by the <see cref="MessageBoxButton"/> parameter will be skipped.</param>
    /// <param name="showQuestionAsWarning">If true, the dialog will be shown as a warning dialog, otherwise it will be shown as an information dialog.</param>
    /// <returns>A <see cref="MessageBoxResult"/>representing the result of the dialog.</returns>
    MessageBoxResult ShowQuestionDialog(string header, string content, MessageBoxButton messageBoxButton, string[]? buttonTexts = null, bool showQuestionAsWarning = false);
}
