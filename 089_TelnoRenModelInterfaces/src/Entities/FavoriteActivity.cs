/*
 * Persists one favourite activity enum value per row, with equality based on the database id
 * alone.
 */
using System.Text;
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("FavoriteActivity", Lazy = true)]
    public class FavoriteActivity : EntityBaseClass, IEquatable<FavoriteActivity>
    {
        [PrimaryKey(PrimaryKeyType.Identity, "FavoriteActivityID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }
        [Property]
        public virtual MelraLin.DomainModel.Core.ActivityEnum Activity { get; set; }

        public FavoriteActivity()
        {
        }

        public FavoriteActivity(MelraLin.DomainModel.Core.ActivityEnum activity)
        {
            Activity = activity;
        }

        public override string ToString()
        {
            var strb = new StringBuilder();
            strb.AppendLine(" --- Favorite Activity --- ");
            strb.AppendLine($"Activity: {Activity}");

            return strb.ToString();
        }

        /// <summary>
        /// Only id is compared and Activity plays no part, so two distinct unsaved instances, both
        /// at id 0, count as equal.
        /// </summary>
        public virtual bool Equals(FavoriteActivity? other)
        {
            // The cast to object makes the null test bypass any overloaded operator.
            if ((object)other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return id == other.id;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The runtime types must match exactly before the id comparison runs.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((FavoriteActivity)obj);
        }
    }
}
