/*
 * Holds the data for one sync-tool entry, namely two images, a title and a key point, as plain
 * settable properties. The constructor assigns none of them, so each starts at its type's default
 * value.
 */
using System.Windows.Media;
using TelnoRen.Common;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class SyncToolEntryDesignVM : ISyncToolEntryVM
    {
        public SyncToolEntryDesignVM(KeyPointTypes keyPointType)
        {
        }
        #region ISyncToolEntryVM Members

        public ImageSource ImageA
        {
            get;
            set;
        }

        public ImageSource ImageB
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public KeyPointTypes KeyPoint
        {
            get;
            set;
        }

        #endregion
    }
}
