/*
 * Design-time registration form filled with a sample name, email and password, with imperial units
 * and sounds switched on. MailSettings and YouTubeSettings build a new design model on every read,
 * so two reads never return the same instance.
 */
using System.Windows;
using ActiveSharp;
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Interfaces.DesignTime.SetupWizard
{
	public class RegisterUserDesignVM : IRegisterUserVM
	{
		public RegisterUserDesignVM()
		{
			FirstName = "Jane";
			LastName = "Doe";
			EmailAddress = "jane.doe@mail.example";
			Password = "Password";
			IsImperialSelected = true;
			UseSounds = true;
		}

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string EmailAddress { get; set; }

		public string Password { get; set; }
		
		public IMailSettingsVM MailSettings { get { return new MailSettingsDesignVM(); } }
		public IYouTubeSettingsVM YouTubeSettings { get { return new YouTubeSettingsDesignVM(); } }

		/// <summary>
		/// Never set, so it stays false while IsImperialSelected is true.
		/// </summary>
		public bool IsMetricSelected { get; set; }
		public bool UseSounds { get; set; }
		public bool IsImperialSelected { get; set; }
	}
}
