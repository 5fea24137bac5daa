/*
 * Holds a take's collect record (its criteria, stage, last update time and size) in a table keyed
 * by the take's id. The Foreign primary key copies that id from Take, so Take must be set before
 * the row is saved. Saving this row also saves the take through the SaveUpdate cascade. As with
 * Take, equality compares ids only.
 */
using System;
using Castle.ActiveRecord;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect;

namespace TelnoRen.Model.Interfaces.Entities;

[ActiveRecord("TakeCollect")]
public class TakeCollect: EntityBaseClass, IEquatable<TakeCollect>
{
    [PrimaryKey(PrimaryKeyType.Foreign, "TakeID")]
    public override int id { get; set; }
    
    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(Take))]
    public virtual Take Take { get; set; }

    [Property]
    public virtual string? Criteria { get; set; }

    [Property]
    public virtual StageEnum Stage { get; set; }

    [Property]
    public virtual DateTime LastUpdate { get; set; }

    [Property]
    public virtual long? Size { get; set; }

    #region Equals()
    public virtual bool Equals(TakeCollect other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return id == other.id;
    }
    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return Equals((TakeCollect)obj);
    }

    #endregion

}
