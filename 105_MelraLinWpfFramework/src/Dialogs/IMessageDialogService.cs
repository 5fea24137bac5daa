/*
 * Extends the platform IMessageDialogService with WPF-specific members for error, info, question
 * and warning dialogs. Error, info and warning each have overloads with an owner Window and
 * overloads with only header and content, while question exists only with an owner. Variants add a
 * link URL, custom button texts or a UserChoice checkbox. MessageBoxButton and MessageBoxResult
 * are the aliased platform types, not the WPF ones. The interface also declares CloseAll and
 * SetDispatcher, which takes a WPF Dispatcher.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using MelraLin.WpfFramework.Helpers;
using Xceed.Wpf.Toolkit;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;

namespace MelraLin.WpfFramework.Dialogs;

public interface IMessageDialogService : TelnoRen.Model.Interfaces.Platform.IMessageDialogService
{
    void CloseAll();
    void SetDispatcher(System.Windows.Threading.Dispatcher dispatcher);
    MessageBoxResult ShowErrorDialog(Window ownerWindow, string header, string content, UserChoice checkboxChoice = null);
    MessageBoxResult ShowErrorDialog(string header, string content);
    bool ShowErrorDialogYesNo(string header, string content);
    MessageBoxResult ShowErrorDialogWithLink(string header, string content, string linkUrl);
    /// <summary>
    /// Unlike the other link overloads this one returns void, so its caller gets no
    /// MessageBoxResult.
    /// </summary>
    void ShowErrorDialogWithLinkQueued(string header, string content, string linkUrl);
    MessageBoxResult ShowErrorDialogWithLink(Window ownerWindow, string header, string content, string linkUrl);
    MessageBoxResult ShowInfoDialog(Window ownerWindow, string header, string content, MessageBoxButton messageBoxButton = MessageBoxButton.OK);
    MessageBoxResult ShowInfoDialog(string header, string content);

    MessageBoxResult ShowInfoDialog(Window ownerWindow, string header, string content, UserChoice checkboxChoice);
    /// <summary>
    /// Only messageBoxButton is required beyond owner, header and content; buttonTexts and
    /// checkboxChoice default to null and showQuestionAsWarning to false.
    /// </summary>
    MessageBoxResult ShowQuestionDialog(
        Window ownerWindow,
        string header,
        string content,
        MessageBoxButton messageBoxButton,
        string[] buttonTexts = null,
        bool showQuestionAsWarning = false,
        UserChoice checkboxChoice = null);
    MessageBoxResult ShowWarningDialog(Window ownerWindow, string header, string content, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UserChoice checkboxChoice = null);
    MessageBoxResult ShowWarningDialog(string header, string content);
}
