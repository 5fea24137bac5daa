/*
 * A double-valued setting with an optional default, minimum, maximum and step, each nullable, and
 * a command for resetting to the default.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingValueDoubleRangeVM : ISettingValueVM<double>
    {
        double? Default { get; }

        double? Max { get; }

        double? Min { get; }

        ICommand ResetToDefaultValueCommand { get; }

        double? Step { get; }

    }
}
