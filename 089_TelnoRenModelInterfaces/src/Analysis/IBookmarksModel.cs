using System;
using System.Threading.Tasks;
using System.Reactive.Disposables;

namespace TelnoRen.Model.Interfaces.Analysis
{
    /// <summary>
    /// Holds bookmark for the clip that can be then displayed on a playback slider of this clip
    /// </summary>
    public interface IBookmarksModel : IDisposable, ICancelable
    {
        IObservable<Bookmarks> Bookmarks { get; }

        void SetBookmarks(Bookmarks bookmarks);
        /// <summary>
        /// Null when no bookmark exists for the index or type, rather than throwing.
        /// </summary>
        TimeSpan? TryGetBookmark(int mBookmarkIndex);
        TimeSpan? TryGetBookmark(Guid bookmarkType);
        /// <summary>
        /// Each tuple pairs a bookmark type with its new position; the task yields the resulting
        /// bookmark set.
        /// </summary>
        Task<Bookmarks> UpdateBookmarksAsync((Guid bookmarkTypeId, TimeSpan playbackPosition)[] bookmarksTypeIdAndTime);

        Task<Bookmarks> UpdateBookmarkPositionAsync(int mBookmarkIndex, TimeSpan playbackPosition);

        void ResetBookmarks();
    }
}
