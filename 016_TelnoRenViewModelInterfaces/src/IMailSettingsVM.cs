/*
 * Holds mail server and account settings as bindable properties, a read-only IsOauthProvider flag,
 * Google and Microsoft 365 sub-settings, and commands to test, cancel testing and save.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces;

public interface IMailSettingsVM : IReactiveObject, IEnableLogger
{
    string Username { get; set; }
    string Server { get; set; }
    string Port { get; set; }
    bool UseSSL { get; set; }
    string Email { get; set; }
    string Password { get; set; }
    MailProvider SelectedMailProvider { get; set; }
    bool IsTesting { get; set; }
    bool IsOauthProvider { get; }
    bool TestSuccessful { get; set; }
    
    IGoogleSettingsVM GoogleSettings { get; }
    IMicrosoft365SettingsVM Microsoft365Settings { get; }
    
    MailSettings Settings { get; }
    ICommand CancelTestMailCommand { get; }
    ICommand TestMailSettingsCommand { get; }
    /// <summary>
    /// Saving is a ReactiveCommand taking no input and producing a bool, so callers can observe the
    /// outcome.
    /// </summary>
    ReactiveCommand<Unit, bool> SaveMailSettingCommand { get; }
}
