using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Sync tool VM
    /// </summary>
    public interface ISyncToolVM 
        : IDisposable
    {
        /// <summary>
        /// Gets or sets if the option to start syncing is available
        /// </summary>
        bool EnableSyncButton { get; }

        /// <summary>
        /// Gets or sets if start syncing is currently possible
        /// </summary>
        bool CanSync { get; }

        /// <summary>
        /// Gets the current sync types
        /// </summary>
        ReadOnlyObservableCollection<ISyncToolEntryVM> SyncTypes { get; }

        /// <summary>
        /// Gets or sets the currently selected sync type
        /// </summary>
        ISyncToolEntryVM SelectedSyncType { get; set; }

        /// <summary>
        /// Gets or sets whether the syncing is currently in progress
        /// </summary>
        bool IsSynced { get; }
    }
}
