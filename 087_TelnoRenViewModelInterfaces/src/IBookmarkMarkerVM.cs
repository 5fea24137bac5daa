/*
 * Read-only state of one bookmark marker; Time is nullable, so a marker can exist without a
 * position.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces;

public interface IBookmarkMarkerVM
{
    TimeSpan?           Time    { get; }
    BookmarkButtonState State   { get; }
    string              Name    { get; }
    Guid                TypeID  { get; }
    bool                IsVisible { get; }
}
