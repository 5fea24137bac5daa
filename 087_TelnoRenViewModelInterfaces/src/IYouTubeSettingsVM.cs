/*
 * Contract a YouTube settings view binds to: editable credentials, a read-only validity flag,
 * save, create-account and test commands, and the TestSuccessfull and IsTesting flags.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface IYouTubeSettingsVM
	{
		string YouTubeUsername { get; set; }
		string YouTubePassword { get; set; }
		bool IsValid { get; }

		ICommand SaveYouTubeCommand { get; }
		ICommand CreateNewYouTubeAccountCommand { get; set; }
		ICommand TestAuthenticationCommand { get; set; }

		bool TestSuccessfull { get; set; }

		bool IsTesting { get; set; }
	}
}
