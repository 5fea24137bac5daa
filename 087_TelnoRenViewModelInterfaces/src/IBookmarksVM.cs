/*
 * Declares the bookmark view-model contract: two banks of six markers, A1–A6 and B1–B6, which
 * ShowMarkersA and ShowMarkersB show per bank and ResetBookmarksA and ResetBookmarksB reset per
 * bank. Callers load bookmarks for an owning ViewPort through SetBookmarks and report clicks, drag
 * state and position changes through the Fire methods. DraggingStarted and DraggingEnded each
 * carry a ViewPort.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface IBookmarksVM
{ 
    void FireBookmarkClicked            (TimeSpan    time);
    void FireBookmarkIsDraggingChanged  (ViewPort     viewPort, bool dragging, Guid bookmarkTypeID);
    
    event Action<ViewPort>? DraggingStarted;
    event Action<ViewPort>? DraggingEnded;

    bool        IsDragging  { get; set; }
    bool        ShowMarkersA{ get; }
    bool        ShowMarkersB{ get; }
    
    event Action<bool>? IsOpenChanged;
    
    void FireBookmarkPositionChanged(TimeSpan val);
    
    /// <summary>
    /// Because of params, a caller can pass any number of (bookmark type ID, position) tuples,
    /// including none, for the given owner ViewPort.
    /// </summary>
    void SetBookmarks(ViewPort ownerViewPort, params (Guid bookmarkTypeID , TimeSpan bookmarkPosition)[] bookmarksTypeIdAndTime);
    
    IBookmarkMarkerVM MarkerA1  { get; }
    IBookmarkMarkerVM MarkerA2  { get; }
    IBookmarkMarkerVM MarkerA3  { get; }
    IBookmarkMarkerVM MarkerA4  { get; }
    IBookmarkMarkerVM MarkerA5  { get; }
    IBookmarkMarkerVM MarkerA6  { get; }
    
    IBookmarkMarkerVM MarkerB1  { get; }
    IBookmarkMarkerVM MarkerB2  { get; }
    IBookmarkMarkerVM MarkerB3  { get; }
    IBookmarkMarkerVM MarkerB4  { get; }
    IBookmarkMarkerVM MarkerB5  { get; }
    IBookmarkMarkerVM MarkerB6  { get; }
     
    IPlaybackVM Playback { get; set; }
    
    bool IsUnlocked { get; set; }
    
    ICommand ResetBookmarksA { get; }
    ICommand ResetBookmarksB { get; }
}
