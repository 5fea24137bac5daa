/*
 * Wraps one bookmark as a selectable entry that has value equality. The constructor copies the
 * bookmark's type ID as text and its name. Equality and hashing use only those two strings, so two
 * entries made from bookmarks with the same type and name match. The mutable `IsSelected` flag
 * plays no part in equality.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System;

namespace TelnoRen.ViewModel.Analysis.Tools
{
    public sealed class SyncToolEntryVM : ReactiveObject, ISyncToolEntryVM, IEquatable<ISyncToolEntryVM>
    {
        /// <summary>
        /// Backing field for `IsSelected`. It is left out of equality and the hash, so toggling it
        /// never moves an entry inside a hash set or dictionary.
        /// </summary>
        private bool _isSelected;

        public SyncToolEntryVM(Bookmark bookmark)
        {
            BookmarkTypeID = bookmark.TypeID.ToString();
            Title = bookmark.Name;
        }

        public string BookmarkTypeID { get; }

        public bool IsSelected
        {
            get => _isSelected;
            // `RaiseAndSetIfChanged` raises a change notification only when the new value differs
            // from the stored one.
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public string Title { get; }

        public bool Equals(ISyncToolEntryVM other)
        {
            return string.Equals(BookmarkTypeID, other?.BookmarkTypeID) && string.Equals(Title, other?.Title);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime-type check rather than `is`, so an object of any other type never
            // compares equal.
            if (obj.GetType() != GetType()) return false;

            // The cast makes overload resolution pick `Equals(ISyncToolEntryVM)`, which compares
            // the two strings.
            return Equals((SyncToolEntryVM)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds both hashes into one, with a null string counting as 0. For example,
                // hashes 2 and 5 give (2 * 397) ^ 5 = 799. `unchecked` lets the multiplication
                // wrap instead of overflowing.
                return ((BookmarkTypeID != null ? BookmarkTypeID.GetHashCode() : 0) * 397) ^
                       (Title != null ? Title.GetHashCode() : 0);
            }
        }

        public static bool operator ==(SyncToolEntryVM left, SyncToolEntryVM right)
        {
            // Static `object.Equals` returns true when both sides are null and false when only one
            // is, and otherwise calls the instance override.
            return Equals(left, right);
        }

        public static bool operator !=(SyncToolEntryVM left, SyncToolEntryVM right)
        {
            return !Equals(left, right);
        }
    }
}
