using System;
using System.Windows.Input;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.VM;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// A single design class serves as the Google, Microsoft 365 and generic OAuth profile view
    /// model.
    /// </summary>
    [UsedImplicitly]
    public class OAuthLoginAndProfileInfoDesignVM : ViewModelDialogBase, IGoogleSettingsVM, IOAuthLoginAndProfileInfoVM, IMicrosoft365SettingsVM
    {
        #region Construction
        /// <summary>
        /// Sample profile values with IsAuthenticated true, so the designer shows the signed-in
        /// layout.
        /// </summary>
        public OAuthLoginAndProfileInfoDesignVM()
        {
            PersonFullName = "Jane Sample";
            PersonEmail = "jane.sample@mail.example";
            ProfileImageFilePath = "http://1.vgc.no/drfront/images/2015/05/20/c=12,0,929,635;w=316;h=216;215623.jpg";
            IsAuthenticated = true;
        }
        #endregion

        #region IReactiveValidation methods
        public string Error { get; private set; }
        #endregion

        #region Implementation of IOAuthLoginAndProfileInfoVM

        public ICommand AuthenticateCommand { get; private set; }

        public ICommand CheckAuthenticationCommand { get; private set; }

        /// <summary>
        /// Get-only, set once in the constructor. The design instance always reports as signed in.
        /// </summary>
        public bool IsAuthenticated { get; }

        public bool IsLoginInProgress { get; private set; }

        public ICommand ClearAuthenticationCommand { get; private set; }

        #endregion

        #region Events
        public event Action<IOAuthBrowserParser>? ShowOAuthWindow;
        #endregion

        #region Implementation of IOAuthForProfileInfoVM
        /// <summary>
        /// Gets the full name of the person. This may be a combination of first and last name. Typically empty
        /// prior to authentication.
        /// </summary>
        public string PersonFullName { get; }

        /// <summary>
        /// Gets the email. Typically empty prior to authentication.
        /// </summary>
        public string? PersonEmail { get; }

        /// <summary>
        /// Gets the profile image file path. Typically empty prior to authentication.
        /// </summary>
        public string ProfileImageFilePath { get; }
        #endregion
    }
}
