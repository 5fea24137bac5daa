/*
 * Declares a data box that combines stance details with a read-only collection of plate layout
 * entries, a rotation value, a busy flag, and a settable StanceDetailsDisplayMode next to a
 * command named for changing it.
 */
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxPressureAndStanceVM : IDataBoxVM, IReactiveObject, IDisposable
    {
        IStanceDetailsVM StanceDetails { get; }

        ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }

        bool IsBusy { get; }

        double Rotation { get; }

        StanceDetailsDisplayMode StanceDetailsDisplayMode { get; set; }

        ICommand ChangeStanceDetailsDisplayModeCommand { get; }
    }
}
