/*
 * Design-time YouTube settings with sample credentials set in the constructor. IsValid always
 * returns true, so bindings see a valid form. The three commands stay null and both test flags
 * stay false.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class YouTubeSettingsDesignVM : IYouTubeSettingsVM
	{
		public string YouTubeUsername { get; set; }
		public string YouTubePassword { get; set; }
		public bool IsValid { get { return true; } }

		public ICommand SaveYouTubeCommand { get; private set; }
		public ICommand CreateNewYouTubeAccountCommand { get; set; }
		public ICommand TestAuthenticationCommand { get; set; }

		public bool TestSuccessfull { get; set; }

		public bool IsTesting { get; set; }

		public YouTubeSettingsDesignVM()
		{
			YouTubeUsername = "TestUser";
			YouTubePassword = "Password";
		}
	}
}
