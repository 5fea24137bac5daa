/*
 * Gives a setting one settable Override flag.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingOverrideVM
    {        

        bool Override { get; set; }

    }
}
