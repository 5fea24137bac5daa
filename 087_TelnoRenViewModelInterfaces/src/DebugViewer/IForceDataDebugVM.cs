/*
 * Disposable source of a read-only, change-notifying collection of per-force-plate debug items.
 */
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer
{
    public interface IForceDataDebugVM : IDisposable
    {
        ReadOnlyObservableCollection<IForcePlateDebugVM> ForcePlates { get; }

    }
}
