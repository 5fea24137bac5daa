/*
 * Declares a disposable stack of warning strings held in a read-only observable collection, with a
 * dismiss command, a flag saying whether dismissal is allowed, and a ShowWarnings flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxWarningsStackVM : IDisposable
    {
        ReadOnlyObservableCollection<string> Warnings { get; }

        bool CanDismiss { get; }

        ICommand DismissCommand { get; }

        bool ShowWarnings { get; }
    }
}
