/*
 * Stores per-take counters for opening, playback, sharing, exporting and uploading in a TakeStats
 * row whose key is the owning take's id. Take must be assigned before saving, because the Foreign
 * generator reads the id from it. Saving this row also saves the take through SaveUpdate, and two
 * instances are equal when their ids match.
 */
using System;
using Castle.ActiveRecord;

namespace TelnoRen.Model.Interfaces.Entities;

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

    #region Equals()

    public virtual bool Equals(TakeStats other)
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
        if (obj == null)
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

        return Equals((TakeStats)obj);
    }

    #endregion
}
