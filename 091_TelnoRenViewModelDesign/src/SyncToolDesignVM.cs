/*
 * Provides design-time sync tool data: three sync types with the Impact entry flagged selected,
 * syncing allowed and the sync button enabled, and a Dispose that does nothing.
 */
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SyncToolDesignVM : ISyncToolVM
    {
        public bool IsSynced { get; set; }
        
        public bool CanSync { get; }
        
        public bool EnableSyncButton { get; } = true;
        
        public ReadOnlyObservableCollection<ISyncToolEntryVM> SyncTypes { get; }
        
        public ISyncToolEntryVM SelectedSyncType { get; set; }
        
        public SyncToolDesignVM()
        {
            // SelectedSyncType is never assigned, so the only selection shown is the IsSelected
            // flag on the Impact entry.
            SyncTypes = new ReadOnlyObservableCollection<ISyncToolEntryVM>(new ObservableCollection<ISyncToolEntryVM>
            {
                new SyncToolEntryDesignVM {Title = "Start of Take Away"},
                new SyncToolEntryDesignVM {Title = "Top of Backswing"},
                new SyncToolEntryDesignVM {Title = "Impact", IsSelected = true}
            });
            
            // CanSync has no setter, so the constructor is the only place it can be set; like
            // EnableSyncButton, it is true for every instance.
            CanSync = true;
        }
        
        public void Dispose()
        {
            
        }
    }
}
