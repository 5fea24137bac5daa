/*
 * An extended setting whose Value method returns a System.Action, with Do and DoCommand alongside.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingActionVM : ISettingExVM
    {
        System.Action Value();

        void Do();

        ICommand DoCommand { get; }
    }
}
