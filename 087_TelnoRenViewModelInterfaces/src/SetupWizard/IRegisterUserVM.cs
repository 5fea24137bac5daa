/*
 * Declares the setup wizard's user registration step. It holds name, email and password fields,
 * mail and Google settings, separate imperial and metric flags, and a sounds option.
 */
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
