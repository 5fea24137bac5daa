/*
 * Implements the bookmarks and bookmark-marker interfaces with inert members. BookmarksDesignVM
 * creates a playback object and twelve separate marker objects, split into sets A and B. Its
 * methods do nothing, and it never raises the events it declares.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Sealed, so the declared events can only be raised from inside this class, and nothing here
    /// raises them.
    /// </summary>
    public sealed class BookmarksDesignVM : ReactiveObject, IBookmarksVM
    {
        public BookmarksDesignVM()
        {
            // Created up front so bindings to Playback see an object rather than null.
            Playback = new PlaybackDesignVM();
            // Each marker is its own instance with default values: Time is null, Name is null,
            // IsVisible is false and TypeID is Guid.Empty.
            MarkerA1 = new BookmarkMarkerDVM();
            MarkerA2 = new BookmarkMarkerDVM();
            MarkerA3 = new BookmarkMarkerDVM();
            MarkerA4 = new BookmarkMarkerDVM();
            MarkerA5 = new BookmarkMarkerDVM();
            MarkerA6 = new BookmarkMarkerDVM();


            MarkerB1 = new BookmarkMarkerDVM();
            MarkerB2 = new BookmarkMarkerDVM();
            MarkerB3 = new BookmarkMarkerDVM();
            MarkerB4 = new BookmarkMarkerDVM();
            MarkerB5 = new BookmarkMarkerDVM();
            MarkerB6 = new BookmarkMarkerDVM();
        }

        public bool IsUnlocked { get; set; }
        public void FireBookmarkClicked(TimeSpan time)
        {
        }

        public event Action<ViewPort> DraggingStarted;
        public event Action<ViewPort> DraggingEnded;
        public void FireBookmarkIsDraggingChanged(ViewPort viewPort, bool dragging, Guid bookmarkTypeID)
        {
        }
        /// <summary>
        /// Both marker sets are reported as shown, so bound views lay out all twelve markers.
        /// </summary>
        public bool ShowMarkersA { get; } = true;
        public bool ShowMarkersB { get; } = true;
        public bool IsDragging { get; set; }
        public MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }
        public event Action<bool> IsOpenChanged;

        public void FireBookmarkPositionChanged(TimeSpan val)
        {
        }

        /// <inheritdoc />
        public void SetBookmarks(ViewPort ownerViewPort, params (Guid bookmarkTypeID, TimeSpan bookmarkPosition)[] bookmarksTypeIdAndTime)
        {
        }

        public IBookmarkMarkerVM MarkerA1 { get; set; }
        public IBookmarkMarkerVM MarkerA2 { get; set; }
        public IBookmarkMarkerVM MarkerA3 { get; set; }
        public IBookmarkMarkerVM MarkerA4 { get; set; }
        public IBookmarkMarkerVM MarkerA5 { get; set; }
        public IBookmarkMarkerVM MarkerA6 { get; set; }
        public IBookmarkMarkerVM MarkerB1 { get; set; }
        public IBookmarkMarkerVM MarkerB2 { get; set; }
        public IBookmarkMarkerVM MarkerB3 { get; set; }
        public IBookmarkMarkerVM MarkerB4 { get; set; }
        public IBookmarkMarkerVM MarkerB5 { get; set; }
        public IBookmarkMarkerVM MarkerB6 { get; set; }
        public IPlaybackVM Playback { get; set; }
        /// <summary>
        /// Left null unless a caller assigns them.
        /// </summary>
        public ICommand ResetBookmarksA { get; set; }
        public ICommand ResetBookmarksB { get; set; }
    }

    /// <summary>
    /// A plain data holder with no change notification, so edits after binding are not pushed to
    /// the view.
    /// </summary>
    public sealed class BookmarkMarkerDVM : IBookmarkMarkerVM
    {
        public TimeSpan? Time { get; set; }
        public BookmarkButtonState State { get; set; }
        public string Name { get; set; }
        public Guid TypeID { get; set; }
        public bool IsVisible { get; set; }
    }
}
