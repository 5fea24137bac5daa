/*
 * Extends the OAuth login base with three profile values, full name, email and image file path,
 * which only derived classes can set, each change passing through SetValue.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

public abstract class OAuthAndProfileInfoLoginVM : OAuthLoginVM, IOAuthLoginAndProfileInfoVM
{
    private string? _personFullName;
    private string? _personEmail;
    private string? _profileImageFilePath;

    public string? PersonFullName
    {
        get => _personFullName;
        protected set => SetValue(ref _personFullName, value);
    }

    public string? PersonEmail
    {
        get => _personEmail;
        protected set => SetValue(ref _personEmail, value);
    }

    public string? ProfileImageFilePath
    {
        get => _profileImageFilePath;
        protected set => SetValue(ref _profileImageFilePath, value);
    }
}
