/*
 * Root of the setting interfaces here, carrying only a get-only name.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingVM
    {
        string Name { get; }
    }

}
