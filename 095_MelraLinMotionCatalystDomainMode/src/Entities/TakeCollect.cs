/*
 * Persists per-take collect fields (criteria, stage, last update and an optional size) in the
 * TakeCollect table, using the take's own id as its key. Saving or updating this record cascades
 * to the Take. Equality rests on the id alone.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect;

using System;

using Castle.ActiveRecord;

[ActiveRecord("TakeCollect")]
public class TakeCollect : EntityBaseClass, IEquatable<TakeCollect>
{
    [PrimaryKey(PrimaryKeyType.Foreign, "TakeID")]
    public override int id { get; set; }

    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(Take))]
    public virtual Take Take { get; set; }
    
    [Property]
    public virtual string Criteria { get; set; }
    
    [Property]
    public virtual StageEnum Stage { get; set; }
    
    [Property]
    public virtual DateTime LastUpdate { get; set; }
    
    [Property]
    public virtual long? Size { get; set; }

    #region Equals
    public virtual bool Equals(TakeCollect other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;

        // Two unsaved instances both still holding id 0 compare equal.
        return id == other.id;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // A different runtime type is never equal, even when the ids match.
        if (obj.GetType() != GetType()) return false;

        return Equals((TakeCollect)obj);
    }
    #endregion
}
