/*
 * Holds fixed sample registration values for the designer as plain auto-properties that nothing
 * validates or observes. The constructor fills the names, e-mail, password, imperial units and
 * sounds, and leaves IsMetricSelected false. MailSettings and GoogleSettings create a new design
 * object on every read, so a change made to one is gone on the next read.
 */
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Design.SetupWizard
{
    public sealed class RegisterUserDesignVM : IRegisterUserVM
    {
        public RegisterUserDesignVM()
        {
            FirstName = "Alex";
            LastName = "Sample";
            EmailAddress = "contact@company.example";
            Password = "<password>";
            IsImperialSelected = true;
            UseSounds = true;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public string Password { get; set; }

        public IMailSettingsVM MailSettings => new MailSettingsDesignVM();

        public IGoogleSettingsVM GoogleSettings => new OAuthLoginAndProfileInfoDesignVM();

        public bool IsMetricSelected {get; set;}

        public bool UseSounds { get; set; }

        public bool IsImperialSelected { get; set; }
    }
}
