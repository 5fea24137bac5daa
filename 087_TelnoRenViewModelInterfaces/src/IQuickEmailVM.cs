/*
 * Backs a quick email dialog with recipient, copy, subject and body fields, address suggestions,
 * and send and cancel commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IQuickEmailVM : IDialogVM
    {
        string EmailTo { get; set; }

        string EmailSubject { get; set; }

        string EmailBody { get; set; }

        string Error { get; }


        string EmailCc { get; set; }

        ObservableCollection<EmailSuggestionVM> EmailSuggestions { get; }

        /// <summary>
        /// Write-only: text is pushed in, and matches are read back from EmailSuggestions.
        /// </summary>
        string SuggestionQuery { set; }

        ICommand CancelCommand { get; }

        ICommand SendCommand { get; }

        event Action SendEmailEvent;

        /// <summary>
        /// Hands out an IMailSettingsVM so mail settings can be shown from this dialog.
        /// </summary>
        event Action<IMailSettingsVM> ShowEmailSettings;
    }
}
