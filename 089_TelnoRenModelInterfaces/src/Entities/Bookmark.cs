/*
 * Persists a named time marker for a Take through Castle ActiveRecord, storing the time as a tick
 * count and the type GUID as a string, and exposing typed TimeSpan and Guid properties over those
 * columns. Equality comes in two forms: the default Equals and GetHashCode cover the stored id and
 * the owning Take, while BookmarkValueComparer ignores id and Take, so bookmarks on different
 * takes, or unsaved copies with the same values, compare equal. Instances are built either from
 * raw values or from a BookmarkInfo preset.
 */
using System.Diagnostics;
using System.Text;
using Castle.ActiveRecord;
using Castle.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Entities
{
    /// <summary>
    /// Lazy = true lets NHibernate hand out proxies, which is why the mapped members are virtual.
    /// </summary>
    [ActiveRecord("Bookmark", Lazy = true)]
    [DebuggerDisplay("{Name} {Time}")]
    public class Bookmark : EntityBaseClass, IEquatable<Bookmark>, IBookmark
    {

        public Bookmark() { }

        /// <summary>
        /// Leave id at 0 for a new row; the Identity generator fills it in on insert.
        /// </summary>
        public Bookmark(string name, Guid typeID,
            TimeSpan time, bool isDefault, int id = 0)
            : this()
        {
            Name = name;
            TypeID = typeID;
            Time = time;
            IsDefault = isDefault;
            this.id = id;
        }
        /// <summary>
        /// Name and TypeID are copied from the preset, and only the time and flags come from the
        /// caller; isDefault is optional here but required by the other constructor.
        /// </summary>
        public Bookmark(BookmarkInfo presetBookmark,
            TimeSpan time, bool isDefault = false, int id = 0)
            : this()
        {
            Name = presetBookmark.Name;
            TypeID = presetBookmark.TypeID;
            Time = time;
            IsDefault = isDefault;
            this.id = id;
        }

        [PrimaryKey(PrimaryKeyType.Identity, "BookmarkID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        public virtual bool IsDefault { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [BelongsTo("TakeID", Type = typeof(Take), Cascade = CascadeEnum.SaveUpdate)]
        public virtual Take Take { get; set; }

        /// <summary>
        /// This property is not mapped itself; reads and writes go through TimeTicks, one tick
        /// being 100 ns, so 1.5 seconds is stored as 15,000,000.
        /// </summary>
        public virtual TimeSpan Time
        {
            get { return TimeSpan.FromTicks(TimeTicks); }
            set { TimeTicks = value.Ticks; }
        }
        [Property]
        public virtual long TimeTicks { get; set; }

        [Property("TypeID")]
        public virtual string TypeIDString { get; set; }
        /// <summary>
        /// Backed by TypeIDString, which the getter parses on every read, so a null or malformed
        /// string throws; both comparers and GetHashCode read this property too.
        /// </summary>
        public virtual Guid TypeID
        {
            get { return new Guid(TypeIDString); }
            set { TypeIDString = value.ToString(); }
        }
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(" --- Bookmark object ---");
            builder.AppendLine($"Id: {id}");
            builder.AppendLine($"Is default: {IsDefault}");
            builder.AppendLine($"Name: {Name}");
            builder.AppendLine($"Time ticks: {TimeTicks}");
            builder.AppendLine($"Type ID: {TypeIDString}");
            builder.AppendLine(" --- END Bookmark object ---");

            return builder.ToString();
        }

        /// <summary>
        /// Delegates to the entity comparer, so id, IsDefault, Name, Take, Time and TypeID must all
        /// match.
        /// </summary>
        public virtual bool Equals(Bookmark? other)
        {
            return BookmarkEntityComparer.Equals(this, other);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((Bookmark)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same six members the entity comparer checks, keeping equal objects at
            // equal hashes; changing any of them while the object sits in a hash set changes its
            // hash.
            return HashCode.Combine(id, IsDefault, Name, Take, Time, TypeID);
        }

        public static IEqualityComparer<Bookmark> BookmarkEntityComparer { get; } = new BookmarkEqualityComparer();

        public static IEqualityComparer<Bookmark> BookmarkValueComparer { get; } =
            new BookmarkValuesEqualityComparer();

        /// <summary>
        /// Compares only IsDefault, Name, Time and TypeID, ignoring id and Take, to match bookmarks
        /// by content.
        /// </summary>
        private sealed class BookmarkValuesEqualityComparer : IEqualityComparer<Bookmark>
        {
            public bool Equals(Bookmark x, Bookmark y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                return x.IsDefault == y.IsDefault
                       && x.Name == y.Name
                       && x.Time == y.Time
                       && x.TypeID == y.TypeID;
            }

            public int GetHashCode(Bookmark obj)
            {
                unchecked
                {
                    // The multiply-and-xor chain runs unchecked, so overflow wraps. With IsDefault
                    // false the seed is 0, so the next step leaves just the Name hash; true seeds
                    // 1 and gives 397 xor the Name hash.
                    var hashCode = obj.IsDefault.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.Name != null ? obj.Name.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ obj.Time.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.TypeID != default(Guid) ? obj.TypeID.GetHashCode() : 0);

                    return hashCode;
                }
            }
        }

        private sealed class BookmarkEqualityComparer : IEqualityComparer<Bookmark>
        {
            public bool Equals(Bookmark x, Bookmark y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                // Take is compared through object.Equals, so two nulls match and otherwise Take's
                // own Equals decides.
                return x.id == y.id
                       && x.IsDefault == y.IsDefault
                       && x.Name == y.Name
                       && Equals(x.Take, y.Take)
                       && x.Time == y.Time
                       && x.TypeID == y.TypeID;
            }

            public int GetHashCode(Bookmark obj)
            {
                unchecked
                {
                    // Uses the same fold as the value comparer, but seeded with id and with Take's
                    // hash mixed in.
                    var hashCode = obj.id;
                    hashCode = (hashCode * 397) ^ obj.IsDefault.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.Name != null ? obj.Name.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (obj.Take != null ? obj.Take.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ obj.Time.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.TypeID != default(Guid) ? obj.TypeID.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }
    }
}
