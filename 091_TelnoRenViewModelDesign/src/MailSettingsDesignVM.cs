/*
 * Design-time mail settings view model. It fills the manual server fields with fixed sample values
 * and selects the custom provider, so a designer shows the hand-entered server form. The Google,
 * Microsoft 365 and Settings members are expression-bodied and return null on every read.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.VM;
using JetBrains.Annotations;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// ViewModel for the Mail Settings.
    /// </summary>
    [UsedImplicitly]
    public sealed class MailSettingsDesignVM : ViewModelDialogReactiveBase, IMailSettingsVM
    {
        public string? TestMailResponse { get; set; }

        public ICommand TestMailSettingsCommand { get; private set; }

        public ReactiveCommand<Unit, bool> SaveMailSettingCommand { get; private set; }

        public MailProvider SelectedMailProvider { get; set; }


        public bool IsOauthProvider { get; private set; }

        public bool IsTesting { get; set; }

        public bool TestSuccessful { get; set; }

        /// <summary>
        /// Returns null on each read, so bindings into this sub-view model find nothing to display.
        /// </summary>
        public IGoogleSettingsVM GoogleSettings => null;

        public IMicrosoft365SettingsVM Microsoft365Settings => null;

        public MailSettings Settings => null;

        public ICommand CancelTestMailCommand { get; private set; }

        #region Properties

        public string Username { get; set; }
        public string Server { get; set; }
        public string Port { get; set; }
        public bool UseSSL { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        #endregion
        #region Constructors

        public MailSettingsDesignVM()
        {
            Email = "test@email.com";
            Server = "smtp.gmail.com";
            // Port is a string property. Formatting with the invariant culture gives the text
            // "587" whatever the machine's regional settings are.
            Port = 587.ToString(System.Globalization.CultureInfo.InvariantCulture);
            UseSSL = true;
            Password = "password";
            // Custom is chosen so the manual SMTP fields above are the ones on display.
            SelectedMailProvider = MailProvider.Custom;
            // Set after SelectedMailProvider. None of these are notifying properties, so the order
            // of assignment has no visible effect.
            Username = "username";
        }
        #endregion
    }
}
