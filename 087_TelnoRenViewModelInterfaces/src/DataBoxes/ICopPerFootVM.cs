/*
 * Declares a reactive, logging-capable view model that exposes cop-per-foot data and a flag for
 * showing it.
 */
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes
{
    public interface ICopPerFootVM : ReactiveUI.IReactiveObject, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging, IEnableLogger
    {
        ICopPerFootData Data { get; }
        bool ShowCopPerFoot { get; }
    }
}
