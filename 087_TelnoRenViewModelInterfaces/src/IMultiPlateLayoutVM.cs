using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Multiplate VM
    /// </summary>
    public interface IMultiPlateLayoutVM : IReactiveObject, IDisposable
    {
        /// <summary>
        /// Collection of child layout VMs
        /// </summary>
        ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }

        /// <summary>
        /// Snapshots of the child layout VMs
        /// </summary>
        IObservable<IReadOnlyCollection<IPlateLayoutEntryVM>> LayoutEntriesSnapshots { get; }

        /// <summary>
        /// Rotation angle (0, 90, 180, 270)
        /// </summary>
        double Rotation { get; }
    }

}
