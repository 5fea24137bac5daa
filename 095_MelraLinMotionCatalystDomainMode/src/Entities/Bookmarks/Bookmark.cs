/*
 * Entity for a named time mark, optionally tied to a take through TakeId, with value-style
 * equality over its own stored fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Diagnostics;


namespace MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks
{
    [DebuggerDisplay("{Name} {Time}")]
    public class Bookmark
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// used for take-level tags, which are not editable or
        /// removable by the user.
        /// </summary>
        public bool IsDefault { get; set; }

        public string Name { get; set; } = string.Empty;

        public int? TakeId { get; set; }

        [ForeignKey(nameof(TakeId))]
        public virtual Takes.Take Take { get; set; }

        public TimeSpan Time { get; set; }

        public Guid TypeID { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type check means an instance of a subclass never equals a plain
            // Bookmark, even when all fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((Bookmark)obj);
        }

        /// <summary>
        /// Compares Id, IsDefault, Name, Time and TypeID but not TakeId or Take, so bookmarks on
        /// different takes with otherwise matching fields are equal.
        /// </summary>
        private bool Equals(Bookmark other)
        {
            return Id == other.Id
                && IsDefault == other.IsDefault
                && Name == other.Name
                && Time.Equals(other.Time)
                && TypeID.Equals(other.TypeID);
        }

        /// <summary>
        /// Hashes the same five fields Equals compares, so equal bookmarks share a hash; changing
        /// one while the bookmark is a set member or dictionary key loses it.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Id, IsDefault, Name, Time, TypeID);
    }
}
