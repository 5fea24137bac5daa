/*
 * Supplies a quick email dialog model with sample recipients, subject, body, an error message and
 * two address suggestions. The text properties are plain auto-properties that store edits without
 * notifying. The commands are null and neither event is raised, so nothing is sent or opened.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design.Dialogs
{
    public class QuickEmailDesignVM : ViewModelDialogBase, IQuickEmailVM
    {
        #region Constructors

        public QuickEmailDesignVM()
        {
            this.EmailTo = "someuser@mail.example";
            // A long comma-separated list, giving the Cc field far more text to lay out than the
            // To field.
            this.EmailCc =
                "user1@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example, user2@mail.example";
            this.EmailSubject = "This is a subject";
            this.EmailBody = "Sed ut perspiciatis unde omnis iste natus error sit voluptatem accusantium doloremque laudantium, totam rem aperiam, eaque ipsa quae ab illo inventore veritatis et quasi architecto beatae vitae dicta sunt explicabo. Nemo enim ipsam voluptatem quia voluptas sit aspernatur aut odit aut fugit, sed quia consequuntur magni dolores eos qui ratione voluptatem sequi nesciunt. Neque porro quisquam est, qui dolorem ipsum quia dolor sit amet, consectetur, adipisci velit, sed quia non numquam eius modi tempora incidunt ut labore et dolore ";

            // Error is get-only, so this message stays set for the object's whole lifetime.
            this.Error = "Example error that can occur.";
        }

        #endregion

        #region Public Properties

        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public string Error { get; }

        /// <summary>
        /// Filled by the property initializer, which runs before the constructor body.
        /// </summary>
        public ObservableCollection<EmailSuggestionVM> EmailSuggestions { get; } =
            new ObservableCollection<EmailSuggestionVM>(new[] { new EmailSuggestionVM() { Email = "sample_user@mail" }, new EmailSuggestionVM() { Email = "sampleuser@mail" } });

        public string EmailCc { get; set; }
        /// <summary>
        /// Never assigned, so the query starts null.
        /// </summary>
        public string SuggestionQuery { get; set; }
        public ICommand CancelCommand { get; }
        public ICommand SendCommand { get; }
        #endregion Public Properties

        #region Public Events

        public event Action SendEmailEvent;

        public event Action<IMailSettingsVM> ShowEmailSettings;
        #endregion Public Events
    }
}
