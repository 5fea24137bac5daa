/*
 * Keeps five integer counters for a single take in the TakeStats table: opened, played back,
 * shared, exported and uploaded. The row is keyed by the take's own id, and saving or updating it
 * cascades to the Take.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;
using Castle.ActiveRecord;

[ActiveRecord("TakeStats")]
public class TakeStats : EntityBaseClass, IEquatable<TakeStats>
{
    [PrimaryKey(PrimaryKeyType.Foreign, "TakeID")]
    public override int id { get; set; }

    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(Take))]
    public virtual Take Take { get; set; }
    
    [Property]
    public virtual int Opened { get; set; }
    
    [Property]
    public virtual int PlayedBack { get; set; }
    
    [Property]
    public virtual int Shared { get; set; }
    
    [Property]
    public virtual int Exported { get; set; }
    
    [Property]
    public virtual int Uploaded { get; set; }

    #region Equals
    public virtual bool Equals(TakeStats other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;

        // Identity is the id alone, so the counters play no part, and two unsaved instances with
        // id 0 are equal.
        return id == other.id;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // An exact type match is required, so a subclass instance with the same id is not equal.
        if (obj.GetType() != GetType()) return false;

        return Equals((TakeStats)obj);
    }
    #endregion
}
