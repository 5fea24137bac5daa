/*
 * A setting whose value is a System.Action, paired with a DoCommand.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingValueActionVM : ISettingValueVM<System.Action>
    {
        ICommand DoCommand { get; }
    }
}
