namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Microsoft 365 account settings: OAuth login and the profile of the logged-in person.
    /// </summary>
    public interface IMicrosoft365SettingsVM : IOAuthLoginAndProfileInfoVM
    {
    }
}
