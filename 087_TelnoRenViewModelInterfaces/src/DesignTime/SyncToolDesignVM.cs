/*
 * Offers three sync entries, one each for the takeaway, top and impact key points, each with a
 * display title, and marks the tool enabled. No entry is selected at start, so SelectedSyncType is
 * null until something sets it.
 */
using System.Collections.ObjectModel;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class SyncToolDesignVM : ISyncToolVM
    {
        #region Constructors

        public SyncToolDesignVM()
        {
            // A bound list shows the entries in the order written here. SyncTypes has a public
            // setter, so the whole collection can be replaced rather than edited.
            SyncTypes = new ObservableCollection<ISyncToolEntryVM>
            {
                new SyncToolEntryDesignVM(KeyPointTypes.Takeaway) { Title = "Start Of Takeaway" },
                new SyncToolEntryDesignVM(KeyPointTypes.Top) { Title = "Top Of Backswing" },
                new SyncToolEntryDesignVM(KeyPointTypes.Impact) { Title = "Impact" }
            };
            IsEnabled = true;
        }

        #endregion

        #region Properties

        public bool IsEnabled
        {
            get;
            set;
        }

        public ObservableCollection<ISyncToolEntryVM> SyncTypes
        {
            get;
            set;
        }

        public ISyncToolEntryVM SelectedSyncType
        {
            get;
            set;
        }

        #endregion


    }
}
