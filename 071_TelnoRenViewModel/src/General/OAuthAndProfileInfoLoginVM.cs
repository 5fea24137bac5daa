/*
 * Adds the signed-in person's name, email and profile image path to the OAuth login view model as
 * change-notifying properties. The setters are protected, so only derived sign-in view models fill
 * them, and bound views refresh whenever a value changes.
 */
using TelnoRen.ViewModel.Interfaces;
using ReactiveUI;

namespace TelnoRen.ViewModel.General
{
    public abstract class OAuthAndProfileInfoLoginVM : OAuthLoginVM, IOAuthLoginAndProfileInfoVM
    {
        private string? _personFullName;
        private string? _personEmail;
        private string? _profileImageFilePath;

        public string? PersonFullName
        {
            get => _personFullName;
            protected set => _personFullName = this.RaiseAndSetIfChanged(ref _personFullName, value);
        }

        public string? PersonEmail
        {
            get => _personEmail;
            protected set => _personEmail = this.RaiseAndSetIfChanged(ref _personEmail, value);
        }

        public string? ProfileImageFilePath
        {
            get => _profileImageFilePath;
            protected set => _profileImageFilePath = this.RaiseAndSetIfChanged(ref _profileImageFilePath, value);
        }
    }
}
