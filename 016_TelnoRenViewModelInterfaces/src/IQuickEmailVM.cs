/*
 * Holds an email draft's recipients, subject and body, address suggestions, error text, and send
 * and cancel commands.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface IQuickEmailVM : IDialogVM
{
    string EmailTo { get; set; }
    
    string EmailSubject { get; set; }
    
    string EmailBody { get; set; }
    
    string Error { get; }
    
    string EmailCc { get; set; }

    ObservableCollection<EmailSuggestionVM> EmailSuggestions { get;  }

    /// <summary>
    /// Write-only, so a view can push typed text in but cannot read it back.
    /// </summary>
    string SuggestionQuery { set; }

    ICommand CancelCommand { get; }

    ICommand SendCommand { get; }

    event Action SendEmailEvent;

    event Action<IMailSettingsVM>? ShowEmailSettings;
}
