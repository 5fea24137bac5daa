namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Google account settings: OAuth login and the profile of the logged-in person.
    /// </summary>
    public interface IGoogleSettingsVM : IOAuthLoginAndProfileInfoVM
    {
    }
}
