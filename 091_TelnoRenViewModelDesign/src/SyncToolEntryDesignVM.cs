/*
 * Holds one design-time sync entry whose equality depends only on Title and BookmarkTypeID,
 * ignoring IsSelected. The object Equals override, GetHashCode and both operators all lead to that
 * same comparison.
 */
using System;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class SyncToolEntryDesignVM : ISyncToolEntryVM, IEquatable<ISyncToolEntryVM>
    {
        public string Title { get; set;}

        public bool IsSelected {get;set;}

        public string BookmarkTypeID { get; set; }
        
        public bool Equals(ISyncToolEntryVM? other)
        {
            // A null other yields null for both compared values, so an entry whose Title and
            // BookmarkTypeID are both null counts as equal to null.
            return string.Equals(Title, other?.Title) && string.Equals(BookmarkTypeID, other?.BookmarkTypeID);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime type check: an object of another ISyncToolEntryVM class is unequal
            // here, even when the typed Equals above would match it.
            if (obj.GetType() != GetType()) return false;
            return Equals((SyncToolEntryDesignVM) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the Title hash by 397 before the XOR means swapping Title and
                // BookmarkTypeID usually changes the result; unchecked lets the product wrap on
                // overflow instead of throwing.
                return ((Title != null ? Title.GetHashCode() : 0)*397) ^ (BookmarkTypeID != null ? BookmarkTypeID.GetHashCode() : 0);
            }
        }

        public static bool operator ==(SyncToolEntryDesignVM left, SyncToolEntryDesignVM right)
        {
            // Calls the static object.Equals, which returns true for the same reference, false if
            // exactly one side is null, and otherwise uses the Equals override above.
            return Equals(left, right);
        }

        public static bool operator !=(SyncToolEntryDesignVM left, SyncToolEntryDesignVM right)
        {
            return !Equals(left, right);
        }
    }
}
