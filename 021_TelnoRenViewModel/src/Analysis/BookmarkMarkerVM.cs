/*
 * Builds one bookmark marker from the bookmark at a given slot of a list. A slot past the end of
 * the list gives a hidden marker whose other properties are left at their defaults.
 */
using System;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class BookmarkMarkerVM : ReactiveObject, IBookmarkMarkerVM
    {
        public BookmarkMarkerVM(int index, BookmarkList bookmarks, TimeSpan timeLineOffset, bool isDefault)
        {
            // With three bookmarks, indexes 0 to 2 are visible; index 3 leaves Name and Time null
            // and TypeID empty.
            IsVisible = bookmarks.Count > index;
            if (IsVisible)
            {
                var bookmark = bookmarks[index];
                Name = bookmark.Name;
                TypeID = bookmark.TypeID;
                State = isDefault ? BookmarkButtonState.Default : BookmarkButtonState.Analyzed;
                // Shifts the bookmark time onto the timeline; for example, 5 s plus a 2 s offset
                // gives 7 s.
                Time = bookmark.Time + timeLineOffset;
            }
        }

        public bool IsVisible
        {
            get;
        }

        public string Name
        {
            get;
        }

        public BookmarkButtonState State
        {
            get;
        }

        public TimeSpan? Time
        {
            get;
        }

        public Guid TypeID
        {
            get;
        }
    }
}
