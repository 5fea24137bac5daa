/*
 * Holds a take's bookmark list as an observable and lets callers set, update by index or by type
 * id, look up or reset bookmarks, and it reports disposal through ICancelable.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public interface IBookmarksModel : ICancelable
{
	IObservable<BookmarkList> Bookmarks { get; }
	IObservable<bool> AreSet { get; }

	Task SetBookmarksAsync(BookmarkList bookmarks);
	/// <summary>
	/// Lookups by index or by type return a nullable time, so a caller must handle null.
	/// </summary>
	TimeSpan? TryGetBookmark(int mBookmarkIndex);
	TimeSpan? TryGetBookmark(Guid bookmarkType);
	Task<BookmarkList> UpdateBookmarksAsync(params (Guid bookmarkTypeId, TimeSpan newTime)[] bookmarksTypeIdAndTime);
	Task<BookmarkList> UpdateBookmarkPositionAsync(int mBookmarkIndex, TimeSpan playbackPosition);
	void ResetBookmarks();
}
