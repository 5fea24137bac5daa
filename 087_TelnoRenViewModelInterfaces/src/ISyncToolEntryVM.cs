using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Sync tool entry VM
    /// </summary>
    public interface ISyncToolEntryVM
        : IEquatable<ISyncToolEntryVM>
    {
        /// <summary>
        /// Sync title
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Indicates if this item is selected
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Bookmark type ID
        /// </summary>
        string BookmarkTypeID { get; }
    }
}
