/*
 * Holds editable mail server settings and the chosen provider, with commands to test, cancel a
 * test and save. Saving yields a bool.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface IMailSettingsVM : IReactiveObject, IEnableLogger
	{
		string Username { get; set; }
		string Server { get; set; }
		/// <summary>
		/// Port is typed as a string, not a number.
		/// </summary>
		string Port { get; set; }
		bool UseSSL { get; set; }
		string Email { get; set; }
		string Password { get; set; }
        MailProvider SelectedMailProvider { get; set; }
		bool IsTesting { get; set; }
        /// <summary>
        /// Read-only, unlike the server and credential fields; Google and Microsoft 365 settings
        /// have their own view-models below.
        /// </summary>
        bool IsOauthProvider { get; }
		bool TestSuccessful { get; set; }
		IGoogleSettingsVM GoogleSettings { get; }
		IMicrosoft365SettingsVM Microsoft365Settings { get; }
		MailSettings Settings { get; }
		ICommand CancelTestMailCommand { get; }
		ICommand TestMailSettingsCommand { get; }
		ReactiveCommand<Unit, bool> SaveMailSettingCommand { get; }
	}
}
