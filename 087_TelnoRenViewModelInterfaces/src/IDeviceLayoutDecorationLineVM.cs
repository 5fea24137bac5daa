/*
 * Describes a plate layout entry that is also a reactive, logging-capable view model carrying two
 * read-only coordinate pairs, (X1, Y1) and (X2, Y2).
 */
using Splat;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDeviceLayoutDecorationLineVM : IPlateLayoutEntryVM, ReactiveUI.IReactiveObject, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging, IEnableLogger
    {
        double X1 { get; }
        double X2 { get; }
        double Y1 { get; }
        double Y2 { get; }
    }
}
