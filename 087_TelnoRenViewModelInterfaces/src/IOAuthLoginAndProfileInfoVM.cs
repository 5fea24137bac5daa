namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// OAuth login VM
    /// </summary>
    public interface IOAuthLoginAndProfileInfoVM : IOAuthLoginVM
    {
        /// <summary>
        /// The person's full name.
        /// Empty if not logged in.
        /// </summary>
        string PersonFullName { get; }

        /// <summary>
        /// The person's email.
        /// Empty if not logged in.
        /// </summary>
        string PersonEmail { get; }

        /// <summary>
        /// The URI of the profile image.
        /// Empty if not logged in or no image is available.
        /// </summary>
        string ProfileImageFilePath { get; }
    }
}
