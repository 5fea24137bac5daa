/*
 * The long counterpart of the double range setting, with a nullable default, bounds and step and a
 * reset command.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingValueLongRangeVM : ISettingValueVM<long>
    {
        long? Default { get; }

        long? Max { get; }

        long? Min { get; }

        ICommand ResetToDefaultValueCommand { get; }

        long? Step { get; }
    }
}
