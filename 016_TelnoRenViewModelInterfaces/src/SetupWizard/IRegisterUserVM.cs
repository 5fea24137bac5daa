/*
 * User registration for the setup wizard. It holds name, email and password fields, mail and
 * Google settings, imperial and metric unit flags and a sounds toggle.
 */
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

public interface IRegisterUserVM
{
    string FirstName { get; set; }

    string LastName { get; set; }

    string EmailAddress { get; set; }

    string Password { get; set; }

    IMailSettingsVM MailSettings { get; }

    IGoogleSettingsVM GoogleSettings { get; }

    bool IsImperialSelected { get; set; }

    bool IsMetricSelected { get; set; }

    bool UseSounds { get; set; }
}
